/*
 * Walks a unit to its current target and succeeds once it is within stopping distance, which is
 * checked both when it starts and on every tick after a path arrives. Unlike the fuller path
 * action, it has no invader spreading and no barricade handling. It fails as soon as the target is
 * gone or dead. It also repaths to the same point for as long as the mover reports a partial path,
 * up to a large try limit.
 */
using UnityEngine;
using BTree;

public class Action_PathToTargetSimple : IAction
{
    /// <summary>
    /// With the check tryCount &lt;= 99, up to 100 paths can be requested before the action gives
    /// up.
    /// </summary>
    private const int MAX_TRIES = 99;

    private Mobile mobile;

    private bool hasPath;
    private Vector3 targetDestination;
    private float stoppingDist;
    private bool tryAgainAtDestination;
    private int tryCount;
    private bool isInRange;

    public bool CanStart(GameObject caller)
    {
        if (mobile == null)
        {
            mobile = caller.GetComponent<Mobile>();
            if (mobile == null)
            {
                Error.Log(caller.name + ": Action_PathToTargetSimple couldn't find Mobile component");
                return false;
            }
        }

        // A null or dead target stops the node before any path is requested.
        if (mobile.me.CurrentTarget == null || mobile.me.CurrentTarget.IsDead)
        {
            return false;
        }
        return true;
    }

    public bool Start(GameObject caller, ActionNodeArguments args)
    {
        if (CanStart(caller))
        {
            stoppingDist = Util.GetStopDistance(mobile, mobile.me.CurrentTarget);
            targetDestination = mobile.me.CurrentTarget.GetCenterPosition();
            isInRange = false;

            // Here the squared distance is scaled up by 1.1 instead: with stoppingDist 5, the unit
            // is in range within sqrt(25 / 1.1), which is about 4.77 units.
            if ((caller.transform.position - targetDestination).sqrMagnitude * 1.1f <= stoppingDist * stoppingDist)
            {
                isInRange = true;
                return true;
            }

            if (SetPathToDestination(targetDestination))
            {
                tryCount = 0;
                return true;
            }
        }

        return false;
    }

    public Status Update(GameObject caller, float deltaTime, ActionNodeArguments args)
    {
        if (isInRange)
        {
            mobile.StopMoving();
            GridSpace.Instance.CancelPath(mobile);
            return Status.Success;
        }

        if (mobile.me.CurrentTarget == null || mobile.me.CurrentTarget.IsDead)
        {
            mobile.StopMoving();
            return Status.Failure;
        }

        if (!hasPath)
        {
            if (!mobile.HasPath())
            {
                return Status.Running;
            }
            else
            {
                hasPath = true;
                tryCount++;
                tryAgainAtDestination = mobile.TryAgainAtDestination;
            }
        }

        // check to see if we've reached our target
        if ((caller.transform.position - mobile.me.CurrentTarget.transform.position).sqrMagnitude * 1.1f <=
            stoppingDist * stoppingDist)
        {
            isInRange = true;
            mobile.StopMoving();
            return Status.Success;
        }
        
        if (mobile.HasDestination())
        {
            return Status.Running;
        }
        else
        {
            mobile.StopMoving();

            // A partial path repaths toward the destination saved at Start. Otherwise, stopping
            // anywhere counts as Success, even if the unit is out of range.
            if (tryAgainAtDestination)
            {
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
        // Clearing hasPath makes Update wait for the new path and count it as another try.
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
