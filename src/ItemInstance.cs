using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An item in the world. It holds the item's static and equipped properties, its saved state (the
/// SerializedItemInstance it was made from), its army and target, and its life: death, repair, and
/// the home-only modules (building, producing, training) that run on the player's own base.
/// </summary>
public class ItemInstance : MonoBehaviour
{
	public event Action<ItemInstance> OnDeath;
	public event Action<ItemInstance> OnRepaired;
	public event Action<ItemInstance> OnNeedsRepair;
	public event Action<ItemInstance> OnOverrideTarget;

	/// <summary>
	/// Replayed items only act out recorded events.
	/// </summary>
	public bool replayMode;

	/// <summary>
	/// Temporary items are never written back to the player's save.
	/// </summary>
	public bool IsTemporaryItem { get; set; }

	[NonSerialized] public Effects effects;
	[NonSerialized] public Placeable placeable;
	[NonSerialized] public Buildable buildable;
	[NonSerialized] public Generator generator;
	[NonSerialized] public Mortal mortal;
	[NonSerialized] public Attacker attacker;
	[NonSerialized] public MapDisplayable display;
	[NonSerialized] public NavMeshAgent navAgent;

	private ItemStaticProperties properties;
	private EquippedProperties equippedProperties;
	private List<EquipmentStaticProperties> equipment;
	private SerializedItemInstance serializedItem;
	private SerializedItemInstance loadedFrom;
	private Army army;
	private ItemInstance orderedTarget;
	private int replayID = -1;
	private bool isDead;
	private bool needsRepair;
	private bool homeModules;
	private RepairIcon repairIcon;
	private GameObject badge;

	public ItemStaticProperties Properties
	{
		get { return properties; }
		set
		{
			properties = value;
			equippedProperties = value != null ? new EquippedProperties(value, equipment) : null;
		}
	}

	public EquippedProperties EquippedProperties
	{
		get { return equippedProperties; }
	}

	public Army Army
	{
		get { return army; }
		set
		{
			if (army != null)
			{
				army.Items.Remove(this);
			}
			army = value;
			if (army != null && !army.Items.Contains(this))
			{
				army.Items.Add(this);
			}
		}
	}

	public Army EnemyArmy
	{
		get
		{
			if (army == Combat.Invaders) return Combat.Defenders;
			if (army == Combat.Defenders) return Combat.Invaders;
			return null;
		}
	}

	public ItemInstance CurrentTarget { get; set; }

	/// <summary>
	/// An override target is one given from outside the unit's own search (the player's pick, self
	/// defence); the behaviour tree is told so that it starts over on it. It is kept: a unit whose
	/// target is cleared (a wall met on the way, broken) goes back to it while it stands, and the
	/// tree is told again. A spot tapped on the ground is never alive: it is kept until the unit
	/// stands within its reach of it, as the walk to it measures.
	/// </summary>
	public void SetTarget(ItemInstance target, bool overrideTarget = false)
	{
		if (overrideTarget)
		{
			orderedTarget = target;
		}
		bool toOrdered = target == null && orderedTarget != null && (!orderedTarget.IsDead ||
			orderedTarget == GridSpace.Instance.ClickTarget && (transform.position - orderedTarget.GetCenterPosition()).sqrMagnitude >
			Mathf.Pow(Util.GetStopDistance(GetComponent<Mobile>(), orderedTarget), 2) * 0.9f);
		bool backToOrdered = toOrdered && CurrentTarget != orderedTarget;
		CurrentTarget = toOrdered ? orderedTarget : target;
		if ((overrideTarget || backToOrdered) && OnOverrideTarget != null)
		{
			OnOverrideTarget(CurrentTarget);
		}
	}

	public int itemReplayID
	{
		get { return replayID; }
		set
		{
			replayID = value;
			if (serializedItem != null)
			{
				serializedItem.itemReplayID = value;
			}
		}
	}

	/// <summary>
	/// Dying raises OnDeath once; the art turns to its destroyed state, and a building shows its
	/// destruction.
	/// </summary>
	public bool IsDead
	{
		get { return isDead; }
		set
		{
			if (isDead == value)
			{
				return;
			}
			isDead = value;
			if (!isDead)
			{
				return;
			}
			if (OnDeath != null)
			{
				OnDeath(this);
			}
			UpdateRepairIcon();
			if (properties != null && !properties.isMobile)
			{
				if (effects != null)
				{
					effects.PlayDestruction();
				}
				if (display != null)
				{
					StartCoroutine(ShowDestroyedAfter(properties.MapDisplayable.destroyedStateDelay));
				}
			}
		}
	}

	/// <summary>
	/// Dead to every search, without any of the consequences of dying.
	/// </summary>
	public void FakeDeath()
	{
		isDead = true;
	}

	/// <summary>
	/// A broken building: saved with the time it broke (so production and training stop there), shown
	/// destroyed, and on the home base marked with its repair cost.
	/// </summary>
	public bool NeedsRepair
	{
		get { return needsRepair; }
		set
		{
			if (needsRepair == value)
			{
				return;
			}
			needsRepair = value;
			if (serializedItem != null)
			{
				serializedItem.needsRepair = value;
				serializedItem.timeDisabled = value ? new SerializableLong((long)UnixTimeHelper.ConvertToUnixTimestamp(DateTime.UtcNow)) : null;
			}
			if (display != null)
			{
				if (value)
				{
					display.ShowDestroyed();
				}
				else
				{
					display.ShowFixed();
				}
			}
			if (value && OnNeedsRepair != null)
			{
				OnNeedsRepair(this);
			}
			if (!value && OnRepaired != null)
			{
				OnRepaired(this);
			}
			UpdateRepairIcon();
		}
	}

	void Awake()
	{
		CacheComponents();
	}

	public void CacheComponents()
	{
		effects = GetComponent<Effects>();
		placeable = GetComponent<Placeable>();
		buildable = GetComponent<Buildable>();
		generator = GetComponent<Generator>();
		mortal = GetComponent<Mortal>();
		attacker = GetComponent<Attacker>();
		display = GetComponent<MapDisplayable>();
		navAgent = GetComponent<NavMeshAgent>();
	}

	/// <summary>
	/// Ties the instance to its saved state before its modules start. from is the saved item it is
	/// loaded from, or null for a new one.
	/// </summary>
	public void Setup(ItemStaticProperties props, List<EquipmentStaticProperties> equipment, SerializedItemInstance serialized, SerializedItemInstance from, bool inReplay)
	{
		this.equipment = equipment;
		Properties = props;
		serializedItem = serialized;
		loadedFrom = from;
		replayMode = inReplay;
		replayID = serialized.itemReplayID;
		needsRepair = serialized.needsRepair;
	}

	public SerializedItemInstance getSerializedVersion()
	{
		return serializedItem;
	}

	/// <summary>
	/// Writes the item's state, and that of each started module, into its serialized version.
	/// </summary>
	public void updateSerializedVersion()
	{
		if (serializedItem == null)
		{
			return;
		}
		serializedItem.itemTypeIDString = properties.itemId.DefinitionID;
		serializedItem.needsRepair = needsRepair;
		serializedItem.itemReplayID = replayID;
		foreach (ItemInstanceComponent component in GetComponents<ItemInstanceComponent>())
		{
			if (component != null && component.IsBootstrapped)
			{
				component.UpdateSerializedVersion(serializedItem);
			}
		}
	}

	/// <summary>
	/// Starts the modules that only run on the player's own base (construction, production, unit
	/// training) and the repair marker. Elsewhere (attacks, replays) they stay idle so that another
	/// base's buildings never build, produce or train for the player.
	/// </summary>
	public void InitHomeModules()
	{
		homeModules = true;
		bool started = false;
		foreach (ItemInstanceComponent module in new ItemInstanceComponent[] { buildable, generator, GetComponent<Inspectable>() })
		{
			if (module != null && !module.IsBootstrapped)
			{
				module.Init(loadedFrom);
				started = true;
			}
		}
		if (started)
		{
			updateSerializedVersion();
		}
		UpdateRepairIcon();
	}

	public void ToggleBadge(bool show)
	{
		if (show && badge == null && GridSpace.Instance != null && GridSpace.Instance.badgeIconPrefab != null)
		{
			badge = (GameObject)Instantiate(GridSpace.Instance.badgeIconPrefab);
			badge.transform.parent = transform;
			badge.transform.localPosition = GetCenterOffset();
			badge.transform.rotation = Util.billboardRotation;
		}
		if (badge != null)
		{
			badge.SetActive(show);
		}
	}

	private void UpdateRepairIcon()
	{
		bool show = homeModules && needsRepair && !isDead;
		if (show && repairIcon == null && GridSpace.Instance != null && GridSpace.Instance.repairIconPrefab != null)
		{
			repairIcon = (RepairIcon)Instantiate(GridSpace.Instance.repairIconPrefab);
			repairIcon.item = this;
			repairIcon.AttachTo(transform);
		}
		else if (!show && repairIcon != null)
		{
			Destroy(repairIcon.gameObject);
			repairIcon = null;
		}
	}

	private IEnumerator ShowDestroyedAfter(float delay)
	{
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		if (display != null)
		{
			display.ShowDestroyed();
		}
	}

	/// <summary>
	/// From the item's origin to the middle of its footprint (zero for units).
	/// </summary>
	public Vector3 GetCenterOffset()
	{
		if (placeable == null || GridSpace.Instance == null)
		{
			return Vector3.zero;
		}
		float tileSize = GridSpace.Instance.TileSize;
		return new Vector3(placeable.gridWidth * tileSize * 0.5f, 0f, placeable.gridLength * tileSize * 0.5f);
	}

	public Vector3 GetCenterPosition()
	{
		return transform.position + GetCenterOffset();
	}

	/// <summary>
	/// The point attacks aim at: the centre raised by the item's target offset.
	/// </summary>
	public Vector3 GetHitboxCenter()
	{
		return GetCenterPosition() + properties.Mortal.targetOffset;
	}

	/// <summary>
	/// Half the footprint's longer side for buildings, the collision radius for units.
	/// </summary>
	public float GetBoundingRadius()
	{
		if (placeable != null && GridSpace.Instance != null)
		{
			return Mathf.Max(placeable.gridWidth, placeable.gridLength) * GridSpace.Instance.TileSize * 0.5f;
		}
		return properties != null && properties.isMobile ? properties.Mobile.CollisionRadius : 0f;
	}
}
