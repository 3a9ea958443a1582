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
[Collection("Game")]
public class CoreTests
{
    readonly GameFixture game;

    public CoreTests(GameFixture game)
    {
        this.game = game;
        Assert.True(game.RunUntil(() => Home), "the game is not idle at home");
    }

    static readonly FieldInfo lastTimeInGame = typeof(GameFlowBehaviour).GetField("lastTimeIWasInTheGame", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>Pauses the app, moves the moment it was left by <paramref name="away"/> into the past, and resumes it.</summary>
    static void PauseAndResume(TimeSpan away)
    {
        Engine.SendApplicationPause(true);
        lastTimeInGame.SetValue(GameFlowBehaviour.instance, DateTime.UtcNow - away);
        Engine.SendApplicationPause(false);
    }

    bool Home => State.currentState == HomeState.instance && Services.hasSessionID() && !DependencyChains.dependenciesBeingFetched.Any();

    bool Await(Action<Action<bool>> call)
    {
        bool? result = null;
        call(ok => result = ok);
        Assert.True(game.RunUntil(() => result != null), "no answer");
        return result.Value;
    }

    static Placeable FirstBuilding() => (Placeable)UnityEngine.Object.FindObjectOfType(typeof(Placeable));

    [Fact]
    public void PausingSavesAndComingBackAfterAnHourLogsInAgainAndReloadsTheBase()
    {
        var player = game.Player;
        bool tutorialDone = player.hasCompletedTutorial;
        player.hasCompletedTutorial = true;
        try
        {
            string session = GetSessionIdClass.state.sessionId;
            player.xp += 3;
            Placeable building = FirstBuilding();

            PauseAndResume(TimeSpan.FromHours(2));

            Assert.Equal(player.xp, (int)JsonReader.Deserialize<PlayerVO>(PlayerPrefs.GetString("PLAYER_KEY")).xp);
            Assert.False(Services.hasSessionID());
            Assert.True(game.RunUntil(() => Home && FirstBuilding() != building));
            Assert.NotEqual(session, GetSessionIdClass.state.sessionId);

            // Away a minute: the same base, the same session.
            building = FirstBuilding();
            session = GetSessionIdClass.state.sessionId;
            PauseAndResume(TimeSpan.FromMinutes(1));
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
            PauseAndResume(TimeSpan.FromMinutes(-1));
            Assert.False(PlayerPrefs.HasKey("PLAYER_KEY"));
            Assert.Null(model.currentPlayer);
            Assert.True((bool)quit.GetValue(null));
        }
        finally
        {
            quit.SetValue(null, false);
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
            store.activeTags = new List<string> { "!a", "a", "b", "c", "!c" };
            store.taggedKeyValuePairs = new List<TagKeyValue>
            {
                new TagKeyValue { Tag = "b", Key = "k", Value = "from b" }, new TagKeyValue { Tag = "a", Key = "k", Value = "from a" },
                new TagKeyValue { Tag = "c", Key = "only c", Value = "true" }, new TagKeyValue { Tag = "b", Key = "flag", Value = "True" },
            };
            var reader = new ConfigDataStoreReader();
            reader.Init();
            Assert.Equal(new[] { "a", "b" }, reader.getAllActiveAndPrivateTags());
            Assert.Equal("from a", reader.getConfigValue("k"));
            Assert.Equal("", reader.getConfigValue("only c"));
            Assert.True(reader.getConfigBooleanValue("flag"));
        }
        finally
        {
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
            game.Server.ApiVersion = 2;
            Assert.False(Await(done => Services.SyncUser(done)));
            Assert.True(Await(done => Services.SyncUser(done)));
            Assert.Equal("2", ApiVersionClass.serverAPIVersion);

            game.Server.ApiVersion = 3;
            game.Server.MinAppVersion = "2";
            Application.openedURLs.Clear();
            Assert.False(Await(done => Services.SyncUser(done)));
            Assert.False(Await(done => Services.SyncUser(done)));
            Assert.Equal("New Kickin' Version Available", EtceteraAndroid.shown.Last()[1]);
            EtceteraAndroidManager.alertButtonClicked("Ok");
            Assert.Single(Application.openedURLs);
        }
        finally
        {
            game.Server.MinAppVersion = null;
            Await(done => Services.SyncUser(done));
        }
    }

    [Fact]
    public void BalanceDataFromTheServerPatchesTheDefinitions()
    {
        var level = Model.levelCurve.levels[1];
        int xp = level.xpRequired;
        try
        {
            game.Server.ConfigBundle = "[Level]\nLevel,XP\n" + level.levelNumber + "," + (xp + 111) + "\n";
            DependencyChains.ResetDependency(RegularDependencyName.API_VERSION_IS_AVAILABLE);
            var loader = new GameObject("LOADER_TEST").AddComponent<StaticDataLoader>();
            StaticDataLoader.DataNeededToFinishLoading data = null;
            loader.onStaticDataReady += loaded => data = loaded;
            loader.setup();
            Assert.True(game.RunUntil(() => data != null, 400));
            UnityEngine.Object.Destroy(loader.gameObject);
            Assert.Equal(xp + 111, data.levelCurve.levels.First(l => l.levelNumber == level.levelNumber).xpRequired);
        }
        finally
        {
            level.xpRequired = xp;
            game.Server.ConfigBundle = null;
            DependencyChains.ResetDependency(RegularDependencyName.API_VERSION_IS_AVAILABLE);
            Assert.True(Await(done => ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.API_VERSION_IS_AVAILABLE, done)));
        }
    }
}
