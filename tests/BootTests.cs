/*
 * Checks a new player's first boot and that a later launch finds the same account. The fixture's
 * game must be at home, logged in, and saved on the server. Relaunch then boots a second copy of
 * the game assemblies in a collectible AssemblyLoadContext that points at the same data path and
 * server. That copy's types are separate from the host's, so it is driven only by reflection on
 * type and member names, and it is reset and unloaded once it has logged in.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using JsonFx.Json;
using UnityEngine;
using Xunit;

public class BootTests : IClassFixture<GameFixture>
{
    readonly GameFixture game;

    public BootTests(GameFixture game)
    {
        this.game = game;
        game.Settle();
    }

    [Fact]
    public void NewPlayerBootsToTheirBaseLoggedInAndSaved()
    {
        Assert.Same(HomeState.instance, State.currentState);
        Assert.False(string.IsNullOrEmpty(GetSessionIdClass.state.sessionId));
        // The base as the server stored it, not the game's copy in memory.
        var saved = JsonReader.Deserialize<PlayerVO>(game.Server.GameDataOf(game.Player.playerID));
        Assert.Contains(saved.itemInstances, i => i.itemTypeIDString == Model.hardcodedGUIDs.getCommandCenterProperty().itemId.DefinitionID);
        Assert.Contains(saved.itemInstances, i => i.itemTypeIDString == Model.hardcodedGUIDs.getScrapFactoryProperty().itemId.DefinitionID);
        // The first saved item must stand in the live grid at its saved index.
        Assert.NotNull(GridSpace.Instance.GetGridObject(saved.itemInstances[0].gridIndex));
        // The tutorial's first step, collecting the Scrap Factory's scrap, found the new player's factory full.
        var factory = GridSpace.Instance.GridObjects.First(p => p.me.Properties == Model.hardcodedGUIDs.getScrapFactoryProperty()).me;
        // A full factory stores exactly its capacity.
        Assert.Equal(factory.Properties.Generator.scrapCapacity, factory.generator.generationContract.stored);

        // Quitting saves; the next launch, a fresh process, loads the same player and logs in as them.
        Engine.SendApplicationPause(true);
        Engine.SendApplicationPause(false);
        // The user count before relaunch; an unchanged count shows the relaunch made no new
        // account.
        int users = game.Server.UserCount;
        long relaunched = Relaunch(game.DataPath, game.Server.BaseUrl);
        Assert.Equal(game.Player.playerID, relaunched);
        Assert.Equal(users, game.Server.UserCount);
    }

    /// <summary>Boots the host's scene again in a load context of its own, as a new process would, and returns the player id it logged in with.</summary>
    static long Relaunch(string dataPath, string serverUrl)
    {
        // Collectible, so the Unload in finally can release the second copy.
        var context = new AssemblyLoadContext("relaunch", true);
        try
        {
            string dir = AppContext.BaseDirectory;
            var libraries = context.LoadFromAssemblyPath(dir + "Libraries.dll");
            var game = context.LoadFromAssemblyPath(dir + "Game.dll");
            var host = context.LoadFromAssemblyPath(dir + "Host.dll");
            Type engine = libraries.GetType("UnityEngine.Engine"), state = game.GetType("State"), model = game.GetType("Model");
            // The second copy reads the same persistent data path, so it finds the saved player.
            libraries.GetType("UnityEngine.Application").GetProperty("persistentDataPath").SetValue(null, dataPath);
            // The second copy talks to the same test server.
            game.GetType("DevelopmentSettings").GetMethod("DEBUG_SET_KEY_VALUE").Invoke(null, new object[] { "SERVICE_BASE_URL", serverUrl });
            host.GetType("BootstrapScene").GetMethod("Register").Invoke(null, null);
            engine.GetMethod("LoadScene").Invoke(null, new object[] { "bootstrap" });
            object home = game.GetType("HomeState").GetField("instance").GetValue(null);
            FieldInfo session = game.GetType("GetSessionIdClass").GetField("state");
            // Reads the static state and session of the second copy, not the host's.
            Func<bool> loggedIn = () => state.GetField("currentState").GetValue(null) == home
                && !string.IsNullOrEmpty((string)session.FieldType.GetProperty("sessionId").GetValue(session.GetValue(null)));
            // Steps the second copy until it is at home with a session, within a limit of 3000.
            Assert.True((bool)engine.GetMethod("RunUntil").Invoke(null, new object[] { loggedIn, 3000 }));
            object player = model.GetField("currentPlayer").GetValue(model.GetField("model").GetValue(null));
            // Going through ToString and Convert gives a long whatever type the id property has.
            long id = Convert.ToInt64(player.GetType().GetProperty("playerID").GetValue(player).ToString());
            // The second copy's engine is reset before the context is unloaded.
            engine.GetMethod("Reset").Invoke(null, null);
            return id;
        }
        finally
        {
            context.Unload();
        }
    }
}
