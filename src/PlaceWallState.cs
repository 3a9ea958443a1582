/*
 * Shows the wall placement screen over the hidden home screen and wires its cancel button back to
 * the home state; cleanup unwires it and restores the home screen.
 */
using System;

/// <summary>
/// The wall screen over the home base; cancelling it goes back home.
/// </summary>
public class PlaceWallState : StateBase {
	public static PlaceWallState instance = new PlaceWallState();

	protected override IState parent { get { return HomeState.instance; } }

	public override void setup(Action<bool> onCompleted) {
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.StoreWalls);
		HomeState.instance.DeselectBuilding(true);
		HomeState.instance.ShowHomeScreen(false);
		WallPlacementUIController walls = GUIControllers.GetController<WallPlacementUIController>();
		walls.Show(true);
		// Assigned rather than added, so repeated setups never stack handlers; cleanup sets it
		// back to null.
		UIEventListener.Get(walls.cancelButton).onClick = delegate { State.setState(HomeState.instance); };
		Complete(onCompleted);
	}

	public override bool cleanup() {
		WallPlacementUIController walls = GUIControllers.GetController<WallPlacementUIController>();
		UIEventListener.Get(walls.cancelButton).onClick = null;
		walls.Show(false);
		HomeState.instance.ShowHomeScreen(true);
		FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.StoreWalls);
		return true;
	}
}
