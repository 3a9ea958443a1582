/*
 * Runs the pre-attack staging screen under LoadMapState. Setup resets UnitDeployManager,
 * randomises and shows the spawn point, fills the troop picker with every owned ground, vehicle or
 * aircraft type, and binds the StagingController2 actions to this state. Map taps move the spawn
 * point unless a spy is out, and QueueSoldier queues one unit per tap within staging capacity. The
 * spy path selects a type, buys one if none is owned, then launches it at the spawn point.
 * Accepting deployment enters AttackState, and cleanup kills any spy, despawns the queued models
 * and hides the controller.
 */
using System;
using UnityEngine;

/// <summary>
/// Before an attack, on the enemy's map: pick troops and gear, pick the spawn point, or send a spy.
/// AttackState runs below it, so the queued troops stay until the battle is over.
/// </summary>
public class StagingState : StateBase {
	/// <summary>
	/// GetSpyProperties casts these values by number to StagingController.SpyType, so their order
	/// has to match that enum.
	/// </summary>
	public enum SpyType {
		None = -1,
		Rover = 0,
		Drone,
		Satellite,
	}

	public static StagingState instance = new StagingState();

	/// <summary>
	/// True from LaunchSpy until KillSpy; while it is true, handleClick leaves map taps alone.
	/// </summary>
	public bool isSpying;
	private ItemInstance spy;
	/// <summary>
	/// Set by SelectSpy and read later by LaunchSpy, so accepting launches the type chosen last.
	/// </summary>
	private SpyType selectedSpy = SpyType.None;

	protected override IState parent { get { return LoadMapState.instance; } }

	private static StagingController2 stagingController { get { return GUIControllers.GetController<StagingController2>(); } }

	public static ItemStaticProperties GetSpyProperties(SpyType spyType) {
		return StagingController.GetSpyProperties((StagingController.SpyType)spyType);
	}

	public static int GetSpyCount(SpyType spyType) {
		return Model.model.currentPlayer.GetAvailableUnitCount(GetSpyProperties(spyType));
	}

	public override void setup(Action<bool> onCompleted) {
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.AttackStaging);
		// Init clears what a previous staging left behind, so the queue always starts empty.
		UnitDeployManager.instance.Init();
		GridSpace.Instance.RandomizeSpawnPoint(true);
		GridSpace.Instance.ShowSpawnPoint(true);

		StagingController2 controller = stagingController;
		controller.Show(true);
		SelectSoldiersController.UnitsToDeployController units = controller.selectSoldiersController.unitsToDeploy;
		foreach (ItemStaticProperties props in Model.listOfStaticProperties) {
			// A type must carry one of these three tags and be owned at least once to appear in
			// the picker.
			bool troop = Util.HasTag(props.itemTags, ItemTags.GroundTroop) || Util.HasTag(props.itemTags, ItemTags.Vehicle) || Util.HasTag(props.itemTags, ItemTags.Aircraft);
			if (troop && UnitDeployManager.instance.CapacityUnitsOfType(props) > 0) {
				units.addUnit(props);
			}
		}
		units.setCallbackForWhenUserHitsDeploySoldier(QueueSoldier);
		units.updateAllUnitCounts();

		controller.closeSelectSoldiersAction = GoHome;
		// Moving on to equipment needs at least one staging slot in use; otherwise only a hint is
		// shown.
		controller.selectSoldiersNextAction = delegate {
			if (UnitDeployManager.instance.UsedStagingSlots() > 0) {
				controller.GotoScreenState(StagingController2.ScreenState.SelectEquipment);
			} else {
				controller.ShowStagingHint(true, "Pick some troops first.");
			}
		};
		controller.selectSoldiersSpyAction = controller.UpdateSpyCount;
		controller.spawnSpyType = SelectSpy;
		controller.spyAcceptAction = LaunchSpy;
		// Cancelling the spy choice and closing the spy view both end in KillSpy.
		controller.selectSpyCancelAction = KillSpy;
		controller.closeSpyingAction = KillSpy;
		controller.deployAcceptAction = delegate { State.setState(AttackState.instance); };
		controller.InitScreenState();
		controller.UpdateSpyCount();
		CameraControl.AllowDrag = true;
		Complete(onCompleted);
	}

	public override bool cleanup() {
		KillSpy();
		UnitDeployManager.instance.DespawnAllQueuedTroops();
		GridSpace.Instance.ShowSpawnPoint(false);
		StagingController2 controller = stagingController;
		if (controller.gameObject.activeSelf) {
			controller.Show(false);
		}
		FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.AttackStaging);
		return true;
	}

	/// <summary>
	/// While spying this returns false; otherwise it returns true for every tap, whether the tap
	/// moved the spawn point or only raised the notice.
	/// </summary>
	public override bool handleClick(Vector2 cursorPos, Vector3 worldPos) {
		if (isSpying) {
			return false;
		}
		if (GridSpace.Instance.CheckSpawnPointValidity(worldPos) == SpawnZone.SpawnState.Valid) {
			GridSpace.Instance.SetSpawnPoint(worldPos);
		} else {
			ApocGUI.Notification("Troops can't land there.");
		}
		return true;
	}

	private void QueueSoldier(UnitToDeployButtonData button) {
		ItemStaticProperties props = button.propsToDisplay;
		// AvailableUnitsOfType is owned minus already queued, so taps stop adding once every owned
		// unit is queued.
		if (UnitDeployManager.instance.AvailableUnitsOfType(props) <= 0) {
			return;
		}
		// Example: maxStaging 20 with 18 slots used. A unit costing 3 slots gives 21 > 20, so the
		// hint shows and nothing is queued; a unit costing 2 gives exactly 20 and is allowed.
		if (UnitDeployManager.instance.UsedStagingSlots() + props.Cost.stagingSlots > Model.model.currentPlayer.maxStaging) {
			stagingController.ShowStagingHint(true, "Your staging area is full.");
			return;
		}
		UnitDeployManager.instance.AddUnitsOfType(props, 1);
		button.updateNumberOfUnitsDeployed();
	}

	private void SelectSpy(SpyType spyType) {
		selectedSpy = spyType;
		// An owned spy goes straight to the accept screen; with none owned, a purchase is tried.
		if (GetSpyCount(spyType) > 0) {
			stagingController.GotoScreenState(StagingController2.ScreenState.AcceptSpy);
			return;
		}
		// The count is refreshed whether or not the purchase went through, but only a purchase
		// moves on to the accept screen.
		Purchase.TryPurchaseSpy(spyType, delegate(bool bought) {
			stagingController.UpdateSpyCount();
			if (bought) {
				stagingController.GotoScreenState(StagingController2.ScreenState.AcceptSpy);
			}
		});
	}

	private void LaunchSpy() {
		SpyType spyType = selectedSpy;
		ItemStaticProperties spyProps = GetSpyProperties(spyType);
		// Nothing happens if the type has no properties or no spy of it is left at the moment of
		// accepting.
		if (spyProps == null || GetSpyCount(spyType) <= 0) {
			return;
		}
		// This runs before isSpying is set below, so an earlier spy is removed and the screen
		// reset to SelectSoldiers before the new launch; only one spy exists at a time.
		KillSpy();
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.STAGING_DeploySpyAccept, spyProps);
		FlurryEvent.LogPageViewBegin(spyType == SpyType.Satellite ? FlurryEvent.PageType.LaunchSpySatellite : FlurryEvent.PageType.AttackSpying);
		// One spy leaves the player's stock here, and Model.model.save at the end stores that.
		Model.model.currentPlayer.AddAvailableUnits(spyProps, -1);
		spy = ItemInstanceManager.Instance.CreateInstanceFromStaticProperties(spyProps, EquipmentHelper.getActiveEquipment(), ArmyName.Invaders);
		if (spy != null) {
			spy.transform.position = GridSpace.Instance.SpawnPos;
		}
		isSpying = true;
		stagingController.UpdateSpyCount();
		Model.model.save();
	}

	/// <summary>
	/// This can be called with no spy out. It leaves the spying screen only when isSpying is set,
	/// and it removes a spy only if one exists. It runs on cancel, on close, before each launch and
	/// in cleanup.
	/// </summary>
	public void KillSpy() {
		if (isSpying) {
			isSpying = false;
			stagingController.GotoScreenState(StagingController2.ScreenState.SelectSoldiers);
		}
		if (spy == null) {
			return;
		}
		Combat.Invaders.Items.Remove(spy);
		UnityEngine.Object.Destroy(spy.gameObject);
		spy = null;
		// Fog of war is turned back on only after a live spy has been removed.
		GridSpace.Instance.ShowFogOfWar(true);
	}

	private void GoHome() {
		LoadMapState.LoadMapStateParameters.SetGoHomeParameters();
		State.setState(HomeState.instance, null, true);
	}
}
