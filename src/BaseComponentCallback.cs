using System;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

using JsonFx.Json;

/// <summary>
/// A recorded replay action: a lookup id plus boxed arguments, serialized with the short JSON keys
/// "i" and "j".
/// </summary>
[Serializable]
public class BaseComponentCallback
{
	//don't rename this parameters variable, accessed by auto-generation code
	[JsonName("j")]
	public object[] parameters;

	//don't rename this componentFunctionID variable, accessed by auto-generation code
	[JsonName("i")]
	public int componentFunctionID = -1;

	public BaseComponentCallback() { }

	public BaseComponentCallback(ComponentFunctionLookup.ComponentCallbackTypeID componentFunctionID, object[] parameters) 
	{
		this.componentFunctionID = (int)componentFunctionID;
		this.parameters = parameters;
	}

	/// <summary>
	/// Both flags come from the lookup table on every read; they are not stored in the replay data.
	/// </summary>
	public bool rangedEvent
	{
		get {
			return ComponentFunctionLookup.instance.lookup((ComponentFunctionLookup.ComponentCallbackTypeID)componentFunctionID).rangedEvent;
		}
	}

	public bool repeatableEvent
	{
		get {
			return ComponentFunctionLookup.instance.lookup((ComponentFunctionLookup.ComponentCallbackTypeID)componentFunctionID).repeatableEvent;
		}
	}

	/// <summary>
	/// Truncates toward zero to 3 decimals, e.g. 1.23456 gives 1.234. A whole result is nudged, so
	/// 2.0 gives 2.001 and is written as a float.
	/// </summary>
	public static float ConvertFloat(float floatValue)
	{
		// round to 3 decimal points
		floatValue = (int)(floatValue * 1000) / 1000f;
		// convert any even number to a number with a decimal point, the serializer doesn't serialize as a float const if its an int
		if (floatValue == (int)floatValue)
		{
			floatValue += .001f;
		}
		return floatValue;
	}

	protected MethodInfo GetFunctionToCall(GameObject caller, string componentName, string functionName) {
		// The name must resolve through Type.GetType; an unknown name leaves component null, and
		// the exception reaches the catch in Execute.
		Type component = Type.GetType(componentName);
		MethodInfo method = component.GetMethod(functionName);

		return method;
	}

	protected Component GetComponentToCall(GameObject caller, string componentName) {
		// Component lookup by type name, so it must match the name used in GetFunctionToCall.
		return caller.GetComponent(componentName);
	}
 	
	object[] convertParams(MethodInfo functionToCall, object[] inputParams) {
		object[] outputParams = inputParams;

		ParameterInfo[] parameterInfo = functionToCall.GetParameters();
		bool anyParamsToConvert = parameterInfo.Length > 0;

		if (anyParamsToConvert) {
			outputParams = new object[parameterInfo.Length];

			for (int i = 0; i < parameterInfo.Length; i++) {

				Type toType = parameterInfo[i].ParameterType;
				Type fromType = inputParams[i].GetType();
				IConvertible iconvFrom = inputParams[i] as IConvertible;

				if (toType == fromType || iconvFrom == null) {
					outputParams[i] = inputParams[i];
				}
				else {
					outputParams[i] = Convert.ChangeType(inputParams[i], toType);
				}
			}
		}

		return outputParams;
	}

	/// <summary>
	/// Invokes the recorded method on the caller's matching component. A null caller, missing
	/// method or missing component is skipped silently.
	/// </summary>
	public void Execute(GameObject caller) 
	{ 
		// In the replay system several different objects don't match anymore. Example spy building attack from other users replay. 
		if (caller == null)
		{
			return;
		}

		ComponentFunctionLookup.ComponentFunctionNode function = null;
		object[] inputParams = null;
		try {
			function = ComponentFunctionLookup.instance.lookup((ComponentFunctionLookup.ComponentCallbackTypeID)componentFunctionID);
			MethodInfo functionToCall = GetFunctionToCall(caller, function.componentName, function.functionName);

			if (functionToCall == null) {
				return;
			}

			Component componentToCall = GetComponentToCall(caller, function.componentName);

			if (componentToCall == null) {
				return;
			}

			// since each callback is strongly typed, params should already match, no need to cast
			inputParams = parameters;

			// Arguments are passed unconverted, so the boxed types must match the method signature
			// or Invoke throws into the catch below.
			functionToCall.Invoke(componentToCall, inputParams);
		}
		catch (Exception exception) {
			// Send in detailed description of what exactly is failing.
			string info = "component:" + (function == null ? "null" : function.componentName) + 
				" function:" + (function == null ? "null" : function.functionName) + 
					" params:" + inputParams + 
						" exception:" + exception.Message;

			Debug.Log("Error: something went wrong with invoking a specific replay event.  " + info);
			// Every failure is logged and swallowed, so one bad event does not stop the rest of
			// the replay.
			FlurryEvent.LogHardError("Error invoking a replay event", info);
		}
	}

	//Is two events identical with regards to everything except turn
	public bool IsIdentical(BaseComponentCallback otherItem)
	{
		// Checks if componentFunctionID is the same.
		if (this.componentFunctionID != otherItem.componentFunctionID)
		{
			return false;
		}
		
		// Arrays of the same reference, or both null, count as equal without any element check.
		if (!ReferenceEquals(this.parameters, otherItem.parameters))
		{
			if (this.parameters == null && otherItem.parameters != null)
			{
				return false;
			}
			if (this.parameters != null && otherItem.parameters == null)
			{
				return false;
			}
			if (this.parameters != null && otherItem.parameters != null)
			{
				if (this.parameters.Length != otherItem.parameters.Length)
				{
					return false;
				}
				
				EqualityComparer<object> c = EqualityComparer<object>.Default;
				for (int i = 0; i < this.parameters.Length; i++)
				{
					// Default object equality: a reference-type argument such as a path list only
					// matches the same instance.
					if (!c.Equals(this.parameters[i], otherItem.parameters[i]))
					{
						return false;
					}
				}
			}
		}
		
		return true;
	}
}
