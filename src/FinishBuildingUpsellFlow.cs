/*
 * Runs a "finish this building now" purchase for a Buildable under construction. The remaining
 * contract time is turned into a cash price: a price of zero or less finishes the building at
 * once, and any other price opens a Yes/No dialog. While the box is open, a coroutine rewrites its
 * text whenever the price changes. A subscription to the building's contract-finished event closes
 * the box if construction ends first. Yes either spends the player's cash or fetches the store
 * product list and buys a cash pack, then finishes; most paths end by passing the outcome to the
 * callback given to Start.
 */
using UnityEngine;
using System.Collections;
using System;

public class FinishBuildingUpsellFlow
{
	/// <summary>
	/// {0} receives the current cash price, rewritten by the update coroutine as it changes.
	/// </summary>
	private const string TEXT_FINISH = "Would you like to finish this building immediately for {0} blood money?";
	/// <summary>
	/// {0} receives the chosen pack's reward amount, not the price; the bracketed hex codes are
	/// colour markup inside the label text.
	/// </summary>
	private const string TEXT_FINISH_CASH = "You need more blood money to finish this building. Do you want to buy a pack of [FFBB00]{0} blood money[FFFFFF] and finish building now?";
	
	/// <summary>
	/// Set by Start; Done invokes it with the outcome and does nothing when it is null.
	/// </summary>
	private Action<bool> complete = null;
	private Buildable buildingToFinish = null;
	private DialogBox dialogBox = null;
	private ItemStaticProperties finalCashPack = null;
	
	/// <summary>
	/// Read afresh on every use and null whenever Model.modelIsAvailable is false.
	/// </summary>
	private Player player
	{
		get
		{
			if(Model.modelIsAvailable)
			{
				return Model.model.currentPlayer;
			}
			return null;
		}
	}
	
	/// <summary>
	/// Each call builds its own instance, so each flow keeps its own building, box and pack. With
	/// no build contract it shows an error and returns without invoking the callback.
	/// </summary>
	public static void Start(Buildable buildable, Action<bool> callback)
	{
		if(buildable.buildContract == null)
		{
			ApocGUI.ErrorPopup("I am Error", "Tried to prompt for finish now, but couldn't find a build contract for" + buildable.me.Properties.itemId.Name);
			return;
		}
		new FinishBuildingUpsellFlow { complete = callback }._Start(buildable);
	}
	
	private void _Start(Buildable buildable)
	{
		buildingToFinish = buildable;
		// Remaining time is total minus active milliseconds; e.g. 600000 total with 450000 active
		// leaves 150000 ms, which MsToCashMoneyBuildings converts to the price.
		long millisecondsLeftOnContract = buildingToFinish.buildContract.millisecondsTotalToFinishContract - buildingToFinish.buildContract.millisecondsAcitve;
		int cashToFinishContract = CurrencyTuningValues.MsToCashMoneyBuildings(millisecondsLeftOnContract);

		FlurryEvent.LogMonetizeSelect(buildingToFinish.me.Properties.name, ItemCategory.SpeedUp, FlurryEvent.PurchaseType.SoftCurrency, cashToFinishContract.ToString(), FlurryEvent.StoreType.BuildingSpeedup, 0, 0 , 0);
				
		// A zero or negative price skips the dialog, logs a successful purchase and finishes
		// directly.
		if(cashToFinishContract > 0)
		{
			DialogBoxConfig config = new DialogBoxConfig()
			{
				titleText = "Finish Now?",
				button1Text = "Yes",
				button2Text = "No",
				onReadyCallback = OnBoxReady
			};
			
			// The box's text is not set here; OnBoxReady wires the buttons and starts the
			// coroutine that writes it.
			ApocGUI.DialogBox(config);
		}
		else
		{
			FlurryEvent.LogMonetizeResult(buildingToFinish.me.Properties, FlurryEvent.PurchaseResult.Success);
			FinishBuilding();
		}
	}
	
	void Done(bool success)
	{
		if(complete != null)
		{
			complete(success);
		}
	}
	
	void OnBoxReady(DialogBox box)
	{
		box.Button1Clicked = YesButtonClicked;
		box.Button2Clicked = NoButtonClicked;
		dialogBox = box;
		// Closes the box if construction ends while it is open; DoneWithBox removes this handler
		// again.
		buildingToFinish.OnBuildContractFinished += OnBuildingFinishedWhileBoxOpen;
		// The coroutine starts a frame later and runs on the box's own MonoBehaviour, so Unity
		// stops it if that object is destroyed.
		SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(() =>
		{
			box.StartCoroutine(UpdateFinishNowCoroutine());
		});
	}
	
	IEnumerator UpdateFinishNowCoroutine()
	{
		// Starts at -1 so the first pass writes the label for any non-negative price.
		int lastCashToFinishContract = -1;
		// Runs once per frame until DoneWithBox clears dialogBox.
		while(dialogBox != null)
		{
			long millisecondsLeftOnContract = buildingToFinish.buildContract.millisecondsTotalToFinishContract - buildingToFinish.buildContract.millisecondsAcitve;
			int cashToFinishContract = CurrencyTuningValues.MsToCashMoneyBuildings(millisecondsLeftOnContract);
			// The label is rewritten only when the price changes, e.g. from 12 to 11 as time
			// passes.
			if(cashToFinishContract != lastCashToFinishContract)
			{
				if(player.cashMoney >= cashToFinishContract)
				{
					dialogBox.textLabel.text = string.Format(TEXT_FINISH, cashToFinishContract);
				}
				else
				{
					ItemStaticProperties cashPack = UpsellHelpers.FindCheapestCashPack(cashToFinishContract);

					if((cashPack != null))
					{
						dialogBox.textLabel.text = string.Format(TEXT_FINISH_CASH, cashPack.Reward.cashMoney);
					}
					else
					{
						// Because lastCashToFinishContract is still updated below, this popup
						// repeats only when the price changes.
						ApocGUI.ErrorPopup("Oops!", "Sorry, we couldn't find a product that fits your description.");
					}
				}
			}
			lastCashToFinishContract = cashToFinishContract;
			yield return null;
		}
	}
	
	/// <summary>
	/// Nothing was bought, so the flow closes the box and reports false.
	/// </summary>
	void OnBuildingFinishedWhileBoxOpen(DateTime? timeFinished)
	{
		DoneWithBox(dialogBox);
		Done(false);
	}
	
	/// <summary>
	/// Clearing dialogBox first ends the coroutine loop on its next frame; the event and button
	/// handlers are removed before closing so later events or clicks no longer reach this flow.
	/// </summary>
	void DoneWithBox(DialogBox box)
	{
		dialogBox = null;
		if(buildingToFinish != null)
		{
			buildingToFinish.OnBuildContractFinished -= OnBuildingFinishedWhileBoxOpen;
		}
		box.Button1Clicked = null;
		box.Button2Clicked = null;
		box.Close();
	}
	
	void YesButtonClicked(DialogBox box)
	{
		DoneWithBox(box);
		// The price is recomputed at click time, since it may have dropped while the box was open.
		long millisecondsLeftOnContract = buildingToFinish.buildContract.millisecondsTotalToFinishContract - buildingToFinish.buildContract.millisecondsAcitve;
		int cashToFinishContract = CurrencyTuningValues.MsToCashMoneyBuildings(millisecondsLeftOnContract);
		
		if(player.cashMoney >= cashToFinishContract)
		{
			FlurryEvent.LogMonetizeResult(buildingToFinish.me.Properties, FlurryEvent.PurchaseResult.Success);
			FinishBuilding();
		}
		else
		{
			// Kept in a field because GotProductList and OnPurchaseComplete act on the same pack.
			finalCashPack = UpsellHelpers.FindCheapestCashPack(cashToFinishContract);
			FlurryEvent.LogMonetizeResult(finalCashPack, FlurryEvent.PurchaseResult.Upsell);
			ApocGUI.StartLoading("Fetching Store Items...");
			// The purchase waits for the store's product list; GotProductList removes this handler
			// on its first call.
			IAPWrapper.Instance.DoneGettingProductList += GotProductList;
		}
	}
	
	void NoButtonClicked(DialogBox box)
	{
		// The cancel is logged against the building when the player could pay, otherwise against
		// the pack that would have been offered.
		DoneWithBox(box);
		long millisecondsLeftOnContract = buildingToFinish.buildContract.millisecondsTotalToFinishContract - buildingToFinish.buildContract.millisecondsAcitve;
		int cashToFinishContract = CurrencyTuningValues.MsToCashMoneyBuildings(millisecondsLeftOnContract);
		
		if(player.cashMoney >= cashToFinishContract)
		{
			FlurryEvent.LogMonetizeResult(buildingToFinish.me.Properties, FlurryEvent.PurchaseResult.Cancel);
		}
		else
		{
			ItemStaticProperties cashPack = UpsellHelpers.FindCheapestCashPack(cashToFinishContract);
			FlurryEvent.LogMonetizeResult(cashPack, FlurryEvent.PurchaseResult.Cancel);
		}
		
		Done(false);
	}

	void GotProductList (bool success)
	{
		// Unsubscribing first makes this handler run once per request.
		IAPWrapper.Instance.DoneGettingProductList -= GotProductList;
		ApocGUI.StopLoading();
		FlurryEvent.LogMonetizeSelect(finalCashPack.name, ItemCategory.SpeedUp, FlurryEvent.PurchaseType.HardCurrency, finalCashPack.Prerequisites.IAPprice, FlurryEvent.StoreType.BuildingSpeedup, 0, 0 , 0);
		if(success)
		{
			IAPWrapper.Instance.DonePurchasingItem += OnPurchaseComplete;
			IAPWrapper.Instance.PurchaseItem(finalCashPack, false);
		}
		else
		{
			FlurryEvent.LogMonetizeResult(finalCashPack, FlurryEvent.PurchaseResult.FailedProductList);
			Done(false);
		}
	}
	
	void OnPurchaseComplete(bool success)
	{
		IAPWrapper.Instance.DonePurchasingItem -= OnPurchaseComplete;		
		// Logs Success or FailedPayment against the pack that was bought.
		FlurryEvent.LogMonetizeResult(finalCashPack, (success)? FlurryEvent.PurchaseResult.Success : FlurryEvent.PurchaseResult.FailedPayment);
	
		if(success)
		{	
			// FinishBuilding recomputes the price and reads the balance again after the purchase.
			FinishBuilding();
		}
		else
		{
			Done(false);	
		}
	}
	
	void FinishBuilding()
	{
		// Guards against the contract having ended during the dialog or store steps; it notifies
		// and returns without invoking the callback.
		if(buildingToFinish == null || !buildingToFinish.IsUnderConstruction())
		{
			ApocGUI.Notification("The building has already finished.");
			return;		
		}

		long millisecondsLeftOnContract = buildingToFinish.buildContract.millisecondsTotalToFinishContract - buildingToFinish.buildContract.millisecondsAcitve;
		int cashToFinishContract = CurrencyTuningValues.MsToCashMoneyBuildings(millisecondsLeftOnContract);

		// Cash is deducted only if the balance still covers the price at this moment.
		if(player.cashMoney >= cashToFinishContract)
		{
			FlurryEvent.LogFinishNow(buildingToFinish.me.Properties, millisecondsLeftOnContract, cashToFinishContract);
			
			// Deducts the cash, completes the contract, then reinitialises the building's home
			// modules.
			player.cashMoney -= cashToFinishContract;
			buildingToFinish.buildContract.FinishNow(buildingToFinish);
			buildingToFinish.me.InitHomeModules();

			// A building tagged CommandCenter also triggers a player level update.
			if (Util.HasTag(buildingToFinish.me.Properties.itemTags, ItemTags.CommandCenter))
			{
				player.updatePlayerLevel();
			}

		}
		Done(true);
	}
}
