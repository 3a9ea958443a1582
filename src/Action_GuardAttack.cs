/*
 * Drives the caller's Attacker each tick without needing a target to start: CanStart checks only
 * for the Attacker component and the repair state. Start stops movement when the bool arg is true
 * and begins the attack. Update fails on NoTarget or TargetNotInRange whatever the arguments and
 * otherwise keeps Running. Stop ends the attack and clears the target.
 */
using UnityEngine;
using BTree;

public class Action_GuardAttack : IAction {
    Attacker attacker;
    Mobile mobile;

    public Action_GuardAttack() { }

    public bool CanStart(GameObject caller) {
        if (attacker == null) {
            attacker = caller.GetComponent<Attacker>();

            if (attacker == null) {
                Error.Log("Action_Attack couldn't find Attacker component");
                return false;
            }
        }

        if (attacker.me.NeedsRepair)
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

    public Status Update(GameObject caller, float deltaTime, ActionNodeArguments args) {
        Attacker.AttackStatus status = attacker.Attack(deltaTime);

        // RestrictedTarget does not count as a failure here, so the attack keeps Running against
        // such a target.
        if (status == Attacker.AttackStatus.NoTarget ||
            status == Attacker.AttackStatus.TargetNotInRange) {
            return Status.Failure;
        }

        return Status.Running;
    }

    public bool Stop(GameObject caller, ActionNodeArguments args) {
        if (attacker != null) {
            attacker.EndAttack(false);
            attacker.me.SetTarget(null, false);
        }
        return true;
    }
}
