/*
 * Computes an item's effective stats once, in the constructor, from its static properties and a
 * list of equipment. It first keeps only the equipment whose AppliesTo accepts the item, then
 * raises or lowers each stat with Up or Down, summing flat and percent bonuses over that filtered
 * list. If any kept piece changes production, the generator contract is copied with boosted
 * resource amounts. The fields are plain values set once, so a change of equipment needs a new
 * instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An item's stats as it fights and produces: its static values with every piece of equipment that
/// applies to it added, flat amounts first, then percentages.
/// </summary>
public class EquippedProperties
{
	public int MaxHealth;
	public int AttackDamage;
	public float AttackRange;
	public float AttackCooldown;
	public float ReloadTime;
	public int AttacksBetweenReloads;
	public float SplashRadius;
	public float WeaponSpeed;
	public float MovementSpeed;
	public float SightRadius;
	public int RepairCost;
	public int[] Resistances;
	public ContractStaticProperties GeneratorContract;
	/// <summary>
	/// Building tint starts fully transparent and fog and smoke tints start white; each is replaced
	/// only by equipment whose tint has nonzero alpha.
	/// </summary>
	public Color BuildingTint = Color.clear;
	public Color FogTint = Color.white;
	public Color SmokeTint = Color.white;

	/// <summary>
	/// Every Total sums over this filtered list only, never over the raw equipment argument.
	/// </summary>
	private List<EquipmentStaticProperties> applicable = new List<EquipmentStaticProperties>();

	public EquippedProperties(ItemStaticProperties props, List<EquipmentStaticProperties> equipment)
	{
		if (equipment != null)
		{
			foreach (EquipmentStaticProperties e in equipment)
			{
				// Null entries are skipped. When several applicable pieces carry a tint, the last
				// one in list order wins.
				if (e != null && e.AppliesTo(props))
				{
					applicable.Add(e);
					if (e.buildingTint.a > 0) BuildingTint = e.buildingTint;
					if (e.fogTint.a > 0) FogTint = e.fogTint;
					if (e.smokeTint.a > 0) SmokeTint = e.smokeTint;
				}
			}
		}

		// Integer stats are rounded after the float formula. For example, health 100 with +20 flat
		// and +10% gives (100 + 20) × 1.1 = 132.
		MaxHealth = Mathf.RoundToInt(Up(props.Mortal.MaxHealth, e => e.baseHealthIncrease, e => e.percentHealthIncrease));
		AttackDamage = Mathf.RoundToInt(Up(props.Attacker.AttackDamage, e => e.baseAttackDamageIncrease, e => e.percentAttackDamageIncrease));
		AttackRange = Up(props.Attacker.AttackRange, e => e.baseAttackRangeIncrease, e => e.percentAttackRangeIncrease);
		// Cooldown and reload shrink instead. For example, cooldown 2 with 0.5 flat and 20% gives
		// 1.5 × 0.8 = 1.2; Down clamps the result at 0 when the decreases exceed the base.
		AttackCooldown = Down(props.Attacker.AttackCooldown, e => e.baseAttackCooldownDecrease, e => e.percentAttackCooldownDecrease);
		ReloadTime = Down(props.Attacker.ReloadTime, e => e.baseAttackReloadTimeDecrease, e => e.percentAttackReloadTimeDecrease);
		AttacksBetweenReloads = Mathf.RoundToInt(Up(props.Attacker.AttacksBetweenReloads, e => e.baseAttacksBetweenReloadsIncrease, e => e.percentAttacksBetweenReloadsIncrease));
		SplashRadius = Up(props.Attacker.SplashRadius, e => e.baseSplashRadiusIncrease, e => e.percentSplashRadiusIncrease);
		WeaponSpeed = Up(props.Attacker.WeaponSpeed, e => e.baseWeaponSpeedIncrease, e => e.percentWeaponSpeedIncrease);
		MovementSpeed = Up(props.Mobile.Speed, e => e.baseMovementSpeedIncrease, e => e.percentMovementSpeedIncrease);
		SightRadius = Up(props.Mobile.SightDistance, e => e.baseSightRadiusIncrease, e => e.percentSightRadiusIncrease);
		// Repair cost and resistances come through unchanged; the resistances array is the same
		// array object as in props, not a copy.
		RepairCost = props.Buildable.scrapRepairCost;
		Resistances = props.Mortal.Resistances;

		ContractStaticProperties g = props.Generator.toGenerate;
		GeneratorContract = g;
		// Without a production bonus, GeneratorContract is the very object from props; with one, a
		// new contract is built.
		if (g != null && applicable.Exists(e => e.baseProductionAmountIncrease != 0 || e.percentProductionAmountIncrease != 0))
		{
			// Only the resources the generator makes are raised; the timing and the rest are kept.
			GeneratorContract = new ContractStaticProperties
			{
				scrap = Produce(g.scrap), oil = Produce(g.oil), cashMoney = Produce(g.cashMoney), energy = Produce(g.energy),
				xp = g.xp, stagingSlots = g.stagingSlots, randomItemsOfGivenRarity = g.randomItemsOfGivenRarity,
				involvedInContract = g.involvedInContract, lootTable = g.lootTable, itemDropProbability = g.itemDropProbability,
				secondsToComplete = g.secondsToComplete, howResourcesAreConsumed = g.howResourcesAreConsumed
			};
		}
	}

	private int Produce(int amount)
	{
		// Amounts of zero or less stay as they are, so a flat bonus never makes a generator start
		// producing a resource it does not produce. For example, scrap 10 with +5 flat and +20%
		// gives 18.
		return amount > 0 ? Mathf.RoundToInt(Up(amount, e => e.baseProductionAmountIncrease, e => e.percentProductionAmountIncrease)) : amount;
	}

	private float Up(float value, Func<EquipmentStaticProperties, float> flat, Func<EquipmentStaticProperties, float> percent)
	{
		// The flat total is added before the percent factor, so percentages also scale flat
		// bonuses. Percentages from different pieces add rather than compound, so two +10% pieces
		// give ×1.2.
		return (value + Total(flat)) * (1f + Total(percent) / 100f);
	}

	private float Down(float value, Func<EquipmentStaticProperties, float> flat, Func<EquipmentStaticProperties, float> percent)
	{
		return Mathf.Max(0f, (value - Total(flat)) * (1f - Total(percent) / 100f));
	}

	/// <summary>
	/// Returns 0 when no equipment applies, so Up and Down then return the base value unchanged.
	/// </summary>
	private float Total(Func<EquipmentStaticProperties, float> field)
	{
		float total = 0;
		foreach (EquipmentStaticProperties e in applicable)
		{
			total += field(e);
		}
		return total;
	}
}
