/*
 * Waits until the unit's army target or the unit's own override target changes, then ends the node
 * with the result chosen by its bool argument. Start subscribes to both events only once per
 * instance. The handlers just set a flag that Update polls, and Start clears that flag. Since the
 * subscriptions stay in place after Stop, a change made while the node is idle is erased by the
 * next Start.
 */
using UnityEngine;
using BTree;

public class Action_TargetChanged : IAction
{
    private ItemInstanceComponent itemInstance;
    private Attacker attacker;
    private bool targetChanged;
    /// <summary>
    /// This prevents Start from adding the handlers again each time the node restarts.
    /// </summary>
    private bool isListening;

    public bool CanStart(GameObject caller)
    {
        if (itemInstance == null)
        {
            itemInstance = caller.GetComponent<ItemInstanceComponent>();
            if (itemInstance == null)
            {
                Error.Log(caller.name + ": Action_TargetChanged couldn't find any ItemInstanceComponent component");
                return false;
            }
        }

        if (itemInstance != null)
        {
            // A unit without an army has no army event to listen to, so the node cannot start.
            if (itemInstance.me.Army == null)
            {
                return false;
            }

            // The Attacker is looked up again on every CanStart and may be null for units that
            // cannot attack.
            attacker = caller.GetComponent<Attacker>();

            return true;
        }

        return false;
    }

    public bool Start(GameObject caller, ActionNodeArguments args)
    {
        if (CanStart(caller))
        {
            targetChanged = false;
            if (!isListening)
            {
                itemInstance.me.Army.TargetChanged += OnTargetChanged;
                itemInstance.me.OnOverrideTarget += OnTargetOverrideChanged;
                isListening = true;
            }

            return true;
        }

        return false;
    }

    [NodeArgs(NodeArgFlags.Bool)]
    public Status Update(GameObject caller, float deltaTime, ActionNodeArguments args)
    {
        if (targetChanged)
        {
            // With boolArg true a change counts as Success, and with it false as Failure, so the
            // same node can serve either branch.
            return (args.boolArg ? Status.Success : Status.Failure);
        }

        return Status.Running;
    }

    public bool Stop(GameObject caller, ActionNodeArguments args)
    {
        return true;
    }

    private void OnTargetChanged(ItemInstance newTarget)
    {
        if (attacker != null
            )
        {
            // The unit's own target is cleared when the army target changes, so targeting starts
            // over from the army's new pick.
            attacker.me.SetTarget(null, false);
        }
        targetChanged = true;
    }

    private void OnTargetOverrideChanged(ItemInstance newTarget)
    {
        targetChanged = true;
    }
}
