/*
 * Building scrap page: shows the small detail panel in scrap mode and, on confirm, refunds part of
 * the building's cost and removes the building. OnScrapBuilding refuses while the building's unit
 * queue has entries. Otherwise it adds the refund to the player's resources, takes the building
 * off the grid and closes the menu. Half a second later it removes the building from the player's
 * item instances, plays the scrap effect, destroys the object and recomputes resource caps.
 */
using UnityEngine;

public class BuildingDetailMenu_Scrap : MenuPage
{
	BuildingDetailMenuController controller;
	
	public override void Show(bool show)
	{
		base.Show(show);
		if (show)
		{
			OnShow();
		}
		else
		{
			OnHide();
		}		
	}
	
	private void OnShow()
	{
		if (controller == null)
		{
			controller = menuController as BuildingDetailMenuController;
		}

		controller.backgroundSmall.SetActive(true);
		controller.itemDetailPanelSmall.gameObject.SetActive(true);
		
		controller.itemDetailPanelSmall.Init(controller.buildingInstance, ItemDetailPanel.PanelType.BuildingScrap, (ItemStaticProperties)null);
		controller.itemDetailPanelSmall.ScrapBuildingConfirm = OnScrapBuilding;
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.BuildingScrap, controller.buildingInstance.Properties);
	}
	
	private void OnHide()
	{
		if (controller.buildingInstance != null)
		{
			FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.BuildingScrap, controller.buildingInstance.Properties);
		}
	}	
		
	private void OnScrapBuilding(ItemInstance instance)
	{
		Inspectable inspectable = instance.GetComponent<Inspectable>();
		if ((inspectable != null) && (inspectable.unitQueue != null) && inspectable.unitQueue.Count > 0)
		{
			ApocGUI.ErrorPopup("scrap building", "You're training units in there! You wouldn't want to tear the place down around them, would you? Wait until they're done before scrapping.");
			
			return;
		}
		ItemStaticProperties itemBeingScrapped = instance.Properties;
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.SCRAP_Accept, itemBeingScrapped);
		
		// The refund is cost times the returned factor, cut to a whole number: a cost of 101 with
		// a factor of 0.5 gives 50.5, stored as 50.
		long scrap = (long)(itemBeingScrapped.Cost.scrap * itemBeingScrapped.Scrappable.percentageResourcesReturned);
		long oil = (long)(itemBeingScrapped.Cost.oil * itemBeingScrapped.Scrappable.percentageResourcesReturned);

		Model.model.currentPlayer.scrap += scrap;
		Model.model.currentPlayer.oil += oil;
		
		Spam.Log("returning this pct: " + itemBeingScrapped.Scrappable.percentageResourcesReturned + ", which is " + scrap + "scrap and " + oil + " oil");
		
		FlurryEvent.LogBuildScrap(itemBeingScrapped, oil, scrap);
		
		// Grid removal happens now, before the delayed model cleanup and destruction.
		GridSpace.Instance.RemoveFromGrid(instance.GetComponent<Placeable>());
		
		// remove instance from model and call model update after destruction
		SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(()=>{
			Model.model.currentPlayer.itemInstances.Remove(instance.getSerializedVersion());
			
			Effects instanceEffects = instance.GetComponent<Effects>();
			if (instanceEffects != null)
			{
				instanceEffects.PlayScrap();				
			}
			GameObject.DestroyImmediate(instance.gameObject);
			Model.model.currentPlayer.UpdateResourceCaps();
		}, 0.5f);
				
		controller.Close();
	}
	

}
