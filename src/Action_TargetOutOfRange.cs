/*
 * Reports whether the attacker has lost its target or the target has moved out of attack range.
 * The bool argument chooses whether that counts as Success or Failure, and the node keeps running
 * for as long as the target stays in range.
 */
using UnityEngine;
using BTree;

public class Action_TargetOutOfRange : IAction
{
    private Attacker attacker;

    public bool CanStart(GameObject caller)
    {
        if (attacker == null)
        {
            attacker = caller.GetComponent<Attacker>();
            if (attacker == null)
            {
                Error.Log("Action_GetNearestTarget couldn't find Attacker component");
                return false;
            }
        }
        return true;
    }

    public bool Start(GameObject caller, ActionNodeArguments args)
    {
        if (CanStart(caller))
        {
            return true;
        }
        return false;
    }
    
    [NodeArgs(NodeArgFlags.Bool)]
    public Status Update(GameObject caller, float deltaTime, ActionNodeArguments args)
    {
        // A null target is treated the same as an out-of-range target, so the node also ends when
        // the target is cleared.
        if (attacker.me.CurrentTarget == null || !attacker.IsInAttackRange(attacker.me.CurrentTarget))
        {
            return (args.boolArg ? Status.Success : Status.Failure);
        }
        return Status.Running;
    }

    public bool Stop(GameObject caller, ActionNodeArguments args)
    {
        return true;
    }
}
