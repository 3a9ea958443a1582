/*
 * Wraps replay events as typed callbacks: each concrete class fixes a ComponentCallbackTypeID and
 * a parameter signature, and the generic bases pack the arguments into BaseComponentCallback's
 * object array in order. Execute later looks up the component and method for that ID and passes
 * the array straight to reflection, so each signature must match its target method. Coordinates go
 * through ConvertFloat first, which truncates to three decimals and nudges whole numbers off the
 * integer so they serialize as floats.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Uses an empty array rather than null, so Invoke receives zero arguments and IsIdentical treats
/// any two of these with the same ID as identical.
/// </summary>
[System.Serializable]
public class ComponentCallbackP0 : BaseComponentCallback
{
	public ComponentCallbackP0(ComponentFunctionLookup.ComponentCallbackTypeID componentFunctionID) : base(componentFunctionID, new object[]{}) { }
}
/// <summary>
/// Argument order here is the order passed to the target method; Execute converts nothing, so a
/// type or order mismatch fails inside Invoke and is only logged.
/// </summary>
[System.Serializable]
public class ComponentCallback<T1> : BaseComponentCallback {
	public ComponentCallback(ComponentFunctionLookup.ComponentCallbackTypeID componentFunctionID, T1 p1) : base(componentFunctionID, new object[]{p1}) { }
}
[System.Serializable]
public class ComponentCallback<T1, T2> : BaseComponentCallback {
	public ComponentCallback(ComponentFunctionLookup.ComponentCallbackTypeID componentFunctionID, T1 p1, T2 p2) : base(componentFunctionID, new object[]{p1, p2}) { }
}
[System.Serializable]
public class ComponentCallback<T1, T2, T3> : BaseComponentCallback {
	public ComponentCallback(ComponentFunctionLookup.ComponentCallbackTypeID componentFunctionID, T1 p1, T2 p2, T3 p3) : base(componentFunctionID, new object[]{p1, p2, p3}) { }
}
[System.Serializable]
public class ComponentCallback<T1, T2, T3, T4> : BaseComponentCallback {
	public ComponentCallback(ComponentFunctionLookup.ComponentCallbackTypeID componentFunctionID, T1 p1, T2 p2, T3 p3, T4 p4) : base(componentFunctionID, new object[]{p1, p2, p3, p4}) { }
}
[System.Serializable]
public class ComponentCallback<T1, T2, T3, T4, T5> : BaseComponentCallback {
	public ComponentCallback(ComponentFunctionLookup.ComponentCallbackTypeID componentFunctionID, T1 p1, T2 p2, T3 p3, T4 p4, T5 p5) : base(componentFunctionID, new object[]{p1, p2, p3, p4, p5}) { }
}

#region MobileUnit_Callbacks
/// <summary>
/// ConvertFloat on these coordinates: 1.23456 becomes 1.234, 2 becomes 2.001, and -1.9999 becomes
/// -1.999 because the int cast truncates toward zero.
/// </summary>
public class Mobile_SetPosition_Callback : ComponentCallback<float, float, float> {
	public Mobile_SetPosition_Callback(float x, float y, float z) : base(ComponentFunctionLookup.ComponentCallbackTypeID.Mobile_SetPosition, ConvertFloat(x), ConvertFloat(y), ConvertFloat(z)) { }
}
public class Mobile_SetDestination_Callback : ComponentCallback<float, float, float> {
	public Mobile_SetDestination_Callback(float x, float y, float z) : base(ComponentFunctionLookup.ComponentCallbackTypeID.Mobile_SetDestination, ConvertFloat(x), ConvertFloat(y), ConvertFloat(z)) { }
}
/// <summary>
/// The path list is stored by reference, so later changes to it alter what is serialized or
/// invoked, and IsIdentical matches two SetPath callbacks only when they share the same list object
/// and start index.
/// </summary>
[System.Serializable]
public class Mobile_SetPath_Callback : ComponentCallback<List<float[]>, int> {
	public Mobile_SetPath_Callback(List<float[]> path, int startIndex) : base(ComponentFunctionLookup.ComponentCallbackTypeID.Mobile_SetPath, path, startIndex) { }
}
[System.Serializable]
public class Mobile_NavMeshAgentSetDestination_Callback : ComponentCallback<float, float, float> {
	public Mobile_NavMeshAgentSetDestination_Callback(float x, float y, float z) : base(ComponentFunctionLookup.ComponentCallbackTypeID.Mobile_NavMeshAgentSetDestination, ConvertFloat(x), ConvertFloat(y), ConvertFloat(z)) { }
}
[System.Serializable]
public class Mobile_SetStopDistance_Callback : ComponentCallback<float> {
	/// <summary>
	/// The distance is passed without ConvertFloat, so it keeps full precision and a whole value is
	/// not nudged.
	/// </summary>
	public Mobile_SetStopDistance_Callback(float dist) : base(ComponentFunctionLookup.ComponentCallbackTypeID.Mobile_SetStopDistance, dist) { }
}
[System.Serializable]
public class Mobile_StopMoving_Callback : ComponentCallback<float, float, float> {
	public Mobile_StopMoving_Callback(float x, float y, float z) : base(ComponentFunctionLookup.ComponentCallbackTypeID.Mobile_StopMoving, ConvertFloat(x), ConvertFloat(y), ConvertFloat(z)) { }
}
[System.Serializable]
public class Mobile_Hide_Callback : ComponentCallback<bool, bool> {
	/// <summary>
	/// Two flags in this order; both reach the target method unchanged.
	/// </summary>
	public Mobile_Hide_Callback(bool hide, bool imNotKidding) : base(ComponentFunctionLookup.ComponentCallbackTypeID.Mobile_Hide, hide, imNotKidding) { }
}
#endregion

#region MortalUnit_Callbacks
[System.Serializable]
public class Mortal_BeginDamage_Callback : ComponentCallback<int> {
	public Mortal_BeginDamage_Callback(int attackerReplayID) : base(ComponentFunctionLookup.ComponentCallbackTypeID.Mortal_BeginDamage, attackerReplayID) { }
}
[System.Serializable]
public class Mortal_EndDamage_Callback : ComponentCallback<int> {
	public Mortal_EndDamage_Callback(int attackerReplayID) : base(ComponentFunctionLookup.ComponentCallbackTypeID.Mortal_EndDamage, attackerReplayID) { }
}
[System.Serializable]
public class Mortal_TakeDamage_Callback : ComponentCallback<int, float, float, float, int> {
	/// <summary>
	/// Only the three coordinates are rounded; damage and attacker ID pass through as ints, and
	/// five values is the widest generic base available.
	/// </summary>
	public Mortal_TakeDamage_Callback(int damage, float x, float y, float z, int attackerReplayID) : base(ComponentFunctionLookup.ComponentCallbackTypeID.Mortal_TakeDamage, damage, ConvertFloat(x), ConvertFloat(y), ConvertFloat(z), attackerReplayID) { }
}
/// <summary>
/// Burn, Explode and Die carry no data, so repeated instances of one are always identical to each
/// other.
/// </summary>
[System.Serializable]
public class Mortal_Burn_Callback : ComponentCallbackP0 {
	public Mortal_Burn_Callback() : base(ComponentFunctionLookup.ComponentCallbackTypeID.Mortal_Burn) { }
}
[System.Serializable]
public class Mortal_Explode_Callback : ComponentCallbackP0 {
	public Mortal_Explode_Callback() : base(ComponentFunctionLookup.ComponentCallbackTypeID.Mortal_Explode) { }
}
[System.Serializable]
public class Mortal_Die_Callback : ComponentCallbackP0 {
	public Mortal_Die_Callback() : base(ComponentFunctionLookup.ComponentCallbackTypeID.Mortal_Die) { }
}
#endregion

#region AttackerUnit_Callbacks
[System.Serializable]
public class Attacker_BeginAttack_Callback : ComponentCallback<int> {
	public Attacker_BeginAttack_Callback(int targetReplayID) : base(ComponentFunctionLookup.ComponentCallbackTypeID.Attacker_BeginAttack, targetReplayID) { }
}
[System.Serializable]
public class Attacker_EndAttack_Callback : ComponentCallbackP0 {
	public Attacker_EndAttack_Callback() : base(ComponentFunctionLookup.ComponentCallbackTypeID.Attacker_EndAttack) { }
}
[System.Serializable]
public class Attacker_Attack_Callback : ComponentCallback<int> {
	public Attacker_Attack_Callback(int targetReplayID) : base(ComponentFunctionLookup.ComponentCallbackTypeID.Attacker_Attack, targetReplayID) { }
}
[System.Serializable]
public class Attacker_SpawnUnit_Callback : ComponentCallback<int, float, float, float> {
	/// <summary>
	/// The new unit's replay ID comes first, followed by its rounded spawn position.
	/// </summary>
	public Attacker_SpawnUnit_Callback(int newUnitReplayID, float x, float y, float z) : base(ComponentFunctionLookup.ComponentCallbackTypeID.Attacker_SpawnUnit, newUnitReplayID, ConvertFloat(x), ConvertFloat(y), ConvertFloat(z)) { }
}
[System.Serializable]
public class Attacker_LookAtTarget_Callback : ComponentCallback<float, float, float> {
	public Attacker_LookAtTarget_Callback(float x, float y, float z) : base(ComponentFunctionLookup.ComponentCallbackTypeID.Attacker_LookAtTarget, ConvertFloat(x), ConvertFloat(y), ConvertFloat(z)) { }
}
[System.Serializable]
public class Attacker_TurnAndLookAtTarget_Callback : ComponentCallback<float, float, float> {
	/// <summary>
	/// Same float handling as LookAtTarget; only the type ID tells the two apart.
	/// </summary>
	public Attacker_TurnAndLookAtTarget_Callback(float x, float y, float z) : base(ComponentFunctionLookup.ComponentCallbackTypeID.Attacker_TurnAndLookAtTarget, ConvertFloat(x), ConvertFloat(y), ConvertFloat(z)) { }
}
#endregion
