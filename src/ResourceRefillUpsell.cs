using UnityEngine;
using System;

/// <summary>
/// Performs a multi-step upsell flow for refilling oil/scrap.
/// </summary>
public class ResourceRefillUpsell
{
    private const string TEXT_REFILL_ONLY       = "[FFBB00]More {0}[FFFFFF] is always better. Do you want to get [FFBB00]{1} {2}[FFFFFF] for {3} blood money?";
    private const string TEXT_REFILL_BOTH       = "You need more resources. Do you want to get [FFBB00]{0} scrap and {1} oil[FFFFFF] for {2} blood money?";
    private const string TEXT_REFILL_ONLY_CASHMONEY = "You're low on {0}! Do you want to buy [FFBB00]{1} blood money[FFFFFF] so you can fill up now?";

    private Action<bool> complete;
    private int oilAmount;
    private int scrapAmount;
    private FlurryEvent.StoreType storeType;
    //--------
    private ItemStaticProperties oilRefill;
    private ItemStaticProperties scrapRefill;
    private int refillCashMoneyCost;
    private ItemStaticProperties cashPack;
    private string analyticsUpsellName;

    public static void Start(int oilAmount, int scrapAmount, FlurryEvent.StoreType storeType, Action<bool> callback)
    {
        new ResourceRefillUpsell()
        {
            oilAmount = oilAmount,
            scrapAmount = scrapAmount,
            storeType = storeType,
            complete = callback,
        }._Start();
    }
	
    private void _Start()
    {
        refillCashMoneyCost = 0;

        string body = string.Empty;
        int totalOilRefilled = 0;
        oilRefill = null;
        if (oilAmount > 0)
        {
            oilRefill = UpsellHelpers.FindCheapestOilRefill(oilAmount);
            if (oilRefill != null)
            {
                refillCashMoneyCost += CurrencyTuningValues.GetResourceRefillCashMoneyCost(oilRefill);
                totalOilRefilled += CurrencyTuningValues.CashMoneyToOil(oilRefill.Cost.cashMoney, oilRefill.Reward.oil);
                body = "oil";
            }
        }

        int totalScrapRefilled = 0;
        scrapRefill = null;
        if (scrapAmount > 0)
        {
            scrapRefill = UpsellHelpers.FindCheapestScrapRefill(scrapAmount);
            if (scrapRefill != null)
            {
                refillCashMoneyCost += CurrencyTuningValues.GetResourceRefillCashMoneyCost(scrapRefill);
                totalScrapRefilled += CurrencyTuningValues.CashMoneyToScrap(scrapRefill.Cost.cashMoney, scrapRefill.Reward.scrap);

                if (oilRefill != null)
                    body += " and ";

                body += "scrap";
            }
        }

        if (oilRefill == null && scrapRefill == null)
        {
            ApocGUI.ErrorPopup("Oops!", "Sorry, we couldn't find a product that fits your description.");
            Done(false);
            return;
        }

        analyticsUpsellName = body + " refill";
        cashPack = null;

        var config = new DialogBoxConfig { titleText = "restock", };
        if (refillCashMoneyCost > Model.model.currentPlayer.cashMoney)
        {
            cashPack = UpsellHelpers.FindCheapestCashPack(refillCashMoneyCost);

            if (cashPack == null)
            {
                ApocGUI.ErrorPopup("Oops!", "Sorry, we couldn't find a product that fits your description.");
                Done(false);
                return;
            }

            config.bodyText = string.Format(TEXT_REFILL_ONLY_CASHMONEY, body, cashPack.Reward.cashMoney);
            config.onReadyCallback = box =>
            {
                box.Button1Clicked += OnAcceptCashRefill;
                box.Button2Clicked += OnDeclineCashRefill;
            };
        }
        else
        {
            if ((oilRefill != null) && (scrapRefill != null))
                config.bodyText = string.Format(TEXT_REFILL_BOTH, totalScrapRefilled, totalOilRefilled, refillCashMoneyCost);
            else
                config.bodyText = string.Format(TEXT_REFILL_ONLY, body, totalScrapRefilled + totalOilRefilled, body, refillCashMoneyCost);
            config.onReadyCallback = box =>
            {
                box.Button1Clicked += OnAcceptRefill;
                box.Button2Clicked += OnDeclineRefill;
            };
        }

        config.button1Enabled = true;
        config.button1Text = "yes";
        config.button2Enabled = true;
        config.button2Text = "no";
        ApocGUI.DialogBox(config);
        FlurryEvent.LogMonetizeSelect(analyticsUpsellName, ItemCategory.Resource, FlurryEvent.PurchaseType.SoftCurrency, refillCashMoneyCost.ToString(), storeType, 0, 0, 0);
    }

    private void Done(bool success)
    {
        if (complete != null)
            complete(success);
    }

    private void DoneWithBox(DialogBox box)
    {
        box.Button1Clicked = null;
        box.Button2Clicked = null;
        box.Close();
    }

    private void OnDeclineCashRefill(DialogBox obj)
    {
        FlurryEvent.LogMonetizeResult(analyticsUpsellName, FlurryEvent.PurchaseResult.Cancel);
        DoneWithBox(obj);
        Done(false);
    }

    private void OnAcceptCashRefill(DialogBox obj)
    {
        DoneWithBox(obj);
        FlurryEvent.LogMonetizeResult(analyticsUpsellName, FlurryEvent.PurchaseResult.Upsell);
        ApocGUI.StartLoading("Fetching Store Items...", null);
        IAPWrapper.Instance.DoneGettingProductList += GotProductList;
    }

    private void GotProductList(bool success)
    {
        IAPWrapper.Instance.DoneGettingProductList -= GotProductList;
        ApocGUI.StopLoading();
        FlurryEvent.LogMonetizeSelect(cashPack.name, ItemCategory.Resource, FlurryEvent.PurchaseType.HardCurrency, cashPack.Prerequisites.IAPprice, storeType, 
                                        scrapAmount - (int)Model.model.currentPlayer.scrap, oilAmount - (int)Model.model.currentPlayer.oil, refillCashMoneyCost);

        if (success)
        {
            IAPWrapper.Instance.DonePurchasingItem += OnPurchaseComplete;
            IAPWrapper.Instance.PurchaseItem(cashPack, false);
        }
        else
        {
            FlurryEvent.LogMonetizeResult(cashPack, FlurryEvent.PurchaseResult.FailedProductList);
        }
    }

    private void OnPurchaseComplete(bool success)
    {
        IAPWrapper.Instance.DonePurchasingItem -= OnPurchaseComplete;
        if (success)
        {
            bool refillSuccess = true;
            if (oilRefill != null)
                if (!BuyRefill(oilRefill))
                    refillSuccess = false;
            if (scrapRefill != null)
                if (!BuyRefill(scrapRefill))
                    refillSuccess = false;
            FlurryEvent.LogMonetizeResult(cashPack, refillSuccess ? FlurryEvent.PurchaseResult.Success : FlurryEvent.PurchaseResult.FailedRefill);
        }
        else
        {
            FlurryEvent.LogMonetizeResult(cashPack, FlurryEvent.PurchaseResult.FailedIAP);
        }

        Done(success);
    }

    private void OnDeclineRefill(DialogBox obj)
    {
        FlurryEvent.LogMonetizeResult(analyticsUpsellName, FlurryEvent.PurchaseResult.Cancel);
        DoneWithBox(obj);
        Done(false);
    }

    private void OnAcceptRefill(DialogBox obj)
    {
        DoneWithBox(obj);

        bool success = true;
        if (oilRefill != null)
            if (!BuyRefill(oilRefill))
                success = false;
        if (scrapRefill != null)
            if (!BuyRefill(scrapRefill))
                success = false;

        FlurryEvent.LogMonetizeResult(analyticsUpsellName, success ? FlurryEvent.PurchaseResult.Success : FlurryEvent.PurchaseResult.FailedRefill);
        Done(true);
    }

    /// <summary>
    /// Buys item. NOTE: it is assumed the player can actually purchase this, since an upsell is only presented when they can.
    /// </summary>
    /// <param name="props"></param>
    /// <returns>IAP purchase success OR failure because of missing requirements</returns>
    private bool BuyRefill(ItemStaticProperties props)
    {
        PurchaseStatus failure = ItemStaticProperties.buyItem(props, null);
        if (failure == PurchaseStatus.Ok)
        {
            Model.model.currentPlayer.GiveContractReward(props, props.Reward, 1, false);

            ApocGUI.Notification(props.itemId.Name + " purchased", Color.green);
            Model.model.save();
            return true;
        }
        else
        {
#if DEBUG
            Debug.LogError("available resources changed before purchase?");
#endif
            ApocGUI.ErrorPopup("I am error", "Couldn't buy " + props.itemId.Name);
            return false;
        }
    }
}
