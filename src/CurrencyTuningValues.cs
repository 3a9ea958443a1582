using UnityEngine;

/// <summary>
/// Static currency conversions. The speedup and resource formulas below use player level and
/// hard-coded constants rather than the loaded fields.
/// </summary>
public class CurrencyTuningValues
{
	private static float 		BaseCashMoney;					//number of cashMoney equal to 1 cashMoney
	private static float 		Scrap;						//what 1 cashMoney is worth in scrap
	private static float 		Oil;						//what 1 cashMoney is worth in oil
	private static float 		msPerCashMoneyBuildings;			//ms per CashMoney building speedups built
	private static float 		secondsPerCashMoneyUnits;			//seconds per CashMoney unit speedups built

	//loads tuning values into private values
	public static void LoadTuningValues( CurrencyTuningDefinition def )
	{
		D.assert(def != null, "Currency Tuning Definition is null!");
		BaseCashMoney = def.BaseCashMoney;
		Scrap = def.Scrap;
		Oil = def.Oil;
		// Seconds become milliseconds, e.g. 12 s gives 12000 ms per unit.
		msPerCashMoneyBuildings = def.BuildingSpeedupTimeInSeconds * 1000.0f;
		secondsPerCashMoneyUnits = def.UnitSpeedupTimeInMinutes * 60.0f;
	}

	//get the cost of a resource refill based on the item
	public static int GetResourceRefillCashMoneyCost(ItemStaticProperties props) {
		// The refill price is the item's listed cash cost as is, with no level scaling.
		return props.Cost.cashMoney;
	}

	//convert the time left on a building to its CashMoney speedup cost
	public static int MsToCashMoneyBuildings(long milliseconds) 
	{
		int CashMoney = 0;
		// Whole seconds only; leftover milliseconds are dropped.
		int seconds = (int)(milliseconds / 1000);
		if (Model.model.currentPlayer.level < 4) {
			// Below level 4 the price is flat, e.g. 3600 s / 40 = 90.
			CashMoney = seconds / 40;
		} else {
			float l = Model.model.currentPlayer.level;
			//from the equation: BaseCost = 5 * (CharacterLevel ^ 3 - 4 * CharacterLevel ^ 2 + 2 * CharacterLevel)
			float baseCost = 5 * (l*l*l) - 20 * (l*l) + 10 * l;
			float scalingConst = (l + 9) / 15;
			// Level 5, 3600 s: (14/15) * 3600 / 175 = 19.2, truncated to 19.
			CashMoney = (int)(scalingConst * seconds / baseCost);
		}
		//minimum 2 CashMoney
		if (CashMoney < 2) {
			CashMoney = 2;
		}
		return CashMoney;
	}

	//convert the seconds left on a unit to its CashMoney speedup cost
	public static int MsToCashMoneyUnits(int seconds) 
	{
		int CashMoney = 0;
		if (Model.model.currentPlayer.level < 4) {
			// Below level 4: 3600 s / 60 = 60.
			CashMoney = seconds / 60;
		} else {
			//this value should never go beyond an int
			int l = Model.model.currentPlayer.level;	//Player Level
			float baseCost = 5 * (l*l*l) - 20 * (l*l) + 10 * l;	//BaseCost
			float scalingConst = (l + 9) / 20f;	//ScalingConst
			// Level 5, 3600 s: (14/20) * 3600 / 175 = 14.4, giving 14.
			CashMoney = (int)(scalingConst * seconds / baseCost);
		}
		//minimum 2 CashMoney
		if (CashMoney < 2) {
			CashMoney = 2;
		}
		return CashMoney;
	}

	//converts CashMoney to the resource the item rewards
	public static int CashMoneyToResources(ItemStaticProperties props) 
	{
		int resources = 0;
		// Only Currency-tagged items convert. Scrap wins if both rewards are set, and anything
		// else returns 0.
		if (Util.HasTag(props.itemTags, ItemTags.Currency))
		{
			if (props.Reward.scrap > 0) {
				resources = CashMoneyToScrap(props.Cost.cashMoney, props.Reward.scrap);
				//else if oil
			} else if (props.Reward.oil > 0) {
				resources = CashMoneyToOil(props.Cost.cashMoney, props.Reward.oil);
			}
		}
		return resources;
	}

	//converts CashMoney to scrap * 5 
	public static int CashMoneyToScrap(int cashMoney, int bonusModifier) {
		int l = Model.model.currentPlayer.level;
		//from the equation: Scrap = Bonus * ScrapPerCost * ScalingConst * (CharacterLevel ^ 2 - 5 * CharacterLevel + 12)
		float scrap = 0.66f * (l*l - 5*l + 12) * cashMoney / 5;
		if (l < 4)
		{
			// Below level 4 it is flat: 4 scrap per cash.
			scrap = 4f * cashMoney / 5f;
		}
		float resourceModifier = 1;
		// The reward value acts as a percent bonus, e.g. 20 gives x1.2. A value of 0 or 1 adds
		// nothing.
		if (bonusModifier > 1) {
			resourceModifier += bonusModifier / 100.0f;
		}
		// The /5 above and *5 here cancel. The cast truncates.
		return (int) (scrap * resourceModifier * 5);
	}

	//converts CashMoney to oil * 5 
	public static int CashMoneyToOil(int cashMoney, int bonusModifier) {
		int l = Model.model.currentPlayer.level;
		//from the equation: Oil = Bonus * OilPerCost * ScalingConst * (CharacterLevel ^ 2 - 6 * CharacterLevel + 11)
		float oil = 0.34f * (l*l - 6*l + 11) * cashMoney / 5;
		if (l < 5)
		{
			// The flat rate for oil runs to level 4 (scrap's runs to level 3): 1 oil per cash.
			oil = cashMoney / 5f;
		}
		float resourceModifier = 1;
		if (bonusModifier > 1) {
			resourceModifier += bonusModifier / 100.0f;
		}
		return (int) (oil * resourceModifier * 5);
	}
}
