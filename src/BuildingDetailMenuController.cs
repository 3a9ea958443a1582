/*
 * Menu controller for a building's detail pages, holding the building instance or static
 * properties plus the shared backgrounds and small detail panel the pages switch on. Show first
 * deactivates every direct child, so each page's OnShow re-enables only what it needs. It then
 * hides the shared menu title and shows or hides the resource HUD together with the menu. Both
 * close paths log the same analytics event.
 */
using UnityEngine;

public class BuildingDetailMenuController : MenuController
{
	public MenuPage detailsPage;
	public MenuPage equipmentPage;
	public MenuPage scrapPage;
	public MenuPage trainingPage;
	public MenuPage upgradePage;

	public ItemDetailPanel itemDetailPanelSmall;
	public GameObject backgroundFullscreen;
	public GameObject backgroundSmall;
	public GameObject buildingLevelBadgeParent;
	
	[HideInInspector]
	public ItemInstance buildingInstance;
	[HideInInspector]
	public ItemStaticProperties buildingProperties;
	
	BuildingDetailTypes buildingDetailType;
	ResourceHUDController resourceHUDController;
	
	public override void Show(bool show)
	{
		HideTopLevelObjects();
		base.Show(show);
		GUIControllers.GetController<MenuBackground>().titleLabel.gameObject.SetActive(false);

		resourceHUDController = GUIControllers.GetController<ResourceHUDController>();
		resourceHUDController.Show(show);
	}
	
	protected override void OnBackButton ()
	{
		// Back only logs when the close button is active and interactive.
		if (closeButton != null && closeButton.gameObject.activeSelf && closeButton.InteractionEnabled())
		{
			FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.BUILDING_CloseDetailMenu, (ItemStaticProperties)null);
		}
		
		base.OnBackButton ();
	}
	
	public override void OnCloseButton(UIBasicButton button)
	{
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.BUILDING_CloseDetailMenu, (ItemStaticProperties)null);
		base.OnCloseButton (button);
	}
	
	void HideTopLevelObjects()
	{
		for (int i = 0, max = transform.GetChildCount(); i < max; i++)
		{
			// hide parent gameobject children
			transform.GetChild(i).gameObject.SetActive(false);
		}
	}
}
