/*
 * Launches replays that must fail to load and checks that the game stays at home behind a "Sorry"
 * dialog, which its first button then dismisses. The constructor settles the shared fixture so
 * each test starts from a quiet game.
 */
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
using UnityEngine;
using Xunit;

public class ReplayTests : IClassFixture<GameFixture>
{
    readonly GameFixture game;

    public ReplayTests(GameFixture game)
    {
        this.game = game;
        game.Settle();
    }

    static DialogBox OpenDialog(string title)
    {
        // Matches titles case-insensitively and only among active dialogs, so an inactive leftover
        // instance never counts.
        return Object.FindObjectsOfType(typeof(DialogBox)).Cast<DialogBox>().FirstOrDefault(d => d.gameObject.activeInHierarchy && string.Equals(d.titleLabel.text, title, System.StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public void ReplayThatCannotBeLoadedLeavesThePlayerHomeWithAnApology()
    {
        // A version this game can't read, and a tape the server doesn't have.
        foreach (var (url, version) in new[] { (game.Server.BaseUrl + "replays/0", 1), (game.Server.BaseUrl + "replays/999", 6) })
        {
            Replay.Launch(url, version, false, null);
            DialogBox sorry = null;
            Assert.True(game.RunUntil(() => (sorry = OpenDialog("Sorry")) != null, 300));
            Assert.Same(HomeState.instance, State.currentState);
            UICamera.Click(sorry.button1.gameObject);
            Assert.True(game.RunUntil(() => OpenDialog("Sorry") == null));
        }
    }
}
