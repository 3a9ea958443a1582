using UnityEngine;
using System;

/// <summary>
/// Assumes upsell is called as the result of clicking the buy button in the
/// buy menu, or the go/completeNow button in the upgrade menu.
/// </summary>
public class BuildingPurchaseUpsell
{
    private const string TEXT_BUILD_REFILL          = "You don't have enough {0} to build a {1}, but you can get more for {2} blood money. How about it?";
    private const string TEXT_UPGRADE_REFILL        = "You don't have enough {0} to upgrade a {1}, but you can get more for {2} blood money. How about it?";
    private const string TEXT_BUILD_REFILL_CASHMONEY= "You're short on {0}. You can buy [FFBB00]{1} blood money[FFFFFF] and get a {2} right now. Whaddaya say?";
    private const string TEXT_RESOURCE_CAPS_TOO_LOW = "Your {0} storage is too low to build a {1}. Build {2} to increase your capacity.";
    private const string TEXT_CASH_UPSELL           = "You don't have enough Blood Money for {0}. Do you want to buy a pack of [FFBB00]{1} blood money[FFFFFF] now?";

    private Action<bool> complete;
    //--------
    private bool needOil;
    private bool needScrap;
    private ItemStaticProperties oilRefill;
    private ItemStaticProperties scrapRefill;
    private ItemStaticProperties cashRefill;
    private FlurryEvent.StoreType storeType;
    private string upsellName;
    private int upsellCost;
    private int scrapRefillCount;
    private int oilRefillCount;
    private ItemStaticProperties _builtBy;

    private BuildingPurchaseUpsell(FlurryEvent.StoreType store)
    {
        storeType = store;   
    }

    private Player player { get { return Model.modelIsAvailable ? Model.model.currentPlayer : null; } }

    /// <summary>
    /// <para>Warning: because of lag, it IS possible that costs have changed since most recent BuildingInfo panel update.</para>
    /// Directs the upsell flow of purchasing a building.
    /// </summary>
    /// <param name="props"></param>
    /// <param name="builtBy">If upgrading, the building that is being upgraded.</param>
    /// <param name="callback"></param>
    public static void Start(ItemStaticProperties props, ItemStaticProperties builtBy, FlurryEvent.StoreType storeType, Action<bool> callback)
    {
        var upsellFlow = new BuildingPurchaseUpsell(storeType);
        upsellFlow.complete = callback;
        upsellFlow._Start(props, builtBy);
    }

    private void _Start(ItemStaticProperties props, ItemStaticProperties builtBy)
    {
        _builtBy = builtBy;
        PurchaseStatus status = ItemStaticProperties.checkPurchaseRequirements(props, builtBy);

        if (status == PurchaseStatus.Ok)
        {
            Done(true);
        }
        else if (UpsellHelpers.CanBeUpsold(status))
        {
            if (props.Cost.cashMoney > 0)
                AskForCashUpsell(props);
            else if (!CheckIfMaxResourcesAreEnough(props))
                return;
            else
            {
                needOil = Util.CheckPurchaseStatus(status, PurchaseStatus.NotEnoughOil);
                needScrap = Util.CheckPurchaseStatus(status, PurchaseStatus.NotEnoughScrap);
                NotEnoughOilOrScrap(props.Cost.oil, props.Cost.scrap, props);
            }
        }
        else
        {
            // notify for reasons not related to resources
            ApocGUI.Notification(Util.GetMostImportantPurchaseRequirement(status, props, builtBy));
            Done(false);
        }
    }

    private void Done(bool success)
    {
        if (complete != null)
            complete(success);
    }

    /// <summary>
    /// Asks the user to upsell cash for cash items,such as kuaru
    /// </summary>
    /// <param name="props"></param>
    private void AskForCashUpsell(ItemStaticProperties props)
    {
        upsellName = "blood money refill";
        upsellCost = props.Cost.cashMoney;
        cashRefill = UpsellHelpers.FindCheapestCashPack(upsellCost);

        ApocGUI.DialogBox(new DialogBoxConfig
        {
            titleText = "Bank Run",
            bodyText = string.Format(TEXT_CASH_UPSELL, props.itemId.Name, cashRefill.Reward.cashMoney),
            button1Enabled = true,
            button2Enabled = true,
            button1Text = "Yes",
            button2Text = "No",
            onReadyCallback = box => 
            {
                box.Button1Clicked += OnAcceptCashRefill;
                box.Button2Clicked += OnDeclineCashRefill;
            },
        });
    }

    /// <summary>
    /// Checks if the player's max resources are enough to purchase the item, and tells them if not.
    /// </summary>
    /// <param name="props"></param>
    /// <returns></returns>
    private bool CheckIfMaxResourcesAreEnough(ItemStaticProperties props)
    {
        string needStorageFor = "";
        string build = "";
        bool success = true;
        bool enoughOilStorage = true;
        
        if (player.maxOil < props.Cost.oil)
        {
            enoughOilStorage = false;
            needStorageFor = "oil";
            build = "gas stations";
        }

        if (player.maxScrap < props.Cost.scrap)
        {
            success = false;
            if (!enoughOilStorage)
            {
                needStorageFor += " and ";
                build += " and ";
            }
            // our string concatenation frenzy
            needStorageFor += "scrap";
            build += "scrap yards";
        }

        if (success && enoughOilStorage)
        {
            return true;
        }

        ApocGUI.DialogBox(new DialogBoxConfig
        {
            titleText = "more storage",
            bodyText = string.Format(TEXT_RESOURCE_CAPS_TOO_LOW, needStorageFor, props.itemId.Name, build),
            button2Enabled = false,
            button1Text = "Okay",
            onReadyCallback = box =>
            {
                box.Button1Clicked += (DialogBox box1) => { DoneWithBox(box1); Done(false); };
            },
        });
        return false;
    }

    private void NotEnoughOilOrScrap(int oilCost, int scrapCost, ItemStaticProperties props = null)
    {
        int refillCashMoneyCost = 0;
        string body = string.Empty;

        if (needOil)
        {
            oilRefillCount = oilCost - (int)player.oil;
            oilRefill = UpsellHelpers.FindCheapestOilRefill(oilCost);

            refillCashMoneyCost += CurrencyTuningValues.GetResourceRefillCashMoneyCost(oilRefill);

            body = "oil";
        }

        if (needScrap)
        {
            scrapRefillCount = scrapCost - (int)player.scrap;
            scrapRefill = UpsellHelpers.FindCheapestScrapRefill(scrapCost);

            refillCashMoneyCost += CurrencyTuningValues.GetResourceRefillCashMoneyCost(scrapRefill);

            if (needOil)
                body += " and ";

            body += "scrap";
        }

        upsellName = body + " refill";
        upsellCost = refillCashMoneyCost;

        var config = new DialogBoxConfig { titleText = "refill", };

        if (refillCashMoneyCost > player.cashMoney)
        {
            cashRefill = UpsellHelpers.FindCheapestCashPack(refillCashMoneyCost);

            config.bodyText = string.Format(TEXT_BUILD_REFILL_CASHMONEY, body, cashRefill.Reward.cashMoney, props.itemId.Name);
            config.onReadyCallback = box =>
            {
                box.Button1Clicked += OnAcceptCashRefill;
                box.Button2Clicked += OnDeclineCashRefill;
            };
        }
        else
        {
            if (_builtBy != null && Util.IsUpgradeOf(props, _builtBy))
                config.bodyText = string.Format(TEXT_UPGRADE_REFILL, body, props.itemId.Name, refillCashMoneyCost);
            else
                config.bodyText = string.Format(TEXT_BUILD_REFILL, body, props.itemId.Name, refillCashMoneyCost);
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
        FlurryEvent.LogMonetizeSelect(upsellName, ItemCategory.Resource, FlurryEvent.PurchaseType.SoftCurrency, upsellCost.ToString(), storeType, 0, 0, 0);
    }

    private void DoneWithBox(DialogBox box)
    {
        box.Button1Clicked = null;
        box.Button2Clicked = null;
        box.Close();
    }

    private void OnDeclineCashRefill(DialogBox obj)
    {
        FlurryEvent.LogMonetizeResult(upsellName, FlurryEvent.PurchaseResult.Cancel);
        DoneWithBox(obj);
        Done(false);
    }

    private void OnAcceptCashRefill(DialogBox obj)
    {
        DoneWithBox(obj);
        FlurryEvent.LogMonetizeResult(upsellName, FlurryEvent.PurchaseResult.Upsell);
        LoadingScreenController.StartLoading("Fetching Store Items...");
        IAPWrapper.Instance.DoneGettingProductList += GotProductList;
    }

    private void GotProductList(bool success)
    {
        IAPWrapper.Instance.DoneGettingProductList -= GotProductList;
        LoadingScreenController.DoneLoading(false, string.Empty);
        FlurryEvent.LogMonetizeSelect(cashRefill.name, ItemCategory.Resource, FlurryEvent.PurchaseType.HardCurrency, cashRefill.Prerequisites.IAPprice, storeType, scrapRefillCount, oilRefillCount, upsellCost);

        if (success)
        {
            IAPWrapper.Instance.DonePurchasingItem += OnPurchaseComplete;
            IAPWrapper.Instance.PurchaseItem(cashRefill, false);
        }
        else
        {
            FlurryEvent.LogMonetizeResult(cashRefill, FlurryEvent.PurchaseResult.FailedProductList);
        }
    }

    private void OnPurchaseComplete(bool success)
    {
        IAPWrapper.Instance.DonePurchasingItem -= OnPurchaseComplete;
        if (success)
        {
            bool refillSuccess = true;
            if (needOil)
                if (!BuyRefill(oilRefill))
                    refillSuccess = false;
            if (needScrap)
                if (!BuyRefill(scrapRefill))
                    refillSuccess = false;
            FlurryEvent.LogMonetizeResult(cashRefill, refillSuccess ? FlurryEvent.PurchaseResult.Success : FlurryEvent.PurchaseResult.FailedRefill);
        }
        else
        {
            FlurryEvent.LogMonetizeResult(cashRefill, FlurryEvent.PurchaseResult.FailedIAP);
        }
        
        Done(success);
    }

    private void OnDeclineRefill(DialogBox obj)
    {
        FlurryEvent.LogMonetizeResult(upsellName, FlurryEvent.PurchaseResult.Cancel);
        DoneWithBox(obj);
        Done(false);
    }

    private void OnAcceptRefill(DialogBox obj)
    {
        DoneWithBox(obj);

        bool success = true;
        if (needOil)
            if (!BuyRefill(oilRefill))
                success = false;
        if (needScrap)
            if (!BuyRefill(scrapRefill))
                success = false;

        FlurryEvent.LogMonetizeResult(upsellName, success ? FlurryEvent.PurchaseResult.Success : FlurryEvent.PurchaseResult.FailedRefill);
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
            player.GiveContractReward(props, props.Reward, 1, false);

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
