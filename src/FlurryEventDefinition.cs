using System;
using System.Collections.Generic;

/// <summary>
/// An analytics event's logged name and its parameters, in the order their values are given.
/// </summary>
public class FlurryEventDefinition
{
    public string eventKey;
    public Dictionary<string, Type> parameters;

    public FlurryEventDefinition(string eventName, Dictionary<string, Type> parameters)
    {
        eventKey = eventName;
        this.parameters = parameters;
    }
}
