/*
 * Base for all weapons. ConfigureWeapon binds the owner and collects point-of-attack transforms,
 * and it must run before currentPointOfAttack, NextPointOfAttack or CheckObstacleImpact are used.
 * Subclasses implement Attack and may override CanAttack, BeginAttack, EndAttack and TargetOnly.
 * NextPointOfAttack picks the next firing point according to pointOfAttackCycle.
 * CheckObstacleImpact samples grid tiles between two points and writes the first live occupied
 * tile it finds into the attack tracker.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class Weapon : MonoBehaviour
{
    protected ItemInstance owner;

    private static string POINT_OF_ATTACK_TRANSFORM_NAME = "PointOfAttack";
    protected List<Transform> pointOfAttackList;
    /// <summary>
    /// Starts at 0, and NextPointOfAttack keeps it within the list bounds.
    /// </summary>
    protected int pointOfAttackIndex;
    public PointOfAttackCycle pointOfAttackCycle;

    public enum PointOfAttackCycle
    {
        Sequential,
        Random,
        RandomNonRepeating,
    }

    protected Transform currentPointOfAttack
    {
        get
        {
            return pointOfAttackList[pointOfAttackIndex];
        }
    }

    protected bool canAttackOverWalls;

    public virtual bool TargetOnly //Indicates whether this weapon requires the enemy to -not- move to be used.
    {
        get
        {
            return false;
        }
    }

    public string attackAudioItemName;

    public virtual void ConfigureWeapon(ItemInstance itemInstance)
    {
        owner = itemInstance;

        // Searches the owner item's children named PointOfAttack. If none exist, the owner's own
        // transform is used, so the list is never empty after configuration.
        pointOfAttackList = Util.FindChildren(POINT_OF_ATTACK_TRANSFORM_NAME, itemInstance.transform);
        if (pointOfAttackList.Count <= 0)
        {
            pointOfAttackList.Add(itemInstance.transform);
        }
    }

    public virtual bool CanAttack(ItemInstance target)
    {
        return true;
    }

    public abstract void Attack(ItemInstance target, float timeToImpact, Attacker.AttackStruct attackTracker, bool inReplay = false);

    public virtual void BeginAttack(ItemInstance target)
    {
    }

    public virtual void EndAttack()
    {
    }

    protected void NextPointOfAttack()
    {
        switch (pointOfAttackCycle)
        {
            case PointOfAttackCycle.Sequential:
                {
                    pointOfAttackIndex++;
                    // Wraps around. With three points, the order is 0, 1, 2, 0.
                    if (pointOfAttackIndex >= pointOfAttackList.Count)
                    {
                        pointOfAttackIndex = 0;
                    }
                }
                break;

            case PointOfAttackCycle.Random:
                {
                    // With a single point, the index stays 0.
                    if (pointOfAttackList.Count > 1)
                    {
                        pointOfAttackIndex = Random.Range(0, pointOfAttackList.Count);

                    }
                }
                break;

            case PointOfAttackCycle.RandomNonRepeating:
                {
                    if (pointOfAttackList.Count > 1)
                    {
                        int lastPointOfAttack = pointOfAttackIndex;
                        // Draws again until the index differs from the last one. The Count > 1
                        // guard keeps this loop finite.
                        do
                        {
                            pointOfAttackIndex = Random.Range(0, pointOfAttackList.Count);
                        } while (pointOfAttackIndex == lastPointOfAttack);
                    }
                }
                break;
        }
    }

    protected bool CheckObstacleImpact(Vector3 startPos, Vector3 endPos, Attacker.AttackStruct attackTracker)
    {
        // The owner's attacker properties decide this, so the protected canAttackOverWalls field
        // plays no part in the check.
        if (owner.Properties.Attacker.CanAttackOverWalls)
        {
            return false;
        }

        Vector3 dirVector = endPos - startPos;

        // Samples at half-unit steps from startPos, taking 2 × sampleCount + 1 samples. A length
        // of 3.7 gives sampleCount 3 and 7 samples at offsets 0, 0.5, up to 3.0. Very short
        // segments still get 3 samples.
        int sampleCount = Mathf.Max(Mathf.FloorToInt(dirVector.magnitude), 1);
        GridTile lastChecked = null;
        for (int ii = 0; ii <= sampleCount * 2; ii++)
        {

            Vector3 samplePos = startPos + dirVector.normalized * ii * 0.5f;
            GridTile sampleTile;
            if (GridSpace.Instance.TryGetGridTile(samplePos, out sampleTile))
            {
                // Consecutive samples in the same tile are tested only once.
                if(sampleTile != lastChecked)
                {
                    // Ignore Empty tiles, dead units
                    if ((sampleTile != null && sampleTile.obj != null && !sampleTile.obj.me.IsDead) && !GridSpace.Instance.IsTileOnBuffer(sampleTile, 1))
                    {
                        // The reported hit is the sample point, which may lie up to half a unit
                        // past where the tile begins.
                        attackTracker.impactPos = samplePos;
                        attackTracker.impactTarget = sampleTile.obj;
                        return true;
                    }
                    lastChecked = sampleTile;
                }
            }
        }

        return false;
    }
}
