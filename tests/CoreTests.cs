/*
 * Checks the game's start-up and server chain against the test server while the live game runs.
 * Tests call services through Await, which waits on a callback, move time with PauseAndResume,
 * which backdates the moment the game was left, and wait on game state with game.RunUntil. To act
 * as another device or player, Call posts straight to the server, and Login and Upload are built
 * on it. The constructor makes sure the game is idle at home with a working sync before each test,
 * and Dispose closes any dialog left open. Many tests restore changed player fields, server
 * settings or static data in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using JsonFx.Json;
using UnityEngine;
using Xunit;

/// <summary>Start-up and server chain of the live game: resume, settings, handshake, data, saves, login, sync, anti-tamper.</summary>
public class CoreTests : IClassFixture<GameFixture>, IDisposable
{
    readonly GameFixture game;

    /// <summary>
    /// Runs before every test, since xUnit builds the class anew for each one.
    /// </summary>
    public CoreTests(GameFixture game)
    {
        this.game = game;
        game.Settle();
        Assert.True(game.RunUntil(() => Idle), "the game is not idle at home");
        // A sync first: a session ended elsewhere fails one call, then the game logs in again.
        if (!Await(done => Services.SyncUser(done)))
        {
            // Waits until the new login has finished; the second sync must then succeed.
            Assert.True(game.RunUntil(() => Idle));
            Assert.True(Await(done => Services.SyncUser(done)));
        }
    }

    /// <summary>Error logs show popups in this build: each test leaves none open.</summary>
    public void Dispose() => CloseDialogs();

    /// <summary>
    /// Private field read and written through reflection; PauseAndResume backdates it to fake time
    /// spent away.
    /// </summary>
    static readonly FieldInfo lastTimeInGame = typeof(GameFlowBehaviour).GetField("lastTimeIWasInTheGame", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>Pauses the app, moves the moment it was left by <paramref name="away"/> into the past, and resumes it.</summary>
    static void PauseAndResume(TimeSpan away)
    {
        Engine.SendApplicationPause(true);
        // Written after the pause and before the resume, so the resume measures the time away from
        // this value. Two hours away sets it two hours back; a negative span puts it in the
        // future.
        lastTimeInGame.SetValue(GameFlowBehaviour.instance, DateTime.UtcNow - away);
        Engine.SendApplicationPause(false);
    }

    /// <summary>
    /// Idle needs the home state and no dependency being fetched; Home also needs a session id.
    /// </summary>
    static bool Idle => State.currentState == HomeState.instance && !DependencyChains.dependenciesBeingFetched.Any();

    static bool Home => Idle && Services.hasSessionID();

    /// <summary>
    /// Hands call a callback that records its answer, waits for that answer and returns it; no
    /// answer within RunUntil's limit fails the test.
    /// </summary>
    bool Await(Action<Action<bool>> call)
    {
        bool? result = null;
        call(ok => result = ok);
        Assert.True(game.RunUntil(() => result != null), "no answer");
        return result.Value;
    }

    /// <summary>Dismisses the open dialogs one after another; returns their titles.</summary>
    static List<string> CloseDialogs()
    {
        var titles = new List<string>();
        DialogBox dialog;
        // Closes the first active dialog on each round, up to 20 titles, so a dialog that keeps
        // reopening cannot loop forever.
        while (titles.Count < 20 && (dialog = ((DialogBox[])UnityEngine.Object.FindObjectsOfType(typeof(DialogBox))).FirstOrDefault(d => d.gameObject.activeInHierarchy)) != null)
        {
            titles.Add(dialog.titleLabel.text);
            UICamera.Click(dialog.button1.gameObject);
            // Two frames let the click close the dialog before the next search.
            Engine.RunFrames(2);
        }
        // Reaching 20 means a dialog did not close; the message lists the titles seen.
        Assert.True(titles.Count < 20, "a dialog does not close: " + string.Join(", ", titles));
        return titles;
    }

    /// <summary>
    /// Any one building; tests compare it by identity to tell whether the base was rebuilt.
    /// </summary>
    static Placeable FirstBuilding() => (Placeable)UnityEngine.Object.FindObjectOfType(typeof(Placeable));

    [Fact]
    public void PausingSavesAndComingBackAfterAnHourLogsInAgainAndReloadsTheBase()
    {
        var player = game.Player;
        bool tutorialDone = player.hasCompletedTutorial;
        // The tutorial flag is forced on for this test and put back in finally.
        player.hasCompletedTutorial = true;
        try
        {
            string session = GetSessionIdClass.state.sessionId;
            // XP changes before the pause, so the save made on pause must carry it.
            player.xp += 3;
            Placeable building = FirstBuilding();

            PauseAndResume(TimeSpan.FromHours(2));

            Assert.Equal(player.xp, (int)JsonReader.Deserialize<PlayerVO>(PlayerPrefs.GetString(PlayerSerializationHelper.PLAYER_DATA_KEY)).xp);
            // Two hours away drops the session.
            Assert.False(Services.hasSessionID());
            // The base counts as reloaded once a new building object stands at home with a new
            // session.
            Assert.True(game.RunUntil(() => Home && FirstBuilding() != building));
            Assert.NotEqual(session, GetSessionIdClass.state.sessionId);

            // Away a minute: the same base, the same session.
            building = FirstBuilding();
            session = GetSessionIdClass.state.sessionId;
            PauseAndResume(TimeSpan.FromMinutes(1));
            // Ten frames give a reload the chance to show; none must happen.
            Engine.RunFrames(10);
            Assert.Same(building, FirstBuilding());
            Assert.Equal(session, GetSessionIdClass.state.sessionId);
        }
        finally
        {
            player.hasCompletedTutorial = tutorialDone;
        }
    }

    [Fact]
    public void ResumingWithTheClockSetBackWipesTheSaveAndQuits()
    {
        Model model = Model.model;
        Player player = game.Player;
        var quit = typeof(Engine).GetField("quitRequested", BindingFlags.Static | BindingFlags.NonPublic);
        try
        {
            // A negative span puts the moment the game was left a minute in the future, as when
            // the clock is set back.
            PauseAndResume(TimeSpan.FromMinutes(-1));
            Assert.False(PlayerPrefs.HasKey(PlayerSerializationHelper.PLAYER_DATA_KEY));
            Assert.Null(model.currentPlayer);
            Assert.True((bool)quit.GetValue(null));
        }
        finally
        {
            // Clears the quit request, sets the moment left to now and puts back the model and
            // player. It then saves them again, since the save was wiped.
            quit.SetValue(null, false);
            lastTimeInGame.SetValue(GameFlowBehaviour.instance, DateTime.UtcNow);
            Model.model = model;
            model.currentPlayer = player;
            model.save();
        }
    }

    [Fact]
    public void SettingsFollowTheActiveTagsInOrder()
    {
        var store = Resources.Load<ConfigDataStore>("Debug/ConfigDataStore");
        var tags = store.activeTags;
        var pairs = store.taggedKeyValuePairs;
        try
        {
            // "!x" cancels a tag only when it comes after it. Here "!c" follows "c" and removes
            // it, while "!a" comes before "a" and does not, which leaves a and b.
            store.activeTags = new List<string> { "!a", "a", "b", "c", "!c" };
            // k is listed under b first, yet "from a" wins, because a comes first among the active
            // tags.
            store.taggedKeyValuePairs = new List<TagKeyValue>
            {
                new TagKeyValue { Tag = "b", Key = "k", Value = "from b" }, new TagKeyValue { Tag = "a", Key = "k", Value = "from a" },
                new TagKeyValue { Tag = "c", Key = "only c", Value = "true" }, new TagKeyValue { Tag = "b", Key = "flag", Value = "True" },
            };
            var reader = new ConfigDataStoreReader();
            reader.Init();
            Assert.Equal(new[] { "a", "b" }, reader.getAllActiveAndPrivateTags());
            Assert.Equal("from a", reader.getConfigValue("k"));
            // A key whose tag is inactive reads as an empty string.
            Assert.Equal("", reader.getConfigValue("only c"));
            // This reader accepts "True" as true, unlike the running settings checked below.
            Assert.True(reader.getConfigBooleanValue("flag"));
        }
        finally
        {
            // The asset is shared, so its lists are put back.
            store.activeTags = tags;
            store.taggedKeyValuePairs = pairs;
        }

        // The running game's settings: a debug override wins over the asset, and only "true" counts as true.
        Assert.True(DevelopmentSettings.isTagActive("local"));
        Assert.True(DevelopmentSettings.getConfigurationBooleanSetting("mobageDisabled"));
        Assert.Equal(game.Server.BaseUrl, DevelopmentSettings.getConfigurationSetting(DevelopmentSettingTypes.SERVICE_BASE_URL));
        DevelopmentSettings.DEBUG_SET_KEY_VALUE("someFlag", "True");
        Assert.False(DevelopmentSettings.getConfigurationBooleanSetting("someFlag"));
    }

    [Fact]
    public void ANewServerApiVersionIsFetchedAgainAndAnOutdatedAppIsAskedToUpdate()
    {
        try
        {
            // A new API version makes the next sync fail while the version is fetched again; the
            // sync after that succeeds.
            game.Server.ApiVersion = 2;
            Assert.False(Await(done => Services.SyncUser(done)));
            Assert.True(Await(done => Services.SyncUser(done)));
            Assert.Equal("2", ApiVersionClass.serverAPIVersion);

            game.Server.ApiVersion = 3;
            game.Server.MinAppVersion = "2";
            // Cleared so that the single URL counted below is the one the update alert opens.
            Application.openedURLs.Clear();
            Assert.False(Await(done => Services.SyncUser(done)));
            // The version check is a prerequisite of every call: its refusal fails the sync waiting on it.
            Assert.False(Await(done => Services.SyncUser(done)));
            // The last alert shown holds its title at index 1.
            Assert.Equal("New Kickin' Version Available", EtceteraAndroid.shown.Last()[1]);
            EtceteraAndroidManager.alertButtonClicked("Ok");
            Assert.Single(Application.openedURLs);
        }
        finally
        {
            // Puts the server back to version 1 with no minimum, resets the version dependency and
            // syncs, so the version is fetched again.
            game.Server.MinAppVersion = null;
            game.Server.ApiVersion = 1;
            DependencyChains.ResetDependency(RegularDependencyName.API_VERSION_IS_AVAILABLE);
            Await(done => Services.SyncUser(done));
        }
    }

    [Fact]
    public void BalanceDataFromTheServerPatchesTheDefinitions()
    {
        // The second entry of the level curve; its XP is kept so finally can restore it.
        var level = Model.levelCurve.levels[1];
        int xp = level.xpRequired;
        try
        {
            // The bundle is text with a [Level] section, a CSV header and one row. For example, a
            // level numbered 2 that needs 500 XP gives the row "2,611".
            game.Server.ConfigBundle = "[Level]\nLevel,XP\n" + level.levelNumber + "," + (xp + 111) + "\n";
            DependencyChains.ResetDependency(RegularDependencyName.API_VERSION_IS_AVAILABLE);
            // A fresh loader reads the static data by itself; onStaticDataReady hands back what it
            // loaded.
            var loader = new GameObject("LOADER_TEST").AddComponent<StaticDataLoader>();
            StaticDataLoader.DataNeededToFinishLoading data = null;
            loader.onStaticDataReady += loaded => data = loaded;
            loader.setup();
            Assert.True(game.RunUntil(() => data != null, 400));
            // The loader is destroyed once its data has arrived, within 400.
            UnityEngine.Object.Destroy(loader.gameObject);
            // The loaded curve must hold the patched XP for that level.
            Assert.Equal(xp + 111, data.levelCurve.levels.First(l => l.levelNumber == level.levelNumber).xpRequired);
        }
        finally
        {
            level.xpRequired = xp;
            game.Server.ConfigBundle = null;
            DependencyChains.ResetDependency(RegularDependencyName.API_VERSION_IS_AVAILABLE);
            // The version is fetched again without the bundle, so later tests see the server's
            // usual data.
            Await(done => ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.API_VERSION_IS_AVAILABLE, done));
        }
    }

    /// <summary>
    /// One client shared by every call in the class.
    /// </summary>
    static readonly HttpClient http = new HttpClient();

    /// <summary>A call to the server as another device or player would make it; returns the answer's data.</summary>
    JsonNode Call(string path, Dictionary<string, string> form = null)
    {
        // The path is appended to the base URL, a null form is sent as an empty one, and the call
        // blocks until the answer arrives.
        string text = http.PostAsync(game.Server.BaseUrl + path, new FormUrlEncodedContent(form ?? new Dictionary<string, string>())).Result.Content.ReadAsStringAsync().Result;
        var answer = JsonNode.Parse(text);
        // Answers are JSON with a status_code; only 200 passes, and the data part is returned.
        Assert.Equal(200, (int)answer["status_code"]);
        return answer["data"];
    }

    /// <summary>
    /// Prefix for versioned paths, following the server's current API version: version 1 gives
    /// "v1/".
    /// </summary>
    string V => "v" + game.Server.ApiVersion + "/";

    /// <summary>
    /// Logs the user in as another device would and returns the new session id.
    /// </summary>
    string Login(long user) => (string)Call(V + "users/" + user + "/login")["session_id"];

    /// <summary>
    /// Saves blob as that user's game data, wrapped under game_data inside the bdata field.
    /// </summary>
    void Upload(long user, string session, string blob) =>
        Call(V + "users/" + user + "/game_data?session_id=" + session, new Dictionary<string, string> { ["bdata"] = new JsonObject { ["game_data"] = blob }.ToJsonString() });

    [Fact]
    public void AnHtmlPageFailsACallAndAnEndedSessionLogsInAgain()
    {
        string session = GetSessionIdClass.state.sessionId;
        // An HTML page is served in place of the server's JSON answer.
        game.Server.MaintenancePage = "<html><body>Down for maintenance</body></html>";
        try
        {
            Assert.False(Await(done => Services.SyncUser(done)));
        }
        finally
        {
            game.Server.MaintenancePage = null;
        }
        // The session survives a failed call.
        Assert.Equal(session, GetSessionIdClass.state.sessionId);

        // A body that is not the server's JSON fails the call and tells the player.
        game.Server.MaintenancePage = "Service Unavailable";
        try
        {
            Assert.False(Await(done => Services.SyncUser(done)));
        }
        finally
        {
            game.Server.MaintenancePage = null;
        }
        // This time an error dialog titled "SERVICE ERROR" must be among those closed.
        Assert.Contains("SERVICE ERROR", CloseDialogs());
        Assert.Equal(session, GetSessionIdClass.state.sessionId);

        // Logging in on another device ends this one's session: the next call fails (300) and the game logs in again.
        string elsewhere = Login(game.Player.playerID);
        Assert.False(Await(done => Services.SyncUser(done)));
        // The game logs in again by itself; its new session differs from both the old one and the
        // other device's.
        Assert.True(game.RunUntil(() => Home));
        Assert.NotEqual(session, GetSessionIdClass.state.sessionId);
        Assert.NotEqual(elsewhere, GetSessionIdClass.state.sessionId);
        Assert.True(Await(done => Services.SyncUser(done)));
    }

    [Fact]
    public void ANewerSaveFromAnotherDeviceReplacesTheBaseAtTheNextLogin()
    {
        long me = game.Player.playerID;
        string drone = Resources.Load<ItemStaticProperties>("Definitions/UnitStaticProperties/SpyDrone").itemId.DefinitionID;
        // Drones owned now, or 0 when there are none.
        int drones = game.Player.availableUnits.TryGetValue(drone, out var count) ? (int)count : 0;
        // The newer save starts from the server's copy, with 50 more XP, two retired drones and
        // one more drone.
        var newer = JsonReader.Deserialize<PlayerVO>(game.Server.GameDataOf(me));
        newer.xp = game.Player.xp + 50;
        newer.availableUnits["retired_drone"] = 2;
        newer.availableUnits[drone] = drones + 1;
        // Logging in for the upload ends the game's session, so the next sync fails and the game
        // then loads the newer save.
        Upload(me, Login(me), PlayerSerializationHelper.getJsonBlob(newer));
        // An update that retired an item id ships a table that moves it to its successor, added to those owned, when a base loads.
        var retired = ScriptableObject.CreateInstance<ItemTranslationTable>();
        retired.list.Add(new ItemTranslationTable.ItemTranlationItem { sourceItemType = "retired_drone", targetItemType = drone });
        Model.allStaticDataLoaded.TranslationTables.Add(retired);
        Placeable building = FirstBuilding();
        try
        {
            Assert.False(Await(done => Services.SyncUser(done)));
            // Waits up to 900 for the loaded player to have the newer XP.
            Assert.True(game.RunUntil(() => Idle && game.Player?.xp == (int)newer.xp, 900));
        }
        finally
        {
            // The table is removed whatever the outcome.
            Model.allStaticDataLoaded.TranslationTables.Remove(retired);
        }
        Assert.NotSame(building, FirstBuilding());
        Assert.Equal((int)newer.xp, (int)JsonReader.Deserialize<PlayerVO>(PlayerPrefs.GetString(PlayerSerializationHelper.PLAYER_DATA_KEY)).xp);
        Assert.False(game.Player.availableUnits.ContainsKey("retired_drone"));
        // Translated ids add to those already owned. With 4 drones, the save holds 5 and the two
        // retired ones make 7, which is drones + 3.
        Assert.Equal(drones + 3, (int)game.Player.availableUnits[drone]);
        // Puts back the drone count the player had before the test.
        game.Player.availableUnits[drone] = drones;

        // Coming back an hour later, before any call has logged in again, reloads the base as usual.
        bool tutorialDone = game.Player.hasCompletedTutorial;
        // The tutorial flag is forced on only around the reload and put back right after it.
        game.Player.hasCompletedTutorial = true;
        building = FirstBuilding();
        PauseAndResume(TimeSpan.FromHours(2));
        Assert.True(game.RunUntil(() => Idle && FirstBuilding() != building));
        game.Player.hasCompletedTutorial = tutorialDone;

        // The next call logs in again, and saving goes on from the reloaded base.
        game.Player.xp += 1;
        // Saving must succeed after the reload, and the server must then hold the new XP.
        Assert.True(Await(done => Services.SaveMyData(done)));
        Assert.Equal(game.Player.xp, (int)JsonReader.Deserialize<PlayerVO>(game.Server.GameDataOf(me)).xp);
    }

    [Fact]
    public void SyncBringsAllianceInvitesAttacksAndTheServerTime()
    {
        long me = game.Player.playerID;
        // A second user, made with a fresh uuid.
        long other = (long)Call("new?uuid=" + Guid.NewGuid().ToString("N"))["user"]["id"];
        string session = Login(other);
        // It takes a copy of the player's base as its own.
        Upload(other, session, game.Server.GameDataOf(me));
        long alliance = (long)Call(V + "alliance?session_id=" + session)["alliance"]["id"];
        // The other user invites the player and then records a won attack on them.
        Call(V + "alliance/" + alliance + "/invite?session_id=" + session, new Dictionary<string, string> { ["data"] = new JsonObject { ["target_id"] = me.ToString() }.ToJsonString() });
        Call(V + "users/" + other + "/attack_result?session_id=" + session, new Dictionary<string, string> { ["data"] = new JsonObject { ["target_id"] = me.ToString(), ["win"] = "True" }.ToJsonString() });

        Assert.True(Await(done => Services.SyncUser(done)));
        Assert.True(game.Player.gotNewInvitesThisSync);
        Assert.Contains(game.Player.recentAllianceInvites, invite => (long)invite.allianceId == alliance && (long)invite.userId == other);
        Assert.Contains(game.Player.AttackHistory, attack => (long)attack.attacker == other && attack.win);
        Assert.Contains(Model.model.attacksSinceLastSession, attack => (long)attack.attacker == other);
        // The keys of serverSyncLocalTime are tick counts stored as strings; the newest must lie
        // within a minute of now.
        long serverTime = game.Player.serverSyncLocalTime.Keys.Max(long.Parse);
        Assert.InRange(serverTime, DateTime.UtcNow.AddMinutes(-1).Ticks, DateTime.UtcNow.AddMinutes(1).Ticks);

        // Each sync asks the server again: the mailbox is delivered once.
        game.Player.recentAllianceInvites.Clear();
        Assert.True(Await(done => Services.SyncUser(done)));
        // The second sync brings no invite, since the first one already delivered it.
        Assert.Empty(game.Player.recentAllianceInvites);
    }

    [Fact]
    public void AMessageAndAGiftPutOnTheServerAreShownAndGrantedAtTheNextSync()
    {
        long me = game.Player.playerID, scrap = game.Player.scrap;
        bool tutorialDone = game.Player.hasCompletedTutorial;
        // With the tutorial done and scrap at zero, the crate's scrap can be counted exactly.
        game.Player.hasCompletedTutorial = true;
        game.Player.scrap = 0;
        game.Server.AddSystemMessage(me, new JsonObject { ["title"] = "News", ["text"] = "A crate for you" });
        game.Server.AddGift(me, "scrap_crate");

        // Back after ten minutes: the base is reloaded and synced, the message shows over it and the crate is granted.
        PauseAndResume(TimeSpan.FromMinutes(10));
        UI_SystemMessageDisplay message = null;
        Assert.True(game.RunUntil(() => Idle && (message = (UI_SystemMessageDisplay)UnityEngine.Object.FindObjectOfType(typeof(UI_SystemMessageDisplay))) != null && message.bodyLabel.text == "A crate for you"));
        Assert.Equal("News", message.titleLabel.text);
        // The crate grants 100 scrap.
        Assert.Equal(100, game.Player.scrap);
        UICamera.Click(message.closeButton.gameObject);
        // Closing the message hides its display.
        Assert.True(game.RunUntil(() => !message.gameObject.activeSelf));
        // The tutorial flag and scrap are put back at the end.
        game.Player.hasCompletedTutorial = tutorialDone;
        game.Player.scrap = scrap;
    }

    [Fact]
    public void AStartTimeInTheFutureStopsSavingUntilTheClockIsRight()
    {
        long me = game.Player.playerID;
        string onServer = game.Server.GameDataOf(me);
        var starts = game.Player.offlineStartTimes;
        // Unix seconds for one hour from now.
        double future = (DateTime.UtcNow.AddHours(1) - new DateTime(1970, 1, 1)).TotalSeconds;
        starts.Add(future);
        try
        {
            // A start time ahead of the clock fails the sync and flags the local data for reset.
            Assert.False(Await(done => Services.SyncUser(done)));
            Assert.True(SyncUserCall.shouldResetLocalData);
            game.Player.xp += 1;
            // While the flag is set, saving fails and the server copy stays unchanged.
            Assert.False(Await(done => Services.SaveMyData(done)));
            Assert.Equal(onServer, game.Server.GameDataOf(me));
        }
        finally
        {
            starts.Remove(future);
        }
        // With the clock right again, the sync clears the flag and saving updates the server.
        Assert.True(Await(done => Services.SyncUser(done)));
        Assert.False(SyncUserCall.shouldResetLocalData);
        Assert.True(Await(done => Services.SaveMyData(done)));
        Assert.NotEqual(onServer, game.Server.GameDataOf(me));
    }

    [Fact]
    public void LoadingASaveKeepsTheLastTenChecksumsAndTradesOldWallsForAGift()
    {
        const string wallGift = HardcodedGUIDs.WALL_BUDDY_GUID;
        string saved = PlayerPrefs.GetString(PlayerSerializationHelper.PLAYER_DATA_KEY);
        try
        {
            var vo = JsonReader.Deserialize<PlayerVO>(saved);
            // Ten old checksums, so the list is already at its size of ten.
            vo.mostRecentCRCs = Enumerable.Range(0, 10).Select(i => "old" + i).ToList();
            string wall = GridSpace.Instance.wallProperties[0].itemId.DefinitionID;
            // Two walls given only a type id, with no grid index.
            vo.itemInstances.Add(new SerializedItemInstance { itemTypeIDString = wall });
            vo.itemInstances.Add(new SerializedItemInstance { itemTypeIDString = wall });
            PlayerPrefs.SetString(PlayerSerializationHelper.PLAYER_DATA_KEY, PlayerSerializationHelper.getJsonBlob(vo));

            var loaded = PlayerSerializationHelper.loadFromPrefs();
            // Loading adds a checksum and drops the oldest: old0 goes, old1 comes first and a new
            // one comes last, still ten in all.
            Assert.Equal(10, loaded.mostRecentCRCs.Count);
            Assert.Equal("old1", loaded.mostRecentCRCs[0]);
            Assert.DoesNotContain("old", loaded.mostRecentCRCs[9]);
            // The walls are removed, and a single wall gift is added for both of them.
            Assert.DoesNotContain(loaded.itemInstances, item => item.itemTypeIDString == wall);
            Assert.Equal(1, loaded.inactiveEquipmentIds.Count(id => id == wallGift));
            Assert.Equal(vo.itemInstances.Count - 2, loaded.itemInstances.Count);
        }
        finally
        {
            // The original save is put back whatever the outcome.
            PlayerPrefs.SetString(PlayerSerializationHelper.PLAYER_DATA_KEY, saved);
        }
    }
}
