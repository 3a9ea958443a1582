using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared helpers: item tags and lists, purchase messages, item summaries, time formatting and
/// small scene-graph utilities.
/// </summary>
public static class Util
{
	#region tags and item lists
	/// <summary>
	/// True when the tags share any flag with tag.
	/// </summary>
	public static bool HasTag(this ItemTags tags, ItemTags tag)
	{
		return (tags & tag) != 0;
	}

	/// <summary>
	/// The single flags set in tags.
	/// </summary>
	public static List<ItemTags> GetTagsList(ItemTags tags)
	{
		List<ItemTags> list = new List<ItemTags>();
		foreach (ItemTags tag in Enum.GetValues(typeof(ItemTags)))
		{
			long bits = Convert.ToInt64(tag);
			if (bits != 0 && (bits & (bits - 1)) == 0 && (tags & tag) == tag && !list.Contains(tag)) list.Add(tag);
		}
		return list;
	}

	public static List<ItemStaticProperties> GetItemsWithTags(ItemTags tags)
	{
		return Model.PropertiesWithTags(tags);
	}

	public static List<string> StaticPropsToListOfIds(List<ItemStaticProperties> props)
	{
		return props.ConvertAll(p => p.itemId.DefinitionID);
	}

	public static List<ItemStaticProperties> ListOfIdsToStaticProperties(List<string> ids)
	{
		List<ItemStaticProperties> list = new List<ItemStaticProperties>();
		ItemStaticProperties props;
		foreach (string id in ids)
		{
			if (id != null && Model.dictionaryOfStaticProperties.TryGetValue(id, out props)) list.Add(props);
		}
		return list;
	}

	/// <summary>
	/// The base (building) equipment among the ids: no unit gear and no extra gear slot.
	/// </summary>
	public static List<ItemStaticProperties> baseEquipmentFromPropList(List<string> ids)
	{
		List<ItemStaticProperties> list = ListOfIdsToStaticProperties(ids);
		list.RemoveAll(p => p.Equipment == null || !p.Equipment.isEquipment);
		Player.RemoveGearOrExtraSlotPropertyFromItemList(list);
		return list;
	}

	/// <summary>
	/// The shop's items, kept to its supported tags when it asks for that, in its sort order.
	/// </summary>
	public static List<ItemStaticProperties> GetShopList(ShopPlacementConfiguration shop)
	{
		List<ItemStaticProperties> list = new List<ItemStaticProperties>();
		if (shop == null || shop.itemsToPlace == null) return list;
		foreach (ItemStaticProperties item in shop.itemsToPlace)
		{
			if (item != null && (!shop.onlyShowSupportedItems || HasTag(item.itemTags, shop.itemTagsSupported))) list.Add(item);
		}
		if (shop.wayToSortItems == ShopPlacementConfiguration.SortOrder.BY_ALPHA_ORDER)
		{
			list.Sort((a, b) => string.Compare(a.itemId.Name, b.itemId.Name, StringComparison.OrdinalIgnoreCase));
		}
		return list;
	}

	/// <summary>
	/// True when upgrade is reached by following original's upgrade chain.
	/// </summary>
	public static bool IsUpgradeOf(ItemStaticProperties upgrade, ItemStaticProperties original)
	{
		if (upgrade == null || original == null) return false;
		ItemStaticProperties next = original.upgradesTo;
		for (int i = 0; next != null && i < 100; i++, next = next.upgradesTo)
		{
			if (next == upgrade) return true;
		}
		return false;
	}

	/// <summary>
	/// The command center that upgrades to this one, or this one when it is the first.
	/// </summary>
	public static ItemStaticProperties GetPreviousCommandCenterVersion(ItemStaticProperties commandCenter)
	{
		ItemStaticProperties previous = Model.listOfStaticProperties.Find(p => p.upgradesTo == commandCenter && HasTag(p.itemTags, ItemTags.CommandCenter));
		return previous ?? commandCenter;
	}

	/// <summary>
	/// The first level whose curve entry allows more equipment than the slot index.
	/// </summary>
	public static int GetLevelWithEquipmentSlotEnabled(int slot)
	{
		int found = 0;
		foreach (Level level in Model.levelCurve.levels)
		{
			if (level.maxEquipment > slot && (found == 0 || level.levelNumber < found)) found = level.levelNumber;
		}
		return found;
	}
	#endregion

	#region purchases
	/// <summary>
	/// True when the status has any of the flags; a zero flag matches only a zero status.
	/// </summary>
	public static bool CheckPurchaseStatus(PurchaseStatus status, PurchaseStatus flags)
	{
		return flags == 0 ? status == 0 : (status & flags) != 0;
	}

	/// <summary>
	/// The message for the first unmet requirement, most important first.
	/// </summary>
	public static string GetMostImportantPurchaseRequirement(PurchaseStatus status, ItemStaticProperties item, ItemStaticProperties builtBy)
	{
		if (CheckPurchaseStatus(status, PurchaseStatus.MissingItem))
		{
			List<ItemStaticProperties> missing = PlayerItemHelper.GetMissingItems(item, builtBy);
			if (missing.Count > 0) return "Requires " + missing[0].itemId.Name;
			List<ItemStaticProperties> extra = PlayerItemHelper.GetIncompatibleItems(item);
			if (extra.Count > 0) return "Can't have it with " + extra[0].itemId.Name;
			return "You can't have more of these";
		}
		if (CheckPurchaseStatus(status, PurchaseStatus.Embargoed)) return "Not available yet";
		if (CheckPurchaseStatus(status, PurchaseStatus.NotEnoughLevel)) return "Requires level " + item.Prerequisites.levelRequirement;
		if (CheckPurchaseStatus(status, PurchaseStatus.NotEnoughEnergy)) return "Not enough power";
		if (CheckPurchaseStatus(status, PurchaseStatus.NotEnoughCashMoney)) return "Not enough Blood Money";
		if (CheckPurchaseStatus(status, PurchaseStatus.NotEnoughOil)) return "Not enough oil";
		if (CheckPurchaseStatus(status, PurchaseStatus.NotEnoughScrap)) return "Not enough scrap";
		return string.Empty;
	}

	/// <summary>
	/// Seconds left to train everything queued in the building.
	/// </summary>
	public static int GetRemainingUnitQueueTime(Inspectable building)
	{
		if (building == null || building.unitQueue == null || building.unitQueue.Count == 0) return 0;
		long ms = 0;
		bool first = true;
		foreach (string unitId in building.unitQueue)
		{
			ItemStaticProperties unit;
			if (first && building.currentUnitQueueContract != null)
			{
				ms += Math.Max(building.currentUnitQueueContract.millisecondsTotalToFinishContract - building.currentUnitQueueContract.millisecondsAcitve, 0);
			}
			else if (Model.dictionaryOfStaticProperties.TryGetValue(unitId, out unit))
			{
				ms += unit.Cost.secondsToComplete * 1000L;
			}
			first = false;
		}
		return (int)Math.Ceiling(ms / 1000.0);
	}

	/// <summary>
	/// Fills every generator on the base to its capacity.
	/// </summary>
	public static void RefillAllResourceGenerators()
	{
		foreach (Placeable placeable in GridSpace.Instance.GridObjects)
		{
			Generator generator = placeable.me.generator;
			if (generator == null || generator.generationContract == null) continue;
			ContractStaticProperties contract = placeable.me.EquippedProperties.GeneratorContract;
			int amount = contract.scrap > 0 ? contract.scrap : contract.oil;
			int capacity = contract.scrap > 0 ? placeable.me.Properties.Generator.scrapCapacity : placeable.me.Properties.Generator.oilCapacity;
			if (amount <= 0 || capacity <= 0) continue;
			// one last round tops the store up, so the store's events and effects run
			generator.generationContract.stored = Math.Max(capacity - amount, 0);
			generator.ForceGenerateResources();
		}
	}
	#endregion

	#region item summaries
	/// <summary>
	/// Damage per second over a full clip and reload.
	/// </summary>
	public static float GetAverageDPS(ItemStaticProperties props)
	{
		AttackerStaticProperties a = props.Attacker;
		return Dps(a.AttackDamage, a.AttackCooldown, a.ReloadTime, a.AttacksBetweenReloads);
	}

	static float Dps(float damage, float cooldown, float reloadTime, int clipSize)
	{
		float time = clipSize > 0 ? clipSize * cooldown + reloadTime : cooldown;
		int attacks = clipSize > 0 ? clipSize : 1;
		return time > 0 ? attacks * damage / time : damage;
	}

	public static List<string> GetSummaryList(ItemStaticProperties props)
	{
		AttackerStaticProperties a = props.Attacker;
		return Summary(props, props.Mortal.MaxHealth, props.Mobile.Speed, Dps(a.AttackDamage, a.AttackCooldown, a.ReloadTime, a.AttacksBetweenReloads), a.AttackRange, props.Generator.toGenerate);
	}

	public static List<string> GetEquippedSummaryList(ItemInstance instance)
	{
		var e = instance.EquippedProperties;
		return Summary(instance.Properties, e.MaxHealth, e.MovementSpeed, Dps(e.AttackDamage, e.AttackCooldown, e.ReloadTime, e.AttacksBetweenReloads), e.AttackRange, e.GeneratorContract);
	}

	/// <summary>
	/// The summary with the player's active equipment applied, read off a temporary instance.
	/// </summary>
	public static List<string> GetEquippedSummaryList(ItemStaticProperties props)
	{
		ItemInstance temp = ItemInstanceManager.Instance.CreateInstanceFromStaticProperties(props, EquipmentHelper.getActiveEquipment(), ArmyName.None);
		temp.IsTemporaryItem = true;
		List<string> list = GetEquippedSummaryList(temp);
		UnityEngine.Object.Destroy(temp.gameObject);
		return list;
	}

	static List<string> Summary(ItemStaticProperties props, float health, float speed, float dps, float range, ContractStaticProperties production)
	{
		List<string> list = new List<string>();
		if (props.Mortal.IsMortal) list.Add("Health: " + Mathf.RoundToInt(health));
		if (props.Mobile.Speed > 0f) list.Add("Speed: " + speed.ToString("0.#"));
		if (props.Attacker.IsAttacker)
		{
			list.Add("Damage: " + dps.ToString("0.#") + "/s");
			list.Add("Range: " + range.ToString("0.#"));
		}
		GeneratorStaticProperties g = props.Generator;
		if (g.isGenerator && production != null && production.secondsToComplete > 0)
		{
			if (production.scrap > 0) list.Add("Scrap: " + 3600 / production.secondsToComplete * production.scrap + "/hr");
			if (production.oil > 0) list.Add("Oil: " + 3600 / production.secondsToComplete * production.oil + "/hr");
		}
		if (g.scrapCapacity > 0) list.Add("Max Scrap: " + g.scrapCapacity);
		if (g.oilCapacity > 0) list.Add("Max Oil: " + g.oilCapacity);
		if (g.energyCapacity > 0) list.Add("Max Power: " + g.energyCapacity);
		if (g.stagingCapactiy > 0) list.Add("Troop Capacity: " + g.stagingCapactiy);
		return list;
	}

	/// <summary>
	/// An equipment's description followed by one line per stat it changes.
	/// </summary>
	public static void GetItemSummary(ItemStaticProperties props, out string description)
	{
		EquipmentStaticProperties e = props.Equipment;
		List<string> lines = new List<string>();
		string text = e != null && !string.IsNullOrEmpty(e.shortDescription) ? e.shortDescription : props.itemId.Description;
		if (!string.IsNullOrEmpty(text)) lines.Add(text);
		if (e != null)
		{
			AddStat(lines, "Health", e.baseHealthIncrease, e.percentHealthIncrease, 1);
			AddStat(lines, "Damage", e.baseAttackDamageIncrease, e.percentAttackDamageIncrease, 1);
			AddStat(lines, "Range", e.baseAttackRangeIncrease, e.percentAttackRangeIncrease, 1);
			AddStat(lines, "Attack Cooldown", e.baseAttackCooldownDecrease, e.percentAttackCooldownDecrease, -1);
			AddStat(lines, "Reload Time", e.baseAttackReloadTimeDecrease, e.percentAttackReloadTimeDecrease, -1);
			AddStat(lines, "Clip Size", e.baseAttacksBetweenReloadsIncrease, e.percentAttacksBetweenReloadsIncrease, 1);
			AddStat(lines, "Splash Radius", e.baseSplashRadiusIncrease, e.percentSplashRadiusIncrease, 1);
			AddStat(lines, "Weapon Speed", e.baseWeaponSpeedIncrease, e.percentWeaponSpeedIncrease, 1);
			AddStat(lines, "Movement Speed", e.baseMovementSpeedIncrease, e.percentMovementSpeedIncrease, 1);
			AddStat(lines, "Sight", e.baseSightRadiusIncrease, e.percentSightRadiusIncrease, 1);
			AddStat(lines, "Production", e.baseProductionAmountIncrease, e.percentProductionAmountIncrease, 1);
		}
		description = string.Join("\n", lines.ToArray());
	}

	static void AddStat(List<string> lines, string name, object baseValue, object percentValue, int sign)
	{
		float b = Convert.ToSingle(baseValue) * sign;
		float p = Convert.ToSingle(percentValue) * sign;
		if (b != 0f) lines.Add(name + ": " + (b > 0 ? "+" : "") + b.ToString("0.##"));
		if (p != 0f) lines.Add(name + ": " + (p > 0 ? "+" : "") + p.ToString("0.##") + "%");
	}
	#endregion

	#region server lists and time
	/// <summary>
	/// Drops empty entries, the player himself and repeats of the same user.
	/// </summary>
	public static void FilterPlayerList(ref List<ServerUserListItem> players)
	{
		long me = Model.modelIsAvailable && Model.model.currentPlayer != null ? Model.model.currentPlayer.playerID : 0;
		HashSet<long> seen = new HashSet<long>();
		players = players.FindAll(p => p != null && (long)p.userId != me && seen.Add(p.userId));
	}

	/// <summary>
	/// Drops empty entries and attacks by the player himself; with onePerAttacker only the latest
	/// attack of each attacker stays.
	/// </summary>
	public static void FilterAttackList(ref List<ServerAttackObject> attacks, bool onePerAttacker)
	{
		long me = Model.modelIsAvailable && Model.model.currentPlayer != null ? Model.model.currentPlayer.playerID : 0;
		List<ServerAttackObject> list = attacks.FindAll(a => a != null && a.attacker != null && (long)a.attacker != me);
		if (onePerAttacker)
		{
			list.Sort((x, y) => ((long)y.timestamp).CompareTo((long)x.timestamp));
			HashSet<long> seen = new HashSet<long>();
			list = list.FindAll(a => seen.Add(a.attacker));
		}
		attacks = list;
	}

	public static DateTime? ServerTimestampToDateTime(SerializableLong timestamp)
	{
		if (timestamp == null) return null;
		return UnixTimeHelper.ConvertFromUnixTimestamp(timestamp.Current);
	}

	/// <summary>
	/// "1d 2h", "3h 5m", "4m 10s" or "7s"; with roundToMinute the seconds are rounded up into minutes.
	/// </summary>
	public static string MsToHumanReadable(long ms, bool roundToMinute = false)
	{
		TimeSpan t = TimeSpan.FromMilliseconds(Math.Max(ms, 0));
		if (roundToMinute) t = TimeSpan.FromMinutes(Math.Ceiling(t.TotalMinutes));
		if (t.Days > 0) return t.Days + "d " + t.Hours + "h";
		if (t.Hours > 0) return t.Hours + "h " + t.Minutes + "m";
		if (roundToMinute) return t.Minutes + "m";
		if (t.Minutes > 0) return t.Minutes + "m " + t.Seconds + "s";
		return t.Seconds + "s";
	}
	#endregion

	#region random
	public static T RandomObject<T>(IList<T> list)
	{
		if (list == null || list.Count == 0) return default(T);
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	public static void Shuffle<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T swap = list[i];
			list[i] = list[j];
			list[j] = swap;
		}
	}

	public static Vector3 RandomPositionWithinCircle(Vector3 center, float radius)
	{
		Vector2 offset = UnityEngine.Random.insideUnitCircle * radius;
		return center + new Vector3(offset.x, 0f, offset.y);
	}
	#endregion

	#region scene
	/// <summary>
	/// The rotation that turns sprites to face the main camera.
	/// </summary>
	public static Quaternion billboardRotation
	{
		get { return Camera.main != null ? Camera.main.transform.rotation : Quaternion.identity; }
	}

	public static void Billboard(Transform transform)
	{
		transform.rotation = billboardRotation;
	}

	/// <summary>
	/// The first T on the object or one of its parents.
	/// </summary>
	public static T GetComponentInParent<T>(GameObject go, bool includeInactive = true) where T : Component
	{
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
		{
			T found = t.GetComponent<T>();
			if (found != null && (includeInactive || t.gameObject.activeInHierarchy)) return found;
		}
		return null;
	}

	/// <summary>
	/// Attaches child to parent at the parent's origin.
	/// </summary>
	public static void Parent(Transform child, Transform parent)
	{
		child.parent = parent;
		child.localPosition = Vector3.zero;
		child.localRotation = Quaternion.identity;
	}

	public static List<Transform> FindChildren(string name, Transform root)
	{
		List<Transform> found = new List<Transform>();
		for (int i = 0; i < root.childCount; i++)
		{
			Transform child = root.GetChild(i);
			if (child.name == name) found.Add(child);
			found.AddRange(FindChildren(name, child));
		}
		return found;
	}

	public static void SetLayerRecursively(GameObject go, int layer)
	{
		if (go == null) return;
		go.layer = layer;
		for (int i = 0; i < go.transform.childCount; i++)
		{
			SetLayerRecursively(go.transform.GetChild(i).gameObject, layer);
		}
	}

	/// <summary>
	/// Makes the display's art under parent, placed by the display's offset, rotation and scale.
	/// </summary>
	public static GameObject LoadArt(ItemDisplayProperties display, GameObject parent)
	{
		GameObject art = display != null ? display.GetArt() : null;
		if (art == null || parent == null) return art;
		art.transform.parent = parent.transform;
		art.transform.localPosition = display.offset;
		art.transform.localRotation = Quaternion.Euler(display.rotation);
		if (display.displayType == ItemDisplayProperties.DisplayType.ModelPrefab) art.transform.localScale = Vector3.one * display.Scale;
		SetLayerRecursively(art, parent.layer);
		return art;
	}

	/// <summary>
	/// True when a widget of the GUI lies under the screen position.
	/// </summary>
	public static bool IsClickOnGUI(Vector2 screenPos)
	{
		RaycastHit hit = new RaycastHit();
		return UICamera.Raycast(screenPos, ref hit);
	}

	/// <summary>
	/// How near a mobile comes to its target: its attack range (or its stopping distance when it
	/// does not attack) plus the target's size.
	/// </summary>
	public static float GetStopDistance(Mobile mobile, ItemInstance target)
	{
		float distance = mobile.me.attacker != null && mobile.me.Properties.Attacker.IsAttacker
			? mobile.me.EquippedProperties.AttackRange
			: mobile.me.Properties.Mobile.StoppingDistance;
		return target != null ? distance + target.GetBoundingRadius() : distance;
	}

	/// <summary>
	/// The compass heading from one point to another in degrees, 0 to 360 like eulerAngles.y.
	/// </summary>
	public static float GetYawAngle(Vector3 from, Vector3 to)
	{
		float yaw = Mathf.Atan2(to.x - from.x, to.z - from.z) * Mathf.Rad2Deg;
		return yaw < 0f ? yaw + 360f : yaw;
	}

	public static void CreateCircle(LineRenderer line, float radius, float width, Color color, Vector3 pos = default(Vector3))
	{
		const int segments = 64;
		line.SetVertexCount(segments + 1);
		line.SetWidth(width, width);
		line.SetColors(color, color);
		for (int i = 0; i <= segments; i++)
		{
			float angle = i * 2f * Mathf.PI / segments;
			line.SetPosition(i, pos + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius));
		}
	}
	#endregion
}
