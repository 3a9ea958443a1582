using System;

/// <summary>
/// The build shop over the home base: picking a building previews it, buying it goes on to placing it.
/// </summary>
public class BuildState : StateBase {
	public static BuildState instance = new BuildState();

	protected override IState parent { get { return HomeState.instance; } }

	public override void setup(Action<bool> onCompleted) {
		HomeState.instance.DeselectBuilding(true);
		HomeState.instance.ShowHomeScreen(false);
		BuildController shop = GUIControllers.GetController<BuildController>();
		BuildingPreviewController preview = GUIControllers.GetController<BuildingPreviewController>();
		shop.Show(true);
		shop.buildingList.ListItemClicked = delegate(UI_UnitListItem item) {
			preview.buildingProps = item.unitInfo;
			preview.Show(true);
		};
		preview.BuyBuilding = delegate(ItemStaticProperties props) {
			preview.Close();
			PlaceBuildingState.PlaceNewBuilding(props);
		};
		// The shop fills its list a frame after it shows; the buy buttons are hooked up once it has.
		SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(() => {
			foreach (UI_UnitListItem item in shop.buildingList.listItems ?? new System.Collections.Generic.List<UI_UnitListItem>()) {
				ItemDisplayButton button = item.GetComponent<ItemDisplayButton>();
				if (button != null) {
					button.BuyButtonClicked -= OnBuyButton;
					button.BuyButtonClicked += OnBuyButton;
				}
			}
		});
		Complete(onCompleted);
	}

	private static void OnBuyButton(ItemDisplayButton button) {
		if (State.currentState == instance) {
			PlaceBuildingState.PlaceNewBuilding(button.ItemProperties);
		}
	}

	public override bool cleanup() {
		BuildController shop = GUIControllers.GetController<BuildController>();
		shop.buildingList.ListItemClicked = null;
		if (shop.gameObject.activeSelf) {
			shop.Show(false);
		}
		BuildingPreviewController preview = GUIControllers.GetController<BuildingPreviewController>();
		if (preview.gameObject.activeSelf) {
			preview.Show(false);
		}
		HomeState.instance.ShowHomeScreen(true);
		return true;
	}
}
