/*
 * Loads a map from static parameters that callers set before entering the state. Setup resets the
 * grid, loads the terrain, creates an instance for each known item, generates perimeter walls and
 * configures fog of war. Home maps take their items, terrain and equipment from the current
 * player; Attack and Replay maps take them from the parameters. Cleanup destroys every grid object
 * and every item in the three armies, then resets the grid. The parameters stay set after setup
 * until they are reassigned or ClearRefs runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the map its parameters name (the player's home by default, or an attacked or replayed base) and
/// tears it down on cleanup.
/// </summary>
public class LoadMapState : StateBase {
	public static LoadMapState instance = new LoadMapState();

	/// <summary>
	/// Static, so callers fill these in before switching to this state and setup reads them once.
	/// </summary>
	public static class LoadMapStateParameters {
		public enum MapType { Home, Attack, Replay }

		public static MapType mapType = MapType.Home;
		public static List<SerializedItemInstance> itemInstances;
		public static TileTerrain.GenerationParameters terrainParameters;
		/// <summary>
		/// Equipment IDs, resolved into equipment during setup; a null list counts as empty.
		/// </summary>
		public static List<string> equipment;

		public static void SetAttackParameters(List<SerializedItemInstance> items, TileTerrain.GenerationParameters terrain, List<string> equipmentIds) {
			Set(MapType.Attack, items, terrain, equipmentIds);
		}

		public static void SetReplayParameters(List<SerializedItemInstance> items, TileTerrain.GenerationParameters terrain, List<string> equipmentIds) {
			Set(MapType.Replay, items, terrain, equipmentIds);
		}

		/// <summary>
		/// Going home clears every reference and sets the type back to Home.
		/// </summary>
		public static void SetGoHomeParameters() {
			ClearRefs();
		}

		public static void ClearRefs() {
			Set(MapType.Home, null, null, null);
		}

		/// <summary>
		/// All four fields are set together, so no field keeps a value from an earlier call.
		/// </summary>
		private static void Set(MapType type, List<SerializedItemInstance> items, TileTerrain.GenerationParameters terrain, List<string> equipmentIds) {
			mapType = type;
			itemInstances = items;
			terrainParameters = terrain;
			equipment = equipmentIds;
		}
	}

	/// <summary>
	/// What was built by the last setup: Home, Attack or Replay.
	/// </summary>
	public LoadMapStateParameters.MapType loadedMapType { get; private set; }

	protected override IState parent { get { return LoadGUIState.instance; } }

	public override void setup(Action<bool> onCompleted) {
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.LoadMapState);
		// mapType is copied here, so changing the parameters later does not change what
		// loadedMapType reports.
		loadedMapType = LoadMapStateParameters.mapType;
		bool home = loadedMapType == LoadMapStateParameters.MapType.Home;
		bool inReplay = loadedMapType == LoadMapStateParameters.MapType.Replay;
		Player player = Model.model.currentPlayer;
		List<SerializedItemInstance> items = home ? player.itemInstances : LoadMapStateParameters.itemInstances;
		TileTerrain.GenerationParameters terrain = home ? player.terrainParameters : LoadMapStateParameters.terrainParameters;
		// Home uses the player's active equipment; other maps resolve the stored IDs, treating a
		// null list as empty.
		List<EquipmentStaticProperties> equipment = home ? EquipmentHelper.getActiveEquipment(player) : EquipmentHelper.getEquipmentListFromEquipmentIdList(LoadMapStateParameters.equipment ?? new List<string>());

		// The grid is reset before terrain and items, so nothing from an earlier map remains.
		GridSpace.Instance.ResetGridSpace();
		TileTerrain.Instance.LoadTerrain(terrain);
		foreach (SerializedItemInstance item in items ?? new List<SerializedItemInstance>()) {
			ItemStaticProperties props;
			// Entries with an empty or unknown type ID are logged and skipped, so the rest of the
			// map still loads.
			if (string.IsNullOrEmpty(item.itemTypeIDString) || !Model.dictionaryOfStaticProperties.TryGetValue(item.itemTypeIDString, out props)) {
				Warning.Log("Skipping unknown map item " + item.itemTypeIDString);
				continue;
			}
			// Decorations, environmental items and base expansions join no army; everything else
			// is created as a defender.
			bool scenery = Util.HasTag(props.itemTags, ItemTags.Decoration) || Util.HasTag(props.itemTags, ItemTags.Environmental) || Util.HasTag(props.itemTags, ItemTags.BaseExpansion);
			ItemInstance instance = ItemInstanceManager.Instance.CreateInstanceFromSerializedItem(item, equipment, scenery ? ArmyName.None : ArmyName.Defenders, inReplay);
			// Home modules are initialized only on the player's own base.
			if (instance != null && home) {
				instance.InitHomeModules();
			}
		}
		PerimeterWalls.GenerateWalls(items ?? new List<SerializedItemInstance>(), equipment, inReplay);
		// Fog of war is shown only on Attack maps, then reset for every map type.
		GridSpace.Instance.ShowFogOfWar(loadedMapType == LoadMapStateParameters.MapType.Attack);
		GridSpace.Instance.ResetFogOfWar();
		if (home) {
			// Resource caps are recomputed only after the home buildings exist.
			player.UpdateResourceCaps();
		}
		FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.LoadMapState);
		Complete(onCompleted);
	}

	public override bool cleanup() {
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.UnloadMapState);
		// Loops over a copy, so removing items from the grid inside the loop does not alter the
		// collection being enumerated.
		foreach (Placeable placeable in new List<Placeable>(GridSpace.Instance.GridObjects)) {
			GridSpace.Instance.RemoveFromGrid(placeable);
			UnityEngine.Object.Destroy(placeable.gameObject);
		}
		// Items in the invader, defender and base-expansion armies are destroyed, skipping null
		// entries, and each army's list is then emptied.
		foreach (Army army in new Army[] { Combat.Invaders, Combat.Defenders, Combat.BaseExpansions }) {
			foreach (ItemInstance item in army.Items) {
				if (item != null) {
					UnityEngine.Object.Destroy(item.gameObject);
				}
			}
			army.Items.Clear();
		}
		GridSpace.Instance.HideClickTarget();
		GridSpace.Instance.ResetGridSpace();
		FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.UnloadMapState);
		return true;
	}
}
