using System;
using System.Collections.Generic;
using JsonFx.Json;
using Assets.Scripts.States.Helper;
using UnityEngine;

/// <summary>
/// The player's own base: shows the home screen, selects buildings on tap and opens the menus the home
/// screen asks for.
/// </summary>
public class HomeState : StateBase {
	public static HomeState instance = new HomeState();

	private Placeable selectedBuilding;
	private AmbientUnitSpawner ambientUnitSpawner;

	protected override IState parent { get { return LoadMapState.instance; } }

	private static HomeController homeController { get { return GUIControllers.GetController<HomeController>(); } }
	private static BuildingPopupController buildingPopup { get { return GUIControllers.GetController<BuildingPopupController>(); } }

	public override void setup(Action<bool> onCompleted) {
		// Coming back from an attack or replay map without a rebuild: the home base is loaded first.
		if (LoadMapState.instance.loadedMapType != LoadMapState.LoadMapStateParameters.MapType.Home) {
			LoadMapState.LoadMapStateParameters.SetGoHomeParameters();
			LoadMapState.instance.cleanup();
			LoadMapState.instance.setup(delegate(bool loaded) {
				if (loaded) {
					setup(onCompleted);
				} else {
					Complete(onCompleted, false);
				}
			});
			return;
		}
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.Home);
		HomeController home = homeController;
		// The SessionM stand-in has no points portal to open, so the MPOINTS button is not offered.
		home.Init(false);
		home.OnSelectAlliance = delegate { GUIControllers.GetController<AllianceMenuController>().Show(true); };
		home.OnSelectMissions = delegate { ShowMenuWithHUD(GUIControllers.GetController<MissionMenuController>()); };
		home.OnSelectSettings = delegate { GUIControllers.GetController<SettingsMenuController>().Show(true); };
		home.OnSelectGamecenter = delegate { com.sydaza.adapters.GameCenterAdapter.instance.ShowAchievementsUI(); };
		home.OnSelectDebug = delegate { TestMenu.Show = !TestMenu.Show; };
		home.OnSelectBuildings = delegate { State.setState(BuildState.instance); };
		home.OnSelectStore = ShowStoreMenu;
		home.OnSelectAttack = delegate {
			SelectAttackController select = GUIControllers.GetController<SelectAttackController>();
			select.OnFindAMatch = delegate { ShowMenuWithHUD(GUIControllers.GetController<MatchmakingMenuController>()); };
			select.OnFightTheDirtbags = delegate { GUIControllers.GetController<CampaignController>().Show(true); };
			select.Show(true);
		};
		// A new base's generators come up a moment after it is loaded (Generator.Bootstrap waits 0.1 s); the tutorial
		// starts after them, so its first step's refill fills the Scrap Factory.
		SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(MissionSystem.InitTutorial, 0.1f);
		buildingPopup.EnteringBuildingMenu = delegate(MenuController menu) {
			DeselectBuilding(false);
			ShowMenuWithHUD(menu);
		};
		buildingPopup.OnCloseButton = delegate {
			DeselectBuilding(false);
			home.OnClosePopupController();
		};
		ShowHomeScreen(true);
		GUIControllers.GetController<ResourceHUDController>().Show(true);
		CameraControl.AllowDrag = true;

		ambientUnitSpawner = new AmbientUnitSpawner {
			unitsToSpawn = Model.model.currentPlayer.availableUnits,
			dictionaryOfStaticProperties = Model.dictionaryOfStaticProperties
		};
		ambientUnitSpawner.setup();

		Model.firstImportantFrameIsRunning();
		Services.SyncUser(OnSynced);
		Complete(onCompleted);
	}

	/// <summary>
	/// After the home base's sync: the day's login bonus, the server's messages, then the attacks made on this base
	/// while the player was away.
	/// </summary>
	void OnSynced(bool synced) {
		if (!synced || State.currentState != this) {
			return;
		}
		Player player = Model.model.currentPlayer;
		if (player.gotNewDailyBonusThisSync) {
			player.gotNewDailyBonusThisSync = false;
			DailyLoginBonusController bonus = GUIControllers.GetController<DailyLoginBonusController>();
			if (bonus.SetRewards(Model.model.cachedDailyBonus)) {
				bonus.Show(true);
			}
		}
		ShowNextSystemMessage(true);
		if (Model.model.attacksSinceLastSession.Count > 0 && MissionSystem.isTutorialComplete) {
			State.setState(BaseAttackedState.instance);
		}
	}

	static void ShowNextSystemMessage(bool closed) {
		List<ServerSystemMessageObject> messages = Model.model.cachedSystemMessages;
		if (messages.Count == 0) {
			return;
		}
		ServerSystemMessageMetadata message = JsonReader.Deserialize<ServerSystemMessageMetadata>(messages[0].message);
		messages.RemoveAt(0);
		if (!string.IsNullOrEmpty(message.imgurl)) {
			ApocGUI.SystemMessage(message.imgurl, message.button, ShowNextSystemMessage);
		} else {
			ApocGUI.SystemMessage(message.title, message.text, null, message.button, ShowNextSystemMessage);
		}
	}

	public override bool cleanup() {
		DeselectBuilding(true);
		ShowHomeScreen(false);
		if (ambientUnitSpawner != null) {
			ambientUnitSpawner.cleanup();
			ambientUnitSpawner = null;
		}
		FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.Home);
		return true;
	}

	/// <summary>
	/// Shows or hides the home screen buttons; the states that open over the home base hide them while they run.
	/// </summary>
	public void ShowHomeScreen(bool show) {
		HomeController home = homeController;
		if (show) {
			home.Show(true);
		} else if (home.gameObject.activeSelf) {
			home.Show(false);
		}
	}

	public override bool handleClick(Vector2 cursorPos, Vector3 worldPos) {
		Placeable placeable = GridSpace.Instance.GetGridObject(worldPos);
		Generator generator = placeable != null ? placeable.me.generator : null;
		if (generator != null && generator.generationContract != null && generator.generationContract.stored > 0) {
			generator.CollectResources();
		} else if (placeable != null) {
			SelectBuilding(placeable, false);
		} else {
			DeselectBuilding(true);
		}
		return true;
	}

	public void GoToStagingState() {
		GUIControllers.GetController<MatchmakingMenuController>().Close();
		GUIControllers.GetController<CampaignController>().Close();
		State.setState(StagingState.instance, null, true);
	}

	/// <summary>
	/// Highlights the building and opens its popup; reselecting the selected one does nothing unless forced.
	/// </summary>
	public void SelectBuilding(Placeable placeable, bool force) {
		if (placeable == selectedBuilding && !force) {
			return;
		}
		DeselectBuilding(false);
		selectedBuilding = placeable;
		placeable.Highlight(true);
		BuildingPopupController popup = buildingPopup;
		popup.selectedBuilding = placeable.me;
		popup.Show(true);
	}

	public void DeselectBuilding(bool closePopup) {
		if (selectedBuilding != null) {
			selectedBuilding.Highlight(false);
			selectedBuilding = null;
		}
		if (closePopup) {
			BuildingPopupController popup = buildingPopup;
			if (popup.gameObject.activeSelf) {
				popup.Show(false);
			}
		}
	}

	public void ShowStoreMenu() {
		ShowMenuWithHUD(GUIControllers.GetController<StoreMenuController>());
	}

	/// <summary>
	/// Menus that bring the resource HUD along take it away when they close; back on the home base it is shown again.
	/// </summary>
	static void ShowMenuWithHUD(MenuController menu) {
		menu.Closed = delegate {
			if (State.currentState == instance) {
				GUIControllers.GetController<ResourceHUDController>().Show(true);
			}
		};
		menu.Show(true);
	}
}
