using System;
using System.Collections.Generic;

/// <summary>
/// The events recorded for one item of a ReplayTape, in time order.
/// </summary>
public interface ReplayTapeItem
{
    int itemReplayID { get; }
    int replayEventsCount { get; }
    ReplayEvent ReplayEventAtIndex(int index);
    void AddEvent(ReplayEvent replayEvent);
    bool GetLastEvent(out ReplayEvent replayEvent, Type ofType = null);
    List<ReplayEvent> GetEventsBetweenTimes(float startTime, float endTime);
}
