/*
 * Fills the build menu for the shop in currentShop. Init sets the title, then on the next frame
 * builds the item list and wires each ItemDisplayButton. During the tutorial it also applies the
 * active tutorial mission's intro commands to matching store items. It then widens the drag area
 * for the screen's aspect ratio, resets the scroll position and refreshes the buttons. Closing
 * returns to HomeState, but only while the close button is active.
 */
using UnityEngine;

public class BuildController : MenuController 
{
	public UIPanel dragPanel;
    public UI_UnitList buildingList;
    public ShopPlacementConfiguration buildingShop;
    public ShopPlacementConfiguration turretShop;
    public ShopPlacementConfiguration resourceShop;
    public ShopPlacementConfiguration debugShop;
    
	UIDraggablePanel draggablePanelComponent;
	
	[HideInInspector] public ShopPlacementConfiguration currentShop;

	bool initialized;
	float originalDragAreaWidth;
	
	public void Init()
	{
		if(!initialized)
		{
			// Captured once, so repeated Init calls scale from the designed width rather than from
			// one that is already widened.
			originalDragAreaWidth = dragPanel.clipRange.z;
			initialized = true;	
		}
		
		string buildMessage = "build";
		if(currentShop == buildingShop)
			buildMessage = "Combat";
		if(currentShop == turretShop)
			buildMessage = "Defense";
		if(currentShop == resourceShop)
			buildMessage = "resources";
		
		MenuBackground.SetTitleText(buildMessage);
		
		// The list is built on the next frame, so the list items are not yet filled when Init
		// returns.
		SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(delegate(bool obj) 
		{
			buildingList.Init(Util.GetShopList(currentShop));

			int count = buildingList.listItems.Count;

			for(int i = 0; i < count;  i++ )
            {
				UI_UnitListItem listItem = buildingList.listItems[i];
	            ItemDisplayButton idb = listItem.gameObject.GetComponent<ItemDisplayButton>();
				// Interaction is re-enabled on every Init, so an item disabled by an earlier
				// tutorial step starts out usable again.
				idb.EnableInteraction(true);
				UIBasicButton buyBtn = idb.buyButton;
				if(buyBtn != null){
					buyBtn.EnableInteraction(true);
				}
	            idb.Init(listItem.unitInfo);
	            if(!MissionSystem.isTutorialComplete)
	            {
					MissionObject mo = MissionSystem.GetActiveMission(MissionType.Tutorial);
					if(mo != null)
		            {
	                    foreach (MissionExecute me in mo.executeIntro)
	                    {
	                        if(me.item == listItem.unitInfo)
	                        {
	                            if(me.command ==(MissionExecute.Command.BounceStoreItem))
	                            {
	                                if(buyBtn != null)
	                                {
										EffectsWidget effect = buyBtn.gameObject.GetComponent<EffectsWidget>();
										// The bounce effect component is added on first use and
										// reused after that.
										if(effect == null)
										{
											effect = buyBtn.gameObject.AddComponent<EffectsWidget>();
										}
										
		                                effect.Activate();
	                                }
	                            }
	                            else if(me.command == MissionExecute.Command.DisableStoreItem)
	                            {
	                                idb.EnableInteraction(false);
	                                if(buyBtn != null)
	                                {
	                                    buyBtn.EnableInteraction(false);
	                                }
	                            }
	                       }
	                    }
		            }
	                if( i >= 4)
	                {
	                    break;
	                }
	            }
			}

			AdjustDragAreaClipping();
			
			// Reset drag position to make  sure the indicator is initialized properly
			if(draggablePanelComponent == null)
				draggablePanelComponent = dragPanel.GetComponent<UIDraggablePanel>();
			
			draggablePanelComponent.ResetPosition();
			
			RefreshButtons();
		});
	}
	
	void AdjustDragAreaClipping()
	{
		float aspectRatio = ((float)Screen.width / (float)Screen.height);
		// Scales the width by the aspect ratio relative to 4:3: a width of 900 on a 16:9 screen
		// becomes 900 × 1.778 / 1.333 = 1200.
		float extraWidth = originalDragAreaWidth * aspectRatio / (4f / 3f);
		dragPanel.clipRange = new Vector4(dragPanel.clipRange.x, dragPanel.clipRange.y, extraWidth, dragPanel.clipRange.w);
	}

	public void RefreshButtons()
	{
		foreach(UI_UnitListItem i in buildingList.listItems)
        {
            ItemDisplayButton tempIDB = i.gameObject.GetComponent<ItemDisplayButton>();
            tempIDB.Refresh();
        }
	}
	
	public override void Show (bool show)
	{
		base.Show (show);
		if(show)
		{
			Init();
			closeButton.Show(MissionSystem.isTutorialComplete);
		}
	}
	
	public override void Close ()
	{
		// Close is ignored while the close button is inactive, which Show arranges until the
		// tutorial is complete.
		if(!closeButton.gameObject.activeInHierarchy)
			return;
		
		base.Close ();
		
		State.setState(HomeState.instance, null);
	}
}
