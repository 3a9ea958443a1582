/*
 * Picks a guard unit as the target for an invader. Start records the caller's health. On each
 * Update, if the caller has lost health since then to a guard whose type is in its priority list,
 * that guard is targeted at once. Otherwise the priority list is walked in order, and the first
 * guard in attack range that can be hit over walls or reached without a navigation obstruction
 * becomes the target. Success is returned once a target is set and Running otherwise, so the node
 * keeps waiting until a suitable guard appears.
 */
using UnityEngine;
using BTree;

// Gets the nearest defender
public class Action_GetNearestGuard : IAction {
    Attacker attacker;
    Mortal mortal;
    /// <summary>
    /// Health at Start; a lower current value means the caller took damage while this node was
    /// running.
    /// </summary>
    int startHealth;
    Army.ItemType[] priorityList;

    /// <summary>
    /// Node.InitAction builds actions with Activator.CreateInstance, which needs this parameterless
    /// constructor.
    /// </summary>
    public Action_GetNearestGuard() { }

    public bool CanStart(GameObject caller) {
        if (attacker == null) {
            attacker = caller.GetComponent<Attacker>();

            if (attacker == null) {
                Error.Log("Action_GetNearestGuard couldn't find Attacker component");
                return false;
            }
        }

        // The priority list comes from the caller's properties and is cached; without one the
        // action can't start.
        if (priorityList == null) {
            priorityList = attacker.me.Properties.Attacker.TargetPriority;
            if (priorityList == null) {
                Error.Log("Action_GetNearestGuard has no targeting priority");
                return false;
            }
        }

        // Mortal is optional; without it the retaliation check in Update is skipped.
        if (mortal == null) {
            mortal = caller.GetComponent<Mortal>();
        }

        return true;
    }

    public bool Start(GameObject caller, ActionNodeArguments args) {
        if (CanStart(caller)) {
            if (mortal != null) {
                startHealth = mortal.CurrentHealth;
            }
            return true;
        }
        return false;
    }

    public Status Update(GameObject caller, float deltaTime, ActionNodeArguments args) {

        // Only invaders search; a caller in any other army, or with no army, stays Running and
        // never succeeds.
        if (attacker.me.Army == null || attacker.me.Army.Name != ArmyName.Invaders) {
            return Status.Running;
        }

        // If we've been attacked, that takes priority over everything else
        if (mortal != null && mortal.CurrentHealth < startHealth && mortal.LastAttackedBy != null) {
            // Was it a guard?
            Army.ItemType type = Army.GetItemType(mortal.LastAttackedBy.me);
            // Retaliation applies only to guard types that also appear in the caller's own
            // priority list.
            if (type == Army.ItemType.GuardGroundTroop || type == Army.ItemType.GuardVehicle || type == Army.ItemType.GuardAircraft) {
                // Check to make sure it's a type that we'll attack
                for (int i = 0; i < priorityList.Length; i++) {
                    if (type == priorityList[i]) {
                        attacker.me.SetTarget(mortal.LastAttackedBy.me, false);
                        return Status.Success;
                    }
                }
            }
        }

        // Find the highest priority target
        for (int i = 0; i < priorityList.Length; i++) {
            Army.ItemType type = priorityList[i];

            // Non-guard entries in the priority list are passed over.
            if (type == Army.ItemType.GuardGroundTroop || type == Army.ItemType.GuardVehicle || type == Army.ItemType.GuardAircraft) {
                var guards = Combat.Defenders.GetItemsOfType(type);

                if (guards != null && guards.Count > 0) {
                    for (int g = 0; g < guards.Count; g++) {
                        var guard = guards[g];

                        if (guard != null && attacker.IsInAttackRange(guard)) {
                            ItemInstance target = null;

                            // If we can attack over walls, things are easy
                            if (attacker.me.Properties.Attacker.CanAttackOverWalls) {
                                target = guard;
                            } else {
                                // We can't just check LoS, because the destructibles are always in the way. We need to use navigation instead
                                Placeable obstruction;
                                // Both heights are set to zero so the obstruction check compares
                                // ground-plane positions only.
                                Vector3 start = caller.transform.localPosition;
                                start.y = 0f;
                                Vector3 end = guard.transform.localPosition;
                                end.y = 0f;

                                // A guard with an obstruction in the way is skipped, and the next
                                // guard is tried.
                                if (!GridNav.CheckForObstruction(start, end, false, null, out obstruction)) {
                                    target = guard;
                                }
                            }

                            if (target != null) {
                                attacker.me.SetTarget(target, false);
                                return Status.Success;
                            }
                        }
                    }
                }
            }
        }

        // In this case, nothing was found at all, so keep going
        return Status.Running;
    }

    public bool Stop(GameObject caller, ActionNodeArguments args) {
        return true;
    }
}
