using UnityEngine;
using BTree;

/// <summary>
/// Condition node that returns boolArg once the target is in attack range and not blocked by a wall
/// when that check is enabled; it keeps running while out of range.
/// </summary>
public class Action_TargetInRange : IAction
{
    private Attacker attacker;
    private Mobile mobile;
    private ItemInstance currentTarget;
    private bool checkWallObstructions;

    public bool CanStart(GameObject caller)
    {
        if (attacker == null)
        {
            attacker = caller.GetComponent<Attacker>();
            if (attacker == null)
            {
                Error.Log("Action_TargetInRange couldn't find Attacker component");
                return false;
            }
        }

        // no targets!
        if (attacker.me.CurrentTarget == null)
        {
            return false;
        }

        currentTarget = attacker.me.CurrentTarget;
        if (currentTarget == null)
        {
            return false;
        }

        // A target without a Mortal component counts as invalid.
        Mortal mortal = currentTarget.gameObject.GetComponent<Mortal>();
        if (mortal == null || mortal.IsDead)
        {
            return false;
        }
        return true;
    }

    [NodeArgs(NodeArgFlags.Bool)]
    public bool Start(GameObject caller, ActionNodeArguments args)
    {
        if (CanStart(caller))
        {
            if (mobile == null)
            {
                mobile = caller.GetComponent<Mobile>();
            }
            // Fixed at Start, while Update's boolArg only chooses the result.
            checkWallObstructions = args.boolArg;
            return true;
        }
        return false;
    }

    // this is a condition checker
    // if (!arg) then invert the result (so true becomes false and false becomes true)
    [NodeArgs(NodeArgFlags.Bool)]
    public Status Update(GameObject caller, float deltaTime, ActionNodeArguments args)
    {
        if (attacker.me.CurrentTarget == null)
        {
            return Status.Failure;
        }

        if (attacker.IsInAttackRange(attacker.me.CurrentTarget))
        {
            // if we keep trying to move for a couple frames, we can still get to our destination while we're in range to attack...
            // however it would look strange to be moving around if we're in range attacking...   so we stop moving?
            // this different from the PathToTargetSimple which will always path to the target...  the issue we were trying to solve
            // was when we stay within ranged attack range but 
            Vector3 myPos = attacker.transform.localPosition;
            // Heights are dropped so the obstruction test runs on the ground plane.
            myPos.y = 0.0f;
            Vector3 targetPos = attacker.me.CurrentTarget.transform.localPosition;
            targetPos.y = 0.0f;
            
            if (mobile != null)
            {
                // Movement stops once in range even if a wall then blocks the shot.
                mobile.StopMoving();
            }
            Placeable p;
            if (checkWallObstructions && GridNav.CheckForObstruction(myPos, targetPos, true, null, out p))
            {
                // A blocked line fails whatever the bool argument is, so it is never inverted.
                return Status.Failure;
            }

            return (args.boolArg ? Status.Success : Status.Failure);
        }
        return Status.Running;
    }

    public bool Stop(GameObject caller, ActionNodeArguments args)
    {
        return true;
    }
}
