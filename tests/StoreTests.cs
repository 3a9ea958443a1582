/*
 * Drives the shared, already-booted game through store purchases, upsells, spy buying, settings,
 * error dialogs, build notices and the login step by clicking UI buttons and stepping frames. Each
 * test then checks the player's balances and what dialogs, preferences and recorded service calls
 * show. The fixture's Settle restores the home base before each test. Each test's finally block
 * puts back the cash, scrap, units, buildings and dialogs it changed, because later tests find the
 * game as this one leaves it. Dialogs are found by their upper-cased title among active DialogBox
 * objects, and the helpers at the end close them and advance frames so a click's effects land
 * before the next check.
 */
using System.Linq;
using System.Reflection;
using Mobage;
using UnityEngine;
using Xunit;

/// <summary>The premium store, upsells, settings and the game's other services seen from the home base.</summary>
public class StoreTests : IClassFixture<GameFixture>
{
    readonly GameFixture game;

    public StoreTests(GameFixture game)
    {
        this.game = game;
        // xUnit builds a new instance of this class for each test, so every test begins from a
        // settled home base even if the previous one left a dialog or a server call open.
        game.Settle();
    }

    [Fact]
    public void PremiumPurchaseIsRefusedAndGrantsNothing()
    {
        var store = GUIControllers.GetController<StoreMenuController>();
        UICamera.Click(GUIControllers.GetController<HomeController>().storeButton.gameObject);
        // The wait result is not asserted; if the list never reaches six items, the First below
        // throws instead.
        game.RunUntil(() => store.shopList.listItems != null && store.shopList.listItems.Count == 6);
        // The pack is chosen by its IAP prerequisite, not by its position in the list.
        var pack = store.shopList.listItems.First(i => i.unitInfo.Prerequisites.IAP == "cash_pack_small");
        long cash = game.Player.cashMoney;

        // Even when a test makes the debit complete, the server refuses to verify it.
        BankDebit.TestPaymentsSucceed = true;
        try
        {
            UICamera.Click(pack.gameObject);
            Engine.RunFrames(10);
        }
        finally
        {
            BankDebit.TestPaymentsSucceed = false;
        }
        // The server's refusal is an error code the client does not know: this development build shows it too.
        Assert.StartsWith("unsupported server error type: 401", CloseDialog("Error"));
        Assert.StartsWith("Unable to verify transaction.", CloseDialog("Purchase failed"));
        Assert.Equal(cash, game.Player.cashMoney);
        UICamera.Click(store.closeButton.gameObject);
        Engine.RunFrames(2);
        Assert.False(store.gameObject.activeSelf);
        Assert.True(GUIControllers.GetController<ResourceHUDController>().gameObject.activeSelf);
    }

    [Fact]
    public void ShortOfScrapThePlayerBuysARefillWithCashAndShortOfCashIsOfferedACashPack()
    {
        var hud = GUIControllers.GetController<ResourceHUDController>();
        long cash = game.Player.cashMoney;
        try
        {
            // The first tap opens the restock dialog; button1 confirms it, and the refill costs 10
            // blood money.
            UICamera.Click(hud.scrapButton.gameObject);
            Engine.RunFrames(2);
            Click(Dialog("restock").button1);
            Engine.RunFrames(2);
            Assert.Equal(cash - 10, game.Player.cashMoney);

            // 5 is below the 10 price, so the second tap offers a cash pack instead of the refill.
            game.Player.cashMoney = 5;
            UICamera.Click(hud.scrapButton.gameObject);
            Engine.RunFrames(2);
            Assert.Contains("100 blood money", Dialog("restock").textLabel.text);
            long scrap = game.Player.scrap;
            Click(Dialog("restock").button1);
            Engine.RunFrames(10);
            // Billing answers unpaid: the flow ends with nothing granted and no loading screen left up.
            Assert.Equal(5, game.Player.cashMoney);
            Assert.Equal(scrap, game.Player.scrap);
            Assert.False(LoadingScreenController.ms_instance.gameObject.activeSelf);
            Assert.False(Application.isEditor || ItemStaticProperties.overrideRequirements);
        }
        finally
        {
            // Runs even after a failed assert, so the next test does not inherit a 5 balance or a
            // restock dialog left open.
            game.Player.cashMoney = cash;
            CloseAll();
        }
    }

    [Fact]
    public void StoreItemsForBloodMoneyAreBoughtOnlyAfterConfirming()
    {
        var store = GUIControllers.GetController<StoreMenuController>();
        UICamera.Click(GUIControllers.GetController<HomeController>().storeButton.gameObject);
        game.RunUntil(() => store.shopList.listItems != null && store.shopList.listItems.Count == 6);
        var refill = store.shopList.listItems.First(i => i.unitInfo.itemId.DefinitionID == "scrap_refill");
        long cash = game.Player.cashMoney, scrap = game.Player.scrap;
        try
        {
            UICamera.Click(refill.gameObject);
            // Declining with button2 must spend nothing; no frames are run, so the check happens
            // right after the click.
            Click(Dialog("buy").button2);
            Assert.Equal(cash, game.Player.cashMoney);

            // Emptying scrap first means the later scrap > 0 check can only pass if the refill was
            // granted.
            game.Player.scrap = 0;
            UICamera.Click(refill.gameObject);
            Click(Dialog("buy").button1);
            Engine.RunFrames(2);
            Assert.Equal(cash - 10, game.Player.cashMoney);
            Assert.True(game.Player.scrap > 0);
            // A successful purchase can leave a loot preview popup over the store, which is closed
            // before the next step.
            CloseLootPreview();

            // Short of blood money a cash pack is offered; the store's product list, which failed offline, is fetched again.
            typeof(IAPWrapper).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Application.internetReachability = NetworkReachability.NotReachable;
            Assert.False(IAPWrapper.Instance.GettingItems);
            Assert.StartsWith("Must be connected", CloseDialog("Connection"));
            // Reachability is restored before the next purchase so the product list can be fetched
            // again.
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            // 0 is below the 10 price, so confirming the buy leads to the Need More Cash dialog,
            // whose button1 accepts the pack.
            game.Player.cashMoney = 0;
            UICamera.Click(refill.gameObject);
            Click(Dialog("buy").button1);
            Click(Dialog("Need More Cash").button1);
            Engine.RunFrames(10);
            // Billing answers unpaid: nothing is bought, and no loading screen is left up.
            Assert.Equal(0, game.Player.cashMoney);
            Assert.False(LoadingScreenController.ms_instance.gameObject.activeSelf);
        }
        finally
        {
            // Reset here as well, in case an assert failed while the game was still marked
            // offline.
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            game.Player.cashMoney = cash;
            game.Player.scrap = scrap;
            CloseAll();
            CloseLootPreview();
            UICamera.Click(store.closeButton.gameObject);
            Engine.RunFrames(2);
        }
    }

    [Fact]
    public void UpsellsOfferTheSmallestCashPackCoveringTheShortfallOrElseTheBiggest()
    {
        long cash = game.Player.cashMoney;
        try
        {
            game.Player.cashMoney = 100;
            // With 100 held, a price of 150 leaves 50 short and the small pack covers it. A price
            // of 201 leaves 101 short, which the small pack does not cover, so the large one is
            // offered. At 5000 no pack covers the gap, and the biggest is offered.
            Assert.Equal("cash_pack_small", UpsellHelpers.FindCheapestCashPack(150).itemId.DefinitionID);
            Assert.Equal("cash_pack_large", UpsellHelpers.FindCheapestCashPack(201).itemId.DefinitionID);
            Assert.Equal("cash_pack_large", UpsellHelpers.FindCheapestCashPack(5000).itemId.DefinitionID);
            Assert.Equal("oil_refill", UpsellHelpers.FindCheapestOilRefill(10).itemId.DefinitionID);
            // Cash and scrap shortfalls can be bought away, but a NotEnoughLevel flag blocks the
            // upsell even when combined with a cash shortfall.
            Assert.True(UpsellHelpers.CanBeUpsold(PurchaseStatus.NotEnoughCashMoney | PurchaseStatus.NotEnoughScrap));
            Assert.False(UpsellHelpers.CanBeUpsold(PurchaseStatus.NotEnoughCashMoney | PurchaseStatus.NotEnoughLevel));
        }
        finally
        {
            game.Player.cashMoney = cash;
        }
    }

    [Fact]
    public void ASpyIsBoughtForItsPriceOnceAndWithoutCashOnlyACashPackIsOffered()
    {
        var drone = StagingState.GetSpyProperties(StagingState.SpyType.Drone);
        long cash = game.Player.cashMoney;
        int drones = game.Player.GetAvailableUnitCount(drone);
        bool? result = null;
        try
        {
            // The callback records whether the purchase went through. Confirming the Spyz4Cash
            // dialog with button1 charges the drone's price of 5.
            Purchase.TryPurchaseSpy(StagingState.SpyType.Drone, ok => result = ok);
            Click(Dialog("Spyz4Cash").button1);
            Assert.True(result);
            Assert.Equal(cash - 5, game.Player.cashMoney);
            Assert.Equal(drones + 1, game.Player.GetAvailableUnitCount(drone));

            result = null;
            // 2 is below the 5 price, so the dialog offers a cash pack. Billing answers unpaid, so
            // the callback never runs and result stays null.
            game.Player.cashMoney = 2;
            Purchase.TryPurchaseSpy(StagingState.SpyType.Drone, ok => result = ok);
            Assert.Contains("100 blood money", Dialog("Spyz4Cash").textLabel.text);
            Click(Dialog("Spyz4Cash").button1);
            Engine.RunFrames(10);
            Assert.Null(result);
            Assert.Equal(2, game.Player.cashMoney);
            Assert.Equal(drones + 1, game.Player.GetAvailableUnitCount(drone));
        }
        finally
        {
            game.Player.cashMoney = cash;
            // Adding the difference, which is negative after the successful buy, returns the drone
            // count to its starting value. StopLoading clears any loading screen the unpaid pack
            // flow left up.
            game.Player.AddAvailableUnits(drone, drones - game.Player.GetAvailableUnitCount(drone));
            ApocGUI.StopLoading();
            CloseAll();
        }
    }

    [Fact]
    public void SettingsToggleNotificationsAndSetCategoryVolumes()
    {
        var settings = GUIControllers.GetController<SettingsMenuController>();
        GUIControllers.GetController<HomeController>().OnSelectSettings();
        bool notify = SimpleContractInstanceHandler.notifyOnBuildComplete;
        float music = game.Player.musicVolume;
        // The Music slider is found by the first category it modifies.
        var slider = settings.GetComponentsInChildren<UI_VolumeSlider>().First(s => s.categoriesToModify[0] == "Music").GetComponent<UISlider>();
        try
        {
            UICamera.Click(settings.buildingNotificationToggle.gameObject);
            Assert.Equal(!notify, SimpleContractInstanceHandler.notifyOnBuildComplete);
            // The pause writes the toggled setting to PlayerPrefs. The expected value is 1 exactly
            // when notifications started off and are now on.
            Engine.SendApplicationPause(true);
            Engine.SendApplicationPause(false);
            Assert.Equal(notify ? 0 : 1, PlayerPrefs.GetInt("SETTINGS_notify_build_complete"));

            // Setting sliderValue drives the slider's change handling, which updates both the
            // audio category and the player's stored music volume.
            slider.sliderValue = 0.25f;
            Assert.Equal(0.25f, AudioController.GetCategoryVolume("Music"));
            Assert.Equal(0.25f, game.Player.musicVolume);

            // The support button opens a page, and only the most recently opened URL is checked.
            UICamera.Click(settings.supportButton.gameObject);
            Assert.Equal("http://help.game-studio.example/", Application.openedURLs.Last());
        }
        finally
        {
            // A second click turns the toggle back to its starting value.
            UICamera.Click(settings.buildingNotificationToggle.gameObject);
            slider.sliderValue = music;
            UICamera.Click(settings.closeButton.gameObject);
            Engine.RunFrames(2);
        }
        Assert.False(settings.gameObject.activeSelf);
    }

    [Fact]
    public void ErrorsPopUpInThisDevelopmentBuildWithFeedbackAndTheTestMenuStaysOff()
    {
        // In this build a logged error raises an Error dialog on the next frame.
        Debug.LogError("something broke");
        Engine.RunFrames(1);
        var error = Dialog("Error");
        Assert.StartsWith("something broke", error.textLabel.text);
        // Only the main-thread log callback raises it: one FEEDBACK closes it.
        int sent = TestFlightUnity.sent.Count;
        Click(error.button2);
        Assert.Equal(1, TestFlightUnity.sent.Skip(sent).Count(m => m == "feedback"));
        Assert.False(error.gameObject.activeSelf);

        // Selecting debug must neither show the test menu nor create any button labelled TEST.
        GUIControllers.GetController<HomeController>().OnSelectDebug();
        Assert.False(TestMenu.Show);
        Assert.DoesNotContain(((UIBasicButton[])Object.FindObjectsOfType(typeof(UIBasicButton))), b => b.label != null && b.label.text == "TEST");
    }

    [Fact]
    public void PausingWhileABuildingGoesUpSchedulesItsCompletionNotice()
    {
        var factory = Resources.Load<ItemStaticProperties>("Definitions/BuildingStaticProperties/ScrapFactory");
        long scrap = game.Player.scrap;
        // Filling scrap to its cap lets the factory be placed without any refill dialog.
        game.Player.scrap = game.Player.maxScrap;
        var building = Place(factory);
        game.RunUntil(() => State.currentState == HomeState.instance);
        // Notices already scheduled are skipped, and Single then requires exactly one new notice
        // from this pause.
        int scheduled = EtceteraAndroid.notifications.Count;
        try
        {
            Engine.SendApplicationPause(true);
            var notice = EtceteraAndroid.notifications.Skip(scheduled).Single();
            Assert.Equal(new[] { "Construction Complete", "Finished constructing Scrap Factory" }, notice.Skip(1).Take(2));
            // Entry 0 of the notice must parse as an integer from 1 to 30; entries 1 and 2 hold
            // its title and text.
            Assert.InRange(int.Parse(notice[0]), 1, 30);
        }
        finally
        {
            // The game is resumed before the building is removed, so removal runs on an unpaused
            // game.
            Engine.SendApplicationPause(false);
            Remove(building);
            game.Player.scrap = scrap;
        }
    }

    [Fact]
    public void ShortOfScrapForABuildingTheRefillOfferedCoversItsPrice()
    {
        var yard = Resources.Load<ItemStaticProperties>("Definitions/BuildingStaticProperties/StorageYard");
        long cash = game.Player.cashMoney, scrap = game.Player.scrap;
        // 100 scrap against the yard's 150 price forces the refill dialog, and 100 cash is enough
        // for the medium refill.
        game.Player.cashMoney = 100;
        game.Player.scrap = 100;
        var building = Place(yard);
        try
        {
            Engine.RunFrames(2);
            Click(Dialog("refill").button1);
            Engine.RunFrames(2);
            // After the refill the placement completes: the game is back home and the yard sits at
            // its grid index.
            Assert.Same(HomeState.instance, State.currentState);
            Assert.Same(building, GridSpace.Instance.GetGridObject(building.gridIndex));
            // The medium refill (50 blood money for 220 scrap) covers the 50 missing; the yard takes its 150.
            Assert.Equal(50, game.Player.cashMoney);
            Assert.Equal(100 + 220 - 150, game.Player.scrap);
        }
        finally
        {
            Remove(building);
            game.Player.cashMoney = cash;
            game.Player.scrap = scrap;
        }
    }

    /// <summary>Puts a new building on the first free spot and accepts it in the placement screen.</summary>
    Placeable Place(ItemStaticProperties props)
    {
        // The new building is the last Placeable not yet in the grid's objects. If no cell accepts
        // it, the First call over the cells throws.
        PlaceBuildingState.PlaceNewBuilding(props);
        Assert.True(game.RunUntil(() => State.currentState == PlaceBuildingState.instance));
        var grid = GridSpace.Instance;
        var placing = ((Placeable[])Object.FindObjectsOfType(typeof(Placeable))).Last(p => !grid.GridObjects.Contains(p));
        // Cells are scanned row by row: index i is column i % NumCols, row i / NumCols, so with 10
        // columns index 23 is column 3, row 2.
        int spot = Enumerable.Range(0, grid.NumCols * grid.NumRows).First(i => grid.CanPlaceOnGrid(placing, i % grid.NumCols, i / grid.NumCols, false));
        PlaceBuildingState.instance.handleClick(Vector2.zero, grid.GetGridPos(spot % grid.NumCols, spot / grid.NumCols, true));
        UICamera.Click(GUIControllers.GetController<PlacementController>().acceptButton.gameObject);
        return placing;
    }

    void Remove(Placeable building)
    {
        // Reverses Place: the building leaves the grid and the player's item list, then one frame
        // lets the Destroy take effect before resource caps are recomputed without it.
        GridSpace.Instance.RemoveFromGrid(building);
        game.Player.itemInstances.Remove(building.me.getSerializedVersion());
        Object.Destroy(building.gameObject);
        Engine.RunFrames(1);
        game.Player.UpdateResourceCaps();
    }

    [Fact]
    public void FacebookIsOffSoLoggingInAsksNothingAndGetsNoToken()
    {
        int asked = EtceteraAndroid.shown.Count;
        bool? loggedIn = null;
        // Either call's callback sets loggedIn, and the wait ends on the first answer.
        FBUpsell.doFBUpsell("Blow up your friends!", ok => loggedIn = ok);
        Services.serverFBLoginCallReturnAfterFBLogin(ok => loggedIn = ok);
        game.RunUntil(() => loggedIn != null);
        // The login step counts as done without any login, prompt or token.
        Assert.True(loggedIn);
        Assert.Equal(asked, EtceteraAndroid.shown.Count);
        Assert.Equal(0, PlayerPrefs.GetInt("Facebook_Upsell_Done", 0));
        Assert.Equal("", PlayerPrefs.GetString("FACEBOOK_ACCESS_TOKEN", ""));
        Assert.False(game.Player.userHasLoggedIntoFBEver);
    }

    static DialogBox Dialog(string title)
    {
        // Titles are shown upper-cased, so the lookup compares against title.ToUpper(). A failed
        // lookup lists every open dialog's title and text.
        var open = ((DialogBox[])Object.FindObjectsOfType(typeof(DialogBox))).Where(d => d.gameObject.activeInHierarchy).ToList();
        var dialog = open.FirstOrDefault(d => d.titleLabel.text == title.ToUpper());
        Assert.True(dialog != null, "open: " + string.Join(" | ", open.Select(d => d.titleLabel.text + ": " + d.textLabel.text)));
        return dialog;
    }

    /// <summary>Dismisses open dialogs with their first button until one of that title, and returns its text.</summary>
    static string CloseDialog(string title)
    {
        // At most 10 dialogs are dismissed. The text is read before the click; the result is null
        // if no dialog of that title appears in time, and the test fails if none is open.
        for (int i = 0; i < 10; i++)
        {
            var dialog = ((DialogBox[])Object.FindObjectsOfType(typeof(DialogBox))).FirstOrDefault(d => d.gameObject.activeInHierarchy);
            Assert.NotNull(dialog);
            string found = dialog.titleLabel.text, text = dialog.textLabel.text;
            Click(dialog.button1);
            Engine.RunFrames(2);
            if (found == title.ToUpper()) return text;
        }
        return null;
    }

    static void CloseAll()
    {
        DialogBox d;
        for (int i = 0; i < 5 && (d = ((DialogBox[])Object.FindObjectsOfType(typeof(DialogBox))).FirstOrDefault(b => b.gameObject.activeInHierarchy)) != null; i++)
        {
            // button2 is used whenever it is visible, otherwise button1; at most 5 dialogs are
            // closed.
            Click(d.button2.gameObject.activeSelf ? d.button2 : d.button1);
            Engine.RunFrames(2);
        }
    }

    static void CloseLootPreview()
    {
        var preview = (UI_LootPreviewPopup)Object.FindObjectOfType(typeof(UI_LootPreviewPopup));
        if (preview != null && preview.gameObject.activeSelf) Click(preview.closeButton);
        // Two frames are run whether or not a preview was open.
        Engine.RunFrames(2);
    }

    static void Click(UIBasicButton button)
    {
        UICamera.Click(button.gameObject);
    }
}
