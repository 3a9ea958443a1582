using System;
using UnityEngine;

/// <summary>
/// What an equipment item does to the items it applies to: flat (base*) and percent (percent*, 10 =
/// 10%) changes to their stats, and tints for the base. Gear is the kind taken into battle.
/// </summary>
[Serializable]
public class EquipmentStaticProperties
{
	public bool isEquipment;
	public bool isGear;
	public bool permanent;
	public string gearCategoryName = string.Empty;
	public string shortDescription = string.Empty;

	/// <summary>
	/// Items carrying any of these tags get the bonus, as does applicableItem and every upgrade of it.
	/// </summary>
	public ItemTags applicableItems;
	public ItemStaticProperties applicableItem;

	public float baseHealthIncrease;
	public float percentHealthIncrease;
	public float baseAttackDamageIncrease;
	public float percentAttackDamageIncrease;
	public float baseAttackRangeIncrease;
	public float percentAttackRangeIncrease;
	public float baseAttackCooldownDecrease;
	public float percentAttackCooldownDecrease;
	public float baseAttackReloadTimeDecrease;
	public float percentAttackReloadTimeDecrease;
	public float baseAttacksBetweenReloadsIncrease;
	public float percentAttacksBetweenReloadsIncrease;
	public float baseSplashRadiusIncrease;
	public float percentSplashRadiusIncrease;
	public float baseWeaponSpeedIncrease;
	public float percentWeaponSpeedIncrease;
	public float baseMovementSpeedIncrease;
	public float percentMovementSpeedIncrease;
	public float baseSightRadiusIncrease;
	public float percentSightRadiusIncrease;
	public float baseProductionAmountIncrease;
	public float percentProductionAmountIncrease;

	/// <summary>
	/// Used only when their alpha is above zero.
	/// </summary>
	public Color buildingTint;
	public Color fogTint;
	public Color smokeTint;

	/// <summary>
	/// Permanent equipment stays after use ("Infinite Use"); the rest is single use.
	/// </summary>
	public bool isPermanent(ItemStaticProperties props)
	{
		return permanent;
	}

	public bool AppliesTo(ItemStaticProperties props)
	{
		if ((props.itemTags & applicableItems) != 0)
		{
			return true;
		}
		for (ItemStaticProperties item = applicableItem; item != null; item = item.upgradesTo)
		{
			if (item.itemId.DefinitionID == props.itemId.DefinitionID)
			{
				return true;
			}
		}
		return false;
	}
}
