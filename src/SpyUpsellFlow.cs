/*
 * Runs a one-off spy purchase dialog. Start creates a flow that keeps the spy, its cost and the
 * completion callback. With enough blood money, the dialog offers the spy directly. Otherwise it
 * offers the cheapest cash pack for the cost, waits for the store product list, buys the pack
 * through IAPWrapper, then checks the balance again. The callback gets true only when cashMoney is
 * at least the cost, false on decline, and is not called when the product list or the store
 * purchase fails.
 */
using UnityEngine;
using System;

public class SpyUpsellFlow
{
	private const string TEXT_BUY_SPY = "You can get a {0} right now for {1} blood money. Ready to get your sneak on?";
	private const string TEXT_BUY_SPY_CASHMONEY = "You need more blood money to get a {0}. Wanna buy a pack of [FFBB00]{1} blood money[FFFFFF] and get it now?";
	
	ItemStaticProperties cashPackToBuy;
	Action<bool> complete;
	ItemStaticProperties spyToBuyNow;
	int costToBuyItNow;
	
	public static void Start(ItemStaticProperties spyProps, int cost, Action<bool> callback)
	{
		// The instance stays reachable only through the delegates it registers with the dialog and
		// IAPWrapper.
		SpyUpsellFlow flow = new SpyUpsellFlow();
		flow.complete = callback;
		flow._Start(spyProps, cost);
	}
	
	void _Start(ItemStaticProperties spyProps, int cost)
	{
		// save off stuff
		this.spyToBuyNow = spyProps;
		this.costToBuyItNow = cost;

		DialogBoxConfig config = new DialogBoxConfig();
		config.titleText = "Spyz4Cash";
		config.button1Text = "Yes";
		config.button2Text = "No";
		
		config.button1Event = FlurryEvent.ButtonEvent.STAGING_SpyBuyItNowAccept;
		
		LogSpyPurchaseSelect();
		
		if (Model.model.currentPlayer.cashMoney >= costToBuyItNow)
		{
			// we can buy it now
			this.cashPackToBuy = null;
			config.bodyText = string.Format(TEXT_BUY_SPY, spyToBuyNow.itemId.Name, costToBuyItNow);
			config.onReadyCallback = obj => {
				obj.Button1Clicked = OnAcceptSpy;
				obj.Button2Clicked = OnDeclineSpy;
			};
		}
		else
		{
			// we need to buy a cashMoney pack
			this.cashPackToBuy = UpsellHelpers.FindCheapestCashPack(this.costToBuyItNow);
			config.bodyText = string.Format(TEXT_BUY_SPY_CASHMONEY, spyToBuyNow.itemId.Name, cashPackToBuy.Reward.cashMoney);
			config.onReadyCallback = obj => {
				obj.Button1Clicked = OnAcceptCashSpy;
				obj.Button2Clicked = OnDeclineSpy;
			};
		}
		
		// During the tutorial the No button is disabled, so the player can only accept.
		if (!MissionSystem.isTutorialComplete)
		 	config.button2Enabled = false;
		ApocGUI.DialogBox(config);
	}
	
	void DoneWithBox(DialogBox box)
	{
		box.Button1Clicked = null;
		box.Button2Clicked = null;
		box.Close();
	}
	
	void OnAcceptSpy(DialogBox box)
	{
		DoneWithBox(box);
		bool bought = this.BuySpy();
		LogSpyPurchaseResult(bought ? FlurryEvent.PurchaseResult.Success : FlurryEvent.PurchaseResult.FailedNotEnoughBloodMoney);
	}
	
	void OnDeclineSpy(DialogBox box)
	{
		LogSpyPurchaseResult(FlurryEvent.PurchaseResult.Cancel);
		DoneWithBox(box);
		if (complete != null)
			complete(false);
	}
	
	void OnAcceptCashSpy(DialogBox box)
	{
		LogSpyPurchaseResult(FlurryEvent.PurchaseResult.Upsell);
		DoneWithBox(box);
		
		ApocGUI.StartLoading("Fetching Store Items...", null);
		// The handler waits for the next DoneGettingProductList event and removes itself there, so
		// one list result leads to at most one purchase attempt.
		IAPWrapper.Instance.DoneGettingProductList += GotProductList;
	}
	
	void GotProductList(bool success)
	{
		IAPWrapper.Instance.DoneGettingProductList -= GotProductList;
		ApocGUI.StopLoading();
		
		LogUpsellSelect();
		if (success) 
		{
			IAPWrapper.Instance.DonePurchasingItem += OnPurchaseComplete;
			IAPWrapper.Instance.PurchaseItem( cashPackToBuy, false );
		}
		else
		{
			LogUpsellResult(FlurryEvent.PurchaseResult.FailedProductList);
		}
	}
	
	void OnPurchaseComplete( bool success )
	{
		// Unsubscribing first means one purchase result is handled once. On success, BuySpy checks
		// the balance again, and the callback gets false if the pack still left too little.
		IAPWrapper.Instance.DonePurchasingItem -= OnPurchaseComplete;
			
		if (success) 
		{
			bool bought = this.BuySpy();
			if (bought == true)	
				LogUpsellResult(FlurryEvent.PurchaseResult.Success);
			else
				LogUpsellResult(FlurryEvent.PurchaseResult.FailedNotEnoughBloodMoney);
		}
		else
		{
			LogUpsellResult(FlurryEvent.PurchaseResult.FailedIAP);
		}
	}
	
	bool BuySpy()
	{
		// For example, a cost of 50 with 40 cashMoney gives false, and 50 or more gives true.
		bool bought = Model.model.currentPlayer.cashMoney >= this.costToBuyItNow;
		if (complete != null)
			complete(bought);
		return bought;
	}
	
	#region Flurry Logging
	
	void LogSpyPurchaseSelect()
	{
		if (!MissionSystem.isTutorialComplete)
			return;
		FlurryEvent.LogMonetizeSelect(
			this.spyToBuyNow,
			FlurryEvent.PurchaseType.SoftCurrency,
			this.costToBuyItNow.ToString(),
			FlurryEvent.StoreType.SpyMode,
			0,0,0);
	}
	
	void LogSpyPurchaseResult(FlurryEvent.PurchaseResult result)
	{
		if (!MissionSystem.isTutorialComplete)
			return;
		FlurryEvent.LogMonetizeResult(
			this.spyToBuyNow,
			result);
	}
	
	void LogUpsellSelect()
	{
		if (!MissionSystem.isTutorialComplete)
			return;
		FlurryEvent.LogMonetizeSelect(
			this.cashPackToBuy.name,
			ItemCategory.Spy,
			FlurryEvent.PurchaseType.HardCurrency,
			this.cashPackToBuy.Reward.cashMoney.ToString(),
			FlurryEvent.StoreType.SpyMode,0,0,
			this.costToBuyItNow);
	}
	
	void LogUpsellResult(FlurryEvent.PurchaseResult result)
	{
		if (!MissionSystem.isTutorialComplete)
			return;
		FlurryEvent.LogMonetizeResult(
			this.cashPackToBuy,
			result);
	}
	
	#endregion
}
