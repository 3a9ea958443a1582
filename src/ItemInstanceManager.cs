using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes items in the world: a GameObject with an ItemInstance and the modules its static properties
/// switch on, tied to a saved state, given its army and a replay ID, and started.
/// </summary>
public class ItemInstanceManager
{
	public static readonly ItemInstanceManager Instance = new ItemInstanceManager();

	/// <summary>
	/// The next free replay ID; it stays above every ID loaded, so no two items of a battle share one.
	/// </summary>
	private int nextReplayID = 0;

	/// <summary>
	/// A new item, with a fresh saved state that the caller may add to the player's items.
	/// </summary>
	public ItemInstance CreateInstanceFromStaticProperties(ItemStaticProperties props, List<EquipmentStaticProperties> equipment, ArmyName army, bool inReplay = false)
	{
		if (props == null)
		{
			Error.Log("Tried to create an item without static properties");
			return null;
		}
		SerializedItemInstance serialized = new SerializedItemInstance();
		serialized.itemTypeIDString = props.itemId.DefinitionID;
		return Create(props, equipment, serialized, null, army, inReplay);
	}

	/// <summary>
	/// An item loaded from its saved state, which it keeps and updates. Items made in the replay state
	/// are replayed; a replay's map is built before that state, so it passes inReplay.
	/// </summary>
	public ItemInstance CreateInstanceFromSerializedItem(SerializedItemInstance serialized, List<EquipmentStaticProperties> equipment, ArmyName army, bool inReplay = false)
	{
		ItemStaticProperties props;
		if (serialized == null || serialized.itemTypeIDString == null || !Model.dictionaryOfStaticProperties.TryGetValue(serialized.itemTypeIDString, out props))
		{
			Error.Log("Tried to create an unknown item: " + (serialized == null ? "null" : serialized.itemTypeIDString));
			return null;
		}
		return Create(props, equipment, serialized, serialized, army, inReplay || State.stateIsActiveAsLeafOrBranch(ReplayState.instance));
	}

	private ItemInstance Create(ItemStaticProperties props, List<EquipmentStaticProperties> equipment, SerializedItemInstance serialized, SerializedItemInstance from, ArmyName army, bool inReplay)
	{
		GameObject go = new GameObject(props.name);
		go.layer = LayerMask.NameToLayer(props.isMobile ? "Units" : "Buildings");
		ItemInstance instance = go.AddComponent<ItemInstance>();

		if (!inReplay)
		{
			if (serialized.itemReplayID == -1)
			{
				serialized.itemReplayID = nextReplayID;
			}
			nextReplayID = Mathf.Max(nextReplayID, serialized.itemReplayID + 1);
		}
		instance.Setup(props, equipment, serialized, from, inReplay);

		// Battle modules start now, in this order: art and effects before what places, shows or
		// drives the item, and the behaviour tree last. Home modules start in InitHomeModules.
		List<ItemInstanceComponent> modules = new List<ItemInstanceComponent>();
		modules.Add(go.AddComponent<Effects>());
		modules.Add(go.AddComponent<MapDisplayable>());
		if (props.isPlaceable)
		{
			MeshRenderer footprint = go.AddComponent<MeshRenderer>();
			footprint.enabled = false;
			go.AddComponent<MeshFilter>();
			modules.Add(go.AddComponent<Placeable>());
		}
		if (props.Mortal.IsMortal)
		{
			modules.Add(go.AddComponent<Mortal>());
		}
		if (props.Attacker.IsAttacker)
		{
			modules.Add(go.AddComponent<Attacker>());
		}
		if (props.isMobile)
		{
			go.AddComponent<NavMeshAgent>();
			go.AddComponent<GridAgent>();
			modules.Add(go.AddComponent<Mobile>());
		}
		if (props.Autonomous.IsAutonomous)
		{
			modules.Add(go.AddComponent<Autonomous>());
		}
		List<ItemInstanceComponent> homeModules = new List<ItemInstanceComponent>();
		if (props.Buildable.IsBuildable)
		{
			homeModules.Add(go.AddComponent<Buildable>());
		}
		if (props.Generator.isGenerator)
		{
			homeModules.Add(go.AddComponent<Generator>());
		}
		if (props.Inspectable.isInspectable)
		{
			homeModules.Add(go.AddComponent<Inspectable>());
		}
		foreach (ItemInstanceComponent module in modules)
		{
			module.me = instance;
		}
		foreach (ItemInstanceComponent module in homeModules)
		{
			module.me = instance;
		}
		instance.CacheComponents();
		if (army != ArmyName.None)
		{
			instance.Army = army == ArmyName.Invaders ? Combat.Invaders : Combat.Defenders;
		}
		else if (Util.HasTag(props.itemTags, ItemTags.BaseExpansion))
		{
			instance.Army = Combat.BaseExpansions;
		}

		foreach (ItemInstanceComponent module in modules)
		{
			module.Init(from);
		}
		return instance;
	}
}
