/*
 * Drives the running game from xUnit tests through UI controllers, simulated taps and frame
 * stepping. Each test checks the analytics events recorded by FlurryAndroid, the player's mission
 * and daily bonus records, or the game data held by the mocked server. All tests in the class
 * share one GameFixture and one Player, so tests that change player, mission or model state save
 * it first and restore it in a finally block. StartTutorial, Tap, Check and ClaimIfOpen are shared
 * helpers: they reset the tutorial, tap the screen where the ground matches a test, write and
 * evaluate a login bonus record, and clear a leftover bonus popup.
 */
using System;
using System.Linq;
using System.Reflection;
using JsonFx.Json;
using UnityEngine;
using Xunit;

/// <summary>Missions fed by analytics events, the daily login bonus, and what the server's sync hands the player.</summary>
public class MissionTests : IClassFixture<GameFixture>
{
    /// <summary>
    /// xUnit creates this fixture once for the whole class, so anything a test leaves changed on it
    /// is seen by the tests that run after.
    /// </summary>
    readonly GameFixture game;

    public MissionTests(GameFixture game)
    {
        this.game = game;
        // xUnit builds a new test-class instance for every test, so Settle runs before each test
        // against the same shared fixture.
        game.Settle();
    }

    Player Player => game.Player;

    [Fact]
    public void OpeningSettingsIsLoggedAndCompletesTheMissionWhoseRewardIsCollectedFromTheMissionsMenu()
    {
        Assert.True(MissionSystem.isTutorialComplete);
        Assert.Equal("quick_tweak_settings", MissionSystem.GetActiveMission(MissionType.Quick).missionID);
        // The event count is taken before the UI actions, so Skip(logged) below only searches
        // events raised by this test.
        int logged = FlurryAndroid.events.Count;
        var home = GUIControllers.GetController<HomeController>();
        var settings = GUIControllers.GetController<SettingsMenuController>();
        home.OnSelectSettings();
        UICamera.Click(settings.closeButton.gameObject);
        Engine.RunFrames(2);

        var pageView = FlurryAndroid.events.Skip(logged).First(e => e.Key == "Engagement Page View Begin");
        Assert.Equal("Settings", pageView.Value["Page Name"]);
        var missions = GUIControllers.GetController<MissionMenuController>();
        home.OnSelectMissions();
        var quick = missions.quickMissionGroup;
        // The suffix reads completed over required, so "[ 1 / 1 ]" together with the visible
        // collect button means the mission is done but not yet collected.
        Assert.EndsWith("[ 1 / 1 ]", quick.summaryLabel.text);
        Assert.True(quick.collectButton.activeSelf);

        long cash = Player.cashMoney;
        // Collecting pays 5 cash and moves the saved quick mission record to the next mission id,
        // followed by ",0".
        UICamera.Click(quick.missionParent);
        Assert.Equal(cash + 5, Player.cashMoney);
        Assert.Equal("quick_visit_store,0", Player.GetMissionValue("MISSION_QUICK"));
        UI_LargeShoutOut details = null;
        // The lambda assigns details on each poll; FindObjectOfType returns null until the popup
        // exists, so the captured reference is only used once the wait succeeds.
        Assert.True(game.RunUntil(() => (details = (UI_LargeShoutOut)UnityEngine.Object.FindObjectOfType(typeof(UI_LargeShoutOut))) != null && details.gameObject.activeSelf));
        Assert.True(game.RunUntil(() => details.bodyLabel.text == "Drop by the store."));
        UICamera.Click(details.closeButton.gameObject);
        Engine.RunFrames(2);
        // The summary now belongs to the new mission, which has no progress yet.
        Assert.EndsWith("[ 0 / 1 ]", quick.summaryLabel.text);

        // Tapping an unfinished mission shows its details and pays nothing.
        UICamera.Click(quick.missionParent);
        // Cash stays at the amount after the earlier collect.
        Assert.Equal(cash + 5, Player.cashMoney);
        Assert.True(details.gameObject.activeSelf);
        UICamera.Click(details.closeButton.gameObject);
        UICamera.Click(missions.closeButton.gameObject);
        Engine.RunFrames(2);
        Assert.False(missions.gameObject.activeSelf);
        Assert.True(GUIControllers.GetController<ResourceHUDController>().gameObject.activeSelf);
    }

    [Fact]
    public void AfterItsLastMissionTheQuickCurveGoesOnWithItsRecycledMission()
    {
        // The quick mission record is replaced and restored in finally; MissionSystem.Load runs
        // after each change so the mission system picks up the new value.
        string saved = Player.GetMissionValue("MISSION_QUICK");
        Player.SetMissionValue("MISSION_QUICK", "quick_visit_store,0");
        MissionSystem.Load();
        try
        {
            var home = GUIControllers.GetController<HomeController>();
            // Visiting the store completes quick_visit_store, so the tap below collects it and the
            // curve moves past its last mission.
            UICamera.Click(home.storeButton.gameObject);
            GUIControllers.GetController<StoreMenuController>().Close();
            home.OnSelectMissions();
            var missions = GUIControllers.GetController<MissionMenuController>();
            var quick = missions.quickMissionGroup;
            UICamera.Click(quick.missionParent);
            UI_LargeShoutOut details = null;
            Assert.True(game.RunUntil(() => (details = (UI_LargeShoutOut)UnityEngine.Object.FindObjectOfType(typeof(UI_LargeShoutOut))) != null && details.gameObject.activeSelf));
            Assert.True(game.RunUntil(() => details.bodyLabel.text == "Collect scrap at a Scrap Factory."));
            Assert.StartsWith("Collect scrap", quick.summaryLabel.text);
            // Moving past the last mission must not leave any dialog box active.
            Assert.DoesNotContain((DialogBox[])UnityEngine.Object.FindObjectsOfType(typeof(DialogBox)), d => d.gameObject.activeInHierarchy);
            UICamera.Click(details.closeButton.gameObject);
            UICamera.Click(missions.closeButton.gameObject);
            Engine.RunFrames(2);
        }
        finally
        {
            Player.SetMissionValue("MISSION_QUICK", saved);
            MissionSystem.Load();
        }
    }

    [Fact]
    public void AnalyticsSessionRunsFromBootUntilThePlayerLeaves()
    {
        // The first recorded event of the session starts with "start", and pausing must add
        // exactly one "end".
        Assert.StartsWith("start", FlurryAndroid.events[0].Key);
        int ends = FlurryAndroid.events.Count(e => e.Key == "end");
        Engine.SendApplicationPause(true);
        Assert.Equal(ends + 1, FlurryAndroid.events.Count(e => e.Key == "end"));
        // Resumes the app so later tests run unpaused.
        Engine.SendApplicationPause(false);
    }

    [Fact]
    public void TheTutorialCanBeOptedOutOfFromTheSettings()
    {
        // Removing the tutorial key alone makes isTutorialComplete false, and the settings menu
        // shows its skip button only in that case.
        Player.RemoveMissionKey("MISSION_TUTORIAL");
        Assert.False(MissionSystem.isTutorialComplete);
        var settings = GUIControllers.GetController<SettingsMenuController>();
        GUIControllers.GetController<HomeController>().OnSelectSettings();
        Assert.True(settings.tutorialSkipButton.gameObject.activeSelf);

        UICamera.Click(settings.tutorialSkipButton.gameObject);
        Assert.True(MissionSystem.isTutorialComplete);
        Assert.False(settings.tutorialSkipButton.gameObject.activeSelf);
        UICamera.Click(settings.closeButton.gameObject);
        Engine.RunFrames(2);
    }

    /// <summary>Puts the player back at the start of the tutorial, as on their first launch.</summary>
    void StartTutorial()
    {
        Player.RemoveMissionKey("MISSION_TUTORIAL");
        Player.hasCompletedTutorial = false;
        // Reflection clears the private static tutorialInitialized flag so that returning home can
        // set the tutorial up again; the wait that follows confirms an active tutorial mission
        // appears.
        typeof(MissionSystem).GetField("tutorialInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        State.setState(HomeState.instance, null, true);
        Assert.True(game.RunUntil(() => MissionSystem.GetActiveMission(MissionType.Tutorial) != null));
    }

    /// <summary>
    /// Returns the first active hint popup, or null when none is shown, which is why callers use ?.
    /// on it.
    /// </summary>
    static UI_HintPopup Hint => ((UI_HintPopup[])UnityEngine.Object.FindObjectsOfType(typeof(UI_HintPopup))).FirstOrDefault(h => h.gameObject.activeSelf);

    /// <summary>Taps the first place on screen whose ground fits.</summary>
    static void Tap(Func<Vector3, bool> fits)
    {
        // Samples a 48 by 48 grid of screen points, rows outer and columns inner, and turns each
        // point into a grid world position. For example, a height of 960 gives a step of 20
        // pixels.
        for (int y = 0; y < Screen.height; y += Screen.height / 48)
            for (int x = 0; x < Screen.width; x += Screen.width / 48)
                if (fits(GridSpace.Instance.ScreenToGridWorldPos(new Vector2(x, y))))
                {
                    // Only the first matching point is tapped, then five frames run so the game
                    // handles the gesture.
                    FingerGestures.Raise(new TapGesture { Position = new Vector2(x, y) });
                    Engine.RunFrames(5);
                    return;
                }
        // Reached only when no sampled point matches.
        Assert.Fail("no such place on screen");
    }

    [Fact]
    public void ANewPlayersTutorialAsksForScrapAndAStorageYardThenEndsAndSavesTheBase()
    {
        StartTutorial();
        long scrap = Player.scrap;
        var xp = Player.xp;
        Assert.True(game.RunUntil(() => Hint?.bodyLabel.text == "Tap the Scrap Factory to collect its scrap."));
        // Matches ground holding a generator whose contract has stored scrap, so the tap collects
        // it.
        Tap(w => GridSpace.Instance.GetGridObject(w)?.me.generator?.generationContract.stored > 0);
        Assert.True(Player.scrap > scrap);

        Assert.True(game.RunUntil(() => Hint?.bodyLabel.text == "Build a Storage Yard to keep more scrap."));
        var props = Resources.Load<ItemStaticProperties>("Definitions/BuildingStaticProperties/StorageYard");
        PlaceBuildingState.PlaceNewBuilding(props);
        Engine.RunFrames(3);
        // The new yard is the last Placeable with the StorageYard properties that is not yet on
        // the grid.
        var yard = ((Placeable[])UnityEngine.Object.FindObjectsOfType(typeof(Placeable))).Last(p => p.me.Properties == props && !GridSpace.Instance.ObjectIsOnGrid(p));
        Tap(w => GridSpace.Instance.CanPlaceOnGrid(yard, w));
        UICamera.Click(GUIControllers.GetController<PlacementController>().acceptButton.gameObject);
        // Both counts are taken before construction is sped up: new events are searched from
        // logged, and the server copy must end up with as many buildings as the player has now.
        int logged = FlurryAndroid.events.Count, buildings = Player.itemInstances.Count;
        // Speeds up contract timing so the build finishes within the 3000-step wait; it is reset
        // in finally.
        SimpleContractInstanceHandler.timeScale = 1000f;
        try
        {
            // Once built, the tutorial ends: logged, and the base with its new yard saved to the server.
            Assert.True(game.RunUntil(() => MissionSystem.isTutorialComplete, 3000));
            Assert.Contains(FlurryAndroid.events.Skip(logged), e => e.Key == "Tutorial End");
            // Polls the server's stored game data, deserialized as PlayerVO, until its building
            // count matches the local one, which shows the save reached the server.
            Assert.True(game.RunUntil(() => JsonReader.Deserialize<PlayerVO>(game.Server.GameDataOf(Player.playerID)).itemInstances.Count == buildings));
            Assert.True(JsonReader.Deserialize<PlayerVO>(game.Server.GameDataOf(Player.playerID)).hasCompletedTutorial);
        }
        finally
        {
            // Cleanup undoes the build: the yard is removed from the grid, the item list and the
            // scene, caps are recomputed, scrap and xp are restored, and the model is saved again.
            SimpleContractInstanceHandler.timeScale = 1f;
            GridSpace.Instance.RemoveFromGrid(yard);
            Player.itemInstances.Remove(yard.me.getSerializedVersion());
            UnityEngine.Object.Destroy(yard.gameObject);
            Player.UpdateResourceCaps();
            (Player.scrap, Player.xp) = (scrap, xp);
            Model.model.save();
        }
    }

    [Fact]
    public void TheBackButtonSkipsTheTutorialAndReloadsTheBase()
    {
        StartTutorial();
        // Simulates a press of the Escape (back) key for the following frames.
        Input.keysDown.Add(KeyCode.Escape);
        Engine.RunFrames(2);
        var box = ((DialogBox[])UnityEngine.Object.FindObjectsOfType(typeof(DialogBox))).First(d => d.gameObject.activeInHierarchy);
        Assert.Equal("SKIP TUTORIAL?", box.titleLabel.text);

        // The current model reference is kept so the wait below can detect that the base was
        // reloaded into a new model.
        var model = Model.model;
        UICamera.Click(box.button1.gameObject);
        // The base is saved and loaded again, at home with the tutorial complete.
        Assert.True(game.RunUntil(() => Model.model != model && State.currentState == HomeState.instance, 900), "stuck in " + State.currentState);
        Assert.True(Player.hasCompletedTutorial && MissionSystem.isTutorialComplete);
    }

    [Fact]
    public void NextDaysLoginShowsTheBonusAndClaimingItGrantsTheReward()
    {
        var bonus = GUIControllers.GetController<DailyLoginBonusController>();
        // Closes any bonus popup left open so the visibility wait below proves that a new popup
        // appeared.
        ClaimIfOpen(bonus);
        // The record holds a leading 0, the last login in ticks, the day and the streak; a login
        // one day ago at day 0 and streak 0 counts as the second day in a row.
        Player.dailyLoginBonus = "0," + DateTime.Now.AddDays(-1).Ticks + ",0,0";
        long scrap = Player.scrap;
        State.setState(HomeState.instance, null, true);
        Assert.True(game.RunUntil(() => bonus.gameObject.activeSelf));
        Assert.Equal("You've played 2 days in a row!", bonus.daysPlayedLabel.text);

        UICamera.Click(bonus.claimButton.gameObject);
        Engine.RunFrames(2);
        Assert.False(bonus.gameObject.activeSelf);
        // The reward may be capped, so reaching maxScrap also counts as granted.
        Assert.True(Player.scrap > scrap || Player.scrap == Player.maxScrap);
        // Claiming leaves day 1 and streak 1 in the record.
        Assert.EndsWith(",1,1", Player.dailyLoginBonus);
        UICamera.Click(((UI_LootPreviewPopup)UnityEngine.Object.FindObjectOfType(typeof(UI_LootPreviewPopup))).closeButton.gameObject);
        Engine.RunFrames(2);
    }

    [Fact]
    public void DailyBonusStreakRules()
    {
        string saved = Player.dailyLoginBonus;
        try
        {
            // The same day again gives nothing.
            Assert.False(Check(DateTime.Now, 1, 1));
            // The next day carries the streak on and previews the days to come.
            Assert.True(Check(DateTime.Now.AddDays(-1), 0, 0));
            // Starting from day 0 and streak 0, the next day gives day 1 and streak 1, with a
            // preview of days 1 to 3.
            Assert.Equal((1, 1), (Player.dlbCurrentDay, Player.dlbStreak));
            Assert.Equal(new long[] { 1, 2, 3 }, Model.model.cachedDailyBonus.Select(b => (long)b.day));
            // More than 50 hours away, behind or ahead, the streak restarts from the last milestone.
            Assert.True(Check(DateTime.Now.AddHours(-51), 1, 1));
            Assert.Equal((0, 0), (Player.dlbCurrentDay, Player.dlbStreak));
            Assert.True(Check(DateTime.Now.AddHours(51), 1, 1));
            Assert.Equal((0, 0), (Player.dlbCurrentDay, Player.dlbStreak));
            // A week away, on the same weekday, is as far.
            Assert.True(Check(DateTime.Now.AddDays(-7), 1, 1));
            Assert.Equal((0, 0), (Player.dlbCurrentDay, Player.dlbStreak));
            // Past the last day the streak goes on from the day after the last milestone, with its reward.
            Assert.True(Check(DateTime.Now.AddDays(-1), 3, 3));
            // Only day 3 remains in the preview.
            Assert.Equal(new long[] { 3 }, Model.model.cachedDailyBonus.Select(b => (long)b.day));
            // A clock a little ahead keeps the streak and gives nothing.
            Assert.False(Check(DateTime.Now.AddHours(25), 1, 1));
            Assert.Equal((1, 1), (Player.dlbCurrentDay, Player.dlbStreak));
            // A damaged record starts over, with the first day's reward.
            Player.dailyLoginBonus = "1,x,1";
            DailyLoginBonusDefinition.CheckDailyLoginBonus(1);
            Assert.Equal((0, 0), (Player.dlbCurrentDay, Player.dlbStreak));
            // A damaged record still sets the bonus flag.
            Assert.True(Player.gotNewDailyBonusThisSync);
        }
        finally
        {
            Player.dailyLoginBonus = saved;
            Player.gotNewDailyBonusThisSync = false;
        }
    }

    /// <summary>
    /// Writes a record with the given last login, day and streak, clears the flag, runs the check,
    /// and returns whether a new bonus was granted.
    /// </summary>
    bool Check(DateTime lastLogin, int day, int streak)
    {
        Player.dailyLoginBonus = "0," + lastLogin.Ticks + "," + day + "," + streak;
        Player.gotNewDailyBonusThisSync = false;
        DailyLoginBonusDefinition.CheckDailyLoginBonus(1);
        return Player.gotNewDailyBonusThisSync;
    }

    [Fact]
    public void SyncedSystemMessagesAreShownAtHomeAndKnownGiftsGranted()
    {
        // Starts from the current Unix second and moves forward until the converted ticks string
        // is not already a key in serverSyncLocalTime, so this sync does not collide with a
        // recorded one.
        long woc = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        while (Player.serverSyncLocalTime.ContainsKey(UnixTimeHelper.ConvertFromUnixTimestamp(woc).Ticks.ToString())) woc++;
        // The sync has no attacks and one system message whose message is itself a JSON string
        // with a title and text. It also has two gifts: scrap_crate and an item named "unknown".
        string json = "{\"attacks\":[],\"system_messages\":[{\"message\":\"{\\\"title\\\":\\\"News\\\",\\\"text\\\":\\\"Hello\\\"}\"}],"
            + "\"gifts\":[{\"gift\":{\"item\":\"scrap_crate\"}},{\"gift\":{\"item\":\"unknown\"}}],\"woc\":" + woc + "}";
        // The sync call is built directly; its private player field is set through reflection,
        // because onDependencyRetrieved is invoked without running the call.
        var sync = new ManuallyMockedSyncCall { neededForSetup = new ManuallyMockedSyncCall.RequiredParams { model = Model.model } };
        typeof(ManuallyMockedSyncCall).GetField("player", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sync, Player);
        string dlb = Player.dailyLoginBonus;
        long scrap = Player.scrap;
        // Scrap starts at zero so the two gifts must add up to exactly 100.
        Player.scrap = 0;
        try
        {
            typeof(ManuallyMockedSyncCall).GetMethod("onDependencyRetrieved", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(sync, new object[] { JsonReader.Deserialize<ServerSyncObject>(json) });
            // Removes the local-time entry under this sync's key, leaving the map as it was before
            // the test.
            Player.serverSyncLocalTime.Remove(UnixTimeHelper.ConvertFromUnixTimestamp(woc).Ticks.ToString());
            Assert.Equal(100, Player.scrap);

            // Back on the home base, the message is shown.
            State.setState(HomeState.instance, null, true);
            UI_SystemMessageDisplay display = null;
            Assert.True(game.RunUntil(() => (display = (UI_SystemMessageDisplay)UnityEngine.Object.FindObjectOfType(typeof(UI_SystemMessageDisplay))) != null && display.gameObject.activeSelf));
            Assert.Equal("News", display.titleLabel.text);
            // Clicks close on every poll until the display hides, for up to 120 steps.
            Assert.True(game.RunUntil(() => { UICamera.Click(display.closeButton.gameObject); return !display.gameObject.activeSelf; }, 120));
        }
        finally
        {
            // Clears the cached messages so this one is not shown again in later tests; the other
            // player fields are restored from the saved values.
            Model.model.cachedSystemMessages.Clear();
            Player.scrap = scrap;
            Player.dailyLoginBonus = dlb;
            Player.gotNewDailyBonusThisSync = false;
        }
    }

    /// <summary>
    /// Does nothing when the popup is hidden; otherwise claims the bonus and closes the loot
    /// preview if it opened.
    /// </summary>
    static void ClaimIfOpen(DailyLoginBonusController bonus)
    {
        if (!bonus.gameObject.activeSelf) return;
        UICamera.Click(bonus.claimButton.gameObject);
        var preview = ((UI_LootPreviewPopup)UnityEngine.Object.FindObjectOfType(typeof(UI_LootPreviewPopup)));
        if (preview != null && preview.gameObject.activeSelf) UICamera.Click(preview.closeButton.gameObject);
        Engine.RunFrames(2);
    }
}
