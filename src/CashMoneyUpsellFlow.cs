/*
 * Checks whether an item can be bought, and when only blood money is short, offers an in-app
 * purchase of the smallest currency pack that covers the gap, reporting the outcome through
 * Complete. Start builds the shared pack cache, creates a flow and runs the purchase check.
 * Outcomes that need no dialog are reported a frame later, so a Complete handler attached after
 * Start returns still receives them. An accepted offer waits for the store's product list, buys
 * the pack and passes the purchase result to Complete.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CashMoneyUpsellFlow {
  /// <summary>
  /// Currency packs shared by all flows, sorted by ascending cash amount; the list is rebuilt only
  /// while it is null or empty.
  /// </summary>
  private static List<ItemStaticProperties> cashMoneyPacks;
  public Action<bool> Complete;
  private ItemStaticProperties cashRefill;
  private int upsellCost;
  private FlurryEvent.StoreType storeType;
  private const string TEXT_CASH_UPSELL = "You don't have enough Blood Money for {0}. Do you want to buy a pack of {1} now?";

  public CashMoneyUpsellFlow(FlurryEvent.StoreType store) {
    storeType = store;
  }

  public static CashMoneyUpsellFlow Start(ItemStaticProperties props, ItemStaticProperties builtBy, FlurryEvent.StoreType storeType) {
    FindCashMoneyPacks();
    var flow = new CashMoneyUpsellFlow(storeType);
    flow._Start(props, builtBy);
    return flow;
  }

  private static void FindCashMoneyPacks() {
    if (cashMoneyPacks != null && cashMoneyPacks.Count > 0) {
      return;
    }

    cashMoneyPacks = new List<ItemStaticProperties>();
    foreach (var item in Model.listOfStaticProperties) {
      if (item.itemTags.HasTag(ItemTags.Currency) && item.Reward.cashMoney > 0) {
        cashMoneyPacks.Add(item);
      }
    }
    cashMoneyPacks.Sort((x, y) => x.Reward.cashMoney.CompareTo(y.Reward.cashMoney));
  }

  void _Start(ItemStaticProperties props, ItemStaticProperties builtBy) {
    var status = ItemStaticProperties.checkPurchaseRequirements(props, builtBy);
    if (status == PurchaseStatus.OK) {
      SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(Done);
      return;
    } else if (status == PurchaseStatus.NotEnoughCashMoney) {
      AskForCashUpsell(props);
    } else {
      ApocGUI.Notification(Util.GetMostImportantPurchaseRequirement(status, props, builtBy), Color.white);
      // Other shortfalls show the most important unmet requirement as a notification and finish a
      // frame later.
      SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(Done);
    }
  }

  void AskForCashUpsell(ItemStaticProperties props) {
    upsellCost = props.Cost.cashMoney;
    // The pack only has to cover the price together with the player's current balance.
    cashRefill = FindCheapestCashPack(upsellCost);

    ApocGUI.DialogBox(new DialogBoxConfig {
      titleText = "Bank Run",
      bodyText = string.Format(TEXT_CASH_UPSELL, 
        props.itemId.Name, cashRefill.Reward.cashMoney),
      button1Enabled = true,
      button2Enabled = true,
      button1Text = "Yes",
      button2Text = "No",

      onReadyCallback = (box) => {
        box.Button1Clicked += OnAcceptCashRefill;
        box.Button2Clicked += OnDeclineCashRefill;
      }
    });
  }

  void Done(bool success) {
    if (Complete != null) {
      Complete(success);
    }
  }

  void DoneWithBox(DialogBox box) {
    box.Button1Clicked = null;
    box.Button2Clicked = null;
    box.Close();
  }

  void OnDeclineCashRefill(DialogBox obj) {
    DoneWithBox(obj);
    Done(false);
  }

  void OnAcceptCashRefill(DialogBox obj) {
    DoneWithBox(obj);
    LoadingScreenController.StartLoading("Fetching Store Items...");
    // The purchase waits for the product list event, and each handler unsubscribes itself so a
    // flow reacts to one event only.
    IAPWrapper.Instance.DoneGettingProductList += GotProductList;
  }

  void GotProductList(bool success) {
    IAPWrapper.Instance.DoneGettingProductList -= GotProductList;
    LoadingScreenController.DoneLoading();
	FlurryEvent.LogMonetizeSelect(cashRefill.name,ItemCategory.Resource,FlurryEvent.PurchaseType.HardCurrency,cashRefill.Prerequisites.IAPprice,storeType,0,0,upsellCost);
    if (success) {
      IAPWrapper.Instance.DonePurchasingItem += OnPurchaseComplete;
      IAPWrapper.Instance.PurchaseItem(cashRefill);
    } else {
      FlurryEvent.LogMonetizeResult(cashRefill,FlurryEvent.PurchaseResult.FailedProductList);
    }
  }

  void OnPurchaseComplete(bool success) {
    IAPWrapper.Instance.DonePurchasingItem -= OnPurchaseComplete;
	FlurryEvent.LogMonetizeResult(cashRefill,success ? FlurryEvent.PurchaseResult.Success : FlurryEvent.PurchaseResult.Error);
    Done(success);
  }

  ItemStaticProperties FindCheapestCashPack(int refillPrice) {
    for (int i = 0; i < cashMoneyPacks.Count; i++) {
      // Example: with a balance of 30, a price of 100 and packs of 50, 120 and 500, 50+30 is 80
      // and falls short, while 120+30 is 150, so the 120 pack is picked. Returns null when no pack
      // is enough.
      if (cashMoneyPacks[i].Reward.cashMoney + Model.model.currentPlayer.cashMoney >= refillPrice) {
        return cashMoneyPacks[i];
      }
    }

    return null;
  }
}
