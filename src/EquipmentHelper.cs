/*
 * Builds the lists of equipment stat modifiers that apply to a player. getActiveEquipment resolves
 * the player's equipped ids through Model.dictionaryOfStaticProperties. When the alliance
 * specialty is enabled, it appends the player's AllianceSpecCalculated list. CalculateAllianceSpec
 * fills such a list in two steps: the alliance overload counts how many members have each
 * specialty active, then the dictionary overload turns each count into a new modifier scaled by
 * count out of MAX_ALLIANCE_MEMBERS.
 */
using UnityEngine;
using System.Collections.Generic;

public class EquipmentHelper
{
	/// <summary>
	/// Divisor for specialty scaling: if 5 members share a specialty, each of its stats is
	/// multiplied by 5 and divided by 20, a quarter of the item's value.
	/// </summary>
	public const int MAX_ALLIANCE_MEMBERS = 20;
	
	/// <summary>
	/// Gets the player's active equipment, including equipment from alliance specialty
	/// </summary>
	public static List<EquipmentStaticProperties> getActiveEquipment()
	{
		return getActiveEquipment(Model.model.currentPlayer);
	}
	public static List<EquipmentStaticProperties> getActiveEquipment(Player player)
	{
		// This list is freshly built, so appending alliance modifiers changes neither
		// player.activeEquipment nor AllianceSpecCalculated.
		List<EquipmentStaticProperties> equipmentList = getEquipmentListFromEquipmentIdList(player.activeEquipment);
		if ( player.allianceSpecialtyEnabled &&  player.AllianceSpecCalculated != null &&
			player.AllianceSpecCalculated.Count > 0)
			{
				equipmentList.AddRange(player.AllianceSpecCalculated);
			}
		return equipmentList;
	}
	public static void CalculateAllianceSpec(
		ref	List<EquipmentStaticProperties>		specList, 
			Dictionary<string, int>				propCounts)
	{
		// Replaces specList with a new list only when there are counts; on null or empty input the
		// caller's list is left as it was, not cleared.
		if (propCounts == null || propCounts.Count == 0)
		{
            return;
		}
		specList = new List<EquipmentStaticProperties>();
		foreach( KeyValuePair<string, int> kvp in propCounts)
		{
			EquipmentStaticProperties spec;	
			ItemStaticProperties ip;
			// Ids that are unknown or not equipment are skipped without a log.
			if (Model.dictionaryOfStaticProperties.TryGetValue(kvp.Key, out ip ) && ip.Equipment.isEquipment)
			{
				spec = ip.Equipment;
			}
			else 
			{
				continue;
			}
			EquipmentStaticProperties newSpec = new EquipmentStaticProperties();
			int count = kvp.Value;
			
			// The applicable-item fields are shared with the source item rather than scaled.
			newSpec.applicableItems = spec.applicableItems;
            newSpec.applicableItem = spec.applicableItem;

            newSpec.percentHealthIncrease = (spec.percentHealthIncrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.baseHealthIncrease = (spec.baseHealthIncrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.percentAttackDamageIncrease = (spec.percentAttackDamageIncrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.baseAttackDamageIncrease = (spec.baseAttackDamageIncrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.percentAttackRangeIncrease = (spec.percentAttackRangeIncrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.baseAttackRangeIncrease = (spec.baseAttackRangeIncrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.percentAttackCooldownDecrease = (spec.percentAttackCooldownDecrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.baseAttackCooldownDecrease = (spec.baseAttackCooldownDecrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.percentAttackReloadTimeDecrease = (spec.percentAttackReloadTimeDecrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.baseAttackReloadTimeDecrease = (spec.baseAttackReloadTimeDecrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.percentAttacksBetweenReloadsIncrease = (spec.percentAttacksBetweenReloadsIncrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.baseAttacksBetweenReloadsIncrease = (spec.baseAttacksBetweenReloadsIncrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.percentSplashRadiusIncrease = (spec.percentSplashRadiusIncrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.baseSplashRadiusIncrease = (spec.baseSplashRadiusIncrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.percentWeaponSpeedIncrease = (spec.percentWeaponSpeedIncrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.baseWeaponSpeedIncrease = (spec.baseWeaponSpeedIncrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.percentMovementSpeedIncrease = (spec.percentMovementSpeedIncrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.baseMovementSpeedIncrease = (spec.baseMovementSpeedIncrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.percentSightRadiusIncrease = (spec.percentSightRadiusIncrease * count) / MAX_ALLIANCE_MEMBERS;
            newSpec.baseSightRadiusIncrease = (spec.baseSightRadiusIncrease * count) / MAX_ALLIANCE_MEMBERS;			
			newSpec.percentProductionAmountIncrease = (spec.percentProductionAmountIncrease * count) / MAX_ALLIANCE_MEMBERS;
			newSpec.baseProductionAmountIncrease = (spec.baseProductionAmountIncrease * count) / MAX_ALLIANCE_MEMBERS;
			
            specList.Add(newSpec);
		}
	}
	public static void CalculateAllianceSpec(
		ref 	List<EquipmentStaticProperties> 	specList, 
				ServerAllianceVO alliance)
	{
        // A missing or empty alliance returns early and leaves specList untouched.
        if (alliance == null || alliance.memberData == null || alliance.memberData.Count == 0)
        {
            return;
        }
		Dictionary<string, int> propCounts = new Dictionary<string, int>();
		foreach ( ServerUserListItem member in alliance.memberData )
		{
			// A member counts only if present, with a specialty that is active and set; repeated
			// specialty ids increment one entry.
			if ( member != null && member.specActive && member.spec != null)
			{
				if (propCounts.ContainsKey(member.spec))
				{
					++propCounts[member.spec];
				} 
				else 
				{
					propCounts.Add(member.spec, 1);
				}
			}
		}
		
		CalculateAllianceSpec(ref specList, propCounts);
	}

	public static List<EquipmentStaticProperties> getEquipmentListFromEquipmentIdList(List<string> equipmentIdList)
	{
		List<EquipmentStaticProperties> equipmentList = new List<EquipmentStaticProperties>();
		
		// The id list must not be null, since foreach over null throws; unknown ids and
		// non-equipment items are logged and skipped, so the result can be shorter than the input.
		foreach (string equipmentId in equipmentIdList)
		{
			ItemStaticProperties itemProperty;
			if ( !Model.dictionaryOfStaticProperties.TryGetValue(equipmentId, out itemProperty))
			{
				Warning.Log.Invoke("Unknown item in equipment ID list");
				continue;
			}
			if (itemProperty.Equipment.isEquipment)
			{
				equipmentList.Add(itemProperty.Equipment);
			}
			else
			{
				Warning.Log.Invoke("Found a non-equipment item in equipment ID list");
			}
		} 
							
		return equipmentList;
	
	}
}
