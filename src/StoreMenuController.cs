/*
 * Premium store menu that lists the current shop's items as buy buttons, sizes the scroll area to
 * the screen's aspect ratio, and routes purchases either through an in-game confirmation dialog or
 * through IAPWrapper. Show subscribes to the IAP product-list event and unsubscribes on hide; item
 * buttons refresh whenever the product list or an IAP purchase finishes. Closing while the product
 * list is still loading waits until loading ends, and closing does nothing while the close button
 * is hidden during the tutorial.
 */
using System.Collections.Generic;

using UnityEngine;

using Debug = Studios.StrategyZ.Assertions.Debug;
using com.sydaza.adapters.mobage;

public class StoreMenuController : MenuController
{
	public UIPanel dragPanel;
	public UI_UnitList shopList;
	public ShopPlacementConfiguration iapShop; // Assign in inspector.
	
	private UIDraggablePanel draggablePanelComponent;
	[HideInInspector]
	public ShopPlacementConfiguration currentShop; // Currently active shop.

	private bool initialized;

	/// <summary>
	/// Clip width as authored, captured once so each adjustment scales from the original rather
	/// than compounding.
	/// </summary>
	private float originalDragAreaWidth; // For adjusting dragging area clip range for different resolutions.

	private ResourceHUDController resourceHUDController;

	// Overridden to make sure IAP server sync completes before closing, so resources are in the correct state.
	private void DoneClose(bool x)
	{
		// Runs once when the pending product-list fetch ends: stops the spinner, unsubscribes
		// itself, then closes.
		ApocGUI.StopLoading();
		IAPWrapper.Instance.DoneGettingProductList -= DoneClose;
		Close();
	}

    public override void OnCloseButton(UIBasicButton button)
    {
		// While products are still loading the close waits: a spinner shows and the normal refresh
		// handler is swapped for DoneClose.
		if ( !IAPWrapper.Instance.GettingItems )
		{
			Close();
		}
		else
		{
			ApocGUI.StartLoading("Please wait...");
			IAPWrapper.Instance.DoneGettingProductList -= OnGotIAPItems;
			IAPWrapper.Instance.DoneGettingProductList += DoneClose;
		}
    }
	
	public override void Show(bool show)
	{
		base.Show(show);

		resourceHUDController = GUIControllers.GetController<ResourceHUDController>();
		resourceHUDController.Show( show );

		if(show)
        {
			FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.StorePremium);
			Init();
			shopList.ListItemClicked = OnItemClicked;
			// Subscribed on show and removed on hide so the handler is not added twice.
			IAPWrapper.Instance.DoneGettingProductList += OnGotIAPItems;
			closeButton.Show(MissionSystem.isTutorialComplete); // Disallow closing during tutorial...
		}
        else
        {
			FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.StorePremium);
			shopList.ListItemClicked = null;
			IAPWrapper.Instance.DoneGettingProductList -= OnGotIAPItems;
        }

		SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(()=>
		                                                             {
			MobageAdapter.instance.showBalanceButton(show);
		});

	}

	// Called each time the store is shown.
	public void Init()
	{
		// Falls back to the IAP shop when no shop has been chosen.
		if(currentShop == null)
		{
			currentShop = iapShop;
		}
		
		// The first init records the drag width and builds the list; later inits only
		// re-initialise the existing buttons, so the list contents stay as first built.
		if(!initialized)
		{
			originalDragAreaWidth = dragPanel.clipRange.z;
			initialized = true;
			
			SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(delegate(bool obj) { // Did it to fix the position of the dragging area
				
				List<ItemStaticProperties> list = Util.GetShopList( currentShop );
				shopList.Init( list );
				
				// Initialize the buttons in the list to be "buy" buttons
				foreach(var unitListItem in shopList.listItems)
				{
					var itemDisplayButton = unitListItem.gameObject.GetComponent<ItemDisplayButton>();
					itemDisplayButton.Init( unitListItem.unitInfo );
					itemDisplayButton.buyButton.label.text = "buy";
				}
				
				AdjustDragAreaClipping();
				
				if(draggablePanelComponent == null)
				{
					draggablePanelComponent = dragPanel.GetComponent<UIDraggablePanel>();
				}
				draggablePanelComponent.ResetPosition();
				
			});
		}
		else // Subsequent Inits
		{
			SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(delegate(bool obj) { // Did it to fix the position of the dragging area
				
				// Initialize the buttons in the list to be "buy" buttons
				foreach(var unitListItem in shopList.listItems)
				{
					var itemDisplayButton = unitListItem.gameObject.GetComponent<ItemDisplayButton>();
					itemDisplayButton.Init( unitListItem.unitInfo );
					itemDisplayButton.buyButton.label.text = "buy";
				}
				
			});
		}
	}

	private void OnGotIAPItems (bool success)
	{
		RefreshButtons();
	}

	// Assumes that we are clamping horizontally and vertically.
	private void AdjustDragAreaClipping()
	{
		// The designed resolution is 1024 x 768 (4:3) pixels, so adjust the drag area to match the current screen ratio.
		float screenRatio = ((float)Screen.width / Screen.height);
		// Scales by the ratio to 4:3: on a 1136x640 screen 1.775 / 1.333 gives about 1.33, so a
		// 600-wide area becomes about 799; on a 4:3 screen it is unchanged.
		float bestDragAreaWidth = originalDragAreaWidth * screenRatio / (4f / 3);
		
		dragPanel.clipRange = new Vector4(dragPanel.clipRange.x, dragPanel.clipRange.y, bestDragAreaWidth, dragPanel.clipRange.w);
	}

	public void RefreshButtons()
	{
		foreach(var unitListItem in shopList.listItems)
		{
			var itemDisplayButton = unitListItem.gameObject.GetComponent<ItemDisplayButton>();
			itemDisplayButton.Refresh();
		}

		MobageAdapter.instance.showBalanceButton(true);
	}

	private void OnItemClicked(UI_UnitListItem obj)
	{
		ItemStaticProperties props = obj.unitInfo;

		// Items with an empty IAP field go through a yes/no dialog and Purchase with in-game
		// currency; all others go to IAPWrapper.
		if(props.Prerequisites.IAP == string.Empty)
		{
			FlurryEvent.LogMonetizeSelect(props, FlurryEvent.PurchaseType.SoftCurrency, props.Cost.cashMoney.ToString(), FlurryEvent.StoreType.PremiumStore, 0, 0, 0);

			DialogBoxConfig config = new DialogBoxConfig()
			{
				titleText = "buy",
				bodyText = string.Format("Do you wish to purchase\n{0}?", props.itemId.Name),
                button1Text = "yes", 
                button2Text = "no",
                button1Enabled = true,
                button2Enabled = true,
				onReadyCallback = (x) =>
                {
                    x.Button1Clicked = (y) =>
                    {
                        // Both handlers close the dialog and clear both callbacks before acting.
                        x.Close();
                        x.Button1Clicked = null;
                        x.Button2Clicked = null;
                    	Purchase.TryPurchaseStoreItem(props, (success) =>
    					{
                            if(success)
                            {
    							ItemStaticProperties.buyItem(props);
                                // Only the first granted reward is previewed and checked for the
                                // equipment badge.
                                var rewards = Model.model.currentPlayer.GiveContractReward(props, props.Reward, 1);
								if(rewards.Count > 0)
								{
									ApocGUI.LootPreview(rewards[0]);
									if(Util.HasTag(rewards[0].itemTags, ItemTags.Equipment))
									{
										BadgeManager.hasNewEquipment = true;
										BadgeManager.ToggleItemBadge(rewards[0], true);
									}
								}

								ApocGUI.Notification(props.itemId.Name + " purchased", Color.green);
								// The player is saved before the buttons are refreshed.
								Model.model.save();
    							RefreshButtons();
    						}
    					});
                    };
                    x.Button2Clicked = (y) => {
                        x.Close();
                        x.Button1Clicked = null;
                        x.Button2Clicked = null;
                        FlurryEvent.LogMonetizeResult(props, FlurryEvent.PurchaseResult.Cancel);
                    };
                }
			};

			ApocGUI.DialogBox(config);
		}
		else
		{
            FlurryEvent.LogMonetizeSelect(props, FlurryEvent.PurchaseType.HardCurrency, props.Prerequisites.IAPprice, FlurryEvent.StoreType.PremiumStore, 0, 0, 0);
			// Subscribed per purchase; OnPurchaseComplete removes itself, so each purchase gets
			// one refresh.
			IAPWrapper.Instance.DonePurchasingItem += OnPurchaseComplete;
			IAPWrapper.Instance.PurchaseItem(props, true);
		}
	}

	private void OnPurchaseComplete (bool success)
	{
		IAPWrapper.Instance.DonePurchasingItem -= OnPurchaseComplete;
		RefreshButtons();
	}


	public override void Close()
	{
		// Every close is ignored while the close button is hidden, as during the tutorial,
		// including the deferred one from DoneClose.
		if(!closeButton.gameObject.activeInHierarchy)
		{
			return;
		}

		base.Close();
	}

}
