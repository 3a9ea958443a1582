/*
 * Keeps the staging queue in two parallel forms. queuedUnits counts queued units per type, and
 * queuedTroops holds one spawned model per queued unit, placed around the spawn point.
 * AddUnitsOfType and RemoveUnitsOfType change both together, capped by what the player owns, and
 * UsedStagingSlots derives slot use from the counts. showQueuedTroops also decides visibility for
 * models spawned later; Init and DespawnAllQueuedTroops empty both collections.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The troops queued in staging for the next attack: counts per unit type, shown as idle models at the
/// spawn point until the attack starts.
/// </summary>
public class UnitDeployManager {
	public static UnitDeployManager instance = new UnitDeployManager();

	private readonly Dictionary<ItemStaticProperties, int> queuedUnits = new Dictionary<ItemStaticProperties, int>();
	private readonly List<ItemInstance> queuedTroops = new List<ItemInstance>();
	private bool showQueuedTroops = true;

	public Dictionary<ItemStaticProperties, int> QueuedUnits { get { return queuedUnits; } }

	public void Init() {
		DespawnAllQueuedTroops();
		showQueuedTroops = true;
	}

	/// <summary>
	/// How many of this unit the player owns, queued or not.
	/// </summary>
	public int CapacityUnitsOfType(ItemStaticProperties props) {
		// With no model loaded this gives 0, so nothing can be queued.
		return Model.modelIsAvailable ? Model.model.currentPlayer.GetAvailableUnitCount(props) : 0;
	}

	public int AvailableUnitsOfType(ItemStaticProperties props) {
		// Example: 5 owned and 3 queued leaves 2 that can still be added.
		return CapacityUnitsOfType(props) - NumUnitsOfType(props);
	}

	public int NumUnitsOfType(ItemStaticProperties props) {
		int count;
		// A null type or a type never queued counts as 0.
		return props != null && queuedUnits.TryGetValue(props, out count) ? count : 0;
	}

	/// <summary>
	/// Staging slots taken by all queued units.
	/// </summary>
	public int UsedStagingSlots() {
		int slots = 0;
		foreach (KeyValuePair<ItemStaticProperties, int> queued in queuedUnits) {
			// Example: 2 units costing 3 slots and 1 unit costing 5 slots give 2 × 3 + 1 × 5 = 11
			// slots.
			slots += queued.Value * queued.Key.Cost.stagingSlots;
		}
		return slots;
	}

	public void AddUnitsOfType(ItemStaticProperties props, int count) {
		// Asking for more than is available is clamped; asking for 4 with 2 available adds 2. The
		// count is raised even for a model that fails to spawn.
		count = Mathf.Min(count, AvailableUnitsOfType(props));
		if (count <= 0) {
			return;
		}
		queuedUnits[props] = NumUnitsOfType(props) + count;
		for (int i = 0; i < count; i++) {
			ItemInstance troop = ItemInstanceManager.Instance.CreateInstanceFromStaticProperties(props, null, ArmyName.None);
			if (troop != null) {
				troop.transform.position = RandomSpawnPosition();
				troop.gameObject.SetActive(showQueuedTroops);
				queuedTroops.Add(troop);
			}
		}
	}

	public void RemoveUnitsOfType(ItemStaticProperties props, int count) {
		count = Mathf.Min(count, NumUnitsOfType(props));
		if (count <= 0) {
			return;
		}
		queuedUnits[props] = NumUnitsOfType(props) - count;
		// The loop walks from the newest model down, drops null entries it passes, and destroys
		// matching models until count reaches 0; dropped nulls do not lower count.
		for (int i = queuedTroops.Count - 1; i >= 0 && count > 0; i--) {
			if (queuedTroops[i] == null || queuedTroops[i].Properties == props) {
				if (queuedTroops[i] != null) {
					Object.Destroy(queuedTroops[i].gameObject);
					count--;
				}
				queuedTroops.RemoveAt(i);
			}
		}
	}

	public void ShowQueuedTroops(bool show) {
		showQueuedTroops = show;
		foreach (ItemInstance troop in queuedTroops) {
			if (troop != null) {
				troop.gameObject.SetActive(show);
			}
		}
	}

	public void DespawnAllQueuedTroops() {
		foreach (ItemInstance troop in queuedTroops) {
			if (troop != null) {
				Object.Destroy(troop.gameObject);
			}
		}
		// Both collections are emptied after the models are destroyed, so counts and models start
		// over together.
		queuedTroops.Clear();
		queuedUnits.Clear();
	}

	public static Vector3 RandomSpawnPosition() {
		float radius = GridSpace.Instance.SpawnRadius;
		// The point is uniform within a square reaching SpawnRadius either way from SpawnPos on x
		// and z, with the height left unchanged.
		return GridSpace.Instance.SpawnPos + new Vector3(Random.Range(-radius, radius), 0f, Random.Range(-radius, radius));
	}
}
