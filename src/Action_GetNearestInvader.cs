/*
 * Picks an invader as the target for a defender. Start fixes the search range: sight distance when
 * the bool arg is true, attack range otherwise. Each Update walks the caller's target priority
 * list and sets the first invader in that range that can be hit over walls or reached without a
 * navigation obstruction, then returns Success. It returns Failure when there are no invaders, or
 * when the tutorial is incomplete and three or fewer invaders remain, and Running otherwise.
 */
using UnityEngine;
using BTree;

// Gets the nearest enemy
public class Action_GetNearestInvader : IAction {
    Attacker attacker;
    /// <summary>
    /// Chosen at Start and reused by every Update until the node starts again.
    /// </summary>
    float range;

    public Action_GetNearestInvader() { }

    public bool CanStart(GameObject caller) {
        if (attacker == null) {
            attacker = caller.GetComponent<Attacker>();

            if (attacker == null) {
                Error.Log("Action_GetNearestTarget couldn't find Attacker component");
                return false;
            }
        }

        return true;
    }

    [NodeArgs(NodeArgFlags.Bool)]
    public bool Start(GameObject caller, ActionNodeArguments args) {
        if (CanStart(caller)) {
            range = args.boolArg ? attacker.me.Properties.Mobile.SightDistance : attacker.me.Properties.Attacker.AttackRange;
            return true;
        }
        return false;
    }

    public Status Update(GameObject caller, float deltaTime, ActionNodeArguments args) {

        // Callers outside the Defenders army, or with no army, never search and stay Running.
        if (attacker.me.Army == null || attacker.me.Army.Name != ArmyName.Defenders) {
            return Status.Running;
        }

        int invaders = Combat.Invaders.Items.Count;
        // Example: with the tutorial incomplete, 3 invaders make the node fail, while 4 let it
        // search.
        if (invaders <= 0 || (!MissionSystem.isTutorialComplete && invaders <= 3))
            return Status.Failure;

        // Find the highest priority target
        for (int i = 0; i < attacker.me.Properties.Attacker.TargetPriority.Length; i++) {
            var invaderList = Combat.Invaders.GetItemsOfType(attacker.me.Properties.Attacker.TargetPriority[i]);

            if (invaderList != null && invaderList.Count > 0) {
                for (int j = 0; j < invaderList.Count; j++) {
                    var invader = invaderList[j];

                    if (invader != null && attacker.IsInRange(invader, range)) {
                        ItemInstance target = null;

                        // If we can attack over walls, things are easy
                        if (attacker.me.Properties.Attacker.CanAttackOverWalls) {
                            target = invader;
                        } else {
                            // We can't just check LoS, because the destructibles are always in the way. We need to use navigation instead
                            Placeable obstruction;
                            Vector3 start = caller.transform.localPosition;
                            start.y = 0f;
                            Vector3 end = invader.transform.localPosition;
                            end.y = 0f;

                            // An obstructed invader is skipped; the search moves on to the next
                            // invader, then to the next priority type.
                            if (!GridNav.CheckForObstruction(start, end, false, null, out obstruction)) {
                                target = invader;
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

        // In this case, nothing was found at all, so keep going
        return Status.Running;
    }

    public bool Stop(GameObject caller, ActionNodeArguments args) {
        return true;
    }
}
