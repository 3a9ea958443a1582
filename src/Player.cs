/*
 * Wraps one PlayerVO and reads and writes every saved field through it, so the lists it hands out
 * are the saved lists themselves. The constructor fills any null collections, then, once static
 * properties are loaded, works out the storage caps and the level. Resource setters limit gains to
 * those caps and raise change events. Cash is kept as one total plus a free and a paid share.
 * Rewards and purchases reach the base through GiveContractReward and AddItem, and AddItem
 * recomputes the caps after a building is added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The runtime player. Saved fields live in the wrapped PlayerVO, which PlayerSerializationHelper
/// loads and saves; the rest (alliance, caps, sync flags) is rebuilt each session.
/// </summary>
public class Player
{
	public enum Type
	{
		Human,
		NPC,
		FBFriend,
		Tutorial,
	}

	/// <summary>
	/// How many decorations a new base gets and how signs and wrecks spread around the roads.
	/// </summary>
	[Serializable]
	public class DecorationGeneration
	{
		public int decorationsMin;
		public int decorationsMax;
		public float signStep;
		public float wreckDistance;
	}

	/// <summary>
	/// The most session IDs kept; addPreviousAndPastSessionIDs drops the oldest beyond this.
	/// </summary>
	const int MAX_SESSION_IDS = 10;

	readonly PlayerVO data;

	public event Action OnScrapChanged;
	public event Action OnOilChanged;
	public event Action OnEnergyChanged;
	public event Action OnCashMoneyChanged;
	public event Action OnXPChanged;
	public event Action OnLevelUp;
	public event Action OnResourceCapacityChanged;
	public event Action OnEquipChanged;
	public event Action OnPlayerUpdated;

	public long allianceId;
	public ServerAllianceVO CachedAllianceInfo;
	public List<EquipmentStaticProperties> AllianceSpecCalculated;
	public AttackResultsCall.AttackResultData pendingAttackResultsData;
	public bool gotNewInvitesThisSync;
	public bool gotNewDailyBonusThisSync;
	public int dlbStreak;
	public int dlbCurrentDay;

	/// <summary>
	/// Set only by UpdateResourceCaps, so they stay zero until it runs; Capped treats a zero cap as
	/// no cap.
	/// </summary>
	public int maxScrap { get; private set; }
	public int maxOil { get; private set; }
	public int maxEnergy { get; private set; }
	public int maxStaging { get; private set; }
	/// <summary>
	/// Power in use at the last UpdateResourceCaps, so OnEnergyChanged is raised only when that
	/// figure changes.
	/// </summary>
	int lastEnergy;

	/// <summary>
	/// The power in use: the power cost of every item on the base.
	/// </summary>
	public int energy
	{
		get
		{
			// Recounted on every read. Unbuilt items count too, and items whose type is unknown
			// are skipped: a built 5 and an unbuilt 3 make 8.
			int used = 0;
			foreach (SerializedItemInstance item in data.itemInstances)
			{
				ItemStaticProperties props = PropsOf(item);
				if (props != null) used += props.Cost.energy;
			}
			return used;
		}
	}
	/// <summary>
	/// Can go below zero when the items on the base use more power than the built capacity gives.
	/// </summary>
	public int availableEnergy { get { return maxEnergy - energy; } }

	public Player(PlayerVO data)
	{
		this.data = data;
		// Filled here so the other members can use these collections without null checks.
		if (data.itemInstances == null) data.itemInstances = new List<SerializedItemInstance>();
		if (data.activeEquipment == null) data.activeEquipment = new List<string>();
		if (data.inactiveEquipmentIds == null) data.inactiveEquipmentIds = new List<string>();
		if (data.availableUnits == null) data.availableUnits = new Dictionary<string, SerializableInt>();
		if (data.previousSessionIds == null) data.previousSessionIds = new List<string>();
		if (data.offlineStartTimes == null) data.offlineStartTimes = new List<double>();
		if (data.serverSyncLocalTime == null) data.serverSyncLocalTime = new SortedDictionary<string, string>();
		if (data.recentAttacks == null) data.recentAttacks = new List<ServerAttackObject>();
		if (data.recentAllianceInvites == null) data.recentAllianceInvites = new List<ServerUserListItem>();
		if (data.npcIDToDestructionPercentAsWholeNumber == null) data.npcIDToDestructionPercentAsWholeNumber = new Dictionary<string, int>();
		if (data.m_terrainGeneration == null) data.m_terrainGeneration = new TileTerrain.GenerationParameters();
		LoadMissions();
		// Without static properties the caps stay zero (uncapped) and the saved level is kept as
		// it is.
		if (Model.dictionaryOfStaticProperties != null)
		{
			UpdateResourceCaps();
			data.level = ComputeLevel();
		}
	}

	#region load and save
	public static Player newPlayerFromJson(string json)
	{
		return new Player(PlayerSerializationHelper.playerVOFromJsonString(json));
	}

	public static Player loadFromPrefs(bool forceReset)
	{
		return new Player(PlayerSerializationHelper.loadFromPrefs(forceReset));
	}

	/// <summary>
	/// Saves the current player of the model.
	/// </summary>
	public static void saveToPrefs()
	{
		if (Model.model != null && Model.model.currentPlayer != null)
		{
			PlayerSerializationHelper.saveToPrefs(Model.model.currentPlayer.data);
		}
	}

	public string getJsonBlob()
	{
		return PlayerSerializationHelper.getJsonBlob(data);
	}
	#endregion

	#region identity and level
	public long playerID
	{
		get { return data.userID; }
		set
		{
			data.userID = value;
			// Of the identity setters, only this one raises OnPlayerUpdated.
			if (OnPlayerUpdated != null) OnPlayerUpdated();
		}
	}

	public Type playerType
	{
		// The saved value is an int, cast through int to the enum.
		get { return (Type)(int)data.playerType; }
		set { data.playerType = (int)value; }
	}

	public long timeCreated { get { return data.timeCreated; } set { data.timeCreated = value; } }
	public long numSessions { get { return data.numSessions; } set { data.numSessions = value; } }
	public bool hasCompletedTutorial { get { return data.hasCompletedTutorial; } set { data.hasCompletedTutorial = value; } }
	public int level { get { return data.level; } }

	public int xp
	{
		get { return data.xp; }
		set
		{
			data.xp = value;
			// OnXPChanged is raised before the level is recomputed, so its handlers still see the
			// old level.
			if (OnXPChanged != null) OnXPChanged();
			updatePlayerLevel();
		}
	}

	public TimeSpan timeSinceLevelledUp
	{
		get
		{
			// Both values are DateTime ticks. The level-up time is used, else the creation time;
			// with neither the result is zero.
			long since = data.timeLevelledUp > 0 ? data.timeLevelledUp : data.createDateTicks;
			return since > 0 ? DateTime.UtcNow - new DateTime(since, DateTimeKind.Utc) : TimeSpan.Zero;
		}
	}

	/// <summary>
	/// The level curve entry of the current level (the highest entry not above it).
	/// </summary>
	public Level levelObject
	{
		get
		{
			if (Model.levelCurve == null || Model.levelCurve.levels == null) return null;
			Level found = null;
			foreach (Level l in Model.levelCurve.levels)
			{
				// With curve levels 1, 5 and 10 and a player at level 7 this picks 5. When every
				// entry is above the level, the first entry in the array is used.
				if (l.levelNumber <= level && (found == null || l.levelNumber > found.levelNumber)) found = l;
			}
			return found ?? (Model.levelCurve.levels.Length > 0 ? Model.levelCurve.levels[0] : null);
		}
	}

	/// <summary>
	/// Recomputes the level and raises OnLevelUp when it went up; the level never drops in a session.
	/// </summary>
	public void updatePlayerLevel()
	{
		int oldLevel = data.level;
		int newLevel = ComputeLevel();
		// A lower result is ignored, so losing xp or a command center never drops the level.
		if (newLevel <= oldLevel) return;
		data.level = newLevel;
		data.timeLevelledUp = DateTime.UtcNow.Ticks;
		if (OnLevelUp != null) OnLevelUp();
	}

	/// <summary>
	/// The highest level reached by xp on the level curve or by the command center (one less while
	/// it is still being built).
	/// </summary>
	int ComputeLevel()
	{
		// Starts at 1. The xp gives the highest curve level whose xpRequired is met, and each
		// command center gives its own level, one less while unbuilt. Xp worth 5 and an unbuilt
		// level-4 center give max(5, 3) = 5.
		int newLevel = 1;
		if (Model.levelCurve != null && Model.levelCurve.levels != null)
		{
			foreach (Level l in Model.levelCurve.levels)
			{
				if (xp >= l.xpRequired && l.levelNumber > newLevel) newLevel = l.levelNumber;
			}
		}
		foreach (SerializedItemInstance item in data.itemInstances)
		{
			ItemStaticProperties props = PropsOf(item);
			if (props == null || !Util.HasTag(props.itemTags, ItemTags.CommandCenter)) continue;
			newLevel = Math.Max(newLevel, item.hasBeenBuilt ? props.itemId.level : props.itemId.level - 1);
		}
		return newLevel;
	}
	#endregion

	#region resources
	public long scrap
	{
		get { return data.scrap; }
		set
		{
			// With a cap of 1000, going from 800 to 1200 stores 1000; see Capped for amounts
			// already above the cap.
			data.scrap = Capped(data.scrap, value, maxScrap);
			if (OnScrapChanged != null) OnScrapChanged();
		}
	}

	public long oil
	{
		get { return data.oil; }
		set
		{
			data.oil = Capped(data.oil, value, maxOil);
			if (OnOilChanged != null) OnOilChanged();
		}
	}

	/// <summary>
	/// A gain stops at the cap (when there is one); an amount already above it is kept.
	/// </summary>
	static long Capped(long current, long value, int cap)
	{
		// Decreases pass unchanged. Gains stop at the cap, or at the current amount when it is
		// already higher: from 1500 with cap 1000, setting 1600 keeps 1500.
		if (cap <= 0 || value <= current) return value;
		return Math.Min(value, Math.Max(current, cap));
	}

	/// <summary>
	/// Spending takes free cash first; a gain set here counts as free cash.
	/// </summary>
	public long cashMoney
	{
		get { return data.cashMoney; }
		set
		{
			// Setting the same amount raises no event. Cash goes through AddCashMoney or
			// SpendCashMoney, not through Capped, so it has no cap.
			long delta = value - data.cashMoney;
			if (delta > 0) AddCashMoney(delta, false);
			else if (delta < 0) SpendCashMoney(-delta);
		}
	}

	public long cashMoneyFree { get { return data.cashMoneyFree; } }
	public long cashMoneyPaid { get { return data.cashMoneyPaid; } }

	void AddCashMoney(long amount, bool paid)
	{
		data.cashMoney = data.cashMoney + amount;
		if (paid)
		{
			data.cashMoneyPaid = data.cashMoneyPaid + amount;
			data.lifetimePaid = data.lifetimePaid + amount;
		}
		else
		{
			data.cashMoneyFree = data.cashMoneyFree + amount;
			data.lifetimeFree = data.lifetimeFree + amount;
		}
		if (OnCashMoneyChanged != null) OnCashMoneyChanged();
	}

	void SpendCashMoney(long amount)
	{
		// Free cash is used first, treated as zero if it is negative. The rest comes from paid
		// cash, which stops at zero. From free 30 and paid 50, spending 40 leaves free 0, paid 40,
		// and the total drops by 40.
		long fromFree = Math.Min(Math.Max((long)data.cashMoneyFree, 0), amount);
		data.cashMoneyFree = data.cashMoneyFree - fromFree;
		data.cashMoneyPaid = Math.Max(data.cashMoneyPaid - (amount - fromFree), 0);
		data.cashMoney = data.cashMoney - amount;
		data.lifetimeSpent = data.lifetimeSpent + amount;
		if (OnCashMoneyChanged != null) OnCashMoneyChanged();
	}

	public long purchaseCount { get { return data.purchaseCount; } }

	public void IncrementPurchaseCount()
	{
		data.purchaseCount = data.purchaseCount + 1;
	}

	/// <summary>
	/// Storage, power and staging caps come from the built items' generator capacities.
	/// </summary>
	public void UpdateResourceCaps()
	{
		// Only built items add capacity, while energy counts every item, so an unfinished building
		// uses power before it adds any.
		int newScrap = 0, newOil = 0, newEnergy = 0, newStaging = 0;
		foreach (SerializedItemInstance item in data.itemInstances)
		{
			ItemStaticProperties props = PropsOf(item);
			if (props == null || !item.hasBeenBuilt) continue;
			newScrap += props.Generator.scrapCapacity;
			newOil += props.Generator.oilCapacity;
			newEnergy += props.Generator.energyCapacity;
			newStaging += props.Generator.stagingCapactiy;
		}
		maxScrap = newScrap;
		maxOil = newOil;
		maxEnergy = newEnergy;
		maxStaging = newStaging;
		// OnResourceCapacityChanged is raised on every call; OnEnergyChanged only when the power
		// in use differs from the last call.
		int used = energy;
		bool energyChanged = used != lastEnergy;
		lastEnergy = used;
		if (energyChanged && OnEnergyChanged != null) OnEnergyChanged();
		if (OnResourceCapacityChanged != null) OnResourceCapacityChanged();
	}
	#endregion

	#region items
	public List<SerializedItemInstance> itemInstances { get { return data.itemInstances; } }
	public List<string> activeEquipment { get { return data.activeEquipment; } }
	public List<string> inactiveEquipment { get { return data.inactiveEquipmentIds; } }
	public Dictionary<string, SerializableInt> availableUnits { get { return data.availableUnits; } }
	public TileTerrain.GenerationParameters terrainParameters { get { return data.m_terrainGeneration; } }

	static ItemStaticProperties PropsOf(SerializedItemInstance item)
	{
		ItemStaticProperties props;
		// Returns null for a null item, a missing type ID, an unloaded dictionary or an unknown
		// ID, and callers skip such items.
		if (item == null || item.itemTypeIDString == null || Model.dictionaryOfStaticProperties == null) return null;
		return Model.dictionaryOfStaticProperties.TryGetValue(item.itemTypeIDString, out props) ? props : null;
	}

	/// <summary>
	/// Hands out a contract's resources, xp and items count times, and returns the items given.
	/// Cash counts as paid when it was bought with real money.
	/// </summary>
	public List<ItemStaticProperties> GiveContractReward(ItemStaticProperties props, ContractStaticProperties reward, int count, bool paid = false)
	{
		List<ItemStaticProperties> given = new List<ItemStaticProperties>();
		// A null reward or a count of zero or less gives nothing and returns an empty list.
		if (reward == null || count <= 0) return given;

		int scrapGain = reward.scrap, oilGain = reward.oil;
		// For a currency item, positive scrap and oil amounts are turned into amounts based on the
		// item's cash price before being multiplied by count.
		if (props != null && Util.HasTag(props.itemTags, ItemTags.Currency))
		{
			// a refill's scrap or oil is a bonus percent on what its price buys
			if (scrapGain > 0) scrapGain = CurrencyTuningValues.CashMoneyToScrap(props.Cost.cashMoney, scrapGain);
			if (oilGain > 0) oilGain = CurrencyTuningValues.CashMoneyToOil(props.Cost.cashMoney, oilGain);
		}
		// Through the properties, so scrap and oil are capped, and the xp setter may raise
		// OnLevelUp.
		if (scrapGain != 0) scrap += scrapGain * count;
		if (oilGain != 0) oil += oilGain * count;
		// Only positive cash is given, and it is added uncapped as free or paid according to paid.
		if (reward.cashMoney > 0) AddCashMoney(reward.cashMoney * count, paid);
		if (reward.xp != 0) xp += reward.xp * count;

		// Items are gathered count times. Resources above were multiplied by count once instead.
		for (int i = 0; i < count; i++)
		{
			if (reward.involvedInContract != null)
			{
				foreach (ItemStaticProperties item in reward.involvedInContract)
				{
					if (item != null) given.Add(item);
				}
			}
			if (reward.randomItemsOfGivenRarity != null)
			{
				foreach (ItemRarity rarity in reward.randomItemsOfGivenRarity)
				{
					// Draws from all equipment of the given rarity on each pass, so duplicates are
					// possible; a null draw is skipped.
					ItemStaticProperties item = Util.RandomObject(Model.listOfStaticProperties.FindAll(p => p.itemId.rarity == rarity && Util.HasTag(p.itemTags, ItemTags.Equipment)));
					if (item != null) given.Add(item);
				}
			}
			if (reward.lootTable != null && reward.lootTable.items != null && reward.lootTable.items.Count > 0)
			{
				for (int j = 0; j < reward.lootTable.numberOfItemsToReward; j++)
				{
					// The roll is 0 to 99, so a probability of 25 keeps 25 rolls in 100, 100 keeps
					// every roll and 0 none.
					if (UnityEngine.Random.Range(0, 100) >= reward.itemDropProbability) continue;
					ItemStaticProperties item = reward.lootTable.GetItem();
					if (item != null) given.Add(item);
				}
			}
		}
		// Items are added only after all the draws. A currency item among them pays its own reward
		// through AddItem, calling this method again with count 1.
		foreach (ItemStaticProperties item in given)
		{
			AddItem(item);
		}
		return given;
	}

	/// <summary>
	/// Equipment goes to the unequipped list, units to the available units, currency items pay out
	/// their reward, anything else joins the base as a built item.
	/// </summary>
	public void AddItem(ItemStaticProperties item)
	{
		// Equipment is checked first, so an equipment item that also carries the Unit tag goes to
		// the unequipped list.
		if (item.Equipment != null && item.Equipment.isEquipment)
		{
			inactiveEquipment.Add(item.itemId.DefinitionID);
			if (OnEquipChanged != null) OnEquipChanged();
		}
		else if (Util.HasTag(item.itemTags, ItemTags.Unit))
		{
			AddAvailableUnits(item, 1);
		}
		else if (Util.HasTag(item.itemTags, ItemTags.Currency))
		{
			GiveContractReward(item, item.Reward, 1);
		}
		else
		{
			// A new base item sits at grid index (-1, -1), already built, and the caps are
			// recomputed to include its capacity.
			data.itemInstances.Add(new SerializedItemInstance
			{
				itemTypeIDString = item.itemId.DefinitionID,
				gridIndex = new GridIndex(-1, -1),
				hasBeenBuilt = true
			});
			UpdateResourceCaps();
		}
	}

	public void AddAvailableUnits(ItemStaticProperties unit, int count)
	{
		// A negative count removes units, and the stored count never goes below zero.
		availableUnits[unit.itemId.DefinitionID] = Math.Max(GetAvailableUnitCount(unit) + count, 0);
	}

	public int GetAvailableUnitCount(ItemStaticProperties unit)
	{
		SerializableInt count;
		return availableUnits.TryGetValue(unit.itemId.DefinitionID, out count) ? (int)count : 0;
	}

	/// <summary>
	/// Counts the item on the base, in both equipment lists and among the available units.
	/// </summary>
	public int GetCountOfItemPlayerOwns(ItemStaticProperties props)
	{
		// Each entry of the same definition ID adds one, in every list, plus the available unit
		// count.
		string id = props.itemId.DefinitionID;
		int count = GetAvailableUnitCount(props);
		foreach (SerializedItemInstance item in data.itemInstances)
		{
			if (item.itemTypeIDString == id) count++;
		}
		count += activeEquipment.FindAll(e => e == id).Count;
		count += inactiveEquipment.FindAll(e => e == id).Count;
		return count;
	}

	/// <summary>
	/// Moves the equipment to the active list when the level leaves a base equipment slot free.
	/// </summary>
	public bool EquipEquipment(ItemStaticProperties props)
	{
		Level current = levelObject;
		// Fails when there is no level entry or the active base equipment already fills the
		// level's maxEquipment.
		if (current == null || Util.baseEquipmentFromPropList(activeEquipment).Count >= current.maxEquipment) return false;
		string id = props.itemId.DefinitionID;
		// Removes one matching inactive entry if there is one, and adds to the active list either
		// way.
		inactiveEquipment.Remove(id);
		activeEquipment.Add(id);
		if (OnEquipChanged != null) OnEquipChanged();
		return true;
	}

	/// <summary>
	/// Leaves only base equipment: gear and the extra gear slot are taken out of the list.
	/// </summary>
	public static void RemoveGearOrExtraSlotPropertyFromItemList(List<ItemStaticProperties> items)
	{
		if (items == null) return;
		// Null entries are removed as well.
		items.RemoveAll(p => p == null || (p.Equipment != null && p.Equipment.isGear) || p.itemId.DefinitionID == HardcodedGUIDs.EXTRA_GEAR_SLOT_GUID);
	}
	#endregion

	#region alliance and social
	public string allianceSpecialty { get { return data.allianceSpecialty; } set { data.allianceSpecialty = value; } }
	public bool allianceSpecialtyEnabled { get { return data.allianceSpecialtyEnabled; } set { data.allianceSpecialtyEnabled = value; } }
	public List<ServerUserListItem> recentAllianceInvites { get { return data.recentAllianceInvites; } }
	public bool userHasLoggedIntoFBEver { get { return data.userHasLoggedIntoFBEver; } set { data.userHasLoggedIntoFBEver = value; } }
	public bool hasEverTriedToLogIntoMobage { get { return data.hasEverTriedToLogIntoMobage; } set { data.hasEverTriedToLogIntoMobage = value; } }
	public bool enableTaunts { get { return data.enableTaunts; } set { data.enableTaunts = value; } }
	public long wins { get { return data.wins; } set { data.wins = value; } }
	public long losses { get { return data.losses; } set { data.losses = value; } }
	public List<ServerAttackObject> AttackHistory { get { return data.recentAttacks; } }

	public bool IsInAlliance()
	{
		return allianceId > 0;
	}

	/// <summary>
	/// A newer invite from the same alliance replaces the older one.
	/// </summary>
	public void AddAllianceInvite(ServerUserListItem invite)
	{
		if (invite == null) return;
		// Invites are matched by alliance ID, so at most one per alliance is kept.
		recentAllianceInvites.RemoveAll(i => i.allianceId == (long)invite.allianceId);
		recentAllianceInvites.Add(invite);
	}

	public void AddAttacks(List<ServerAttackObject> attacks)
	{
		if (attacks == null) return;
		foreach (ServerAttackObject attack in attacks)
		{
			// An attack already listed with the same attacker and timestamp is skipped, so
			// repeated syncs add nothing twice.
			if (attack != null && !AttackHistory.Exists(a => a.attacker == (long)attack.attacker && a.timestamp == (long)attack.timestamp))
			{
				AttackHistory.Add(attack);
			}
		}
	}

	public int getPercentCompleteOfNPC(int npcID)
	{
		int percent;
		// Keys are the NPC ID as a string, and an NPC never attacked reads as 0.
		return data.npcIDToDestructionPercentAsWholeNumber.TryGetValue(npcID.ToString(), out percent) ? percent : 0;
	}

	/// <summary>
	/// Keeps the best share of the NPC's base destroyed so far.
	/// </summary>
	public void setPercentCompleteOfNPC(int npcID, int percent)
	{
		// A lower percent never replaces a higher one: 60 then 40 keeps 60.
		data.npcIDToDestructionPercentAsWholeNumber[npcID.ToString()] = Math.Max(percent, getPercentCompleteOfNPC(npcID));
	}
	#endregion

	#region sessions and sync
	public List<string> previousSessionIds { get { return data.previousSessionIds; } }
	public List<string> mostRecentCRCs { get { return data.mostRecentCRCs; } set { data.mostRecentCRCs = value; } }
	public SortedDictionary<string, string> serverSyncLocalTime { get { return data.serverSyncLocalTime; } }
	public List<double> offlineStartTimes { get { return data.offlineStartTimes; } }

	/// <summary>
	/// Puts the current session first and the session that saved the data second.
	/// </summary>
	public void addPreviousAndPastSessionIDs(string currentSessionId, string sessionIdThatSaved)
	{
		// The saved ID goes in at the front first and the current ID after it, ending first. From
		// [A, B], saved B and current C give [C, B, A]. Empty IDs are skipped.
		foreach (string id in new[] { sessionIdThatSaved, currentSessionId })
		{
			if (string.IsNullOrEmpty(id)) continue;
			previousSessionIds.Remove(id);
			previousSessionIds.Insert(0, id);
		}
		while (previousSessionIds.Count > MAX_SESSION_IDS)
		{
			previousSessionIds.RemoveAt(previousSessionIds.Count - 1);
		}
	}
	#endregion

	#region daily bonus and missions
	public string dailyLoginBonus { get { return data.dlb; } set { data.dlb = value; } }

	public void LoadMissions()
	{
		if (data.missions == null) data.missions = new Dictionary<string, string>();
	}

	public bool HasMissionKey(string key)
	{
		// data.missions is never null here because the constructor calls LoadMissions.
		return data.missions.ContainsKey(key);
	}

	public string GetMissionValue(string key)
	{
		string value;
		return data.missions.TryGetValue(key, out value) ? value : null;
	}

	public void SetMissionValue(string key, string value)
	{
		data.missions[key] = value;
	}

	public void RemoveMissionKey(string key)
	{
		data.missions.Remove(key);
	}
	#endregion

	#region settings
	public float musicVolume { get { return data.musicVolume; } set { data.musicVolume = value; } }
	public float sfxVolume { get { return data.sfxVolume; } set { data.sfxVolume = value; } }
	public float uiVolume { get { return data.uiVolume; } set { data.uiVolume = value; } }
	#endregion
}
