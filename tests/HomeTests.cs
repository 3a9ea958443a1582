/*
 * Plays the home base through its UI in the live game. Taps are raised as gestures, drags go
 * through Input fields, buttons through UICamera.Click, and each step pumps frames so the state
 * machine and menus can react. Build, BuildAndFinish and Demolish let tests put up their own
 * buildings and take them down again. Most tests give scrap or cash for an action and restore the
 * player's values in finally. The constructor claims the daily bonus before each test, and Dispose
 * closes dialogs, menus and the selection and re-centres the camera, so every test starts at an
 * idle home with nothing open.
 */
using System;
using System.Linq;
using JsonFx.Json;
using UnityEngine;
using Xunit;

/// <summary>
/// The home base as the player works it: menus, taps, building, moving, timers, collecting, upgrading, selling,
/// training and equipment.
/// </summary>
public class HomeTests : IClassFixture<GameFixture>, IDisposable
{
    /// <summary>
    /// One fixture shared by the class, so buildings, scrap and menus a test leaves behind are what
    /// the next test finds.
    /// </summary>
    readonly GameFixture game;

    /// <summary>
    /// Runs before every test. A bonus that does not show within 30 frames is taken as already
    /// claimed today.
    /// </summary>
    public HomeTests(GameFixture game)
    {
        this.game = game;
        game.Settle();
        Assert.Same(HomeState.instance, State.currentState);
        // The day's login bonus pops up over the base once the home sync answers; the player claims it first.
        var bonus = Gui<DailyLoginBonusController>();
        if (game.RunUntil(() => bonus.gameObject.activeSelf, 30))
        {
            Click(bonus.claimButton);
        }
        Assert.False(bonus.gameObject.activeSelf);
    }

    /// <summary>
    /// Undoes what a failed or finished test may leave: fast contract time, open dialogs, another
    /// state, a selected building, the details menu and a moved camera.
    /// </summary>
    public void Dispose()
    {
        SimpleContractInstanceHandler.timeScale = 1f;
        foreach (DialogBox box in UnityEngine.Object.FindObjectsOfType(typeof(DialogBox)).Cast<DialogBox>().Where(b => b.gameObject.activeInHierarchy))
        {
            box.Close();
        }
        if (State.currentState != HomeState.instance)
        {
            State.setState(HomeState.instance);
        }
        HomeState.instance.DeselectBuilding(true);
        var details = Gui<BuildingDetailMenuController>();
        if (details.gameObject.activeSelf)
        {
            details.Close();
        }
        CameraControl.Instance.LookAtPosition(Vector3.zero, 30f);
        game.RunUntil(() => State.currentState == HomeState.instance, 30);
        // A condition that is never true just runs all 15 frames, so the closing and camera move
        // settle first.
        game.RunUntil(() => false, 15);
    }

    Player player => game.Player;

    static T Gui<T>() where T : GUIController => GUIControllers.GetController<T>();

    static ItemStaticProperties Props(string name) => Resources.Load<ItemStaticProperties>("Definitions/BuildingStaticProperties/" + name);

    /// <summary>
    /// RunUntil with a never-true condition always uses every frame, giving a fixed wait of 12
    /// frames by default.
    /// </summary>
    void Run(int frames = 12) => game.RunUntil(() => false, frames);

    /// <summary>
    /// When the button is hidden, the assert message lists its chain of parents with their active
    /// flags, showing which object on the menu path is switched off.
    /// </summary>
    void Click(Component button)
    {
        Assert.True(button.gameObject.activeInHierarchy, button.name + " is not on screen:" + string.Concat(Parents(button.transform)));
        UICamera.Click(button.gameObject);
        Run();
    }

    static System.Collections.Generic.IEnumerable<string> Parents(Transform t)
    {
        // Walks up to the root and yields entries such as " Button=True Panel=False Root=True".
        for (; t != null; t = t.parent) yield return " " + t.name + "=" + t.gameObject.activeSelf;
    }

    /// <summary>Opens a fold-out home menu; one an earlier visit left marked open behind the hidden panel takes a second tap.</summary>
    void Unfold(MenuOptionsGroup group, UIBasicButton button)
    {
        // A tap on a group that is marked unfolded but not shown folds it first, so the check
        // below unfolds it again on screen.
        if (group.isUnfolded && !group.gameObject.activeInHierarchy)
        {
            Click(button);
        }
        if (!group.isUnfolded)
        {
            Click(button);
        }
    }

    /// <summary>
    /// Five frames let the tap reach whichever state is under the finger.
    /// </summary>
    void Tap(Vector2 screen)
    {
        FingerGestures.Raise(new TapGesture { Position = screen });
        Run(5);
    }

    /// <summary>
    /// Steps through the screen in 1/48 of its width and height, row by row from the bottom, and
    /// returns the first point whose grid-world position passes the test. On a 960 by 480 screen
    /// the steps are 20 and 10 pixels.
    /// </summary>
    static Vector2 ScreenPosWhere(Func<Vector3, bool> fits)
    {
        for (int y = Screen.height / 48; y < Screen.height; y += Screen.height / 48)
        {
            for (int x = Screen.width / 48; x < Screen.width; x += Screen.width / 48)
            {
                var screen = new Vector2(x, y);
                if (fits(GridSpace.Instance.ScreenToGridWorldPos(screen)))
                {
                    return screen;
                }
            }
        }
        // Before giving up, lists the camera position and every multi-cell object, with whether
        // the cell at its grid index points back to it, to show why no spot was found.
        throw new InvalidOperationException("no such place on screen " + Camera.main.transform.position + " " + string.Join(";", GridSpace.Instance.GridObjects.Where(p => p.gridWidth > 1).Select(p => p.name + p.gridIndex.col + "," + p.gridIndex.row + " " + (GridSpace.Instance.GetGridObject(p.gridIndex) == p))));
    }

    static Vector2 ScreenPosOf(Placeable building) => ScreenPosWhere(w => GridSpace.Instance.GetGridObject(w) == building);

    static Vector2 FreeScreenPosFor(Placeable building) => ScreenPosWhere(w => GridSpace.Instance.CanPlaceOnGrid(building, w));

    /// <summary>
    /// The first active dialog, or null when none is open.
    /// </summary>
    static DialogBox OpenDialog() => UnityEngine.Object.FindObjectsOfType(typeof(DialogBox)).Cast<DialogBox>().FirstOrDefault(b => b.gameObject.activeInHierarchy);

    /// <summary>
    /// First grid object with exactly these properties; First throws when the base has none.
    /// </summary>
    static Placeable OnBase(ItemStaticProperties props) => GridSpace.Instance.GridObjects.First(p => p.me.Properties == props);

    static PlayerVO LocalSave() => JsonReader.Deserialize<PlayerVO>(PlayerPrefs.GetString(PlayerSerializationHelper.PLAYER_DATA_KEY));

    /// <summary>Buys and places a building through the placement screen, with the scrap it costs given for it.</summary>
    ItemInstance Build(ItemStaticProperties props)
    {
        long scrap = player.scrap;
        // Scrap is raised to at least the cost so the purchase passes, then restored after
        // placing, so the player's scrap ends unchanged while the building stays bought.
        player.scrap = Math.Max(scrap, props.Cost.scrap);
        PlaceBuildingState.PlaceNewBuilding(props);
        Run(3);
        // The building the placement screen holds is the last Placeable of that type not yet on
        // the grid.
        var building = UnityEngine.Object.FindObjectsOfType(typeof(Placeable)).Cast<Placeable>().Last(p => p.me.Properties == props && !GridSpace.Instance.ObjectIsOnGrid(p));
        Tap(FreeScreenPosFor(building));
        Click(Gui<PlacementController>().acceptButton);
        Assert.Same(HomeState.instance, State.currentState);
        player.scrap = scrap;
        return building.me;
    }

    /// <summary>Takes a building a test put up off the base again, as if it had never been bought.</summary>
    void Demolish(ItemInstance building)
    {
        // Removes it from the grid, the player's item list and the scene, then recomputes the
        // resource caps and saves, so the local save no longer lists it.
        GridSpace.Instance.RemoveFromGrid(building.placeable);
        player.itemInstances.Remove(building.getSerializedVersion());
        UnityEngine.Object.Destroy(building.gameObject);
        player.UpdateResourceCaps();
        Model.model.save();
        Run(2);
    }

    [Fact]
    public void HomeScreenButtonsOpenTheirMenus()
    {
        var home = Gui<HomeController>();
        Unfold(home.buildOptions, home.buildOptionsButton);
        Click(home.buildOptions.GetButtonWithIndex(0));
        Assert.Same(BuildState.instance, State.currentState);
        var shop = Gui<BuildController>();
        // The first build tab shows exactly these two active entries, in this order, by name.
        Assert.Equal(new[] { "Scrap Factory", "Storage Yard" }, shop.buildingList.listItems.Where(i => i.gameObject.activeSelf).Select(i => i.unitInfo.itemId.Name));
        // Opening the build screen leaves the home menu either hidden or folded.
        Assert.False(home.gameObject.activeSelf && home.buildOptions.isUnfolded);

        State.setState(HomeState.instance);
        Run();
        Unfold(home.menuOptions, home.menuOptionsButton);
        Click(home.menuOptions.GetButtonWithIndex(1));
        Assert.True(Gui<SettingsMenuController>().gameObject.activeSelf);
        Gui<SettingsMenuController>().Close();

        Click(home.storeButton);
        Assert.True(Gui<StoreMenuController>().gameObject.activeSelf);
        Gui<StoreMenuController>().Close();
        Click(home.attackButton);
        Assert.True(Gui<SelectAttackController>().gameObject.activeSelf);
        Gui<SelectAttackController>().Close();
        Run();
    }

    [Fact]
    public void TapsGoToTheStateUnderTheFingerAndDragsPanTheCamera()
    {
        var commandCenter = OnBase(Model.hardcodedGUIDs.getCommandCenterProperty());
        Tap(ScreenPosOf(commandCenter));
        var popup = Gui<BuildingPopupController>();
        Assert.True(popup.gameObject.activeSelf);
        Assert.Same(commandCenter.me, popup.selectedBuilding);

        // A tap on an empty cell deselects, clearing the popup's building.
        Tap(ScreenPosWhere(w => GridSpace.Instance.GetGridObject(w) == null));
        Assert.Null(popup.selectedBuilding);

        Transform camera = Camera.main.transform;
        Vector3 start = camera.position;
        try
        {
            // A press at x 600, then a move to 700 two frames later, makes a 100 pixel drag. The
            // button is released in finally so later taps are not read as drags.
            Input.mousePosition = new Vector3(600f, 300f, 0f);
            Input.mouseButtons.Add(0);
            Run(2);
            Input.mousePosition = new Vector3(700f, 300f, 0f);
            Run(2);
        }
        finally
        {
            Input.mouseButtons.Remove(0);
            Input.mousePosition = Vector3.zero;
        }
        // Thirty frames pass before the comparison, so the check is on where the camera ends up.
        Run(30);
        Assert.NotEqual(start, camera.position);
        // Put back so later screen scans see the base from the usual view.
        camera.position = start;
    }

    [Fact]
    public void BuyingAGunTurretFromTheDefenseShopPlacesItAndChargesIt()
    {
        var props = Props("GunTurret");
        long scrap = player.scrap;
        player.scrap = Math.Max(scrap, props.Cost.scrap);
        long before = player.scrap;
        int count = player.GetCountOfItemPlayerOwns(props);
        var home = Gui<HomeController>();
        Unfold(home.buildOptions, home.buildOptionsButton);
        Click(home.buildOptions.GetButtonWithIndex(1));
        // Walls come from equipment; a placed one would be gone at the next launch, so the shop offers none.
        Assert.DoesNotContain(Gui<BuildController>().buildingList.listItems, i => Util.HasTag(i.unitInfo.itemTags, ItemTags.Wall));
        Click(Gui<BuildController>().buildingList.listItems.First(i => i.unitInfo == props));
        Click(Gui<BuildingPreviewController>().itemDetailPanel.mainButton);
        Assert.Same(PlaceBuildingState.instance, State.currentState);
        var building = UnityEngine.Object.FindObjectsOfType(typeof(Placeable)).Cast<Placeable>().Last(p => p.me.Properties == props && !GridSpace.Instance.ObjectIsOnGrid(p));
        Tap(FreeScreenPosFor(building));
        Click(Gui<PlacementController>().acceptButton);

        Assert.Same(HomeState.instance, State.currentState);
        // The charge equals the cost exactly; the grid holds the building at its index; and both
        // the live player and the local save count it once more. A new building starts under
        // construction.
        Assert.Equal(before - props.Cost.scrap, player.scrap);
        Assert.Same(building, GridSpace.Instance.GetGridObject(building.gridIndex));
        Assert.Equal(count + 1, player.GetCountOfItemPlayerOwns(props));
        Assert.Equal(count + 1, LocalSave().itemInstances.Count(i => i.itemTypeIDString == props.itemId.DefinitionID));
        Assert.True(building.me.buildable.IsUnderConstruction());
        Demolish(building.me);
        player.scrap = scrap;
    }

    [Fact]
    public void PurchaseIsRefusedForMissingLevelResourcesOrItems()
    {
        var yard = Props("StorageYard");
        long scrap = player.scrap;
        try
        {
            player.scrap = 0;
            // With no scrap, buyItem refuses and charges nothing.
            Assert.Equal(PurchaseStatus.NotEnoughScrap, ItemStaticProperties.buyItem(yard));
            Assert.Equal(0, player.scrap);

            player.scrap = yard.Cost.scrap;
            // A requirement one above the player's level brings the level refusal; it goes back to
            // 0 right away so the later checks see only their own cause.
            yard.Prerequisites.levelRequirement = player.level + 1;
            Assert.Equal(PurchaseStatus.NotEnoughLevel, ItemStaticProperties.checkPurchaseRequirements(yard, null));
            yard.Prerequisites.levelRequirement = 0;

            var commandCenter = Model.hardcodedGUIDs.getCommandCenterProperty();
            // The status is checked for the MissingItem flag through CheckPurchaseStatus rather
            // than by equality.
            Assert.True(Util.CheckPurchaseStatus(ItemStaticProperties.checkPurchaseRequirements(commandCenter, null), PurchaseStatus.MissingItem));

            // In the placement screen a refused purchase leaves the building unbought and the player where they were.
            yard.Prerequisites.levelRequirement = player.level + 1;
            // The requirement is raised again so that pressing accept in placement is refused; the
            // item count must stay the same.
            int count = player.itemInstances.Count;
            PlaceBuildingState.PlaceNewBuilding(yard);
            Run(3);
            var building = UnityEngine.Object.FindObjectsOfType(typeof(Placeable)).Cast<Placeable>().First(p => p.me.Properties == yard && !GridSpace.Instance.ObjectIsOnGrid(p));
            Tap(FreeScreenPosFor(building));
            Click(Gui<PlacementController>().acceptButton);
            // The refused accept leaves placement open instead of returning home.
            Assert.Same(PlaceBuildingState.instance, State.currentState);
            Assert.Equal(count, player.itemInstances.Count);
        }
        finally
        {
            yard.Prerequisites.levelRequirement = 0;
            player.scrap = scrap;
        }
    }

    [Fact]
    public void SelectingABuildingOpensItsPopupAndMoveRelocatesIt()
    {
        var factory = OnBase(Props("ScrapFactory"));
        GridIndex from = factory.gridIndex;
        var popup = Gui<BuildingPopupController>();
        HomeState.instance.SelectBuilding(factory, false);
        Run();
        // Closing hides the popup; selecting again reopens it on the same building with its move
        // button shown.
        Click(popup.closeButton);
        Assert.False(popup.gameObject.activeSelf);
        HomeState.instance.SelectBuilding(factory, false);
        Run();
        Assert.Same(factory.me, popup.selectedBuilding);
        Assert.True(popup.moveButton.gameObject.activeSelf);
        Click(popup.moveButton);
        Assert.Same(PlaceBuildingState.instance, State.currentState);

        // Dropping it on the command center is refused; a free spot takes it.
        var commandCenter = OnBase(Model.hardcodedGUIDs.getCommandCenterProperty());
        Tap(ScreenPosOf(commandCenter));
        Click(Gui<PlacementController>().acceptButton);
        Assert.Same(PlaceBuildingState.instance, State.currentState);
        // A spot in another column makes sure the move really changes the grid index.
        Tap(ScreenPosWhere(w => GridSpace.Instance.CanPlaceOnGrid(factory, w) && GridSpace.Instance.GetGridIndex(w).col != from.col));
        GridIndex to = factory.gridIndex;
        Click(Gui<PlacementController>().acceptButton);

        Assert.Same(HomeState.instance, State.currentState);
        Assert.Same(factory, GridSpace.Instance.GetGridObject(to));
        // The saved item is matched by type and the new column, and its row must match as well.
        var saved = LocalSave().itemInstances.First(i => i.itemTypeIDString == factory.me.Properties.itemId.DefinitionID && (int)i.gridIndex.col == (int)to.col);
        Assert.Equal((int)to.row, (int)saved.gridIndex.row);
    }

    [Fact]
    public void ClosedMenusGiveBackTheHudTheBuildingTapsAndTheQuitPrompt()
    {
        // A loot preview left open would cover the base and take the taps.
        var preview = (UI_LootPreviewPopup)UnityEngine.Object.FindObjectOfType(typeof(UI_LootPreviewPopup));
        if (preview != null && preview.gameObject.activeSelf) Click(preview.closeButton);
        var commandCenter = OnBase(Model.hardcodedGUIDs.getCommandCenterProperty());
        var popup = Gui<BuildingPopupController>();
        Tap(ScreenPosOf(commandCenter));
        Click(popup.detailsButton);
        // While its close button is locked, as the tutorial locks it, back leaves the menu open.
        var details = Gui<BuildingDetailMenuController>();
        details.closeButton.EnableInteraction(false);
        Back();
        Assert.True(details.gameObject.activeSelf);
        details.closeButton.EnableInteraction(true);
        Click(details.closeButton);
        Assert.True(Gui<ResourceHUDController>().gameObject.activeSelf);
        Tap(ScreenPosOf(commandCenter));
        Assert.Same(commandCenter.me, popup.selectedBuilding);
        // Another building selected while the popup is open: one back press still closes it.
        HomeState.instance.SelectBuilding(OnBase(Props("ScrapFactory")), false);
        Run();
        Back();
        Assert.False(popup.gameObject.activeSelf);
        BackAsksToQuit();

        var home = Gui<HomeController>();
        // Closing the missions menu returns to home, where back again asks to quit.
        Click(home.missionsButton);
        Click(Gui<MissionMenuController>().closeButton);
        BackAsksToQuit();

        Click(home.attackButton);
        Click(Gui<SelectAttackController>().findAMatchButton);
        var matchmaking = Gui<MatchmakingMenuController>();
        // Back from a tab of the matchmaking menu closes the whole menu, not only the tab, and
        // brings back the HUD.
        Click(matchmaking.historyTab);
        Assert.True(matchmaking.historyPage.gameObject.activeSelf);
        Back();
        Assert.False(matchmaking.gameObject.activeSelf);
        Assert.True(Gui<ResourceHUDController>().gameObject.activeSelf);
    }

    void Back()
    {
        // Escape held during the frames that follow is what the game reads as back.
        Input.keysDown.Add(KeyCode.Escape);
        Run();
    }

    void BackAsksToQuit()
    {
        Back();
        // The prompt is answered with its second button, and the test goes on afterwards.
        Assert.Equal("QUIT?", OpenDialog().titleLabel.text);
        Click(OpenDialog().button2);
    }

    [Fact]
    public void CancellingAMovePutsTheBuildingBack()
    {
        var factory = OnBase(Props("ScrapFactory"));
        GridIndex from = factory.gridIndex;
        // Enters placement directly, without going through the popup.
        PlaceBuildingState.MoveBuilding(factory);
        Run(3);
        Tap(ScreenPosWhere(w => GridSpace.Instance.CanPlaceOnGrid(factory, w) && GridSpace.Instance.GetGridIndex(w).col != from.col));
        Click(Gui<PlacementController>().cancelButton);
        Assert.Same(HomeState.instance, State.currentState);
        // Cancel returns the factory to the cell it started from.
        Assert.Same(factory, GridSpace.Instance.GetGridObject(from));
    }

    [Fact]
    public void FinishNowCompletesConstructionForBloodMoney()
    {
        var yard = Build(Props("StorageYard"));
        try
        {
            long cash = player.cashMoney;
            Tap(ScreenPosOf(yard.placeable));
            var popup = Gui<BuildingPopupController>();
            Assert.True(popup.finishNowButton.gameObject.activeSelf);
            // The cost shown on the button is parsed and must be charged exactly, once the confirm
            // dialog's first button is pressed.
            int cost = int.Parse(popup.finishNowCost.text);
            Assert.True(cost > 0);
            Click(popup.finishNowButton);
            Click(OpenDialog().button1);

            Assert.Equal(cash - cost, player.cashMoney);
            Assert.False(yard.buildable.IsUnderConstruction());
            Assert.True(yard.getSerializedVersion().hasBeenBuilt);
            player.cashMoney = cash;
        }
        finally
        {
            Demolish(yard);
        }
    }

    [Fact]
    public void ConstructionFinishesOnItsOwnAndRaisesTheStorageCap()
    {
        var yard = Build(Props("StorageYard"));
        try
        {
            int maxScrap = player.maxScrap;
            Assert.True(yard.buildable.IsUnderConstruction());
            // Contract time runs 1000 times faster, so construction ends within 3000 frames; the
            // finally block restores it.
            SimpleContractInstanceHandler.timeScale = 1000f;
            Assert.True(game.RunUntil(() => !yard.buildable.IsUnderConstruction(), 3000));
            Assert.True(yard.getSerializedVersion().hasBeenBuilt);
            // A finished yard adds its generator's scrapCapacity to maxScrap.
            Assert.Equal(maxScrap + yard.Properties.Generator.scrapCapacity, player.maxScrap);
        }
        finally
        {
            SimpleContractInstanceHandler.timeScale = 1f;
            Demolish(yard);
        }
    }

    [Fact]
    public void FinishNowWithoutEnoughBloodMoneyLeavesTheBuildingUnfinished()
    {
        var yard = Build(Props("StorageYard"));
        long cash = player.cashMoney;
        try
        {
            player.cashMoney = 0;
            Tap(ScreenPosOf(yard.placeable));
            Click(Gui<BuildingPopupController>().finishNowButton);
            // With no cash, a dialog may appear or not. Either way, the building must still be
            // under construction and cash must stay 0.
            var box = OpenDialog();
            if (box != null)
            {
                Click(box.button1);
            }
            Run(30);
            Assert.True(yard.buildable.IsUnderConstruction());
            Assert.Equal(0, player.cashMoney);
        }
        finally
        {
            player.cashMoney = cash;
            Demolish(yard);
        }
    }

[Fact]
    public void ProductionStopsAtTheFactoryCapacityAndCollectingStopsAtTheStorageCap()
    {
        // Picks a factory that is already built, so its generator is running.
        var factory = GridSpace.Instance.GridObjects.First(p => p.me.Properties == Props("ScrapFactory") && !p.me.buildable.IsUnderConstruction()).me;
        var generator = factory.generator;
        int capacity = factory.Properties.Generator.scrapCapacity;
        long scrap = player.scrap;
        try
        {
            // Stored at 5 below capacity, then forced to generate, it ends exactly at capacity and
            // not above.
            generator.generationContract.stored = capacity - 5;
            generator.ForceGenerateResources();
            Assert.Equal(capacity, generator.generationContract.stored);

            // With room for only 10 more in storage, collecting fills scrap to maxScrap and
            // empties the generator, so whatever was stored beyond those 10 is not kept.
            player.scrap = player.maxScrap - 10;
            generator.CollectResources();
            Assert.Equal(player.maxScrap, player.scrap);
            Assert.Equal(0, generator.generationContract.stored);

            // A broken factory makes nothing until it is repaired.
            factory.NeedsRepair = true;
            SimpleContractInstanceHandler.timeScale = 1000f;
            // One hundred frames at 1000 times speed while broken, and still nothing is stored.
            game.RunUntil(() => false, 100);
            Assert.Equal(0, generator.generationContract.stored);
            factory.NeedsRepair = false;
            Assert.True(game.RunUntil(() => generator.generationContract.stored > 0, 300));
        }
        finally
        {
            SimpleContractInstanceHandler.timeScale = 1f;
            factory.NeedsRepair = false;
            player.scrap = scrap;
        }
    }

    /// <summary>Puts up a building and lets its construction run out.</summary>
    ItemInstance BuildAndFinish(ItemStaticProperties props)
    {
        var building = Build(props);
        // Construction runs at 1000 times speed and returns to normal speed before the building is
        // handed back.
        SimpleContractInstanceHandler.timeScale = 1000f;
        Assert.True(game.RunUntil(() => !building.buildable.IsUnderConstruction(), 3000));
        SimpleContractInstanceHandler.timeScale = 1f;
        return building;
    }

    [Fact]
    public void UpgradingABuildingChargesTheNextLevelAndRebuildsItInPlace()
    {
        var yard = BuildAndFinish(Props("StorageYard"));
        // The next level's properties, whose cost and requirements the upgrade uses.
        var next = yard.Properties.upgradesTo;
        GridIndex at = yard.placeable.gridIndex;
        long scrap = player.scrap;
        player.scrap = Math.Max(scrap, next.Cost.scrap);
        long before = player.scrap;
        int count = player.itemInstances.Count;
        ItemInstance upgraded = null;
        try
        {
            HomeState.instance.SelectBuilding(yard.placeable, false);
            Run();
            Click(Gui<BuildingPopupController>().upgradeButton);
            var details = Gui<BuildingDetailMenuController>();
            // The details menu may open as a confirm step; when it does, its main button confirms.
            if (details.gameObject.activeSelf)
            {
                Click(details.itemDetailPanelSmall.mainButton);
            }
            Run();
            // The upgrade puts a new object in the same cell, so it is read back from the grid.
            upgraded = GridSpace.Instance.GetGridObject(at).me;
            Assert.Same(next, upgraded.Properties);
            Assert.Equal(before - next.Cost.scrap, player.scrap);
            // The count is unchanged because the upgraded building replaces the old item instead
            // of adding one.
            Assert.Equal(count, player.itemInstances.Count);
            Assert.True(upgraded.buildable.IsUnderConstruction());
        }
        finally
        {
            player.scrap = scrap;
            // Takes down whichever object stands after the test: the upgraded one if the swap
            // happened, otherwise the original.
            Demolish(upgraded ?? yard);
        }
    }

    [Fact]
    public void ScrappingABuildingRefundsPartOfItsCostAndRemovesIt()
    {
        var props = Props("StorageYard");
        var yard = BuildAndFinish(props);
        GridIndex at = yard.placeable.gridIndex;
        int count = player.GetCountOfItemPlayerOwns(props);
        long scrap = player.scrap;
        player.scrap = 0;
        try
        {
            HomeState.instance.SelectBuilding(yard.placeable, false);
            Run();
            Click(Gui<BuildingPopupController>().scrapButton);
            Click(Gui<BuildingDetailMenuController>().itemDetailPanelSmall.mainButton);
            Run(30);

            // The refund is the cost times the returned fraction, truncated to long; from a start
            // of 0, cost 1000 at 0.5 leaves 500. No demolish follows, because scrapping removed
            // the yard.
            Assert.Equal((long)(props.Cost.scrap * props.Scrappable.percentageResourcesReturned), player.scrap);
            Assert.Null(GridSpace.Instance.GetGridObject(at));
            Assert.Equal(count - 1, player.GetCountOfItemPlayerOwns(props));
            Assert.False(Gui<BuildingDetailMenuController>().gameObject.activeSelf);
        }
        finally
        {
            player.scrap = scrap;
        }
    }

    [Fact]
    public void TrainingAUnitChargesItAndAddsItToTheArmyWhenDone()
    {
        var barracks = BuildAndFinish(Props("Barracks"));
        // The first unit in the barracks' shop list.
        var unit = Util.GetShopList(barracks.Properties.Inspectable.shopPlacementConfig)[0];
        long scrap = player.scrap;
        player.scrap = Math.Max(scrap, unit.Cost.scrap);
        long before = player.scrap;
        int units = player.GetAvailableUnitCount(unit);
        try
        {
            HomeState.instance.SelectBuilding(barracks.placeable, false);
            Run();
            Click(Gui<BuildingPopupController>().trainButton);
            var training = (BuildingDetailMenu_Training)Gui<BuildingDetailMenuController>().trainingPage;
            Click(training.itemDetailPanel.mainButton);

            Assert.Equal(before - unit.Cost.scrap, player.scrap);
            var queue = barracks.GetComponent<Inspectable>();
            // One unit is queued. At 1000 times speed the queue must empty within 3000 frames and
            // the army grow by one.
            Assert.Equal(1, queue.unitQueue.Count);
            SimpleContractInstanceHandler.timeScale = 1000f;
            Assert.True(game.RunUntil(() => queue.unitQueue.Count == 0, 3000));
            Assert.Equal(units + 1, player.GetAvailableUnitCount(unit));
        }
        finally
        {
            SimpleContractInstanceHandler.timeScale = 1f;
            player.scrap = scrap;
            // Adds the difference back, which is negative after training, so the army count
            // returns to what it was.
            player.AddAvailableUnits(unit, units - player.GetAvailableUnitCount(unit));
            Gui<BuildingDetailMenuController>().Close();
            Demolish(barracks);
        }
    }

    [Fact]
    public void BaseEquipmentIsEquippedAtTheCommandCenterAndSoldForItsSalePrice()
    {
        var gear = Resources.Load<ItemStaticProperties>("Definitions/EquipmentStaticProperties/WallBuddy");
        string id = gear.itemId.DefinitionID;
        var active = player.activeEquipment.ToList();
        var inactive = player.inactiveEquipment.ToList();
        long scrap = player.scrap;
        try
        {
            // Equipment holds only one stored WallBuddy and scrap is 0, so after the sale the
            // scrap equals the sale price.
            player.activeEquipment.Clear();
            player.inactiveEquipment.Clear();
            player.inactiveEquipment.Add(id);
            player.scrap = 0;
            HomeState.instance.SelectBuilding(OnBase(Model.hardcodedGUIDs.getCommandCenterProperty()), false);
            Run();
            Click(Gui<BuildingPopupController>().equipButton);
            var page = (BuildingDetailMenu_Equipment)Gui<BuildingDetailMenuController>().equipmentPage;
            Click(page.itemDetailPanel.mainButton);
            Assert.Equal(new[] { id }, player.activeEquipment);
            Assert.Empty(player.inactiveEquipment);

            Click(page.sellButton);
            // The sale asks for confirmation; the first button confirms.
            Click(OpenDialog().button1);
            Assert.Empty(player.activeEquipment);
            Assert.Empty(player.inactiveEquipment);
            Assert.Equal(gear.EquipmentSale.scrap, player.scrap);
        }
        finally
        {
            Gui<BuildingDetailMenuController>().Close();
            RestoreEquipment(active, inactive);
            player.scrap = scrap;
        }
    }

    [Fact]
    public void UpgradeIsRefusedBelowItsLevelRequirement()
    {
        var yard = BuildAndFinish(Props("StorageYard"));
        var next = yard.Properties.upgradesTo;
        long scrap = player.scrap;
        player.scrap = Math.Max(scrap, next.Cost.scrap);
        long before = player.scrap;
        try
        {
            // A requirement above the player's level makes the upgrade refuse, so the same yard
            // stays in place and no scrap is charged.
            next.Prerequisites.levelRequirement = player.level + 1;
            HomeState.instance.SelectBuilding(yard.placeable, false);
            Run();
            Click(Gui<BuildingPopupController>().upgradeButton);
            Click(Gui<BuildingDetailMenuController>().itemDetailPanelSmall.mainButton);
            Assert.Same(yard.placeable, GridSpace.Instance.GetGridObject(yard.placeable.gridIndex));
            Assert.Equal(before, player.scrap);
        }
        finally
        {
            next.Prerequisites.levelRequirement = 0;
            player.scrap = scrap;
            Demolish(yard);
        }
    }

    [Fact]
    public void ScrappingIsRefusedWhileUnitsTrainInside()
    {
        var barracks = BuildAndFinish(Props("Barracks"));
        var training = barracks.GetComponent<Inspectable>();
        var unit = Util.GetShopList(barracks.Properties.Inspectable.shopPlacementConfig)[0];
        int units = player.GetAvailableUnitCount(unit);
        long scrap = player.scrap;
        try
        {
            // Queued straight on the Inspectable so that a unit is training while scrapping is
            // tried.
            training.TrainUnit(unit);
            HomeState.instance.SelectBuilding(barracks.placeable, false);
            Run();
            Click(Gui<BuildingPopupController>().scrapButton);
            Click(Gui<BuildingDetailMenuController>().itemDetailPanelSmall.mainButton);
            Assert.NotNull(OpenDialog());
            Run(30);
            Assert.Same(barracks.placeable, GridSpace.Instance.GetGridObject(barracks.placeable.gridIndex));
            Assert.Contains(barracks.getSerializedVersion(), player.itemInstances);
            Assert.Equal(scrap, player.scrap);
        }
        finally
        {
            // Ends the training before the unit count is restored and the barracks is taken down.
            training.FinishQueueNow();
            player.AddAvailableUnits(unit, units - player.GetAvailableUnitCount(unit));
            Demolish(barracks);
        }
    }

    [Fact]
    public void EquippingIsRefusedWithEverySlotTakenAndUnequippingFreesOne()
    {
        string id = Resources.Load<ItemStaticProperties>("Definitions/EquipmentStaticProperties/WallBuddy").itemId.DefinitionID;
        var active = player.activeEquipment.ToList();
        var inactive = player.inactiveEquipment.ToList();
        try
        {
            player.activeEquipment.Clear();
            player.inactiveEquipment.Clear();
            // One item more than there are slots, e.g. five for four slots.
            for (int i = 0; i <= player.levelObject.maxEquipment; i++)
            {
                player.inactiveEquipment.Add(id);
            }
            HomeState.instance.SelectBuilding(OnBase(Model.hardcodedGUIDs.getCommandCenterProperty()), false);
            Run();
            Click(Gui<BuildingPopupController>().equipButton);
            var page = (BuildingDetailMenu_Equipment)Gui<BuildingDetailMenuController>().equipmentPage;
            // Equips the top list entry until every slot is full.
            for (int i = 0; i < player.levelObject.maxEquipment; i++)
            {
                Click(page.unitList.listItems[0]);
                Click(page.itemDetailPanel.mainButton);
            }
            // One more try with every slot full is refused with a dialog, and one item stays in
            // storage.
            Click(page.unitList.listItems[0]);
            Click(page.itemDetailPanel.mainButton);
            Assert.Equal(player.levelObject.maxEquipment, player.activeEquipment.Count);
            Assert.Single(player.inactiveEquipment);
            Click(OpenDialog().button1);

            // Tapping a filled slot and then the main button unequips it, leaving one fewer active
            // and two stored.
            Click(page.equipmentSlots.Slots[0]);
            Click(page.itemDetailPanel.mainButton);
            Assert.Equal(player.levelObject.maxEquipment - 1, player.activeEquipment.Count);
            Assert.Equal(2, player.inactiveEquipment.Count);
        }
        finally
        {
            Gui<BuildingDetailMenuController>().Close();
            RestoreEquipment(active, inactive);
        }
    }

    [Fact]
    public void InADebugBuildTheTestMenuOpensFromTheHomeMenuAndItsButtonsAct()
    {
        long cash = player.cashMoney, oil = player.oil, scrap = player.scrap;
        var scene = (TestMenu)UnityEngine.Object.FindObjectOfType(typeof(TestMenu));
        GameObject debug = null;
        try
        {
            // A debug build from here on: the scene's test menu wakes and the home screen is built as in its start.
            Debug.isDebugBuild = true;
            // The copy is made after the flag is set, so it wakes as in a debug build; the finally
            // block destroys it.
            debug = (GameObject)UnityEngine.Object.Instantiate(scene.gameObject);
            RebuildHome();
            var home = Gui<HomeController>();
            Unfold(home.menuOptions, home.menuOptionsButton);
            // The third menu option exists, labelled TEST, only once home is rebuilt in a debug
            // build.
            Assert.Equal("TEST", home.menuOptions.GetButtonWithIndex(2).label.text);
            Click(home.menuOptions.GetButtonWithIndex(2));
            Assert.True(TestMenu.Show);
            // Presses an on-screen GUI button by its label.
            GUI.Press("Clear Resources");
            Assert.Equal(new long[] { 0, 0, 0 }, new[] { player.cashMoney, player.oil, player.scrap });
            GUI.Press("CLOSE");
            Assert.False(TestMenu.Show);
        }
        finally
        {
            player.cashMoney = cash;
            player.oil = oil;
            player.scrap = scrap;
            Debug.isDebugBuild = false;
            UnityEngine.Object.Destroy(debug);
            RebuildHome();
        }
        // After home is rebuilt with the flag off, the TEST option is gone and purchase
        // requirements are not overridden.
        Assert.False(ItemStaticProperties.overrideRequirements);
        Assert.Null(Gui<HomeController>().menuOptions.GetButtonWithIndex(2));
    }

    /// <summary>
    /// Dropping the cached controller and forcing re-entry into home builds the home screen anew,
    /// as at start, so it reflects the current debug flag.
    /// </summary>
    void RebuildHome()
    {
        GUIControllers.ClearController<HomeController>();
        State.setState(HomeState.instance, null, true);
        game.RunUntil(() => State.currentState == HomeState.instance && Gui<HomeController>().gameObject.activeSelf);
        Run();
    }

    /// <summary>
    /// Clears before adding, so the lists end as the copies taken before the test, since the live
    /// lists are cleared during it.
    /// </summary>
    void RestoreEquipment(System.Collections.Generic.List<string> active, System.Collections.Generic.List<string> inactive)
    {
        player.activeEquipment.Clear();
        player.activeEquipment.AddRange(active);
        player.inactiveEquipment.Clear();
        player.inactiveEquipment.AddRange(inactive);
    }
}
