/*
 * Offers to finish a building's unit training queue at once, for a cash cost derived from the
 * remaining queue time. When the player is short, it offers the cheapest cash pack that covers
 * that cost. Start rejects an empty queue. _Start then picks an analytics store type from the
 * building's supported tags and opens a dialog whose text a coroutine refreshes as the cost falls.
 * Yes either spends cash directly or waits for the product-list and purchase events from
 * IAPWrapper. On success, Done calls FinishQueue, which rechecks the balance, deducts the cost and
 * finishes the queue before the callback runs.
 */
using UnityEngine;
using System.Collections;

public class TrainingQueueUpsellFlow
{
    /// <summary>
    /// In the plain texts, {0} is the cash cost. The CASHMONEY variants take a cash pack's reward
    /// instead, and the bracketed hex tags color that span of the label.
    /// </summary>
    const string TEXT_FINISH_QUEUE = "Do you want to finish training all your units for {0} blood money?";
    const string TEXT_FINISH_QUEUE_CASHMONEY = "You need more blood money to finish training. Do you want to buy a pack of [FFBB00]{0} blood money[FFFFFF] and do it now?";

    const string TEXT_FINISH_QUEUE_FROM_UPGRADE = "You can't upgrade because you're currently training units in here! Do you want to finish training all your units for {0} blood money?";
    const string TEXT_FINISH_QUEUE_CASHMONEY_FROM_UPGRADE = "You can't upgrade because you're currently training units in here! Do you want to buy a pack of [FFBB00]{0} blood money[FFFFFF] and finish training them now?";

	System.Action<bool>	complete;

	Inspectable building;

	DialogBox dialogBox;

    FlurryEvent.StoreType storeType;

    /// <summary>
    /// Selects the wording variants that say an upgrade is blocked by training.
    /// </summary>
    bool upsellFromUpgrade = false;

	public TrainingQueueUpsellFlow()
	{
	}

    public static void Start(Inspectable buildingWithQueue, bool upsellFromUpgradeMenu, System.Action<bool> callback)
	{
        // A queue with no time left has nothing to buy, so only an error popup shows and the
        // callback is never invoked.
        if (Util.GetRemainingUnitQueueTime(buildingWithQueue) <= 0)
        {
            ApocGUI.ErrorPopup("I Am Error", "You can't fast track nothing! Or can you...");
            return;
        }

		new TrainingQueueUpsellFlow() { complete = callback }._Start(buildingWithQueue, upsellFromUpgradeMenu);
	}
	
    void _Start(Inspectable buildingWithQueue, bool upsellFromUpgradeMenu)
	{
		building = buildingWithQueue;
        upsellFromUpgrade = upsellFromUpgradeMenu;

        int cashNeeded = CurrencyTuningValues.MsToCashMoneyUnits(Util.GetRemainingUnitQueueTime(building));

        storeType = FlurryEvent.StoreType.TrainingTroops;

        // Vehicle is tested before Aircraft, so a building tagged with both logs as vehicles. A
        // building with neither tag stays TrainingTroops.
        if (Util.HasTag(buildingWithQueue.me.Properties.Inspectable.shopPlacementConfig.itemTagsSupported, ItemTags.Vehicle))
        {
            storeType = FlurryEvent.StoreType.TrainingVehicles;
        }
        else if (Util.HasTag(buildingWithQueue.me.Properties.Inspectable.shopPlacementConfig.itemTagsSupported, ItemTags.Aircraft))
        {
            storeType = FlurryEvent.StoreType.TrainingAircraft;
        }

        FlurryEvent.LogMonetizeSelect("FastTrack", ItemCategory.FastTrack, FlurryEvent.PurchaseType.SoftCurrency, cashNeeded.ToString(), storeType, 0, 0, 0);
		
		// Only the title and buttons are set here. The body text is written by
		// UpdateDialogBoxCoroutine once the box is ready.
		ApocGUI.DialogBox(
			new DialogBoxConfig()
		{
			titleText = "Finish Now?",
			button1Text = "Yes",
			button2Text = "No",
			onReadyCallback = OnBoxReady
		});
	}
	
	void OnBoxReady(DialogBox box)
	{
		box.Button1Clicked = YesButtonClicked;
		box.Button2Clicked = NoButtonClicked;
		// dialogBox doubles as the coroutine's run flag: DoneWithBox clears it, and the loop exits
		// at its next check.
		dialogBox = box;
		
		// The coroutine runs on the box's own MonoBehaviour, so it stops with the box's object.
		SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(()=>
		{
			box.StartCoroutine(UpdateDialogBoxCoroutine());
		});
	}
	
	IEnumerator UpdateDialogBoxCoroutine()
	{
		// -1 makes the first pass write the text for any non-negative cost.
		int lastCashToFinishQueue = -1;
		
		while (dialogBox != null)
		{
			int secondsToFinish = Util.GetRemainingUnitQueueTime(building);
			
			// If training finishes while the dialog is open, the box closes without invoking the
			// callback.
			if (secondsToFinish <= 0)
			{
				DoneWithBox(dialogBox);
				break;
			}
			
			int cashToFinish = CurrencyTuningValues.MsToCashMoneyUnits(secondsToFinish);
			// The text is rewritten only when the computed cost changes, for example from 12 to
			// 11, not on every frame.
			if ( cashToFinish != lastCashToFinishQueue )
			{
				// The balance is checked on every change, so the text can switch from the
				// cash-pack offer to the direct-spend offer once the falling cost drops to the
				// player's cash.
				if ( Model.model.currentPlayer.cashMoney >= cashToFinish )
				{
                    dialogBox.textLabel.text = string.Format(upsellFromUpgrade ? TEXT_FINISH_QUEUE_FROM_UPGRADE : TEXT_FINISH_QUEUE, cashToFinish);
				}
				else
				{
					ItemStaticProperties cashPack = UpsellHelpers.FindCheapestCashPack( cashToFinish );

                    if (upsellFromUpgrade)
                    {
                        dialogBox.textLabel.text = string.Format(TEXT_FINISH_QUEUE_CASHMONEY_FROM_UPGRADE, cashPack.Reward.cashMoney);
                    }
                    else
                    {
                        dialogBox.textLabel.text = string.Format(TEXT_FINISH_QUEUE_CASHMONEY, cashPack.Reward.cashMoney);
                    }
				}
			}
			
			lastCashToFinishQueue = cashToFinish;
			
			yield return null;
		}
	}
	
	void Done(bool success)
	{
		if (success)
		{
			FinishQueue();
		}
		
		if (complete!=null) complete(success);
	}

	void DoneWithBox(DialogBox box)
	{
		dialogBox = null;
		box.Button1Clicked = null;
		box.Button2Clicked = null;
		box.Close();
	}
	
	void YesButtonClicked(DialogBox box)
	{
		// The cost is recomputed at click time because the queue kept counting down while the
		// dialog was open.
		DoneWithBox(box);
		// Check if the user has enough cash to do this
		int remainingRewardTime = Util.GetRemainingUnitQueueTime(building);
		int cashNeeded = CurrencyTuningValues.MsToCashMoneyUnits(remainingRewardTime);
		if (Model.model.currentPlayer.cashMoney >= cashNeeded)
		{
            FlurryEvent.LogMonetizeResult("FastTrack", FlurryEvent.PurchaseResult.Success);
			// Do it.
			Done(true);
		}
		else
		{
			// Buy the difference in cash
            FlurryEvent.LogMonetizeResult("FastTrack", FlurryEvent.PurchaseResult.Upsell);
			ApocGUI.StartLoading("Fetching Store Items...");
			// Choosing and buying a pack waits until IAPWrapper raises DoneGettingProductList.
			IAPWrapper.Instance.DoneGettingProductList += GotProductList;
		}
	}
	
	void NoButtonClicked(DialogBox box)
	{
		DoneWithBox(box);
		FlurryEvent.LogMonetizeResult("FastTrack", FlurryEvent.PurchaseResult.Cancel);
		Done(false);
	}
	
	void GotProductList(bool success)
	{
		IAPWrapper.Instance.DoneGettingProductList -= GotProductList;
		ApocGUI.StopLoading();			// Done waiting
		
		int remainingRewardTime = Util.GetRemainingUnitQueueTime(building);
		int cashNeeded = CurrencyTuningValues.MsToCashMoneyUnits(remainingRewardTime);
		
		// The pack is chosen from the cost when the list arrives, which can be lower than the cost
		// when Yes was pressed.
		ItemStaticProperties cashPack = UpsellHelpers.FindCheapestCashPack( cashNeeded );

        FlurryEvent.LogMonetizeSelect(cashPack.name, ItemCategory.FastTrack, FlurryEvent.PurchaseType.HardCurrency, cashPack.Prerequisites.IAPprice.ToString(), this.storeType, 0, 0, cashNeeded);

		if (success)
		{
			// Reroute to buy cash pack
			IAPWrapper.Instance.DonePurchasingItem += OnPurchaseComplete;
			IAPWrapper.Instance.PurchaseItem(cashPack, true);
		}
		else
		{
			FlurryEvent.LogMonetizeResult(cashPack, FlurryEvent.PurchaseResult.FailedProductList);
		}
	}

	void OnPurchaseComplete(bool success)
	{
		IAPWrapper.Instance.DonePurchasingItem -= OnPurchaseComplete;
		// A successful purchase leads to FinishQueue, which recomputes the cost against the new
		// balance.
		Done(success);
	}

	void FinishQueue()
	{
		int remainingRewardTime = Util.GetRemainingUnitQueueTime(building);
		int cashNeeded = CurrencyTuningValues.MsToCashMoneyUnits(remainingRewardTime);
		// If the balance is still short after the purchase path, an error shows and nothing is
		// deducted, yet the callback still receives true.
		if (Model.model.currentPlayer.cashMoney < cashNeeded)
		{
			ApocGUI.ErrorPopup("Short changed", "Something went wrong with your purchase, so you don't have enough blood money to fast track your troops.");
            return;
		}

        // This uses the same tag precedence as storeType: Vehicle, then Aircraft, otherwise
        // GroundTroop.
        ItemType itemType = ItemType.GroundTroop;

        if (Util.HasTag(building.me.Properties.Inspectable.shopPlacementConfig.itemTagsSupported, ItemTags.Vehicle))
        {
            itemType = ItemType.Vehicle;
        }
        else if (Util.HasTag(building.me.Properties.Inspectable.shopPlacementConfig.itemTagsSupported, ItemTags.Aircraft))
        {
            itemType = ItemType.Aircraft;
        }

        FlurryEvent.LogFinishNow(building.me.Properties.name, ItemCategory.FastTrack, itemType, building.me.Properties.Cost.secondsToComplete, remainingRewardTime * 1000, cashNeeded);
		// The deduction uses the cost computed above. FinishQueueNow runs last, after the queue
		// time has been read for the cost and the log.
		Model.model.currentPlayer.cashMoney -= cashNeeded;

		building.FinishQueueNow();
	}
}
