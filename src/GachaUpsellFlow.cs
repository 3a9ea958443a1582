/*
 * Decides whether a gacha reroll can go ahead and offers a cash pack when the player is short. If
 * the balance covers the cost, it logs success and calls back true at once; no cash is deducted in
 * this code. Otherwise it picks a pack with UpsellHelpers.FindCheapestCashPack and shows a Yes/No
 * dialog quoting that pack's reward. Yes waits for the store's product list and then buys the
 * pack, passing the purchase result to the callback. No logs a cancel and calls back false.
 */
using UnityEngine;
using System;

public class GachaUpsellFlow
{
    #region Private Members

    private const string TEXT_BUY_CASH = "You're outta blood money, but you can get a pack of {0} more right now and keep on rolling for loot. How about it?";

    private Action<bool> complete = null;

    private ItemStaticProperties cashPackToBuy = null;

    private int rerollCost = 0;
    #endregion // Private Members

    #region Public Methods

    public static void Start(int costToReroll, Action<bool> callback)
    {
        // Each call gets its own instance, so cashPackToBuy and rerollCost belong to a single
        // flow.
        new GachaUpsellFlow { complete = callback }._Start(costToReroll);
    }

    #endregion // Public Methods

    #region Private Methods

    private void _Start(int costToReroll)
    {
        rerollCost = costToReroll;
        LogGachaPurchaseSelect();

        if(Model.model.currentPlayer.cashMoney >= rerollCost)
        {
            LogGachaPurchaseResult(FlurryEvent.PurchaseResult.Success);
            if(complete != null)
                complete(true);
        }
        else
        {
            DialogBoxConfig dialogConfig = new DialogBoxConfig()
            {
                titleText = "Keep Em Coming",
                button1Text = "Yes",
                button2Text = "No",
            };

            cashPackToBuy = UpsellHelpers.FindCheapestCashPack(costToReroll);

            // The body quotes the pack's reward amount, not the reroll cost.
            dialogConfig.bodyText = string.Format(TEXT_BUY_CASH, cashPackToBuy.Reward.cashMoney);
            // Buttons are wired only once the box reports it is ready.
            dialogConfig.onReadyCallback = (obj) =>
            {
                obj.Button1Clicked = OnAcceptBuyCash;
                obj.Button2Clicked = OnDeclineBuyCash;
            };

            ApocGUI.DialogBox (dialogConfig);
        }
    }
    
    /// <summary>
    /// Handlers are cleared before closing so further clicks do not re-enter this flow.
    /// </summary>
    private void DoneWithBox(DialogBox box)
    {
        box.Button1Clicked = null;
        box.Button2Clicked = null;
        box.Close();
    }
    
    #region Dialog Callbacks
    private void OnDeclineBuyCash(DialogBox box)
    {
        LogGachaPurchaseResult(FlurryEvent.PurchaseResult.Cancel);

        DoneWithBox (box);
        if(complete != null)
            complete(false);
    }
    
    private void OnAcceptBuyCash(DialogBox box)
    {
        LogGachaPurchaseResult(FlurryEvent.PurchaseResult.Upsell);
        DoneWithBox (box);

        // The loading indicator stays up until GotProductList runs, which also removes this
        // subscription on its first call.
        ApocGUI.StartLoading("Fetching Store Items...");
        IAPWrapper.Instance.DoneGettingProductList += GotProductList;
    }
    #endregion // Dialog Callbacks

    void GotProductList(bool success)
    {
        // Unsubscribing first makes this handler run once per request.
        IAPWrapper.Instance.DoneGettingProductList -= GotProductList;
        ApocGUI.StopLoading();

        LogUpsellSelect ();

        if(success)
        {
            IAPWrapper.Instance.DonePurchasingItem += OnPurchaseComplete;
            IAPWrapper.Instance.PurchaseItem(cashPackToBuy, true);
        }
        else
        {
            LogUpsellResult (FlurryEvent.PurchaseResult.FailedProductList);
        }
    }
    
    private void OnPurchaseComplete(bool success)
    {
        // The callback receives the purchase outcome directly.
        IAPWrapper.Instance.DonePurchasingItem -= OnPurchaseComplete;

        if(complete != null)
            complete(success);    
    }
    
    /// <summary>
    /// ----------------------- LOGGERS -----------------------
    /// </summary>
    private void LogGachaPurchaseSelect()
    {
        FlurryEvent.LogMonetizeSelect("GachaSpin", ItemCategory.Gacha, FlurryEvent.PurchaseType.SoftCurrency, rerollCost.ToString(), FlurryEvent.StoreType.GachaMiniGame, 0, 0, 0);
    }
    
    private void LogGachaPurchaseResult(FlurryEvent.PurchaseResult result)
    {
        FlurryEvent.LogMonetizeResult("GachaSpin", result);
    }
    
    private void LogUpsellSelect()
    {
        // The upsell event names the pack, logs its IAP price and passes rerollCost as the last
        // argument.
        FlurryEvent.LogMonetizeSelect(cashPackToBuy.name, ItemCategory.Gacha, FlurryEvent.PurchaseType.HardCurrency, cashPackToBuy.Prerequisites.IAPprice, FlurryEvent.StoreType.GachaMiniGame, 0, 0, rerollCost);
    }
    
    
    private void LogUpsellResult(FlurryEvent.PurchaseResult result)
    {
        FlurryEvent.LogMonetizeResult(cashPackToBuy, result);
    }

    #endregion // Private Methods
}
