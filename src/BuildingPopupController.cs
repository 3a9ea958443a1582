/*
 * Runs the popup shown over a selected building. Show fills in the name and version and picks the
 * action buttons from the building's construction state, detail type, tags and scrap rules. It
 * then adds badges from BadgeManager and slides the panel in. Each action button stores a start
 * page on the shared BuildingDetailMenuController, hides the popup and hands that controller to
 * EnteringBuildingMenu. While open, the popup owns one back-button action that closes it. Hiding
 * pops that action and slides the panel out before the base hide.
 */
using UnityEngine;

public class BuildingPopupController : GUIController 
{
	public GameObject contentParent;

	public UIGrid grid;
	
	public UILabel buildingName;
	public UILabel buildingLevel;

	public UIBasicButton detailsButton;
	public UIBasicButton scrapButton;
	public UIBasicButton upgradeButton;
	public UIBasicButton trainButton;
	public UIBasicButton equipButton;
	public UIBasicButton expandButton;
	public UIBasicButton moveButton;
	public UIBasicButton closeButton;
	
	public UIBasicButton finishNowButton;
	public UIBasicButton collectButton;
	public UILabel finishNowCost;
	public UILabel collectLabel;
	public GameObject collectScrapIcon;
	public GameObject collectOilIcon;
	/// <summary>
	/// Invoked by OnClose after the popup hides, whether from the close button, a successful
	/// finish-now or collect.
	/// </summary>
	public System.Action OnCloseButton;
	
	[HideInInspector] public ItemInstance selectedBuilding;
	
	public System.Action<MenuController> EnteringBuildingMenu;
	
	BuildingDetailMenuController menuController;
	
	/// <summary>
	/// Set once a hide starts. A Show(true) before the slide ends clears it, so the late slide
	/// callback does not hide the reopened popup.
	/// </summary>
	bool okayToHide;
	bool initialized;
	
	/// <summary>
	/// Re-running Show refreshes the buttons once construction finishes, replacing finish-now with
	/// the normal actions.
	/// </summary>
	private void OnBuildingFinishedWhileOpen(System.DateTime? timeFinished)
	{
		Show(true);
	}

	public override void Show (bool show)
	{
		// Init only labels the buttons, once, and runs before any state check.
		Init();

		if(menuController == null)
			menuController = GUIControllers.GetController<BuildingDetailMenuController>();
		
		if(show && selectedBuilding != null)
		{
			okayToHide = false;
			base.Show(show);
			
			buildingName.text = selectedBuilding.Properties.itemId.Name;
			buildingLevel.text = "v" + selectedBuilding.Properties.upgradeVersionNumber.ToString();

			BuildingDetailTypes detailsType = selectedBuilding.Properties.Inspectable.buildingDetailType; 
			
			Buildable buildable = selectedBuilding.gameObject.GetComponent<Buildable>();
			bool isUnderConstruction = buildable != null && buildable.IsUnderConstruction();
			
			if(isUnderConstruction)
			{
				buildable.OnBuildContractFinished += OnBuildingFinishedWhileOpen;
			}
			
			// Under construction, the details, scrap, upgrade, train and equip buttons are hidden
			// and finish-now is shown in their place.
			detailsButton.Show(!isUnderConstruction);
			scrapButton.Show(!isUnderConstruction && CheckIsScrappable());
			upgradeButton.Show(!isUnderConstruction && selectedBuilding.Properties.upgradesTo != null);
			
			if(!isUnderConstruction && selectedBuilding.Properties.upgradesTo != null)
			{
				if(BadgeManager.IsItemBadged(selectedBuilding.Properties.upgradesTo))
				{
					upgradeButton.EnableBadge(true);
				}
			}
			trainButton.Show(!isUnderConstruction && detailsType == BuildingDetailTypes.UnitTraining);
			
			if(!isUnderConstruction && detailsType == BuildingDetailTypes.UnitTraining)
			{
				if(BadgeManager.IsItemTagBadged(selectedBuilding.Properties.Inspectable.shopPlacementConfig.itemTagsSupported))
				{
					trainButton.EnableBadge(true);
				}
			}
			
			equipButton.Show(!isUnderConstruction && detailsType == BuildingDetailTypes.Equipment);
			
			
			if(!isUnderConstruction && detailsType == BuildingDetailTypes.Equipment)
			{
				if(BadgeManager.hasNewEquipment)
				{
					equipButton.EnableBadge(true);
				}
				// Equip is shown but disabled when the player has no base equipment in either the
				// active or the inactive list.
				equipButton.EnableInteraction(PlayerHasBaseEquipment());
			}
			
			
			expandButton.Show(false);
			// The command center can never move; a decoration can move only when it is scrappable,
			// which for decorations means it has been built.
			moveButton.Show(!Util.HasTag(selectedBuilding.Properties.itemTags, ItemTags.CommandCenter) && (!Util.HasTag(selectedBuilding.Properties.itemTags, ItemTags.Decoration) || CheckIsScrappable()));
			
			finishNowButton.Show(isUnderConstruction);
			if(isUnderConstruction)
			{
				// The cost covers only the remaining time: with 60000 ms total and 15000 ms
				// active, 45000 ms is converted to cash.
				long millisecondsLeftToFinish = buildable.buildContract.millisecondsTotalToFinishContract - buildable.buildContract.millisecondsAcitve;
				finishNowCost.text = CurrencyTuningValues.MsToCashMoneyBuildings(millisecondsLeftToFinish).ToString();
				finishNowButton.EnableInteraction(true);
			}
			
			collectButton.Show(false);
			
			closeButton.Show(true);
			
			grid.Reposition();
			
			// The back button closes the popup until the hide branch pops this action; a re-show of the
			// open popup keeps its one action.
			if(!InputManager.Instance.OnBackButton.Contains(OnClose))
				InputManager.Instance.PushBackButtonAction(OnClose);
			
			detailsButton.Clicked = HandleDetailsButtonClicked;
			scrapButton.Clicked = HandleScrapButtonClicked;
			upgradeButton.Clicked = HandleUpgradeButtonClicked;
			trainButton.Clicked = HandleTrainButtonClicked;
			equipButton.Clicked = HandleEquipButtonClicked;
			expandButton.Clicked = HandleExpandButtonClicked;
			moveButton.Clicked = HandleMoveButtonClicked;
			closeButton.Clicked = HandleCloseButtonClicked;
			finishNowButton.Clicked = HandleFinishNowButtonClicked;
			collectButton.Clicked = HandleCollectButtonClicked;
			
			EffectsUIController.ResetObject(contentParent);
			// Slides in from 200 units below the current position.
			EffectsUIController.SlideInFrom(contentParent, 0.3f, contentParent.transform.localPosition + new Vector3(0f, -200f, 0f));
			EffectsUIController.SlideInFrom(closeButton.gameObject, 0.3f, closeButton.gameObject.transform.localPosition + new Vector3(0f, -200f, 0f));
		}
		else
		{
			// With selectedBuilding null, even Show(true) lands in this branch, so callers must
			// set a building before showing.
			selectedBuilding = null;
			
			InputManager.Instance.PopBackButtonAction(OnClose);
		
			EffectsUIController.ResetObject(contentParent);
			
			EffectsUIController.SlideOutTo(contentParent, 0.3f, contentParent.transform.localPosition + new Vector3(0f, -200f, 0f),
												delegate(GameObject obj)
												{
													// Only the end of the content slide hides the base
													// view, and only if no show has happened since the
													// hide began.
													if(okayToHide)
														base.Show(false);
												});
			EffectsUIController.SlideOutTo(closeButton.gameObject, 0.3f, closeButton.gameObject.transform.localPosition + new Vector3(0f, -200f, 0f), null);
			
			okayToHide = true;
		}
	}
	
	bool PlayerHasBaseEquipment()
	{
		// True when the base equipment found across both lists adds up to at least one.
		return Util.baseEquipmentFromPropList(Model.model.currentPlayer.activeEquipment).Count 
					+ Util.baseEquipmentFromPropList(Model.model.currentPlayer.inactiveEquipment).Count > 0;
	}
	
	void Init()
	{
		if(!initialized)
		{
			initialized = true;
			
			detailsButton.Init("DETAILS");
			expandButton.Init("Expand");
			scrapButton.Init("sell");
			upgradeButton.Init("UPGRADE");
			trainButton.Init("TRAIN");
			equipButton.Init("EQUIP");
			moveButton.Init("Move");
			finishNowButton.Init("finish");
		}
	}
	
	void EnterBuildingMenu()
	{
		// The building is handed over before Show(false), because that call clears
		// selectedBuilding.
		menuController.buildingInstance = selectedBuilding;
		Show(false);
		if(EnteringBuildingMenu != null)
			EnteringBuildingMenu(menuController);
	}
	
	void HandleEquipButtonClicked (UIBasicButton obj)
	{
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.BUILDING_Equip, selectedBuilding.Properties);
		// Clearing this also re-arms the one-shot command-center badge in BadgeManager.
		BadgeManager.hasNewEquipment = false;
			
		menuController.startMenuPage = menuController.equipmentPage;
		EnterBuildingMenu();
	}
	
	void HandleTrainButtonClicked (UIBasicButton obj)
	{
		if(selectedBuilding == null)
			return;
		
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.BUILDING_Train, selectedBuilding.Properties);
		// Entering training clears the tag badges for every unit type the building's shop
		// supports.
		BadgeManager.ToggleItemTagBadge(selectedBuilding.Properties.Inspectable.shopPlacementConfig.itemTagsSupported,false);
		menuController.startMenuPage = menuController.trainingPage;
		EnterBuildingMenu();
	}
	
	void HandleUpgradeButtonClicked (UIBasicButton obj)
	{
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.BUILDING_Upgrade, selectedBuilding.Properties);
		if(selectedBuilding.Properties.upgradesTo != null)
		{
			// Clears the badge on the upgrade target, which also stops IsItemBadgedDeep from
			// reporting the building as new through its upgrade link.
			BadgeManager.ToggleItemBadge(selectedBuilding.Properties.upgradesTo, false);
		}
		
		menuController.startMenuPage = menuController.upgradePage;
		EnterBuildingMenu();

	}
	
	void HandleScrapButtonClicked(UIBasicButton obj)
	{
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.BUILDING_Scrap, selectedBuilding.Properties);
		menuController.startMenuPage = menuController.scrapPage;
		EnterBuildingMenu();
	}
	
	void HandleDetailsButtonClicked(UIBasicButton obj)
	{
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.BUILDING_Details, selectedBuilding.Properties);
		menuController.startMenuPage = menuController.detailsPage;
		EnterBuildingMenu();
	}
	
	void HandleExpandButtonClicked(UIBasicButton obj)
	{
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.HOME_BuildExpand);
		
		State.setState(PlaceExpansionState.instance, null);
	}
	
	void HandleMoveButtonClicked(UIBasicButton obj)
	{
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.BUILDING_Move, selectedBuilding.Properties);
		Placeable placeable = selectedBuilding.GetComponent<Placeable>();
		if(placeable != null)
			PlaceBuildingState.MoveBuilding(placeable);
	}
	
	void HandleFinishNowButtonClicked(UIBasicButton obj)
	{
		Buildable buildable = selectedBuilding.gameObject.GetComponent<Buildable>();
		
		bool isUnderConstruction = buildable != null && buildable.IsUnderConstruction();
		
		if(isUnderConstruction)
		{
			// The popup closes only if the fast-track purchase reports success.
			Purchase.PromptBuildingFastTrack(buildable, delegate(bool success)
													  {
															if(success)
																OnClose();
													  });
		}
	}
	
	void HandleCollectButtonClicked(UIBasicButton obj)
	{
		selectedBuilding.generator.CollectResources();
		OnClose();
	}
	
	void HandleCloseButtonClicked(UIBasicButton obj)
	{
		OnClose();
	}
	
	void OnClose()
	{
		Show(false);
		if(OnCloseButton != null)
		{
			OnCloseButton();
		}
	}
	
	bool CheckIsScrappable()
	{
		if(Util.HasTag(selectedBuilding.Properties.itemTags, ItemTags.Decoration))
		{
			// Decorations skip the normal scrap rules and can be scrapped only once they have been
			// built.
			return selectedBuilding.getSerializedVersion().hasBeenBuilt;
		}
		
		bool scrappable = selectedBuilding.Properties.Scrappable.isScrappable;

		if(scrappable && selectedBuilding.Properties.Scrappable.cantScrapLastOne)
		{
			int foundCount = 0;
			foreach (Placeable placeable in GridSpace.Instance.GridObjects)
			{
				// Counts buildings of the same line, including upgrades in either direction, and
				// stops at two because only "more than one" matters.
				if(placeable.me.Properties == selectedBuilding.Properties ||
					Util.IsUpgradeOf(placeable.me.Properties, selectedBuilding.Properties) ||
					Util.IsUpgradeOf(selectedBuilding.Properties, placeable.me.Properties))
				{
					foundCount++;
					if(foundCount > 1)
						break;
				}
			}
			
			// With cantScrapLastOne set, a building whose line has only one placed instance,
			// itself, cannot be scrapped.
			if(foundCount <= 1)
				scrappable = false;
		}
		
		return scrappable;
	}
	
	void UpdateCollectButton(int stored)
	{
		collectLabel.text = stored.ToString();
		// Collect is enabled only when something is stored; zero disables it.
		collectButton.EnableInteraction(stored > 0);
	}
}
