/*
 * Moves a unit toward its current target through a behaviour-tree action lifecycle: CanStart
 * caches components and reads the target, Start picks a destination and requests a path, and
 * Update is ticked until it returns Success or Failure. The path arrives later; Update waits on
 * mobile.HasPath before counting a try and reading whether the mover wants another attempt at the
 * destination. Invader units may aim at a random free point near the target so several of them
 * don't crowd one spot. When a unit is blocked by a barricade, it retargets onto the barricade and
 * walks to that instead. Every new path goes through SetPathToDestination, which resets the
 * per-path flags.
 */
using System;
using UnityEngine;
using BTree;

public class Action_PathToTarget : IAction
{
    /// <summary>
    /// A try is counted each time a path arrives, and a repath is allowed while tryCount is 2 or
    /// less, so at most three paths are walked per Start.
    /// </summary>
    private const int MAX_TRIES = 2;

    private Mobile mobile;
    private Attacker attacker;

    private bool hasPath;
    private Vector3 targetDestination;
    private float stoppingDist;
    private bool tryAgainAtDestination;
    private int tryCount;
    private bool isInRange;

    /// <summary>
    /// Holds the target that the current walk was planned for, so Update can tell when the unit's
    /// target has been switched.
    /// </summary>
    private ItemInstance walkTarget;
    private Mortal mortalTarget;
    private Placeable placeableTarget;
    private Placeable obstructionTarget;

    public bool CanStart(GameObject caller)
    {
        if (mobile == null)
        {
            mobile = caller.GetComponent<Mobile>();
            if (mobile == null)
            {
                Error.Log(caller.name + ": Action_GetPathToTarget couldn't find Mobile component");
                return false;
            }
        }

        if (attacker == null)
        {
            attacker = caller.GetComponent<Attacker>();
        }

        // All four target fields are refreshed here, so any later call to CanStart, including the
        // one in the barricade branch of Update, points the action at whatever the current target
        // is.
        if (mobile.me.CurrentTarget != null)
        {
            walkTarget = mobile.me.CurrentTarget;
            stoppingDist = Util.GetStopDistance(mobile, mobile.me.CurrentTarget);
            mortalTarget = mobile.me.CurrentTarget.GetComponent<Mortal>();
            placeableTarget = mobile.me.CurrentTarget.GetComponent<Placeable>();
            return true;
        }
        else
        {
            stoppingDist = mobile.me.Properties.Mobile.StoppingDistance;
            if (mobile != null)
            {
                mobile.StopMoving();
            }
            return false;
        }
    }

    public bool Start(GameObject caller, ActionNodeArguments args)
    {
        if (CanStart(caller))
        {
            targetDestination = mobile.me.CurrentTarget.GetCenterPosition();
            isInRange = false;

            // The reach is shrunk to 90% of its squared value: with stoppingDist 5, the limit is
            // 22.5, so the unit counts as in range within about 4.74 units.
            if ((caller.transform.position - targetDestination).sqrMagnitude <= stoppingDist * stoppingDist * 0.9f)
            {
                isInRange = true;
                return true;
            }

            //If opponent is an invader, attempt to target a random object within bounds
            if (attacker != null && attacker.me.Army != null && attacker.me.Army.Name == ArmyName.Invaders &&
                Combat.Invaders.Items.Count > 1)
            {
                // The radius only sets how far from the target's center the random destination may
                // land.
                float targetMaxRadius = 2.0f;

                //If defender doesn't have a big radius, getting multiple ground troops to fit inside
                //is damn near impossible
                if (placeableTarget != null)
                {
                    // The radius scales with the placeable's smaller side: a 5 by 3 footprint
                    // gives 3 * 0.4 = 1.2.
                    targetMaxRadius = Mathf.Min(placeableTarget.me.Properties.Placeable.gridWidth,
                                                 placeableTarget.me.Properties.Placeable.gridLength) * 0.4f;
                }
                else
                {
                    float radiusRate = 0.4f;
                    float maxRadius = 10.0f;

                    if (Util.HasTag(mobile.me.Properties.itemTags, ItemTags.GroundTroop))
                    {
                        radiusRate = 0.15f;
                        maxRadius = 4.0f;
                    }

                    // The radius grows with the invader count up to a cap: 20 invaders give min(20
                    // * 0.4 + 1, 10) = 9, while ground troops get min(20 * 0.15 + 1, 4) = 4.
                    targetMaxRadius = Mathf.Min(Combat.Invaders.Items.Count*radiusRate + 1, maxRadius);
                }

                //Iterate through radii, but fall back to original position if we can't find anything
                do
                {
                    Vector2 v = UnityEngine.Random.insideUnitCircle*targetMaxRadius;
                    Vector3 newTargetDestination = new Vector3(targetDestination.x + v.x, targetDestination.y,
                                                                targetDestination.z + v.y);

                    // A candidate is accepted if its tile is empty, holds the target itself, or
                    // lies on the grid buffer. Points that are off the grid or on another object
                    // shrink the radius by 0.2 and try again, so a radius of 1.2 gets about six
                    // attempts before the target's center is used.
                    GridTile t = GridSpace.Instance.GetGridTile(newTargetDestination);
                    if (t != null)
                    {
                        if (t.obj == null || t.obj == placeableTarget || GridSpace.Instance.IsTileOnBuffer(t, 0))
                        {
                            targetDestination = newTargetDestination;
                            break;
                        }
                    }
                    targetMaxRadius -= 0.2f;
                } while (targetMaxRadius > 0);
            }

            if (SetPathToDestination(targetDestination))
            {
                // tryCount is reset only here and not in SetPathToDestination, so repaths made
                // from Update use up the same try budget.
                tryCount = 0;
                return true;
            }
        }

        return false;
    }

    public Status Update(GameObject caller, float deltaTime, ActionNodeArguments args)
    {
        // Start found the unit already in reach, so any path still pending is cancelled and the
        // action ends at once.
        if (isInRange)
        {
            mobile.StopMoving();
            GridSpace.Instance.CancelPath(mobile);
            return Status.Success;
        }

        if (mortalTarget != null && mortalTarget.IsDead)
        {
            mobile.StopMoving();
            // A target that falls on the way (a wall another unit broke) is let go, so the unit goes
            // back to the player's pick.
            if (attacker != null)
            {
                attacker.me.SetTarget(null, false);
            }
            return Status.Failure;
        }

        // A target changed while the unit walks (the player's pick given again) is walked to from
        // here, whatever the tree.
        if (mobile.me.CurrentTarget != null && mobile.me.CurrentTarget != walkTarget)
        {
            // Start is run again from here with the new target, which also resets tryCount.
            return Start(caller, args) ? Status.Running : Status.Failure;
        }

        if (!hasPath)
        {
            // The path is not ready yet, so the node keeps running without moving on.
            if (!mobile.HasPath())
            {
                return Status.Running;
            }
            else
            {
                hasPath = true;
                tryCount++;
                // The mover's flag is copied here because SetPathToDestination clears the local
                // copy, and it is only valid once a path exists.
                tryAgainAtDestination = mobile.TryAgainAtDestination;
                obstructionTarget = null;
                // An invader blocked by a barricade retargets it (its reach is then measured to the
                // barricade) and paths to it, so the blockage gets attacked.
                if (attacker != null && mobile.ItemInOurWay != null && mobile.me.Army.Name == ArmyName.Invaders &&
                    Util.HasTag(mobile.ItemInOurWay.me.Properties.itemTags, ItemTags.Barricade))
                {
                    obstructionTarget = mobile.ItemInOurWay;
                    attacker.me.SetTarget(obstructionTarget.me, false);
                    // CanStart re-reads the target so that walkTarget, stoppingDist and the target
                    // components match the barricade, which keeps the target-changed check above
                    // from restarting Start on the next tick.
                    CanStart(caller);
                    targetDestination = obstructionTarget.me.GetCenterPosition();
                    SetPathToDestination(targetDestination);
                    return Status.Running;
                }
            }
        }

        if (mobile.HasDestination())
        {
            return Status.Running;
        }
        else
        {
            mobile.StopMoving();

            // Without this range check, a unit that stops short of a living target would report
            // Success while still out of reach.
            if (tryAgainAtDestination || attacker != null && mortalTarget != null && !attacker.IsInAttackRange(mortalTarget.me))
            {
                // Reaching the end of a partial path, or stopping out of the target's reach, repaths
                // toward the same point until the try limit is used up.
                if (tryCount <= MAX_TRIES && SetPathToDestination(targetDestination))
                {
                    return Status.Running;
                }
                else
                {
                    mobile.StopMoving();
                    return Status.Failure;
                }
            }
            else
            {
                return Status.Success;
            }
        }
    }

    public bool Stop(GameObject caller, ActionNodeArguments args)
    {
        return true;
    }

    private bool SetPathToDestination(Vector3 dest)
    {
        // Clearing hasPath makes Update wait for the new path and count it as a fresh try, and the
        // old path is cancelled before the new destination is set.
        hasPath = false;
        tryAgainAtDestination = false;
        GridSpace.Instance.CancelPath(mobile);
        if (mobile.SetDestination(dest))
        {
            return true;
        }
        return false;
    }
}
