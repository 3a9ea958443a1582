using System;
using System.Linq;
using System.Reflection;
using JsonFx.Json;
using UnityEngine;
using Xunit;

/// <summary>Missions fed by analytics events, the daily login bonus, and what the server's sync hands the player.</summary>
public class MissionTests : IClassFixture<GameFixture>
{
    readonly GameFixture game;

    public MissionTests(GameFixture game)
    {
        this.game = game;
        game.Settle();
    }

    Player Player => game.Player;

    [Fact]
    public void OpeningSettingsIsLoggedAndCompletesTheMissionWhoseRewardIsCollectedFromTheMissionsMenu()
    {
        Assert.True(MissionSystem.isTutorialComplete);
        Assert.Equal("quick_tweak_settings", MissionSystem.GetActiveMission(MissionType.Quick).missionID);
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
        Assert.EndsWith("[ 1 / 1 ]", quick.summaryLabel.text);
        Assert.True(quick.collectButton.activeSelf);

        long cash = Player.cashMoney;
        UICamera.Click(quick.missionParent);
        Assert.Equal(cash + 5, Player.cashMoney);
        Assert.Equal("quick_visit_store,0", Player.GetMissionValue("MISSION_QUICK"));
        UI_LargeShoutOut details = null;
        Assert.True(game.RunUntil(() => (details = (UI_LargeShoutOut)UnityEngine.Object.FindObjectOfType(typeof(UI_LargeShoutOut))) != null && details.gameObject.activeSelf));
        Assert.True(game.RunUntil(() => details.bodyLabel.text == "Drop by the store."));
        UICamera.Click(details.closeButton.gameObject);
        Engine.RunFrames(2);
        Assert.EndsWith("[ 0 / 1 ]", quick.summaryLabel.text);

        // Tapping an unfinished mission shows its details and pays nothing.
        UICamera.Click(quick.missionParent);
        Assert.Equal(cash + 5, Player.cashMoney);
        Assert.True(details.gameObject.activeSelf);
        UICamera.Click(details.closeButton.gameObject);
        UICamera.Click(missions.closeButton.gameObject);
        Engine.RunFrames(2);
        Assert.False(missions.gameObject.activeSelf);
        Assert.True(GUIControllers.GetController<ResourceHUDController>().gameObject.activeSelf);
    }

    [Fact]
    public void AnalyticsSessionRunsFromBootUntilThePlayerLeaves()
    {
        Assert.StartsWith("start", FlurryAndroid.events[0].Key);
        int ends = FlurryAndroid.events.Count(e => e.Key == "end");
        Engine.SendApplicationPause(true);
        Assert.Equal(ends + 1, FlurryAndroid.events.Count(e => e.Key == "end"));
        Engine.SendApplicationPause(false);
    }

    [Fact]
    public void TheTutorialCanBeOptedOutOfFromTheSettings()
    {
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
        typeof(MissionSystem).GetField("tutorialInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        State.setState(HomeState.instance, null, true);
        Assert.True(game.RunUntil(() => MissionSystem.GetActiveMission(MissionType.Tutorial) != null));
    }

    [Fact]
    public void TheBackButtonSkipsTheTutorialAndReloadsTheBase()
    {
        StartTutorial();
        Input.keysDown.Add(KeyCode.Escape);
        Engine.RunFrames(2);
        var box = ((DialogBox[])UnityEngine.Object.FindObjectsOfType(typeof(DialogBox))).First(d => d.gameObject.activeInHierarchy);
        Assert.Equal("SKIP TUTORIAL?", box.titleLabel.text);

        var model = Model.model;
        UICamera.Click(box.button1.gameObject);
        // The base is saved and loaded again, at home with the tutorial complete.
        Assert.True(game.RunUntil(() => Model.model != model && State.currentState == HomeState.instance, 900), "stuck in " + State.currentState);
        Assert.True(MissionSystem.isTutorialComplete && Player.hasCompletedTutorial);
    }

    [Fact]
    public void NextDaysLoginShowsTheBonusAndClaimingItGrantsTheReward()
    {
        var bonus = GUIControllers.GetController<DailyLoginBonusController>();
        ClaimIfOpen(bonus);
        Player.dailyLoginBonus = "0," + DateTime.Now.AddDays(-1).Ticks + ",0,0";
        long scrap = Player.scrap;
        State.setState(HomeState.instance, null, true);
        Assert.True(game.RunUntil(() => bonus.gameObject.activeSelf));
        Assert.Equal("You've played 2 days in a row!", bonus.daysPlayedLabel.text);

        UICamera.Click(bonus.claimButton.gameObject);
        Engine.RunFrames(2);
        Assert.False(bonus.gameObject.activeSelf);
        Assert.True(Player.scrap > scrap || Player.scrap == Player.maxScrap);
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
            Assert.Equal((1, 1), (Player.dlbCurrentDay, Player.dlbStreak));
            Assert.Equal(new long[] { 1, 2 }, Model.model.cachedDailyBonus.Select(b => (long)b.day));
            // More than 50 hours away, behind or ahead, the streak restarts from the last milestone.
            Assert.True(Check(DateTime.Now.AddHours(-51), 1, 1));
            Assert.Equal((0, 0), (Player.dlbCurrentDay, Player.dlbStreak));
            Assert.True(Check(DateTime.Now.AddHours(51), 1, 1));
            Assert.Equal((0, 0), (Player.dlbCurrentDay, Player.dlbStreak));
            // A clock a little ahead keeps the streak and gives nothing.
            Assert.False(Check(DateTime.Now.AddHours(25), 1, 1));
            Assert.Equal((1, 1), (Player.dlbCurrentDay, Player.dlbStreak));
            // A damaged record starts over.
            Player.dailyLoginBonus = "1,x,1";
            DailyLoginBonusDefinition.CheckDailyLoginBonus(1);
            Assert.Equal((0, 0), (Player.dlbCurrentDay, Player.dlbStreak));
        }
        finally
        {
            Player.dailyLoginBonus = saved;
            Player.gotNewDailyBonusThisSync = false;
        }
    }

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
        long woc = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        while (Player.serverSyncLocalTime.ContainsKey(UnixTimeHelper.ConvertFromUnixTimestamp(woc).Ticks.ToString())) woc++;
        string json = "{\"attacks\":[],\"system_messages\":[{\"message\":\"{\\\"title\\\":\\\"News\\\",\\\"text\\\":\\\"Hello\\\"}\"}],"
            + "\"gifts\":[{\"gift\":{\"item\":\"scrap_crate\"}},{\"gift\":{\"item\":\"unknown\"}}],\"woc\":" + woc + "}";
        var sync = new ManuallyMockedSyncCall { neededForSetup = new ManuallyMockedSyncCall.RequiredParams { model = Model.model } };
        typeof(ManuallyMockedSyncCall).GetField("player", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sync, Player);
        string dlb = Player.dailyLoginBonus;
        long scrap = Player.scrap;
        Player.scrap = 0;
        try
        {
            typeof(ManuallyMockedSyncCall).GetMethod("onDependencyRetrieved", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(sync, new object[] { JsonReader.Deserialize<ServerSyncObject>(json) });
            Player.serverSyncLocalTime.Remove(UnixTimeHelper.ConvertFromUnixTimestamp(woc).Ticks.ToString());
            Assert.Equal(100, Player.scrap);

            // Back on the home base, the message is shown.
            State.setState(HomeState.instance, null, true);
            UI_SystemMessageDisplay display = null;
            Assert.True(game.RunUntil(() => (display = (UI_SystemMessageDisplay)UnityEngine.Object.FindObjectOfType(typeof(UI_SystemMessageDisplay))) != null && display.gameObject.activeSelf));
            Assert.Equal("News", display.titleLabel.text);
            Assert.True(game.RunUntil(() => { UICamera.Click(display.closeButton.gameObject); return !display.gameObject.activeSelf; }, 120));
        }
        finally
        {
            Model.model.cachedSystemMessages.Clear();
            Player.scrap = scrap;
            Player.dailyLoginBonus = dlb;
            Player.gotNewDailyBonusThisSync = false;
        }
    }

    static void ClaimIfOpen(DailyLoginBonusController bonus)
    {
        if (!bonus.gameObject.activeSelf) return;
        UICamera.Click(bonus.claimButton.gameObject);
        var preview = ((UI_LootPreviewPopup)UnityEngine.Object.FindObjectOfType(typeof(UI_LootPreviewPopup)));
        if (preview != null && preview.gameObject.activeSelf) UICamera.Click(preview.closeButton.gameObject);
        Engine.RunFrames(2);
    }
}
