/*
 * Checks whether the current player can afford an item's cash cost and, when they can't, offers
 * the cheapest cash pack that covers it in a Yes/No dialog, then buys that pack through IAPWrapper
 * if the player accepts. Each Start call builds a new instance that holds the callback and the
 * selected pack across the asynchronous steps: the dialog click, the product list event and then
 * the purchase event. Each IAPWrapper handler unsubscribes itself when it fires.
 */
using UnityEngine;

public class StoreUpsellFlow
{
	System.Action<bool>	complete;

	public ItemStaticProperties selectedCashPack;

	public StoreUpsellFlow()
	{
	}

	public static void Start( ItemStaticProperties item, System.Action<bool> callback )
	{
		// complete is set before _Start runs so that the affordable path can report at once. After
		// that, the instance is reached only through the delegates it registers.
		new StoreUpsellFlow() { complete = callback }._Start(item);
	}
	
	void _Start(ItemStaticProperties item)
	{
		int cashNeeded = item.Cost.cashMoney;
		
		// If no model is loaded, the player is treated as short of cash and the upsell follows.
		// Example: a cost of 50 with a balance of 50 reports true at once, with no dialog.
		if (Model.model != null && Model.model.currentPlayer.cashMoney >= cashNeeded)
		{
			FlurryEvent.LogMonetizeResult(item, FlurryEvent.PurchaseResult.Success);
			
			if (complete!=null) complete(true);
			
			return;
		}
		
		FlurryEvent.LogMonetizeResult(item, FlurryEvent.PurchaseResult.Upsell);
		
		// selectedCashPack is read by every later handler, so it must be set before the dialog can
		// be answered.
		selectedCashPack = UpsellHelpers.FindCheapestCashPack(cashNeeded);
		
		FlurryEvent.LogMonetizeSelect(selectedCashPack, FlurryEvent.PurchaseType.HardCurrency, selectedCashPack.Prerequisites.IAPprice, FlurryEvent.StoreType.PremiumStore, 0, 0, 0);
		
		ApocGUI.DialogBox(
			new DialogBoxConfig()
		{
			titleText = "Need More Cash",
			bodyText = string.Format("You don't have enough blood money for {0}. Do you want to buy a pack of {1} to get it now?", item.itemId.Name, selectedCashPack.Reward.cashMoney),
			button1Enabled = true,
			button2Enabled = true,
			button1Text = "Yes",
			button2Text = "No",
			onReadyCallback = delegate(DialogBox box) 
			{
				box.Button1Clicked = OnAcceptCashPack;
				box.Button2Clicked = OnDeclineCashPack;
				
			}
		});
	}
	
	void DoneWithBox(DialogBox box)
	{
		box.Button1Clicked = null;
		box.Button2Clicked = null;
		box.Close();
	}
	
	void OnDeclineCashPack(DialogBox obj)
	{
		FlurryEvent.LogMonetizeResult(selectedCashPack, FlurryEvent.PurchaseResult.Cancel);

		DoneWithBox(obj);
		Done(false);
	}

	void OnAcceptCashPack(DialogBox obj)
	{
		// The purchase waits until IAPWrapper raises DoneGettingProductList, and GotProductList
		// carries the flow on from there.
		DoneWithBox(obj);
		
		ApocGUI.StartLoading("Fetching store items...");
		IAPWrapper.Instance.DoneGettingProductList += GotProductList;
	}
	
	void GotProductList(bool success)
	{
		// Unsubscribing first keeps a later product-list refresh from starting this purchase
		// again.
		IAPWrapper.Instance.DoneGettingProductList -= GotProductList;
		
		ApocGUI.StopLoading();			// Done waiting
		
		if (success)
		{
			// Reroute to buy cash pack
			IAPWrapper.Instance.DonePurchasingItem += OnPurchaseComplete;
			IAPWrapper.Instance.PurchaseItem(selectedCashPack, false);
		}
		else
		{
			FlurryEvent.LogMonetizeResult(selectedCashPack, FlurryEvent.PurchaseResult.FailedProductList);
			
			Done(false);
		}
	}

	void OnPurchaseComplete(bool success)
	{
		if (success)
		{
			FlurryEvent.LogMonetizeResult(selectedCashPack, FlurryEvent.PurchaseResult.Success);
		}
		else
		{
			FlurryEvent.LogMonetizeResult(selectedCashPack, FlurryEvent.PurchaseResult.Cancel);
		}

		// Both outcomes detach the handler before reporting, so a later purchase elsewhere can't
		// re-enter this flow.
		IAPWrapper.Instance.DonePurchasingItem -= OnPurchaseComplete;
		
		Done(success);
	}
	
	void Done(bool success)
	{
		if (complete!=null) complete(success);
	}
}
