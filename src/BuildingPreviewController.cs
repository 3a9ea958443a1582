/*
 * Shows a building's detail panel with a buy option and forwards a buy request to the BuyBuilding
 * callback, logging matching page-view begin and end events.
 */
using UnityEngine;

public class BuildingPreviewController : MenuController 
{
	public ItemDetailPanel itemDetailPanel;
	
	[HideInInspector] public ItemStaticProperties buildingProps;
	
	public System.Action<ItemStaticProperties> BuyBuilding;
	
	public override void Show (bool show)
	{
		// Without props the call returns before base.Show, so neither showing nor hiding takes
		// place.
		if(buildingProps == null)
		{
			Warning.Log("No building props to view");
			return;
		}
		
		base.Show (show);
		
		if(show)
		{
			MenuBackground.HideTitleText();
			
			itemDetailPanel.Init(buildingProps, ItemDetailPanel.PanelType.BuildingDetailWithBuy, null);
			itemDetailPanel.BuyBuilding = OnBuyBuilding;
			
			FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.BuildingDetails, buildingProps);
		}
		else
		{
			FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.BuildingDetails, buildingProps);			
		}
	}
	
	void OnBuyBuilding(ItemStaticProperties props)
	{
		if(BuyBuilding != null)
			BuyBuilding(props);
	}
}
