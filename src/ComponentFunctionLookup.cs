/*
 * Maps each replay callback ID to the component name and method name that should receive it, plus
 * two flags per entry. A single shared instance is created when the class initializes, and its
 * constructor fills the table once. After that, lookup only reads the table. It returns the stored
 * node for a registered ID, or one shared fallback node for any other ID, such as None. Nodes are
 * class objects, so callers get the stored object itself, and a change to its public fields shows
 * up in later lookups.
 */
using System;
using System.Collections.Generic;

public class ComponentFunctionLookup
{
    /// <summary>
    /// One table entry. The two flags are only stored here, and nothing in this class reads them.
    /// </summary>
    public class ComponentFunctionNode
    {
        public string componentName = String.Empty;
        public string functionName = String.Empty;
        public bool rangedEvent = false;
        public bool repeatableEvent = true;

        /// <summary>
        /// The defaults match the field initializers, so the two-argument call used for nullNode
        /// gives rangedEvent false and repeatableEvent true.
        /// </summary>
        public ComponentFunctionNode(string componentName, string functionName, bool rangedEvent = false, bool repeatableEvent = true)
        {
            this.componentName = componentName;
            this.functionName = functionName;
            this.rangedEvent = rangedEvent;
            this.repeatableEvent = repeatableEvent;

        }
    }

    /// <summary>
    /// None is -1 and the rest count up from 0 in declaration order: Mobile_SetDestination is 0,
    /// Mobile_Hide 5, Mortal_Die 11, Mobile_SetPosition 17 and Attacker_SpawnUnit 18. Inserting a
    /// member mid-list would renumber every member after it.
    /// </summary>
    public enum ComponentCallbackTypeID
    {
        None = -1,
        Mobile_SetDestination,
        Mobile_SetPath,
        Mobile_NavMeshAgentSetDestination,
        Mobile_SetStopDistance,
        Mobile_StopMoving,
        Mobile_Hide,

        Mortal_BeginDamage,
        Mortal_EndDamage,
        Mortal_TakeDamage,
        Mortal_Burn,
        Mortal_Explode,
        Mortal_Die,

        Attacker_BeginAttack,
        Attacker_EndAttack,
        Attacker_Attack,
        Attacker_LookAtTarget,
        Attacker_TurnAndLookAtTarget,

        Mobile_SetPosition,

        Attacker_SpawnUnit,
    };

    /// <summary>
    /// This is built during class initialization. The constructor is public, so other instances can
    /// exist, each with its own table.
    /// </summary>
    public static ComponentFunctionLookup instance = new ComponentFunctionLookup();
    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so registering an ID twice in the constructor
    /// makes construction fail. When that happens inside the static instance initializer, the first
    /// use of the class fails.
    /// </summary>
    private Dictionary<ComponentCallbackTypeID, ComponentFunctionNode> componentFunctionLookupTable = new Dictionary<ComponentCallbackTypeID, ComponentFunctionNode>();

    /// <summary>
    /// Registers all 19 IDs other than None. Each method name is the component method name plus the
    /// suffix _Replay.
    /// </summary>
    public ComponentFunctionLookup()
    {
        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Mobile_SetPosition, new ComponentFunctionNode("Mobile", "SetPosition_Replay", false, true));

        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Mobile_SetDestination, new ComponentFunctionNode("Mobile", "SetDestination_Replay", false, true));
        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Mobile_SetPath, new ComponentFunctionNode("Mobile", "SetPath_Replay", false, true));

        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Mobile_NavMeshAgentSetDestination, new ComponentFunctionNode("Mobile", "NavMeshAgentSetDestination_Replay", false, true));
        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Mobile_SetStopDistance, new ComponentFunctionNode("Mobile", "SetStopDistance_Replay", false, true));
        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Mobile_StopMoving, new ComponentFunctionNode("Mobile", "StopMoving_Replay", false, true));
        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Mobile_Hide, new ComponentFunctionNode("Mobile", "Hide_Replay", false, true));

        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Mortal_BeginDamage, new ComponentFunctionNode("Mortal", "BeginDamage_Replay", false, true));
        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Mortal_EndDamage, new ComponentFunctionNode("Mortal", "EndDamage_Replay", false, true));
        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Mortal_TakeDamage, new ComponentFunctionNode("Mortal", "TakeDamage_Replay", false, true));
        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Mortal_Burn, new ComponentFunctionNode("Mortal", "Burn_Replay", false, true));
        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Mortal_Explode, new ComponentFunctionNode("Mortal", "Explode_Replay", false, true));
        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Mortal_Die, new ComponentFunctionNode("Mortal", "Die_Replay", false, true));

        // BeginAttack and EndAttack are the only entries with repeatableEvent false. Attack,
        // LookAtTarget and TurnAndLookAtTarget are the only ranged ones.
        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Attacker_BeginAttack, new ComponentFunctionNode("Attacker", "BeginAttack_Replay", false, false));
        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Attacker_EndAttack, new ComponentFunctionNode("Attacker", "EndAttack_Replay", false, false));
        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Attacker_Attack, new ComponentFunctionNode("Attacker", "Attack_Replay", true, true));
        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Attacker_SpawnUnit, new ComponentFunctionNode("Attacker", "SpawnUnit_Replay", false, true));
        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Attacker_LookAtTarget, new ComponentFunctionNode("Attacker", "LookAtTarget_Replay", true, true));
        componentFunctionLookupTable.Add(ComponentCallbackTypeID.Attacker_TurnAndLookAtTarget, new ComponentFunctionNode("Attacker", "TurnAndLookAtTarget_Replay", true, true));
    }

    /// <summary>
    /// Shared by every unregistered lookup, so the result is never null, but all unknown IDs get
    /// this same object.
    /// </summary>
    private static ComponentFunctionNode nullNode = new ComponentFunctionNode("UnknownComponent", "UnknownFunction");
    /// <summary>
    /// ContainsKey followed by the indexer hashes the key twice. The else branch covers None and
    /// any value cast into the enum that was never registered.
    /// </summary>
    public ComponentFunctionNode lookup(ComponentCallbackTypeID type)
    {
        if (componentFunctionLookupTable.ContainsKey(type))
        {
            return componentFunctionLookupTable[type];
        }
        else
        {
            return nullNode;
        }
    }
}
