/*
 * Acts as a weapon whose attack spawns a defender unit near its owner instead of striking the
 * target. The number of live spawned units is capped by the owner's AttacksBetweenReloads. In live
 * play, each spawn creates the unit, tracks it until it dies, picks a free spot on a ring around
 * the owner and records a replay event with the unit's ID and position. In replay, Attack spawns
 * nothing, and SpawnUnit_Replay recreates the unit from that recorded event instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnerWeapon : Weapon
{
    public ItemStaticProperties unitToSpawn;
    private List<ItemInstance> spawnedItems = new List<ItemInstance>();

    /// <summary>
    /// Evaluates to 0 until ConfigureWeapon sets owner, so CanAttack returns false before then.
    /// </summary>
    int maxSpawn { get { if (owner != null) return owner.EquippedProperties.AttacksBetweenReloads; else return 0; } }

    public override bool TargetOnly { get { return true; } }

    public override void ConfigureWeapon(ItemInstance itemInstance)
    {
        base.ConfigureWeapon(itemInstance);
    }

    public override void Attack(ItemInstance target, float timeToImpact, Attacker.AttackStruct attackTracker, bool inReplay = false)
    {
        if (target != null && unitToSpawn != null)
        {
            SpawnUnitCoroutine(target, timeToImpact, attackTracker, inReplay);
        }
    }

    public override bool CanAttack(ItemInstance target)
    {
        // With a cap of 3 and two units alive, this returns true. A third spawn makes it false
        // until one of them dies.
        return spawnedItems.Count < maxSpawn;
    }

    public void SpawnUnit_Replay(int newUnitReplayID, double x, double y, double z)
    {
        Debug.Log("SpawnerWeapon.SpawnUnit_Replay() - newUnitReplayID:" + newUnitReplayID);
        // This passes true as the last argument, where the live spawn path passes false.
        ItemInstance newItemInstance = ItemInstanceManager.Instance.CreateInstanceFromStaticProperties(unitToSpawn, null, ArmyName.Defenders, true);

        newItemInstance.itemReplayID = newUnitReplayID;
        // Registering the recorded ID lets later replay events addressed to this unit find it.
        ReplayPlayer.instance.AddItemToReplayIDCache(newItemInstance);

        // The recorded doubles are narrowed back to float.
        Vector3 newPos = new Vector3((float)x, (float)y, (float)z);

        newItemInstance.transform.localPosition = newPos;
    }

    void SpawnUnitCoroutine(ItemInstance target, float timeToImpact, Attacker.AttackStruct attackTracker, bool inReplay = false)
    {
        //Do not create a new spawned unitinstance during replay, because it will come from the replay recordings.
        if (inReplay)
        {
            return;
        }

        ItemInstance itemInstance = ItemInstanceManager.Instance.CreateInstanceFromStaticProperties(unitToSpawn, null, ArmyName.Defenders, false);
        // Each death removes the unit from spawnedItems and frees a slot under the cap.
        itemInstance.OnDeath += OnItemKilled;
        spawnedItems.Add(itemInstance);

        Transform trans = itemInstance.transform;
        Vector3 spawnerCenter = owner.GetCenterPosition();
        Vector3 finalPos = spawnerCenter;

        // The search ring starts at 0.6 times the owner's larger grid dimension and shrinks by
        // 0.02 of it per try, down to 0.4. For example, with gridSize 5 the radius goes 3.0, 2.9,
        // 2.8 and so on.
        float gridSize = Mathf.Max(owner.placeable.gridWidth, owner.placeable.gridLength);
        float multiplier = 0.6f;
        do
        {
            float radiusFromCenter = gridSize * multiplier;
            float rads = Random.Range(0f, 360f);
            finalPos = spawnerCenter + new Vector3(Mathf.Cos(rads) * radiusFromCenter, 0f, Mathf.Sin(rads) * radiusFromCenter);
            Placeable col = GridSpace.Instance.GetGridObject(finalPos);
            //Test if the position is valid.
            if (col == null || col == owner.placeable)
            {
                // A point is accepted if its grid cell is empty or belongs to the owner itself.
                break;
            }
            multiplier -= 0.02f;
        } while (multiplier >= 0.4f);
        // If every try hit another object, the last candidate is used anyway.
        trans.localPosition = finalPos;
        Debug.Log("ReplayRecorder.RecordNewEvent() - newUnitReplayID:" + itemInstance.itemReplayID + " ownerReplayID:" + owner.itemReplayID);
        // The event holds the new unit's replay ID and position and is filed under the owner's ID,
        // so replay can rebuild it through SpawnUnit_Replay.
        ReplayRecorder.instance.RecordNewEvent(new Attacker_SpawnUnit_Callback(itemInstance.itemReplayID, finalPos.x, finalPos.y, finalPos.z), owner.itemReplayID);
    }

    private void OnItemKilled(ItemInstance itemInstance)
    {
        spawnedItems.Remove(itemInstance);
    }

    void OnDestroy()
    {
        spawnedItems.Clear();
    }
}
