/*
 * Keeps the UI's badge state in static fields: per-item badges keyed by definition ID, per-tag
 * badges, and plain flags for new equipment, buildings, missions and achievements. Popups and
 * menus set badges with the Toggle methods and read them with the Is methods. IsItemBadgedDeep
 * also follows an item's upgrade and the tags its shop supports. The state lasts until
 * ClearAllBadges empties the two dictionaries.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class BadgeManager
{
	private static bool checkedForNewEquipment = false;
	private static bool _hasNewEquipment = false;
	private static Dictionary<string, bool> badgedItems = new Dictionary<string, bool>();
	private static Dictionary<ItemTags, bool> badgedItemTags = new Dictionary<ItemTags, bool>();
	
	// set/get the _hasNewEquipment, setting it resets checkedForNewEquipment
	public static bool hasNewEquipment
	{
		// Writing any value, even the current one, re-arms the one-shot command-center badge in
		// IsItemBadgedDeep.
		set { _hasNewEquipment = value; checkedForNewEquipment=false; } 
		get { return _hasNewEquipment; }
	}
	
	public static bool hasNewBuildingResource { get; set; }

	public static bool hasNewBuildingTurret { get; set; }

	public static bool hasNewBuildingCombat { get; set; }
	
	public static bool hasCompletedMission { get; set; }
	
	public static bool hasCompletedAchievement { get; set; }
	
	public static void ToggleItemBadge(ItemStaticProperties props, bool toggle)
	{
		if(props != null)
		{
			// Clearing only overwrites a key that already exists, so turning off an item that was
			// never badged adds no entry.
			if(toggle)
				badgedItems[props.itemId.DefinitionID] = true;
			else if(badgedItems.ContainsKey(props.itemId.DefinitionID))
				badgedItems[props.itemId.DefinitionID] = false;
		}
	}
	
	public static bool IsItemBadged(ItemStaticProperties props)
	{
		if(props != null)
		{
			bool badged = false;
			if(badgedItems.TryGetValue(props.itemId.DefinitionID, out badged))
				return badged;
		}
		return false;
	}
	
	public static bool IsItemBadgedDeep(ItemStaticProperties props)
	{
		if(props == null)
			return false;
		
		if(MissionSystem.isTutorialComplete)
		{
			if(Model.hardcodedGUIDs.IsCommandCenter(props))
			{
				// Returns true once for each set of hasNewEquipment, because the flag flips here
				// and later calls fall through to the dictionary checks.
				if(_hasNewEquipment && !checkedForNewEquipment)
				{
					checkedForNewEquipment =true;
					return true;
				}
			}
		}
		
		bool badged = false;
		// An explicit entry wins even when it is false, so a cleared item skips the upgrade and
		// tag checks below.
		if(badgedItems.TryGetValue(props.itemId.DefinitionID, out badged))
			return badged;
		
		if(props.upgradesTo != null)
		{
			if(IsItemBadged(props.upgradesTo))
			{
				return true;
			}
		}
		
		if(props.Inspectable.isInspectable && props.Inspectable.shopPlacementConfig != null)
		{
			if(IsItemTagBadged(props.Inspectable.shopPlacementConfig.itemTagsSupported))
			{
				return true;
			}
		}
		
		return false;
	}
	
	public static void ToggleItemTagBadge(ItemTags itemTags, bool toggle)
	{
		List<ItemTags> subTags = Util.GetTagsList(itemTags);
	
		foreach(ItemTags subTag in subTags)
		{
			if(toggle)
				badgedItemTags[subTag] = true;
			else if(badgedItemTags.ContainsKey(subTag))
				badgedItemTags[subTag] = false;
		}
	}
	
	public static bool IsItemTagBadged(ItemTags itemTags)
	{
		List<ItemTags> subTags = Util.GetTagsList(itemTags);

		foreach(ItemTags subTag in subTags) {
			bool badged = false;
			// True as soon as any tag returned by Util.GetTagsList is badged; tags with no entry
			// or a false entry are skipped.
			if(badgedItemTags.TryGetValue(subTag, out badged) && badged)
				return true;
		}
		
		return false;
	}
	
	public static void ClearAllBadges()
	{
		badgedItems.Clear();
		badgedItemTags.Clear();
	}
}
