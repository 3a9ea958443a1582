/*
 * Reuses the building placement flow for a base expansion. Setup fills newBuildingProps with the
 * base-expansion properties, so the flow treats it as a new, purchased building. The expansion
 * screen shows the scrap and oil cost and offers no mirror button. After placement, walls are
 * generated around the expansion's footprint.
 */
using System;

/// <summary>
/// Places a base expansion the way a building is placed, using the expansion screen, and walls it in.
/// </summary>
public class PlaceExpansionState : PlaceBuildingState {
	/// <summary>
	/// Hides the inherited instance, so PlaceBuildingState.instance and this field are separate
	/// objects.
	/// </summary>
	public static new PlaceExpansionState instance = new PlaceExpansionState();

	public override void setup(Action<bool> onCompleted) {
		// Must be set before base.setup, which reads isNew and newBuildingProps.
		newBuildingProps = Model.hardcodedGUIDs.getBaseExpansionProperty();
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.StoreExpansion);
		base.setup(onCompleted);
	}

	public override bool cleanup() {
		FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.StoreExpansion);
		return base.cleanup();
	}

	protected override void ShowControls(bool show) {
		BaseExpansionUIController controller = GUIControllers.GetController<BaseExpansionUIController>();
		controller.Show(show);
		if (show) {
			Player player = Model.model.currentPlayer;
			ContractStaticProperties cost = newBuildingProps.Cost;
			// The affordability flags compare the player's current scrap and oil with the cost.
			controller.SetNextExpansionCost(cost.scrap, cost.oil, player.scrap >= cost.scrap, player.oil >= cost.oil);
			controller.SetExpansionCostDelta(cost.scrap, cost.oil);
			controller.acceptButton.Clicked = delegate { Accept(); };
			controller.cancelButton.Clicked = delegate { State.setState(HomeState.instance); };
		}
	}

	protected override void ShowAcceptButton(bool show) {
		GUIControllers.GetController<BaseExpansionUIController>().ShowAcceptButton(show);
	}

	protected override void OnPlaced(ItemInstance expansion) {
		// The walls are placed from the expansion's grid cell and its width and length, using the
		// active equipment.
		PerimeterWalls.GenerateWallsAroundExpansion(expansion.placeable.gridIndex.col, expansion.placeable.gridIndex.row, expansion.placeable.gridWidth, expansion.placeable.gridLength, EquipmentHelper.getActiveEquipment(), false);
	}
}
