/*
 * Loads in-app purchase product data from the Mobage bank, and runs purchases that the game server
 * then checks before granting rewards. Init builds a map of shop items keyed by IAP sku and starts
 * GetProductCoroutine, which asks for each product's data and stores it on the item's
 * prerequisites. PurchaseItem checks the session and then runs PurchaseCoroutine, which waits for
 * any product fetch still running, creates a bank transaction and sends its id to Services for
 * checking. The m_gettingItems flag is shared by all of these, and both events report results as a
 * bool.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using Mobage;
using System.Collections.Generic;
using System.Threading;

public class IAPWrapper
{
	private static IAPWrapper instance;
	public static IAPWrapper Instance
	{
		get
		{
			if (instance != null)
			{
				return instance;
			}
			// Created on first access; the instance is assigned before Init runs, so the static is
			// set even in the editor, where Init is skipped.
			return CreateInstance(Model.hardcodedGUIDs.getIAPShopConfiguration());
		}
	}

	private static IAPWrapper CreateInstance(ShopPlacementConfiguration iapShop)
	{
		instance = new IAPWrapper();
		
		if (!Application.isEditor )
        {
            instance.Init(iapShop);
        }
		
		return instance;
	}

	/// <summary>
	/// Keyed by IAP sku; Init replaces the whole map on each fetch.
	/// </summary>
	private Dictionary<string,  ItemStaticProperties> iapMap = new Dictionary<string, ItemStaticProperties>();
	/// <summary>
	/// True when at least one product loaded in the latest fetch.
	/// </summary>
	private bool successfullyGotIAPItems = false;

	/// <summary>
	/// Set by Init and GetProductCoroutine and cleared when a fetch ends; it blocks overlapping
	/// fetches and makes purchases wait.
	/// </summary>
	private bool m_gettingItems = false;
	public bool GettingItems { get { return m_gettingItems; } }

	public event Action<bool> DoneGettingProductList
	{
		add
		{
			// In the editor, or once products have loaded, the handler is called at once with true
			// and is not subscribed.
			if (Application.isEditor || successfullyGotIAPItems)
			{
				value(true);
			}
			else
			{
				doneGettingProductList += value;
				// A list that failed to load is asked for again; one still loading is waited for.
				Init(Model.hardcodedGUIDs.getIAPShopConfiguration());
			}
		}
		remove
		{
			doneGettingProductList -= value;
		}
	}
	/// <summary>
	/// Handlers are not removed after being called, so they run again at the end of every later
	/// fetch.
	/// </summary>
	private event Action<bool> doneGettingProductList;
	public event Action<bool> DonePurchasingItem;

	IEnumerator PurchaseCoroutine(ItemStaticProperties props)
	{
		String transactionID = null;
		bool done = false;
		bool success = false;
		string error = "Unknown Error.";

		// Product data may still be arriving, so the transaction is not created until the fetch
		// finishes.
		while (m_gettingItems)
		{
			yield return null;
		}

		D.Log("Purchase ID: " + props.Prerequisites.IAPdata.itemId);

		BillingItem billingItem = new BillingItem();
		billingItem.item = props.Prerequisites.IAPdata;
		billingItem.quantity = 1;

		BankDebit.createTransactionForItem(props.Prerequisites.IAPdata, 1,
		"empty comment",
		delegate(CancelableAPIStatus status, global::Mobage.Error err, global::Mobage.Transaction transaction) {
			Spam.Log("Create status: " + status.ToString());
			if (err != null) {
				error = err.localizedDescription;
			}
			if (status == CancelableAPIStatus.Success) {
				transactionID = transaction.transactionId;
				// The callback can report Success while the transaction is not Completed; that
				// case still counts as a failure.
				success = transaction.state == global::Mobage.TransactionState.Completed;
				done = true;
			} else {
				D.Log("Purchase Failed.  Status:" + status + " error:" + error);
				success = false;
				done = true;
			}
		});

		while (!done)
		{
			yield return null;
		}

		if (success)
		{

			D.Log("Services Purchase Transaction: " + transactionID);
			// The bank transaction id and the sku go to the game server, and the reward is given
			// only if the server confirms the purchase.
			Services.purchaseItem(delegate(bool purchased) {
				D.Log("Services Purchase Complete: " + purchased);
				ApocGUI.StopLoading();
				if (purchased)
				{
					var lootGiven = Model.model.currentPlayer.GiveContractReward(props, props.Reward, 1, true);

					// GiveContractReward returns a list, but only its first entry is shown as a
					// preview.
					if (lootGiven.Count > 0)
					{
						//show result of IAP to user
						ApocGUI.LootPreview(lootGiven[0]);
					}
					ApocGUI.Notification(props.itemId.Name + " purchased", Color.green);
					Transaction.Log("Transaction validated for " + props.Prerequisites.IAPdata.itemId);
                    OnDonePurchasing(true);
				}
				else
				{
                    ApocGUI.ErrorPopup("Purchase failed", "Unable to verify transaction.  Please contact customer support at www.game-support.example");
						Transaction.Log("Transaction validation failed");
                        OnDonePurchasing(false);
				}
			}, transactionID, props.Prerequisites.IAP, false);
		}
		else
		{
			ApocGUI.StopLoading();
			Transaction.Log("Purchase failed: " + error);
            OnDonePurchasing(false);
		}
	}

	public void PurchaseItem (ItemStaticProperties props, bool reportToFlurry = false)
	{
		// The editor and overrideRequirements skip the store completely, grant the reward directly
		// and save the model.
		if(Application.isEditor || ItemStaticProperties.overrideRequirements)
		{
			if(reportToFlurry)
				FlurryEvent.LogMonetizeResult(props, FlurryEvent.PurchaseResult.Success);

			var lootGiven = Model.model.currentPlayer.GiveContractReward(props, props.Reward, 1, true);

			if (lootGiven.Count > 0)
			{
				ApocGUI.LootPreview(lootGiven[0]);
			}
			ApocGUI.Notification(props.itemId.Name + " purchased", Color.green);
			Model.model.save();
			OnDonePurchasing(true);
		}
		else
		{
			// Missing product data counts as fatal only when no fetch is running; during a fetch
			// the purchase goes ahead and PurchaseCoroutine waits.
			if(!Instance.GettingItems && props.Prerequisites.IAPdata == null)
			{
				if(reportToFlurry)
					FlurryEvent.LogMonetizeResult(props, FlurryEvent.PurchaseResult.FailedProductNotFound);

				ApocGUI.ErrorPopup("Purchase failed", "Unable to retrieve product data.");
				OnDonePurchasing(false);
			}
			else
			{
				Transaction.Log("Purchasing " + props.itemId.Name);

				if(reportToFlurry)
					FlurryEvent.LogMonetizeResult(props, FlurryEvent.PurchaseResult.Success);
				ApocGUI.StartLoading("Purchasing Item...");
				// The purchase coroutine starts only after a session token has been obtained.
				Services.GetSessionIdToken(delegate(bool connected)
                {
                    if (!connected)
                    {
                        ApocGUI.StopLoading();
                        ApocGUI.ErrorPopup("Purchase failed", "Could not connect to server.");
                        OnDonePurchasing(false);
                    }
                    else
                    {
                        SimpleWaitAFrameThenCallback.instance.StartCoroutine(PurchaseCoroutine(props));
                    }
                }, 2);
			}
		}
	}

	IEnumerator GetProductCoroutine ()
	{
		m_gettingItems = true;

		float startTime = Time.time;
		// Starts at the map size and each getItemForId callback lowers it by one, so 3 skus give 3
		// and all are answered at 0.
		int purchasecounter = iapMap.Count;

		bool success = false;

		D.Log("Getting products");
		if (Application.internetReachability != NetworkReachability.NotReachable && MobageLogin.loggedIntoMobage )
        {
            foreach (var item in iapMap.Values)
            {
                D.Log("Getting item for id:" + item.Prerequisites.IAP);
                global::Mobage.BankInventory.getItemForId(item.Prerequisites.IAP, delegate(global::Mobage.SimpleAPIStatus status, global::Mobage.Error error, ItemData itemData)
                {
                    D.Log("Got item for id:" + item.Prerequisites.IAP);
                    // The mutex keeps the counter and map writes from overlapping the wait loop's
                    // reads.
                    purchaseMutex.WaitOne();
                    purchasecounter--;
                    if (status == SimpleAPIStatus.Success)
                    {
                        D.Log("Cast itemdata");
                        D.Log("Item properties=> itemId:" + itemData.itemId + " name:" + itemData.name +  " price:" + itemData.price + " longDescription:'" + itemData.longDescription + "' imageUrl:" + itemData.imageUrl + " originPriceLabel:" + itemData.originPriceLabel + " originCurrencyLabel:" + itemData.originCurrencyLabel + " itemForCash:" + itemData.itemForCash + " originPrice:" + itemData.originPrice);
                        // The result is stored under the itemId the bank returns, so that id must
                        // match a key of iapMap. A price of 100 becomes "100 MC".
                        iapMap[itemData.itemId].Prerequisites.IAPdata = itemData;
                        iapMap[itemData.itemId].Prerequisites.IAPprice = itemData.price.ToString() + " MC";
                        // One successful item is enough: with 3 items and 1 success the fetch
                        // reports true.
                        success = true;
                        D.Log("Got data for id:" + itemData.itemId + " name:" + iapMap[itemData.itemId].itemId.Name + " price:" + iapMap[itemData.itemId].Prerequisites.IAPprice);
                    }
                    else
                    {
                        Warning.Log("Could not retrieve item data for IAP: " + item.itemId.Name + ", " + error.description);
                    }
                    purchaseMutex.ReleaseMutex();
                });
            }
        }
        else
        {
            // Offline or not logged in, no requests are sent, the flag is cleared and listeners
            // get false.
            ApocGUI.ErrorPopup("Connection", "Must be connected to the internet in order to purchase items");
            m_gettingItems = false;
            OnDoneGettingProductList(success);
            yield break;
        }

        // Waits at most 10 seconds of game time, leaving early once every callback has been
        // answered.
        while (Time.time < startTime + 10f)
        {
            D.Log("Waiting for " + purchasecounter + " more items.");
            purchaseMutex.WaitOne();
            if (purchasecounter <= 0)
            {
                break;
            }
            purchaseMutex.ReleaseMutex();

            yield return null;
        }

		D.Log("Remaining count: " + purchasecounter +" succes: " + success);
		m_gettingItems = false;
		OnDoneGettingProductList(success);
	}

	void Init(ShopPlacementConfiguration iapShop)
	{
		// A fetch already running is not restarted; callers wait for its result through the event.
		if (m_gettingItems) return;
		
		m_gettingItems = true;
		var itemList = Util.GetShopList(iapShop);

		// Organize the shop list by unique IAP skus
		itemList = itemList.GroupBy(x => x.Prerequisites.IAP).Select(x => x.First()).ToList();

		// Items were first grouped by sku, keeping the first of each group, so ToDictionary meets
		// no duplicate keys; items with an empty sku are left out.
		iapMap = itemList.Where(x => x.Prerequisites.IAP != String.Empty).ToDictionary(x => x.Prerequisites.IAP, x => x);
		
		SimpleWaitAFrameThenCallback.instance.StartCoroutine(GetProductCoroutine());
	}

	private void OnDoneGettingProductList(bool success)
	{
		// The stored flag lets later subscribers be answered at once.
		successfullyGotIAPItems = success;
		if(doneGettingProductList != null)
			doneGettingProductList(success);
	}

	private void OnDonePurchasing(bool success)
	{
		if(DonePurchasingItem != null)
			DonePurchasingItem(success);
	}
	/// <summary>
	/// Shared by the product callbacks and the wait loop in GetProductCoroutine.
	/// </summary>
	private Mutex purchaseMutex = new Mutex();
}
