using System;
using System.Collections.Generic;

/// <summary>
/// Picks the packs offered when the player is short of cash, oil or scrap, from the IAP shop.
/// </summary>
public static class UpsellHelpers
{
	/// <summary>
	/// True when only resources are missing, so buying them makes the purchase possible.
	/// </summary>
	public static bool CanBeUpsold(PurchaseStatus status)
	{
		return Util.CheckPurchaseStatus(status, PurchaseStatus.NotEnoughCashMoney | PurchaseStatus.NotEnoughOil | PurchaseStatus.NotEnoughScrap)
			&& !Util.CheckPurchaseStatus(status, PurchaseStatus.MissingItem | PurchaseStatus.NotEnoughLevel | PurchaseStatus.NotEnoughEnergy | PurchaseStatus.Embargoed);
	}

	public static ItemStaticProperties FindCheapestCashPack(int cashNeeded)
	{
		return FindCheapest(p => p.Reward.cashMoney, cashNeeded - Model.model.currentPlayer.cashMoney);
	}

	public static ItemStaticProperties FindCheapestOilRefill(int oilNeeded)
	{
		return FindCheapest(p => CurrencyTuningValues.CashMoneyToOil(p.Cost.cashMoney, p.Reward.oil), oilNeeded - Model.model.currentPlayer.oil, p => p.Reward.oil > 0);
	}

	public static ItemStaticProperties FindCheapestScrapRefill(int scrapNeeded)
	{
		return FindCheapest(p => CurrencyTuningValues.CashMoneyToScrap(p.Cost.cashMoney, p.Reward.scrap), scrapNeeded - Model.model.currentPlayer.scrap, p => p.Reward.scrap > 0);
	}

	/// <summary>
	/// The smallest currency pack giving at least the missing amount, or the biggest one when none
	/// does.
	/// </summary>
	static ItemStaticProperties FindCheapest(Func<ItemStaticProperties, int> amountOf, long missing, Predicate<ItemStaticProperties> kind = null)
	{
		List<ItemStaticProperties> packs = Util.GetShopList(Model.hardcodedGUIDs.getIAPShopConfiguration()).FindAll(p =>
			Util.HasTag(p.itemTags, ItemTags.Currency) && (kind != null ? kind(p) : amountOf(p) > 0));
		packs.Sort((a, b) => amountOf(a).CompareTo(amountOf(b)));
		ItemStaticProperties pack = packs.Find(p => amountOf(p) >= missing);
		return pack ?? (packs.Count > 0 ? packs[packs.Count - 1] : null);
	}
}
