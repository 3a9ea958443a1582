/*
 * Drives the home screen's two folding button groups (menu and build) plus the standalone attack,
 * missions and store buttons, turning each press into a call to one of the public Action fields or
 * a state change. Init builds the sub-buttons once, links their mission listener widgets under
 * each group's toggle button, and records in badgedButtons which buttons carry badges. Show
 * fetches the build controller that the shop handlers later write to, so it must run before those
 * handlers. Badges move from BadgeManager flags through CheckMenuBadges to Pending, and become
 * Acknowledged when the user presses the button.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
/// <summary>
/// Controller that governs the rendering of the home screen button panels. Also, it allows the sending of user
/// state to the correct elements when a base menu button is pressed.
/// </summary>
public class HomeController : GUIController {
	public GameObject menuButtonParent;
	public UIBasicButton menuOptionsButton;
	public MenuOptionsGroup menuOptions;
	public Action OnSelectAlliance;
	public Action OnSelectMissions;
	public Action OnSelectStats;
	public Action OnSelectSettings;
	public Action OnSelectGamecenter;
	public Action OnSelectDebug;
	
	public GameObject buildButtonParent;
	public UIBasicButton buildOptionsButton;
	public MenuOptionsGroup buildOptions;
	public Action OnSelectBuildings;
	public Action OnSelectStore;
	
	public UIBasicButton attackButton;
	public Action OnSelectAttack;
	
	public UIBasicButton missionsButton;
	
	public UIBasicButton storeButton;
	
	public MissionCurve tutorialCurve;
	
	/// <summary>
	/// Set by the first Init call so the sub-buttons and badge entries are created once; later Init
	/// calls only re-run the group Init and the delayed badge check.
	/// </summary>
	private bool isInitialized;
	/// <summary>
	/// Read by the slide-out callback in HideMenuButtons; Show(true) clears it so a hide animation
	/// that ends after a re-show does not deactivate the panel.
	/// </summary>
	private bool okayToHide;
	
	// Add tutorial hooks.
	private MissionListenerWidget menuWidget;
	private MissionListenerWidget buildWidget;
	
	// Controllers.
	private BuildingPopupController buildingPopupController;
	private BuildController buildController;
	
	// Badges.
	private enum BadgeState { Off = 0, Pending = 1, Acknowledged = 2 };
	/// <summary>
	/// Struct held by value in badgedButtons, so a change to state must be written back into the
	/// dictionary after TryGetValue, as CheckBadgeState and AcknowledgeBadge do. parent is the
	/// group toggle that mirrors the child's badge, or null for a standalone button such as
	/// missions.
	/// </summary>
	private struct BadgedButton {
		public BadgeState state;
		public UIBasicButton button;
		public UIBasicButton parent;
	}
	/// <summary>
	/// Keyed by the button's analytics event; lookups for a key with no registered entry do
	/// nothing.
	/// </summary>
	private Dictionary<FlurryEvent.ButtonEvent, BadgedButton> badgedButtons = new Dictionary<FlurryEvent.ButtonEvent, BadgedButton>();
	
	/// <summary>
	/// buildController is refreshed on every call, shown or hidden, because the building shop
	/// handlers assign to it directly.
	/// </summary>
	public override void Show(bool show) {
		buildController = GUIControllers.GetController<BuildController>();
		if(show) {
			okayToHide = false;
			base.Show(true);
			menuOptions.Show(show);
			buildOptions.Show(show);
			buildingPopupController = GUIControllers.GetController<BuildingPopupController>();
			ShowMenuButtons();
		} else {
			// The flag is set after the slide-out starts; the panel itself is hidden only if the
			// animation callback still sees it true.
			HideMenuButtons();
			okayToHide = true;
		}
	}
	
	public void ShowMenuButtons() {
		EffectsUIController.SlideInFrom(menuButtonParent.gameObject, 0.3f, new Vector3(0, -250, 0), null);
		EffectsUIController.Animate(buildButtonParent.gameObject, EffectsUIController.EffectType.SlideInFromRight, 0.3f, null);
	}
	
	public void HideMenuButtons() {
		// Only the menu group's slide-out has a callback, so that one animation decides when
		// base.Show(false) runs; the build group's slide is not awaited.
		EffectsUIController.SlideOutTo(menuButtonParent.gameObject, 0.3f, new Vector3(0, -250, 0), delegate(GameObject obj) {
			if(okayToHide) {
				base.Show(false);
			}
		});
		EffectsUIController.Animate(buildButtonParent.gameObject, EffectsUIController.EffectType.SlideOutToRight, 0.3f, null);
	}
	
	public void OnEnable() {
		TurnOnBackButton();
	}
	
	/// <summary>
	/// Pairs with the push in OnEnable so the quit dialog handler is registered only while this
	/// panel is enabled.
	/// </summary>
	public void OnDisable() {
		InputManager.Instance.PopBackButtonAction(OnBackButton);
	}
	
	/// <summary>
	/// SessionMIsValid only decides, on the first call, whether the MPOINTS (stats) button is
	/// created; it has no effect once isInitialized is set.
	/// </summary>
	public void Init(bool SessionMIsValid = true) {
		if(!isInitialized) {
			isInitialized = true;
			
			// Settings button.
			List<UIBasicButton> menuSubButtons = new List<UIBasicButton>();
			menuOptions.InitMenuButton("MENU", OnMenuButton);
			menuSubButtons.Add(AddMenuButtonWithMissionOverride(menuOptions, menuOptionsButton, "ALLIANCE", OnAllianceButton, FlurryEvent.ButtonEvent.Undefined));
			if(SessionMIsValid) {
				menuSubButtons.Add(AddMenuButtonWithMissionOverride(menuOptions, menuOptionsButton, "MPOINTS", OnStatsButton, FlurryEvent.ButtonEvent.HOME_MenuAchievements));
			}
			menuSubButtons.Add(menuOptions.AddButton("SETTINGS", OnSettingsButton, FlurryEvent.ButtonEvent.Undefined));
				
			// The TEST button is added through AddButton directly and kept out of menuSubButtons,
			// so it gets no mission widget override and is not linked to the menu toggle.
			if(Debug.isDebugBuild) {
				menuOptions.AddButton("TEST", OnDebugButton, FlurryEvent.ButtonEvent.Undefined);
			}
			
			// When the toggle has a MissionListenerWidget, each sub-button's widget is added as
			// its child and the toggle is set to listen to its children.
			menuWidget = menuOptionsButton.gameObject.GetComponent<MissionListenerWidget>();
			if(menuWidget != null) {
				menuWidget.listenToChildren = true;
				for(int i = 0; i < menuSubButtons.Count; i++) {
					MissionListenerWidget widget = menuSubButtons[i].gameObject.GetComponent<MissionListenerWidget>();
					if(widget != null) {
						menuWidget.AddChild(widget);
					}
				}
			}
			
			// Builds button.
			List<UIBasicButton> buildSubButtons = new List<UIBasicButton>();
			buildOptions.InitMenuButton("BUILD", OnBuildButton);
			// Resources, defense and combat register badges under the build toggle; STORE passes
			// Undefined, so it gets a mission widget but no badge entry.
			buildSubButtons.Add(AddMenuButtonWithMissionOverride(buildOptions, buildOptionsButton, "RESOURCES", OnResourcesButton, FlurryEvent.ButtonEvent.HOME_BuildResources));
			buildSubButtons.Add(AddMenuButtonWithMissionOverride(buildOptions, buildOptionsButton, "DEFENSE", OnTurretsButton, FlurryEvent.ButtonEvent.HOME_BuildTurrets));
			buildSubButtons.Add(AddMenuButtonWithMissionOverride(buildOptions, buildOptionsButton, "COMBAT", OnBuildingsButton, FlurryEvent.ButtonEvent.HOME_BuildCombat));
			buildSubButtons.Add(AddMenuButtonWithMissionOverride(buildOptions, buildOptionsButton, "STORE", OnStoreButton, FlurryEvent.ButtonEvent.Undefined));
			buildWidget = buildOptionsButton.gameObject.GetComponent<MissionListenerWidget>();
			if(buildWidget != null) {
				buildWidget.listenToChildren = true;
				for(int i = 0; i < buildSubButtons.Count; i++) {
					MissionListenerWidget widget = buildSubButtons[i].gameObject.GetComponent<MissionListenerWidget>();
					if(widget != null) {
						buildWidget.AddChild(widget);
					}
				}
			}
			
			// Attack.
			
			attackButton.GetComponent<UIBasicButton>().Init("ATTACK", true, true);
			attackButton.Clicked = OnAttackButton;
			
			// Missions.
			
			missionsButton.Init("MISSIONS", true, true);
			missionsButton.Clicked = OnMissionsButton;
			
			// Badges.
			BadgedButton badge = new BadgedButton();
			badge.button = missionsButton;
			badgedButtons[FlurryEvent.ButtonEvent.HOME_MenuMissions] = badge;
			
			storeButton.Clicked = OnStoreButton;
		}
		
		menuOptions.Init();
		buildOptions.Init();
		
		// HACK: Check for new badges on some delay to get the menu button to have the badge
		SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(delegate() {
			CheckForNewBadges(false);
		}, 0.5f);
	}
	
	public void TurnOnBackButton (bool turnOn = true)
	{
		if(turnOn) {
			InputManager.Instance.PushBackButtonAction(OnBackButton);
		} else {
			InputManager.Instance.PopBackButtonAction(OnBackButton);
		}
	}
	
	private void OnBackButton() {
		// Removes its own handler while the quit dialog is open; only the No path pushes it back,
		// after closing the dialog.
		TurnOnBackButton(false);
		
		DialogBoxConfig dbcConfig = new DialogBoxConfig();
		dbcConfig.titleText = "Quit?";
		dbcConfig.bodyText = "Do you want to quit?";
		dbcConfig.onReadyCallback = delegate(DialogBox box) {
			box.Button1Clicked = delegate(DialogBox box1) {
				box1.Button1Clicked = null;
				box1.Button2Clicked = null;
				Application.Quit();
			};
			
			box.Button2Clicked = delegate(DialogBox box1) {
				box1.Button1Clicked = null;
				box1.Button2Clicked = null;
				box1.Close ();
				TurnOnBackButton ();
			};
		};
		dbcConfig.button1Text = "Yes";
		dbcConfig.button2Text = "No";
		
		ApocGUI.DialogBox(dbcConfig);
	}
	
	/// <summary>
	/// Adds a sub-button to menuGroup and makes sure it has a MissionListenerWidget; a widget
	/// created here listens for buttonEvent, while an existing one keeps its configured event.
	/// Either way the widget is disabled on tutorialCurve. A defined buttonEvent also registers a
	/// badge whose parent is buttonParent, the group toggle, so HOME_BuildTurrets lights both the
	/// DEFENSE button and BUILD.
	/// </summary>
	private UIBasicButton AddMenuButtonWithMissionOverride(MenuOptionsGroup menuGroup, UIBasicButton buttonParent, string buttonName, Action<UIBasicButton> callback, FlurryEvent.ButtonEvent buttonEvent) {
		UIBasicButton button = menuGroup.AddButton(buttonName, callback, buttonEvent);
		MissionListenerWidget widget = button.gameObject.GetComponent<MissionListenerWidget>();
		if(widget == null) {
			widget = button.gameObject.AddComponent<MissionListenerWidget>();
			widget.ListenForEvent(buttonEvent, null);
		}
		widget.disableOnCurve = new MissionCurve[] { tutorialCurve };
		if(buttonEvent != FlurryEvent.ButtonEvent.Undefined) {
			BadgedButton badge = new BadgedButton();
			badge.button = button;
			badge.parent = buttonParent;
			// Indexer assignment replaces any earlier entry for the same event instead of
			// throwing.
			badgedButtons[buttonEvent] = badge;
		}
		return button;
	}
	
	/// <summary>
	/// Branches on menuOptions.isUnfolded as it reads at the press: if already unfolded, the menu
	/// widget's effects are stopped on the next frame, otherwise the widget resumes listening for
	/// its event. The build group is then folded, and the build widget gets the same treatment only
	/// while the menu group is not unfolded.
	/// </summary>
	private void OnMenuButton(UIBasicButton btn) {
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.HOME_Menu);
		if(buildingPopupController != null && buildingPopupController.gameObject.activeInHierarchy) {
			buildingPopupController.Show(false);
		}
		if(menuWidget != null) {
			if(menuOptions.isUnfolded) {
				SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(StopMenuWidgetEffects);
			} else {
				menuWidget.ListenForEvent(menuWidget.buttonEventToListenFor, null);
			}
		}
		if(buildOptions.isUnfolded) {
			buildOptions.Fold(false);
		}
		if(!menuOptions.isUnfolded && buildWidget != null) {
			if(buildOptions.isUnfolded) {
				SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(StopBuildWidgetEffects);
			} else {
				buildWidget.ListenForEvent(buildWidget.buttonEventToListenFor, null);
			}
		}
		// AcknowledgeBadge acts only if HOME_Menu has a badgedButtons entry; CheckMenuBadges then
		// runs with force and checkParent false, so group toggles are never re-lit here.
		AcknowledgeBadge(FlurryEvent.ButtonEvent.HOME_Menu);
		CheckMenuBadges(false, false);
	}
	
	/// <summary>
	/// Same flow as OnMenuButton with the roles of the two groups swapped.
	/// </summary>
	private void OnBuildButton(UIBasicButton btn) {
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.HOME_Build);
		if(buildingPopupController != null && buildingPopupController.gameObject.activeInHierarchy) {
			buildingPopupController.Show(false);
		}
		if(buildWidget != null) {
			if(buildOptions.isUnfolded) {
				SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(StopBuildWidgetEffects);
			} else {
				buildWidget.ListenForEvent(buildWidget.buttonEventToListenFor, null);
			}
		}
		if(menuOptions.isUnfolded) {
			menuOptions.Fold(false);
		}
		if(!buildOptions.isUnfolded && menuWidget != null) {
			if(menuOptions.isUnfolded) {
				SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(StopMenuWidgetEffects);
			} else {
				menuWidget.ListenForEvent(menuWidget.buttonEventToListenFor, null);
			}
		}
		AcknowledgeBadge(FlurryEvent.ButtonEvent.HOME_Build);
		CheckMenuBadges(false, false);
	}
	
	/// <summary>
	/// Restarts the build widget's listening after a popup closes; it needs buildWidget to have
	/// been found during Init.
	/// </summary>
	public void OnClosePopupController() {
		buildWidget.ListenForEvent(buildWidget.buttonEventToListenFor, null);
	}
	
	private void StopMenuWidgetEffects() {
		menuWidget.ToggleEffects(false);
	}
	
	private void StopBuildWidgetEffects() {
		buildWidget.ToggleEffects(false);
	}
	
	private void OnAllianceButton(UIBasicButton btn) {
		menuOptions.Fold(false);
		if(OnSelectAlliance != null) {
			OnSelectAlliance();
		}
	}
	
	/// <summary>
	/// While MissionSystem is not listening for events, only a notification is shown: the badge
	/// stays lit and OnSelectMissions is not raised.
	/// </summary>
	private void OnMissionsButton(UIBasicButton obj) {
		if(!MissionSystem.IsListeningForEvents) {
			ApocGUI.Notification("Missions are currently unavailable.");
		} else {
			menuOptions.Fold(false);
			AcknowledgeBadge(FlurryEvent.ButtonEvent.HOME_MenuMissions);
			// Clears the flag so CheckMenuBadges stops re-lighting the missions badge until
			// BadgeManager sets it again.
			BadgeManager.hasCompletedMission = false;
			if(OnSelectMissions != null) {
				OnSelectMissions();
			}
		}
	}
	
	private void OnGamecenterButton(UIBasicButton btn) {
		menuOptions.Fold(false);
		if(OnSelectGamecenter != null) {
			OnSelectGamecenter();
		}
	}
	
	private void OnStatsButton(UIBasicButton btn) {
		menuOptions.Fold(false);
		AcknowledgeBadge(FlurryEvent.ButtonEvent.HOME_MenuAchievements);
		if(OnSelectStats != null) {
			OnSelectStats();
		}
	}
	
	private void OnSettingsButton(UIBasicButton btn) {
		menuOptions.Fold(false);
		if(OnSelectSettings != null) {
			OnSelectSettings();
		}
	}
	
	/// <summary>
	/// Each build shop handler writes buildController.currentShop, which is only assigned once Show
	/// has run; when no OnSelectBuildings listener is set, the game switches straight to
	/// BuildState.
	/// </summary>
	public void OnBuildingsButton(UIBasicButton btn) {
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.HOME_BuildCombat);
		menuOptions.Fold(false);
		AcknowledgeBadge(FlurryEvent.ButtonEvent.HOME_BuildCombat);
		BadgeManager.hasNewBuildingCombat = false;
		buildController.currentShop = buildController.buildingShop;
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.StoreCombat);
		if(OnSelectBuildings != null) {
			OnSelectBuildings();
		} else {
			State.setState(BuildState.instance);
		}
	}
	
	/// <summary>
	/// Same flow as OnBuildingsButton, selecting the resource shop and clearing the resource badge
	/// flag.
	/// </summary>
	public void OnResourcesButton(UIBasicButton btn) {
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.HOME_BuildResources);
		menuOptions.Fold(false);
		AcknowledgeBadge(FlurryEvent.ButtonEvent.HOME_BuildResources);
		BadgeManager.hasNewBuildingResource = false;
		buildController.currentShop = buildController.resourceShop;
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.StoreResources);
		if(OnSelectBuildings != null) {
			OnSelectBuildings();
		} else {
			State.setState(BuildState.instance);
		}
	}
	
	/// <summary>
	/// Same flow as OnBuildingsButton, selecting the turret shop and clearing the turret badge
	/// flag.
	/// </summary>
	public void OnTurretsButton(UIBasicButton btn) {
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.HOME_BuildTurrets);
		menuOptions.Fold(false);
		AcknowledgeBadge(FlurryEvent.ButtonEvent.HOME_BuildTurrets);
		BadgeManager.hasNewBuildingTurret = false;
		buildController.currentShop = buildController.turretShop;
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.StoreDefense);
		if(OnSelectBuildings != null) {
			OnSelectBuildings();
		} else {
			State.setState(BuildState.instance);
		}
	}
	
	private void OnStoreButton(UIBasicButton btn) {
		menuOptions.Fold(false);
		if(OnSelectStore != null) {
			OnSelectStore();
		}
	}
	
	private void OnAttackButton(UIBasicButton obj) {
		menuOptions.Fold(false);
		if(OnSelectAttack != null) {
			OnSelectAttack();
		}
	}
	
	private void OnDebugButton(UIBasicButton btn) {
		menuOptions.Fold(false);
		if(OnSelectDebug != null) {
			OnSelectDebug();
		}
	}

	/// <summary>
	/// force true re-lights group toggles even for acknowledged badges; the delayed call from Init
	/// passes false.
	/// </summary>
	public void CheckForNewBadges(bool force) {
		CheckBuildingBadges();
		CheckMenuBadges(force, true);
	}
	
	private void CheckBuildingBadges() {
		// Decorations and walls are skipped, and other placed items are only ever switched on
		// here, never off.
		foreach(Placeable placeable in GridSpace.Instance.GridObjects) {
			if(!Util.HasTag(placeable.me.Properties.itemTags, ItemTags.Decoration) && !Util.HasTag(placeable.me.Properties.itemTags, ItemTags.Wall)) {
				bool shouldBeBadged = BadgeManager.IsItemBadgedDeep(placeable.me.Properties);
				if(shouldBeBadged) {
					BadgeManager.ToggleItemBadge(placeable.me.Properties, true);
					placeable.me.ToggleBadge(true);
				}
			}
		}
	}
	
	private void CheckMenuBadges(bool force, bool checkParent = true) {
		if(!MissionSystem.isTutorialComplete) {
			// Disable badges until the tutorial is completed.
			return;
		}
		// Each BadgeManager flag maps to one badgedButtons key; a flag left false leaves that
		// badge in whatever state it already has.
		if(BadgeManager.hasCompletedMission) {
			CheckBadgeState(FlurryEvent.ButtonEvent.HOME_MenuMissions, force, checkParent);
		}
		if(BadgeManager.hasNewBuildingResource) {
			CheckBadgeState(FlurryEvent.ButtonEvent.HOME_BuildResources, force, checkParent);
		}
		if(BadgeManager.hasNewBuildingTurret) {
			CheckBadgeState(FlurryEvent.ButtonEvent.HOME_BuildTurrets, force, checkParent);
		}
		if(BadgeManager.hasNewBuildingCombat) {
			CheckBadgeState(FlurryEvent.ButtonEvent.HOME_BuildCombat, force, checkParent);
		}
	}
	
	/// <summary>
	/// The button's own badge is enabled whenever an entry exists, even if it was acknowledged. The
	/// parent toggle is lit and the state reset to Pending only when force is true or the badge was
	/// not acknowledged. For example, an acknowledged turret badge checked with force false
	/// re-lights DEFENSE but not BUILD and stays Acknowledged.
	/// </summary>
	private void CheckBadgeState(FlurryEvent.ButtonEvent buttonEvent, bool force, bool checkParent = true) {
		BadgedButton badge;
		if(badgedButtons.TryGetValue(buttonEvent, out badge)) {
			badge.button.EnableBadge(true);
			if(force || badge.state != BadgeState.Acknowledged) {
				if(badge.parent != null && checkParent) {
					badge.parent.EnableBadge(true);
				}
				badge.state = BadgeState.Pending;
				badgedButtons[buttonEvent] = badge;
			}
		}
	}
	
	/// <summary>
	/// Turns off both the button and its parent toggle, even if a sibling under the same parent is
	/// still pending.
	/// </summary>
	private void AcknowledgeBadge(FlurryEvent.ButtonEvent buttonEvent) {
		BadgedButton badge;
		if(badgedButtons.TryGetValue(buttonEvent, out badge)) {
			if(badge.parent != null) {
				badge.parent.EnableBadge(false);
			}
			badge.button.EnableBadge(false);
			badge.state = BadgeState.Acknowledged;
			badgedButtons[buttonEvent] = badge;
		}
	}
}
