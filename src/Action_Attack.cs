/*
 * Drives the caller's Attacker against its current target as a behavior-tree action. CanStart
 * caches the Attacker and requires a target and no pending repair; Start optionally halts movement
 * and begins the attack; Update advances the attack each tick and never reports Success, only
 * Failure or Running; Stop ends the attack and clears the target. The bool argument stops movement
 * when true at start, and when false at update it makes an out-of-range target a failure.
 */
using UnityEngine;
using BTree;

public class Action_Attack : IAction {
    Attacker attacker;
    Mobile mobile;

    public Action_Attack() { }

    public bool CanStart(GameObject caller) {
        // Looked up once and cached; without an Attacker the action can never start.
        if (attacker == null) {
            attacker = caller.GetComponent<Attacker>();

            if (attacker == null) {
                Error.Log("Action_Attack couldn't find Attacker component");
                return false;
            }
        }

        if (attacker.me.NeedsRepair)
            return false;

        // Must have a target
        if (attacker.me.CurrentTarget == null)
            return false;

        return true;
    }

    [NodeArgs(NodeArgFlags.Bool)]
    public bool Start(GameObject caller, ActionNodeArguments args) {
        if (CanStart(caller)) {

            if (mobile == null && attacker.me.Properties.isMobile) {
                mobile = caller.GetComponent<Mobile>();
            }

            if (mobile != null && args.boolArg) {
                mobile.StopMoving();
            }

            attacker.BeginAttack(false);
            return true;
        }
        return false;
    }

    [NodeArgs(NodeArgFlags.Bool)]
    public Status Update(GameObject caller, float deltaTime, ActionNodeArguments args) {

        Attacker.AttackStatus status = attacker.Attack(deltaTime);

        if (status == Attacker.AttackStatus.NoTarget ||
            status == Attacker.AttackStatus.RestrictedTarget) {
            return Status.Failure;
        }

        // If the action is configured as "attack from wherever", the failure we care about is when the target moves out of range.
        // Return failure so we try to reacquire the target
        if (!args.boolArg && status == Attacker.AttackStatus.TargetNotInRange) {
            return Status.Failure;
        }

        return Status.Running;
    }

    public bool Stop(GameObject caller, ActionNodeArguments args) {
        if (attacker != null) {
            attacker.EndAttack(false);
            // With the target cleared, CanStart refuses until another action sets a new one.
            attacker.me.SetTarget(null, false);
        }
        return true;
    }
}
