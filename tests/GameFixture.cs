using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

/// <summary>
/// The game booted once for the tests that drive it, as the host starts it: the "bootstrap" scene from the host's
/// own scene-building code, against the game server stand-in on a free port, with its own data folder.
/// </summary>
public class GameFixture : IDisposable
{
    static GameServer server;
    static string dataPath;

    public GameServer Server => server;
    public string DataPath => dataPath;

    /// <summary>Boots the game on first use; each test class after that finds it as the last one left it.</summary>
    public GameFixture()
    {
        if (server != null)
        {
            return;
        }
        server = StartServer();
        dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = dataPath;
        DevelopmentSettings.DEBUG_SET_KEY_VALUE("SERVICE_BASE_URL", server.BaseUrl);
        BootstrapScene.Register();
        Engine.LoadScene(BootstrapScene.Name);
        Assert.True(Engine.RunUntil(() => State.currentState == HomeState.instance && IsSaved, 3000), "the game did not reach the home base");
        // A new player starts in the tutorial; the tests play past it, opted out in the settings as a player can.
        Assert.False(MissionSystem.isTutorialComplete);
        var settings = GUIControllers.GetController<SettingsMenuController>();
        GUIControllers.GetController<HomeController>().OnSelectSettings();
        UICamera.Click(settings.tutorialSkipButton.gameObject);
        UICamera.Click(settings.closeButton.gameObject);
        Settle();
    }

    /// <summary>
    /// Brings the shared game back to rest at the home base, as a player would: the open dialogs closed, the day's
    /// login bonus claimed, no server call in flight. Each test class starts from here.
    /// </summary>
    public void Settle()
    {
        if (State.currentState != HomeState.instance)
        {
            State.setState(HomeState.instance);
        }
        Engine.RunUntil(() => State.currentState == HomeState.instance && DependencyChains.dependenciesBeingFetched.Count == 0, 900);
        var bonus = GUIControllers.GetController<DailyLoginBonusController>();
        if (bonus.gameObject.activeSelf)
        {
            UICamera.Click(bonus.claimButton.gameObject);
        }
        DialogBox dialog;
        for (int closed = 0; closed < 20 && (dialog = ((DialogBox[])UnityEngine.Object.FindObjectsOfType(typeof(DialogBox))).FirstOrDefault(d => d.gameObject.activeInHierarchy)) != null; closed++)
        {
            dialog.Close();
        }
        Assert.True(Engine.RunUntil(() => State.currentState == HomeState.instance && DependencyChains.dependenciesBeingFetched.Count == 0, 900), "the game did not come back to rest at home");
    }

    public static GameServer StartServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var server = new GameServer(port);
        server.Start();
        return server;
    }

    public Player Player => Model.model.currentPlayer;

    public bool IsSaved => Model.model != null && Player.playerID > 0 && Server.GameDataOf(Player.playerID) != null;

    public bool RunUntil(Func<bool> condition, int maxFrames = 600) => Engine.RunUntil(condition, maxFrames);

    public void Dispose()
    {
    }
}
