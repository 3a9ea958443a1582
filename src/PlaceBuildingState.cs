/*
 * Runs placement for a building: MoveBuilding lifts an existing one, and PlaceNewBuilding creates
 * one from static properties; a non-null newBuildingProps marks the new-building case. Setup shows
 * the placement area and controls; taps and drags snap the building to grid cells and show the
 * accept button only where it fits. Accept places a moved building directly, while a new one must
 * first pass the purchase flow and buyItem. Cleanup destroys an unplaced new building or returns a
 * moved one to its saved cell. Subclasses change the controls, the accept button and the
 * after-placement step through the virtual methods.
 */
using System;
using UnityEngine;

/// <summary>
/// Places a newly bought building, or moves one already on the home base. Taps and drags move it,
/// the placement screen accepts, mirrors or cancels.
/// </summary>
public class PlaceBuildingState : StateBase {
	public static PlaceBuildingState instance = new PlaceBuildingState();

	protected Placeable placeable;
	protected ItemStaticProperties newBuildingProps;
	/// <summary>
	/// Saved when a move starts, so cleanup can restore the building if the move is not accepted.
	/// </summary>
	private GridIndex originalIndex;
	private bool originalMirrored;
	/// <summary>
	/// Set only by PutOnGrid; cleanup undoes the placement whenever it is still false.
	/// </summary>
	private bool placed;

	protected override IState parent { get { return HomeState.instance; } }

	protected bool isNew { get { return newBuildingProps != null; } }

	public static void MoveBuilding(Placeable placeable) {
		instance.placeable = placeable;
		instance.newBuildingProps = null;
		State.setState(instance);
	}

	public static void PlaceNewBuilding(ItemStaticProperties props) {
		instance.Place(props);
	}

	protected void Place(ItemStaticProperties props) {
		placeable = null;
		newBuildingProps = props;
		State.setState(this);
	}

	public override void setup(Action<bool> onCompleted) {
		HomeState.instance.DeselectBuilding(true);
		HomeState.instance.ShowHomeScreen(false);
		// The building is deselected and the home screen hidden before the placement controls
		// appear.
		FlurryEvent.LogPageViewBegin(isNew ? FlurryEvent.PageType.BuildingPlacement : FlurryEvent.PageType.BuildingMove, isNew ? newBuildingProps : placeable.me.Properties);
		placed = false;
		if (isNew) {
			// The new building is created as a defender with the active equipment. If it has no
			// placeable, setup reports failure through Complete and stops.
			ItemInstance building = ItemInstanceManager.Instance.CreateInstanceFromStaticProperties(newBuildingProps, EquipmentHelper.getActiveEquipment(), ArmyName.Defenders);
			if (building == null || building.placeable == null) {
				Complete(onCompleted, false);
				return;
			}
			placeable = building.placeable;
		} else {
			originalIndex = placeable.gridIndex;
			originalMirrored = placeable.mirrored;
			// The building stays off the grid while it moves; cleanup puts it back at its saved
			// cell and mirroring if the move is not accepted.
			GridSpace.Instance.RemoveFromGrid(placeable);
		}
		GridSpace.Instance.ShowPlaceableArea(true);
		placeable.ShowFootprint(true);
		ShowControls(true);
		// A new building starts on the grid cell under the screen centre, a moved one where it
		// already stands; MoveTo also sets the accept button.
		MoveTo(isNew ? GridSpace.Instance.ScreenToGridWorldPos(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f)) : placeable.transform.position);
		// Camera drag is turned off so drags move the building instead of the view; cleanup turns
		// it back on.
		CameraControl.AllowDrag = false;
		Complete(onCompleted);
	}

	public override bool cleanup() {
		if (!placed && placeable != null) {
			if (isNew) {
				UnityEngine.Object.Destroy(placeable.gameObject);
			} else {
				GridSpace.Instance.PlaceOnGrid(placeable, originalIndex, originalMirrored, true, true);
			}
		}
		if (placeable != null) {
			placeable.ShowFootprint(false);
		}
		GridSpace.Instance.ShowPlaceableArea(false);
		ShowControls(false);
		CameraControl.AllowDrag = true;
		// isNew is still correct here because newBuildingProps is cleared only afterwards.
		FlurryEvent.LogPageViewEnd(isNew ? FlurryEvent.PageType.BuildingPlacement : FlurryEvent.PageType.BuildingMove);
		HomeState.instance.ShowHomeScreen(true);
		placeable = null;
		newBuildingProps = null;
		return true;
	}

	protected virtual void ShowControls(bool show) {
		PlacementController controller = GUIControllers.GetController<PlacementController>();
		controller.Show(show);
		if (show) {
			// Handlers are assigned, not added, so repeated shows replace them instead of
			// stacking.
			controller.acceptButton.Clicked = delegate { Accept(); };
			controller.cancelButton.Clicked = delegate { State.setState(HomeState.instance); };
			controller.mirrorButton.Clicked = delegate { Mirror(); };
		}
	}

	protected virtual void ShowAcceptButton(bool show) {
		GUIControllers.GetController<PlacementController>().ShowAcceptButton(show);
	}

	public override bool handleClick(Vector2 cursorPos, Vector3 worldPos) {
		MoveTo(worldPos);
		return true;
	}

	public override bool handleDragMove(Vector2 cursorPos, Vector2 dragDelta) {
		MoveTo(GridSpace.Instance.ScreenToGridWorldPos(cursorPos));
		return true;
	}

	/// <summary>
	/// Snaps the building to the grid cell under worldPos. A position outside the grid leaves the
	/// building where it is and returns false, and the accept button follows CanPlaceOnGrid.
	/// </summary>
	protected bool MoveTo(Vector3 worldPos) {
		GridIndex index;
		if (placeable == null || !GridSpace.Instance.TryGetGridIndex(worldPos, out index)) {
			return false;
		}
		placeable.gridIndex = index;
		placeable.transform.position = GridSpace.Instance.GetGridPos(index);
		bool canPlace = GridSpace.Instance.CanPlaceOnGrid(placeable, index);
		ShowAcceptButton(canPlace);
		return canPlace;
	}

	private void Mirror() {
		placeable.mirrored = !placeable.mirrored;
		placeable.Refresh();
		// Placement is checked again at the same cell because the mirrored footprint may no longer
		// fit.
		MoveTo(placeable.transform.position);
	}

	protected virtual void Accept() {
		// Placement is checked again at accept time; if it no longer fits, nothing happens.
		if (!GridSpace.Instance.CanPlaceOnGrid(placeable, placeable.gridIndex)) {
			return;
		}
		if (!isNew) {
			PutOnGrid();
			return;
		}
		ItemStaticProperties props = newBuildingProps;
		// The purchase result can arrive later, so the callback proceeds only if it succeeded and
		// this is still the current state. buyItem then deducts the cost, and a failure shows the
		// most important unmet requirement.
		Purchase.TryPurchaseBuilding(props, delegate(bool success) {
			if (!success || State.currentState != this) {
				return;
			}
			PurchaseStatus status = ItemStaticProperties.buyItem(props);
			if (status != PurchaseStatus.Ok) {
				ApocGUI.Notification(Util.GetMostImportantPurchaseRequirement(status, props, null));
				return;
			}
			PutOnGrid();
		});
	}

	/// <summary>
	/// Puts the building down where it stands and records it in the player's save, then goes home.
	/// </summary>
	protected void PutOnGrid() {
		GridSpace.Instance.PlaceOnGrid(placeable, placeable.gridIndex, placeable.mirrored);
		// Marks the building as placed, so cleanup leaves it where it is.
		placed = true;
		ItemInstance building = placeable.me;
		// The serialized record is refreshed before a new building's record is added to the
		// player's item list and before saving.
		building.updateSerializedVersion();
		if (isNew) {
			Model.model.currentPlayer.itemInstances.Add(building.getSerializedVersion());
			Buildable buildable = building.buildable;
			if (buildable != null) {
				buildable.StartBuilding();
			}
			building.InitHomeModules();
			Model.model.currentPlayer.UpdateResourceCaps();
		}
		OnPlaced(building);
		// Saving happens after OnPlaced, and the state change to home runs cleanup last.
		Model.model.save();
		State.setState(HomeState.instance);
	}

	/// <summary>
	/// Runs after placement, before saving; empty in this class.
	/// </summary>
	protected virtual void OnPlaced(ItemInstance building) {
	}
}
