/*
 * Turns the caller toward the hitbox centre of its current target. Start disables steering on the
 * caller's Mobile component if it has one, and Stop turns steering back on, so Stop must run
 * before the unit can steer again. Update returns Success once the turn call reports that the
 * caller faces the target, and Running while it is still turning. It returns Failure when there is
 * no target, the target has no Mortal, or the target is dead.
 */
using UnityEngine;
using BTree;

// This could be used for turrets or for ground defenders
public class Action_LookAtTarget : IAction {
    Attacker attacker;
    Mortal mortal;
    Mobile mobile;

    public Action_LookAtTarget() { }

    public bool CanStart(GameObject caller) {
        if (attacker == null) {
            attacker = caller.GetComponent<Attacker>();

            if (attacker == null) {
                Error.Log(caller.name + ": Action_LookAtTarget couldn't find Attacker component");
                return false;
            }
        }

        if (attacker.me.NeedsRepair)
            return false;

        return true;
    }

    public bool Start(GameObject caller, ActionNodeArguments args) {
        if (CanStart(caller)) {
            // Cleared so that the first Update of this run looks up the Mortal of whichever target
            // is current then.
            mortal = null;

            if (mobile == null) {
                mobile = caller.GetComponent<Mobile>();
            }

            if (mobile != null) {
                mobile.EnableSteering(false);
            }

            return true;
        }
        return false;
    }

    public Status Update(GameObject caller, float deltaTime, ActionNodeArguments args) {
        ItemInstance target = attacker.me.CurrentTarget;

        if (target != null) {
            if (mortal == null) {
                mortal = target.gameObject.GetComponent<Mortal>();
            }

            if (mortal != null && !mortal.IsDead) {
                if (attacker.TurnAndLookAtTarget(target.GetHitboxCenter(), deltaTime)) {
                    return Status.Success;
                } else {
                    return Status.Running;
                }
            }
        }
        return Status.Failure;
    }

    public bool Stop(GameObject caller, ActionNodeArguments args) {

        if (mobile != null) {
            mobile.EnableSteering(true);
        }
        return true;
    }
}
