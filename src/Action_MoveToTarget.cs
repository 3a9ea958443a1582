/*
 * Moves the caller toward its current target's hitbox centre. Start captures the target and
 * destination once, so the caller does not follow the target if it moves later. For an attacker
 * moving toward a mortal target, Start also shortens the stop distance. Update succeeds when the
 * Mobile reports it is done moving, and Stop restores the stopping distance from properties.
 */
using UnityEngine;
using BTree;

public class Action_MoveToTarget : IAction {
    Mobile mobile;
    ItemInstance target;
    Vector3 destination;

    public Action_MoveToTarget() { }

    public bool CanStart(GameObject caller) {
        if (mobile == null) {
            mobile = caller.GetComponent<Mobile>();

            if (mobile == null) {
                Error.Log(caller.name + ": Action_MoveToTarget couldn't find Mobile component");
                return false;
            }
        }

        if (mobile.me.CurrentTarget != null)
            return true;

        return false;
    }

    public bool Start(GameObject caller, ActionNodeArguments args) {
        if (CanStart(caller)) {
            target = mobile.me.CurrentTarget;
            destination = target.GetHitboxCenter();

            // If this is is an attacker, set the stop distance to its max attack range
            if (target.Properties != null && target.Properties.Mortal.IsMortal &&
                mobile.me.Properties.Attacker.IsAttacker) {
                // Example: attack range 10 and target radius 2 give 10 * 0.9 + 2 = 11, which stops
                // the caller at 90% of attack range from the target's edge.
                float stopDistance = mobile.me.EquippedProperties.AttackRange * 0.9f + target.GetBoundingRadius();
                mobile.SetStopDistance(stopDistance);
            }

            if (mobile.SetDestination(destination))
                return true;
        }
        return false;
    }

    public Status Update(GameObject caller, float deltaTime, ActionNodeArguments args) {
        if (mobile.IsDoneMoving()) {
            return Status.Success;
        } else {
            return Status.Running;
        }
    }

    public bool Stop(GameObject caller, ActionNodeArguments args) {
        if (mobile != null) {
            mobile.SetStopDistance(mobile.me.Properties.Mobile.StoppingDistance);
        }
        return true;
    }
}
