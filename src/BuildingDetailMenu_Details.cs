/*
 * Building details page: turns on the small background and detail panel, fills the panel from the
 * building instance, and brackets the visit with page-view analytics.
 */
using UnityEngine;

public class BuildingDetailMenu_Details : MenuPage
{
	BuildingDetailMenuController controller;
	ItemStaticProperties propsToUse;
	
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

		// Static properties are the fallback when there is no instance; they feed only the
		// analytics, while the panel still receives the instance.
		if (controller.buildingInstance != null)
		{
			propsToUse = controller.buildingInstance.Properties;
		}
		else
		{
			propsToUse = controller.buildingProperties;
		}
		
		controller.itemDetailPanelSmall.Init(controller.buildingInstance, ItemDetailPanel.PanelType.BuildingDetail, (ItemStaticProperties)null);
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.BuildingDetails, propsToUse);
	}
	
	private void OnHide()
	{
		FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.BuildingDetails, propsToUse);
	}
}
