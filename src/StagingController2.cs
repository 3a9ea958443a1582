/*
 * Drives the pre-battle staging screen as a state machine over ScreenState. GotoScreenState runs
 * the exit handler of the current state and then the enter handler of the new one, and those
 * handlers slide the soldier shelf, the attack and spy menu buttons and the deploy confirmation
 * panel in or out. A second, smaller state, MenuButtonState, tracks which set of menu buttons is
 * shown and decides what the attack and spy buttons do when pressed. Work outside the screen is
 * handed off through the public Action fields, and the equipment step goes to an EquipController
 * that reports back through two callbacks. InitScreenState must run before the buttons are used,
 * since it binds their click handlers.
 */
using System.Collections.Generic;
using UnityEngine;

internal class StagingController2 : GUIController
{
    /// <summary>
    /// Which group of menu buttons is shown; OnAttackButton and OnSpyButton switch on this rather
    /// than on ScreenState, so while it is Offscreen both buttons do nothing.
    /// </summary>
    public enum MenuButtonState
    {
        SelectSoldiers,
        SelectSpy,
        Offscreen
    }

    /// <summary>
    /// None is the zero value, so a fresh controller starts in None before InitScreenState runs.
    /// </summary>
    public enum ScreenState
    {
        None,
        SelectSoldiers,
        SelectSpy,
        AcceptSpy,
        Spying,
        AcceptDeploy,
        SelectEquipment
    }

    /// <summary>
    /// Hooks for the owning code; every call site null-checks its hook first, so an unset hook is
    /// skipped rather than throwing.
    /// </summary>
    public System.Action closeSelectSoldiersAction;
    public System.Action closeSpyingAction;
    public System.Action deployAcceptAction;
    public System.Action selectSoldiersNextAction;
    public System.Action selectSoldiersSpyAction;
    public System.Action selectSpyCancelAction;
    public System.Action<StagingState.SpyType> spawnSpyType;
    public System.Action spyAcceptAction;

    /// <summary>
    /// One-shot flag: the next switch of the menu to SelectSpy unfolds the spy options instantly,
    /// disables the rover and drone options, highlights the satellite option and then clears this
    /// flag.
    /// </summary>
    public bool tutorialSatelliteHack;

    public DeployController deployController;

    [SerializeField]
	private EquipController equipController;

    [SerializeField]
	public List<ItemStaticProperties> possibleUnitTypes;

    public SelectSoldiersController selectSoldiersController;

    private ScreenState currentScreenState;

    /// <summary>
    /// Shelf flags change only in ShowSliderShelf and its slide-complete callbacks; isShelfSliding
    /// stays true from the start of a slide until its callback fires.
    /// </summary>
    private bool isShelfOnScreen;

    private bool isShelfSliding;

    public GameObject spawnSliderAnchor;

    public UIBasicButton backButton;

    public UIBasicButton attackButton;

    public UILabel attackButtonLabel;

    /// <summary>
    /// Defaults to SelectSoldiers, the enum's zero value, so SetMenuButtonState(SelectSoldiers)
    /// returns early on a fresh controller until another menu state has been set.
    /// </summary>
    private MenuButtonState currentMenuButtonState;

    private bool isMenuButtonSliding;

    public GameObject menuButtonsParent;

    public UIBasicButton spyButton;

    public SpyButtonData[] spyButtons;

    public MenuOptionsGroup spyOptions;

    /// <summary>
    /// Targets of the deploy confirm panel's accept and cancel buttons; EnterStateAcceptSpy and
    /// EnterStateAcceptDeploy replace them on each entry, and no exit handler clears them.
    /// </summary>
    public System.Action OnDeployAcceptAction;

    public System.Action OnDeployCancelAction;

    public UIBasicButton deployAcceptButton;

    public UIBasicButton deployCancelButton;

    public UILabel deployConfirmLabel;

    public GameObject deployConfirmParent;

    public UILabel deployConfirmTitle;

    /// <summary>
    /// Offset the menu buttons slide by when they move between the SelectSoldiers and SelectSpy
    /// layouts; both directions use it.
    /// </summary>
    private Vector3 menuButtons_SelectSpy_Offset = new Vector3(0f, 0f, 0f);

    /// <summary>
    /// Set by the rover, drone and satellite handlers, reset to None on entering SelectSpy, and
    /// read by EnterStateAcceptSpy to build its prompt.
    /// </summary>
    private StagingState.SpyType currentSpySelected = StagingState.SpyType.None;

    /// <summary>
    /// True while the shelf or the menu buttons are mid-slide; the deploy confirm panel's slide is
    /// not tracked here.
    /// </summary>
    public bool isAnimating { get { return this.isShelfSliding || this.isMenuButtonSliding; } }

    /// <summary>
    /// Turns interaction back on for the attack and spy buttons, re-enables the spy options group
    /// and folds it instantly.
    /// </summary>
    public void reenableTutorialButtons()
    {
        this.attackButton.EnableInteraction(true);
        this.spyButton.EnableInteraction(true);
        this.attackButton.EnableInteraction(true);
        this.spyButton.EnableInteraction(true);
        this.spyOptions.enabled = true;
        this.spyOptions.Fold(true);
        this.attackButton.EnableInteraction(true);
        this.spyButton.EnableInteraction(true);
    }

    /// <summary>
    /// Whether showing or hiding, the resource HUD and the equipment screen are hidden, and the
    /// menu buttons, shelf anchor and deploy panel are passed to EffectsUIController.ResetObject.
    /// </summary>
    public override void Show(bool show)
    {
        base.Show(show);
        if(!show)
        {
            this.ShowStagingHint(false, string.Empty, 12f);
        }
        GUIControllers.GetController<ResourceHUDController>().Show(false);
        this.equipController.Show(false);
        EffectsUIController.ResetObject(this.menuButtonsParent.gameObject);
        EffectsUIController.ResetObject(this.spawnSliderAnchor);
        EffectsUIController.ResetObject(this.deployConfirmParent);
    }

    /// <summary>
    /// Passes through None first: entering None sets the menu buttons Offscreen, so the following
    /// SelectSoldiers entry activates them instead of hitting the same-state early return in
    /// SetMenuButtonState on a fresh controller. The menu and back button handlers are bound
    /// afterwards.
    /// </summary>
    public void InitScreenState()
    {
        this.GotoScreenState(ScreenState.None);
        this.GotoScreenState(ScreenState.SelectSoldiers);
        this.InitMenuButtonState();
        this.InitCloseButton();
    }

    /// <summary>
    /// Asking for the current state exits and re-enters it. The soldier-selection collider is
    /// switched back on at the start of every transition, so it is off only while the screen is in
    /// Spying.
    /// </summary>
    public void GotoScreenState(ScreenState newScreenState)
    {
        Warning.Log("current screen state " + this.currentScreenState + " next screen state : " + newScreenState);
        this.selectSoldiersController.gameObject.collider.enabled = true;
        switch(this.currentScreenState)
        {
        case ScreenState.None:
            this.ExitStateNone();
            break;
        case ScreenState.SelectSoldiers:
            this.ExitStateSelectSoldiers();
            break;
        case ScreenState.SelectEquipment:
            this.ExitSelectEquipment();
            break;
        case ScreenState.SelectSpy:
            this.ExitStateSelectSpy();
            break;
        case ScreenState.AcceptSpy:
            this.ExitStateAcceptSpy();
            break;
        case ScreenState.Spying:
            this.ExitStateSpying();
            break;
        case ScreenState.AcceptDeploy:
            this.ExitStateAcceptDeploy();
            break;
        }
        // Assigned before the enter handler runs, so one that calls GotoScreenState itself
        // (AcceptSpy during the tutorial) leaves the state it went to.
        this.currentScreenState = newScreenState;
        switch(newScreenState)
        {
        case ScreenState.None:
            this.EnterStateNone();
            break;
        case ScreenState.SelectSoldiers:
            this.EnterStateSelectSoldiers();
            break;
        case ScreenState.SelectEquipment:
            this.EnterStateSelectEquipment();
            break;
        case ScreenState.SelectSpy:
            this.EnterStateSelectSpy();
            break;
        case ScreenState.AcceptSpy:
            this.EnterStateAcceptSpy();
            break;
        case ScreenState.Spying:
            this.selectSoldiersController.gameObject.collider.enabled = false;
            this.EnterStateSpying();
            break;
        case ScreenState.AcceptDeploy:
            this.EnterStateAcceptDeploy();
            break;
        }
    }

    /// <summary>
    /// Hides the deploy and soldier-selection views and hands the current player's active and
    /// inactive equipment to the EquipController; its finish callback advances to AcceptDeploy and
    /// its back callback returns to SelectSoldiers.
    /// </summary>
    private void EnterStateSelectEquipment()
    {
        this.equipController.gameObject.SetActive(true);
        this.deployController.gameObject.SetActive(false);
        this.selectSoldiersController.gameObject.SetActive(false);
        EquipController.PlayerEquipmentState playerEquipmentToGearDataMapping = new EquipController.PlayerEquipmentState
        {
            dictionaryOfStaticProperties = Model.dictionaryOfStaticProperties,
            playerActiveEquipment = Model.model.currentPlayer.activeEquipment,
            playerInactiveEquipment = Model.model.currentPlayer.inactiveEquipment,
            thirdSlotItem = Model.hardcodedGUIDs.getExtraGearSlotProperty()
        };
        UILog.Log("Equipment going in:" + playerEquipmentToGearDataMapping);
        this.equipController.Init(playerEquipmentToGearDataMapping, new System.Action<EquipController.PlayerEquipmentState>(this.OnFinishedSelectingEquipment), new System.Action<EquipController.PlayerEquipmentState>(this.OnBackedOutOfEquipmentSelect));
    }

    private void OnBackedOutOfEquipmentSelect(EquipController.PlayerEquipmentState newEquippedStuff)
    {
        UILog.Log("New equpped wstuff: " + newEquippedStuff);
        this.GotoScreenState(ScreenState.SelectSoldiers);
    }

    private void OnFinishedSelectingEquipment(EquipController.PlayerEquipmentState newEquippedStuff)
    {
        UILog.Log("New equpped wstuff: " + newEquippedStuff);
        FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.STAGING_SelectedGear, null);
        this.GotoScreenState(ScreenState.AcceptDeploy);
    }

    /// <summary>
    /// Re-activates the two controllers hidden on entry and rebinds the back button;
    /// equipController itself is not hidden here, which is why OnClose's SelectEquipment case
    /// deactivates it before transitioning.
    /// </summary>
    private void ExitSelectEquipment()
    {
        this.selectSoldiersController.gameObject.SetActive(true);
        this.deployController.gameObject.SetActive(true);
        this.InitCloseButton();
    }

    private void EnterStateNone()
    {
        this.ShowSliderShelf(false);
        this.SetMenuButtonState(MenuButtonState.Offscreen);
        this.FoldSpyOptions(false);
        this.ShowDeployConfirm(false, string.Empty, string.Empty);
    }

    /// <summary>
    /// Repeats the hiding done on entering None, but folds the spy options instantly rather than
    /// animated, so the first real state starts with them closed.
    /// </summary>
    private void ExitStateNone()
    {
        this.ShowSliderShelf(false);
        this.SetMenuButtonState(MenuButtonState.Offscreen);
        this.FoldSpyOptions(true);
        this.ShowDeployConfirm(false, string.Empty, string.Empty);
    }

    /// <summary>
    /// Shows the shelf and the queued troops and switches the menu to the layout where the attack
    /// button reads NEXT; on exit only the shelf is hidden again.
    /// </summary>
    private void EnterStateSelectSoldiers()
    {
        this.ShowSliderShelf(true);
        UnitDeployManager.instance.ShowQueuedTroops(true);
        this.SetMenuButtonState(MenuButtonState.SelectSoldiers);
    }

    private void ExitStateSelectSoldiers()
    {
        this.ShowSliderShelf(false);
    }

    private void EnterStateSelectSpy()
    {
        // Cleared so a spy type picked on an earlier visit cannot reach AcceptSpy's prompt.
        this.currentSpySelected = StagingState.SpyType.None;
        this.SetMenuButtonState(MenuButtonState.SelectSpy);
    }

    private void ExitStateSelectSpy()
    {
        // Folding is animated here and the menu buttons are left as they are, so the next state's
        // enter handler decides their layout.
        this.FoldSpyOptions(false);
    }

    /// <summary>
    /// Precondition: a spy option has set currentSpySelected since SelectSpy was entered, because
    /// the prompt looks up that type's properties. Offscreen is set first because that switch also
    /// hides the confirm panel; in the reverse order it would undo the ShowDeployConfirm(true)
    /// below. After the tutorial, accept calls spyAcceptAction and moves to Spying, and cancel
    /// calls selectSpyCancelAction and returns to SelectSpy.
    /// </summary>
    private void EnterStateAcceptSpy()
    {
        this.SetMenuButtonState(MenuButtonState.Offscreen);
        if(MissionSystem.isTutorialComplete)
        {
            this.ShowDeployConfirm(true, "Deploy a " + StagingState.GetSpyProperties(this.currentSpySelected).itemId.Name + "?", "spy");
            this.OnDeployAcceptAction = delegate
            {
                if(this.spyAcceptAction != null)
                {
                    this.spyAcceptAction();
                }
                this.GotoScreenState(ScreenState.Spying);
            };
            this.OnDeployCancelAction = delegate
            {
                if(this.selectSpyCancelAction != null)
                {
                    this.selectSpyCancelAction();
                }
                this.GotoScreenState(ScreenState.SelectSpy);
            };
        }
        else
        {
            // Before the tutorial is complete no confirm panel appears: the camera turns to the
            // world origin and the spy is accepted at once.
            CameraControl.Instance.LookAtPosition(Vector3.zero, 2f);
            if(this.spyAcceptAction != null)
            {
                this.spyAcceptAction();
            }
            // Nested transition: the screen ends in Spying, so leaving it ends the spying.
            this.GotoScreenState(ScreenState.Spying);
        }
    }

    private void ExitStateAcceptSpy()
    {
        this.ShowDeployConfirm(false, string.Empty, string.Empty);
    }

    private void EnterStateSpying()
    {
    }

    /// <summary>
    /// Any transition out of Spying clears StagingState's spying flag and calls closeSpyingAction,
    /// whatever the next state is.
    /// </summary>
    private void ExitStateSpying()
    {
        StagingState.instance.isSpying = false;
        if(this.closeSpyingAction != null)
        {
            this.closeSpyingAction();
        }
    }

    /// <summary>
    /// After the tutorial a confirm panel asks first: accept calls deployAcceptAction without
    /// changing state, and cancel returns to SelectEquipment. Before the tutorial is complete
    /// deployAcceptAction is called immediately with no prompt.
    /// </summary>
    private void EnterStateAcceptDeploy()
    {
        this.SetMenuButtonState(MenuButtonState.Offscreen);
        if(MissionSystem.isTutorialComplete)
        {
            this.ShowDeployConfirm(true, "Deploy these troops into battle?", "attack");
            this.EnableDeployAcceptButton(true);
            this.OnDeployAcceptAction = delegate
            {
                if(this.deployAcceptAction != null)
                {
                    this.deployAcceptAction();
                }
            };
            this.OnDeployCancelAction = delegate
            {
                this.GotoScreenState(ScreenState.SelectEquipment);
            };
        }
        else if(this.deployAcceptAction != null)
        {
            this.deployAcceptAction();
        }
    }

    private void ExitStateAcceptDeploy()
    {
        this.ShowDeployConfirm(false, string.Empty, string.Empty);
    }

    /// <summary>
    /// Slides in only when the shelf is off screen or mid-slide, and out only when it is on screen
    /// or mid-slide; for example show true with isShelfOnScreen true and no slide running does
    /// nothing. The unit buttons are switched at once, not when the 0.3 second slide by 207 units
    /// ends.
    /// </summary>
    public void ShowSliderShelf(bool show)
    {
        if(show && (!this.isShelfOnScreen || this.isShelfSliding))
        {
            this.isShelfSliding = true;
            EffectsUIController.SlideInFrom(this.spawnSliderAnchor, 0.3f, new Vector3(0f, -207f, 0f), new System.Action<GameObject>(this.OnSlideShelfOnComplete));
            foreach(UnitToDeployButtonData current in this.selectSoldiersController.buttonsToDisplay)
            {
                current.gameObject.SetActive(true);
            }
        }
        else if(!show && (this.isShelfOnScreen || this.isShelfSliding))
        {
            this.isShelfSliding = true;
            EffectsUIController.SlideOutTo(this.spawnSliderAnchor, 0.3f, new Vector3(0f, -207f, 0f), new System.Action<GameObject>(this.OnSlideShelfOffComplete));
            foreach(UnitToDeployButtonData current2 in this.selectSoldiersController.buttonsToDisplay)
            {
                current2.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The completion callbacks set the resting position and end the sliding flag that isAnimating
    /// reads.
    /// </summary>
    private void OnSlideShelfOnComplete(GameObject obj)
    {
        this.isShelfSliding = false;
        this.isShelfOnScreen = true;
    }

    private void OnSlideShelfOffComplete(GameObject obj)
    {
        this.isShelfSliding = false;
        this.isShelfOnScreen = false;
    }

    /// <summary>
    /// The back button is shown only once the tutorial is complete.
    /// </summary>
    private void InitCloseButton()
    {
        this.backButton.gameObject.SetActive(MissionSystem.isTutorialComplete);
        this.backButton.Clicked = new System.Action<UIBasicButton>(this.OnCloseButton);
    }

    public void OnClose()
    {
        // Back behaviour depends on state: for example AcceptDeploy returns to SelectEquipment,
        // and Spying removes the spy, which returns the screen to SelectSoldiers.
        switch(this.currentScreenState)
        {
        case ScreenState.SelectSoldiers:
            if(this.closeSelectSoldiersAction != null)
            {
                this.closeSelectSoldiersAction();
            }
            break;
        case ScreenState.SelectSpy:
            this.GotoScreenState(ScreenState.SelectSoldiers);
            break;
        // The spy is removed before returning to SelectSpy, whose entry also resets
        // currentSpySelected.
        case ScreenState.AcceptSpy:
            StagingState.instance.KillSpy();
            this.GotoScreenState(ScreenState.SelectSpy);
            break;
        case ScreenState.Spying:
            StagingState.instance.KillSpy();
            break;
        case ScreenState.AcceptDeploy:
            this.GotoScreenState(ScreenState.SelectEquipment);
            break;
        // Hidden here because ExitSelectEquipment only re-activates the soldier and deploy
        // controllers.
        case ScreenState.SelectEquipment:
            this.equipController.gameObject.SetActive(false);
            this.GotoScreenState(ScreenState.SelectSoldiers);
            break;
        }
    }

    private void OnCloseButton(UIBasicButton button)
    {
        this.OnClose();
    }

    /// <summary>
    /// Binds the attack button and builds the spy menu; the four spy handlers become the menu's
    /// root button and its options at indices 0, 1 and 2.
    /// </summary>
    public void InitMenuButtonState()
    {
        this.attackButton.Clicked = new System.Action<UIBasicButton>(this.OnAttackButton);
        this.attackButton.EnableInteraction(true);
        this.InitSpyMenu(new System.Action<UIBasicButton>(this.OnSpyButton), new System.Action<UIBasicButton>(this.OnSpyRoverButton), new System.Action<UIBasicButton>(this.OnSpyDroneButton), new System.Action<UIBasicButton>(this.OnSpySatelliteButton));
    }

    /// <summary>
    /// Same-state requests return at once. Going to SelectSoldiers or SelectSpy from Offscreen just
    /// activates the button group; switching between those two slides it by
    /// menuButtons_SelectSpy_Offset over 0.3 seconds and marks it sliding until
    /// OnSlideMenuButtonsComplete. The attack label becomes NEXT for SelectSoldiers and SQUAD for
    /// SelectSpy and is left unchanged for Offscreen.
    /// </summary>
    private void SetMenuButtonState(MenuButtonState newMenuButtonState)
    {
        if(newMenuButtonState == this.currentMenuButtonState)
        {
            return;
        }
        if(newMenuButtonState == MenuButtonState.SelectSoldiers)
        {
            if(this.currentMenuButtonState == MenuButtonState.Offscreen)
            {
                this.menuButtonsParent.gameObject.SetActive(true);
            }
            else
            {
                this.isMenuButtonSliding = true;
                EffectsUIController.SlideInFrom(this.menuButtonsParent.gameObject, 0.3f, this.menuButtons_SelectSpy_Offset, new System.Action<GameObject>(this.OnSlideMenuButtonsComplete));
            }
        }

        else if(newMenuButtonState == MenuButtonState.SelectSpy)
        {
            if(this.currentMenuButtonState == MenuButtonState.Offscreen)
            {
                this.menuButtonsParent.gameObject.SetActive(true);
            }
            else
            {
                this.isMenuButtonSliding = true;
                EffectsUIController.SlideOutTo(this.menuButtonsParent.gameObject, 0.3f, this.menuButtons_SelectSpy_Offset, new System.Action<GameObject>(this.OnSlideMenuButtonsComplete));
            }
            // The spy options unfold on every switch to SelectSpy, instantly only while the
            // tutorial flag is set.
            this.UnfoldSpyOptions(tutorialSatelliteHack);
            if(this.tutorialSatelliteHack)
            {
                this.spyOptions.GetButtonWithIndex(0).EnableInteraction(false);
                this.spyOptions.GetButtonWithIndex(1).EnableInteraction(false);
                // The highlight widget is added only if missing and is removed again by
                // OnSpySatelliteButton; clearing the flag below makes this branch run once.
                EffectsWidget effectsWidget = this.spyOptions.GetButtonWithIndex(2).gameObject.GetComponent<EffectsWidget>();
                if(effectsWidget == null)
                {
                    effectsWidget = this.spyOptions.GetButtonWithIndex(2).gameObject.AddComponent<EffectsWidget>();
                }
                effectsWidget.Activate();
                this.tutorialSatelliteHack = false;
            }
        }

        else if(newMenuButtonState == MenuButtonState.Offscreen)
        {
            this.menuButtonsParent.gameObject.SetActive(false);
            this.ShowDeployConfirm(false, string.Empty, string.Empty);
        }
        if(newMenuButtonState == MenuButtonState.SelectSoldiers)
        {
            this.attackButtonLabel.text = "NEXT";
        }
        else if(newMenuButtonState == MenuButtonState.SelectSpy)
        {
            this.attackButtonLabel.text = "SQUAD";
        }
        this.currentMenuButtonState = newMenuButtonState;
    }

    private void OnSlideMenuButtonsComplete(GameObject obj)
    {
        this.isMenuButtonSliding = false;
    }

    /// <summary>
    /// In SelectSoldiers the attack button fires selectSoldiersNextAction and leaves the screen
    /// state alone; in SelectSpy it cancels the spy choice and returns to SelectSoldiers; Offscreen
    /// ignores it.
    /// </summary>
    private void OnAttackButton(UIBasicButton button)
    {
        switch(this.currentMenuButtonState)
        {
            case MenuButtonState.SelectSoldiers:
                if(this.selectSoldiersNextAction != null)
                {
                    this.selectSoldiersNextAction();
                }
                break;
            case MenuButtonState.SelectSpy:
                if(this.selectSpyCancelAction != null)
                {
                    this.selectSpyCancelAction();
                }
                this.GotoScreenState(ScreenState.SelectSoldiers);
                break;
        }
    }

    /// <summary>
    /// The spy button toggles: from the soldier layout it opens SelectSpy, and from the spy layout
    /// it cancels and returns to SelectSoldiers.
    /// </summary>
    private void OnSpyButton(UIBasicButton button)
    {
        switch(this.currentMenuButtonState)
        {
            case MenuButtonState.SelectSoldiers:
                if(this.selectSoldiersSpyAction != null)
                {
                    this.selectSoldiersSpyAction();
                }
                this.GotoScreenState(ScreenState.SelectSpy);
                break;
            case MenuButtonState.SelectSpy:
                if(this.selectSpyCancelAction != null)
                {
                    this.selectSpyCancelAction();
                }
                this.GotoScreenState(ScreenState.SelectSoldiers);
                break;
        }
    }

    /// <summary>
    /// Each spy option records its type before calling spawnSpyType, so EnterStateAcceptSpy can
    /// read the choice later; none of the three handlers changes the screen state itself.
    /// </summary>
    private void OnSpyRoverButton(UIBasicButton button)
    {
        FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.STAGING_SpySelect1, null);
        this.currentSpySelected = StagingState.SpyType.Rover;
        if(this.spawnSpyType != null)
        {
            this.spawnSpyType(this.currentSpySelected);
        }
    }

    private void OnSpyDroneButton(UIBasicButton button)
    {
        FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.STAGING_SpySelect2, null);
        this.currentSpySelected = StagingState.SpyType.Drone;
        if(this.spawnSpyType != null)
        {
            this.spawnSpyType(this.currentSpySelected);
        }
    }

    private void OnSpySatelliteButton(UIBasicButton button)
    {
        FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.STAGING_SpySelect3, null);
        // Removes the tutorial highlight that SetMenuButtonState put on this option, if one is
        // present.
        EffectsWidget effectsWidget = this.spyOptions.GetButtonWithIndex(2).gameObject.GetComponent<EffectsWidget>();
        if(effectsWidget != null)
        {
            effectsWidget.Deactivate();
            UnityEngine.Object.Destroy(effectsWidget);
        }
        this.currentSpySelected = StagingState.SpyType.Satellite;
        if(this.spawnSpyType != null)
        {
            this.spawnSpyType(this.currentSpySelected);
        }
    }

    /// <summary>
    /// Reads the menu state, so it turns false as soon as AcceptSpy moves the menu Offscreen.
    /// </summary>
    public bool isSelectingSpy { get { return this.currentMenuButtonState == MenuButtonState.SelectSpy; } }

    /// <summary>
    /// Button i shows the count for the SpyType whose numeric value is i, so spyButtons needs at
    /// least three entries in that order. A count above zero shows the number and hides the buy
    /// icon; zero or less shows the buy icon instead.
    /// </summary>
    public void UpdateSpyCount()
    {
        for(int i = 0; i < 3; i++)
        {
            SpyButtonData spyButtonData = this.spyButtons[i];
            int spyCount = StagingState.GetSpyCount((StagingState.SpyType)i);
            if(spyCount > 0)
            {
                spyButtonData.label.text = spyCount.ToString();
                spyButtonData.label.gameObject.SetActive(true);
                spyButtonData.buyMeIcon.SetActive(false);
            }
            else
            {
                spyButtonData.label.gameObject.SetActive(false);
                spyButtonData.buyMeIcon.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Options are added in rover, drone, satellite order, which fixes their indices at 0, 1 and 2
    /// for GetButtonWithIndex; the group is folded instantly at the end so it starts closed.
    /// </summary>
    public void InitSpyMenu(System.Action<UIBasicButton> spyAction, System.Action<UIBasicButton> roverAction, System.Action<UIBasicButton> droneAction, System.Action<UIBasicButton> satelliteAction)
    {
        this.spyOptions.InitMenuButton("Spy", spyAction);
        this.spyOptions.AddButton(this.spyButtons[0].button, roverAction);
        this.spyOptions.AddButton(this.spyButtons[1].button, droneAction);
        this.spyOptions.AddButton(this.spyButtons[2].button, satelliteAction);
        this.spyOptions.Init();
        this.spyOptions.customRootPos = new Vector3(0f, -300f, 0f);
        this.spyButton.EnableInteraction(true);
        this.FoldSpyOptions(true);
    }

    private void UnfoldSpyOptions(bool instant = false)
    {
        this.spyOptions.Unfold(instant);
    }

    private void FoldSpyOptions(bool instant = false)
    {
        this.spyOptions.Fold(instant);
    }

    /// <summary>
    /// When show is true, hintText is posted as a white notification through ApocGUI.
    /// </summary>
    public void ShowStagingHint(bool show, string hintText = "", float duration = 12f)
    {
        if(show)
        {
            ApocGUI.Notification(hintText, Color.white);
        }
    }

    public void EnableDeployAcceptButton(bool enable)
    {
        this.deployAcceptButton.EnableInteraction(enable);
    }

    /// <summary>
    /// Showing rebinds both panel buttons to the OnDeploy handlers, fills the label and title,
    /// activates the panel and slides it in from offset (0, -600, 0) over 0.3 seconds; hiding
    /// slides it back out to that offset.
    /// </summary>
    public void ShowDeployConfirm(bool show, string confirmText = "", string confirmTitle = "")
    {
        if(show)
        {
            this.deployAcceptButton.Clicked = new System.Action<UIBasicButton>(this.OnDeployAcceptButton);
            this.deployCancelButton.Clicked = new System.Action<UIBasicButton>(this.OnDeployCancelButton);
            this.deployConfirmLabel.text = confirmText;
            this.deployConfirmTitle.text = confirmTitle;
            this.deployConfirmParent.SetActive(show);
            EffectsUIController.SlideInFrom(this.deployConfirmParent, 0.3f, new Vector3(0f, -600f, 0f), delegate(GameObject obj)
            {
            });
        }
        else
        {
            EffectsUIController.SlideOutTo(this.deployConfirmParent, 0.3f, new Vector3(0f, -600f, 0f), null);
        }
    }

    /// <summary>
    /// Dispatches to whichever delegate the most recent AcceptSpy or AcceptDeploy entry installed.
    /// </summary>
    public void OnDeployAcceptButton(UIBasicButton button)
    {
        if(this.OnDeployAcceptAction != null)
        {
            this.OnDeployAcceptAction();
        }
    }

    private void OnDeployCancelButton(UIBasicButton button)
    {
        if(this.OnDeployCancelAction != null)
        {
            this.OnDeployCancelAction();
        }
    }

    public void BounceGearItem(ItemStaticProperties gearItem)
    {
        this.equipController.BounceGearItem(gearItem);
    }

    /// <summary>
    /// Drags the first UIDraggablePanel found under the equipment screen to pos; if none is found,
    /// nothing happens.
    /// </summary>
    public void ScrollGearToPos(Vector3 pos)
    {
        UIDraggablePanel component = this.equipController.GetComponentInChildren<UIDraggablePanel>();
        if(component != null)
        {
            Warning.Log("  >>>>>>>> scroll " + component.name + " to pos: " + pos);
            component.Drag(pos);
        }
    }

    /// <summary>
    /// One spy option: button is registered with the spy menu, and UpdateSpyCount shows either
    /// label with the stock count or buyMeIcon.
    /// </summary>
    [System.Serializable]
    public class SpyButtonData
    {
        public GameObject button;

        public GameObject buyMeIcon;

        public UILabel label;
    }
}
