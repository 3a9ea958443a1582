/*
 * Flies a scouting unit in a straight line across the base, revealing hidden defender items as it
 * passes, and then removes it. Start places the unit on the far side of its spawn direction and
 * sets a destination mirrored through the origin. It also widens its sight and collects every
 * defender marked hideFromEnemies. Update shows each collected item once the unit comes within
 * sight distance in the ground plane. When the unit stops moving, it kills itself, turns off the
 * fog of war and succeeds, while Stop fades out the scan sound.
 */
using System.Collections.Generic;
using UnityEngine;
using BTree;

public class Action_Satellite : IAction
{
    private Mobile mobile;
    /// <summary>
    /// Holds the hidden items that have not been revealed yet; each one is removed from the list as
    /// it is shown.
    /// </summary>
    private List<ItemInstance> hiddenList = new List<ItemInstance>();
    private float sightDistance = 1;
	private AudioObject scanLoop;

    public bool CanStart(GameObject caller)
    {
        if (mobile == null)
        {
            mobile = caller.GetComponent<Mobile>();
            if (mobile == null)
            {
                Error.Log(caller.name + ": Action_Satellite couldn't find Mobile component");
                return false;
            }
        }
        return true;
    }

    public bool Start(GameObject caller, ActionNodeArguments args)
    {
        if (CanStart(caller))
        {
            Vector3 spawnPos = GridSpace.Instance.SpawnPos;

            //Put it far away from defenders so defence unit targeting won't aggro satellite
            Vector3 spawnPosNormalized = (spawnPos - Vector3.zero).normalized;
            float distanceFromBase = GridSpace.Instance.FogRadius * 3.0f;
            float distToSpawnPos = spawnPos.magnitude;
            // Start and end lie on opposite sides of the origin at the same distance: with
            // FogRadius 10 and the spawn point 12 from the origin, distanceFromBase is 30, so the
            // unit starts 18 out along the spawn direction and ends 18 out on the opposite side.
            Vector3 satSpawnPos = spawnPosNormalized * (distanceFromBase - distToSpawnPos);
            Vector3 satDestination = spawnPosNormalized * (-distanceFromBase + distToSpawnPos);

            caller.transform.position = satSpawnPos;

            if (mobile.SetDestination(satDestination))
            {
                // The reveal radius is set just past the fog radius: 10 becomes 11, and the same
                // value is used in Update's distance test.
                sightDistance = GridSpace.Instance.FogRadius * 1.1f;
                mobile.SetSightDistance(sightDistance);

                foreach (ItemInstance item in Combat.Defenders.Items)
                {
                    if (item.Properties.MapDisplayable.hideFromEnemies)
                    {
                        hiddenList.Add(item);
                    }
                }


				scanLoop = AudioController.Play("spy_scan_loop");
				CameraControl.Instance.LookAtPosition(Vector3.zero, 2f);

                return true;
            }
        }
        return false;
    }

    public Status Update(GameObject caller, float deltaTime, ActionNodeArguments args)
    {
        // check each hiddenList item
        int count = hiddenList.Count;
        // Looping backwards lets RemoveAt drop items without skipping the next entry.
        for (int i = count - 1; i >= 0; i--)
        {
            ItemInstance item = hiddenList[i];
            Vector3 targetPos = item.transform.position;
            // Both heights are zeroed so the test is a flat distance, whatever height the unit
            // flies at.
            targetPos.y = 0;
            Vector3 satPos = caller.transform.position;
            satPos.y = 0;
            if ((satPos - targetPos).sqrMagnitude < sightDistance * sightDistance)
            {
                // show it!
                item.display.Show(true);
                hiddenList.RemoveAt(i);
            }
        }

        // Reaching the mirrored destination ends the flight, so the unit is killed at the far
        // edge.
        if (mobile.IsDoneMoving())
        {
            Combat.Invaders.KillItem(mobile.me);
            GridSpace.Instance.ShowFogOfWar(false);
            return Status.Success;
        }
        return Status.Running;
    }

    public bool Stop(GameObject caller, ActionNodeArguments args)
    {
        // scanLoop is only set when Start succeeded, so the null check covers a Stop that comes
        // without a sound.
        if (scanLoop != null)
        {
            scanLoop.Stop(0.2f);
        }
        return true;
    }
}
