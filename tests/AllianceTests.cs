/*
 * Runs alliance features end to end: the fixture drives the game frame by frame, while a second
 * player is made and acts over HTTP against the fixture's own server. The constructor settles the
 * game and gets a good sync. Each test makes its own other player, moves through the alliance menu
 * by clicking its buttons, and checks both the game's state and the server's answers. The fixture
 * is shared, so tests leave any alliance they joined and close the menu, and Dispose clicks away
 * any dialog still open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>Alliances between the game's player and a second player who uses the server directly.</summary>
public class AllianceTests : IClassFixture<GameFixture>, IDisposable
{
    readonly GameFixture game;
    static readonly HttpClient http = new HttpClient();

    public AllianceTests(GameFixture game)
    {
        this.game = game;
        game.Settle();
        // A sync first: a session ended elsewhere fails one call, then the game logs in again.
        bool synced = false;
        // At most two attempts: the first may fail once because the session ended, and the game
        // logs in again before the second. Run asserts that the callback answered, so result.Value
        // is set.
        for (int attempt = 0; attempt < 2 && !synced; attempt++)
        {
            bool? result = null;
            Services.SyncUser(ok => result = ok);
            // Waiting for HomeState as well makes sure a re-login has landed back at home before
            // the next attempt or test.
            Assert.True(Run(() => result != null && State.currentState == HomeState.instance));
            synced = result.Value;
        }
        Assert.True(synced);
    }

    public void Dispose()
    {
        DialogBox dialog;
        // Dismisses active dialogs one at a time by their first button, at most 20 times, so a
        // dialog that keeps coming back cannot hold up the run.
        for (int i = 0; i < 20 && (dialog = ((DialogBox[])UnityEngine.Object.FindObjectsOfType(typeof(DialogBox))).FirstOrDefault(d => d.gameObject.activeInHierarchy)) != null; i++)
        {
            UICamera.Click(dialog.button1.gameObject);
            // The frames let the click's effects play out and the dialog close before the next
            // search.
            Engine.RunFrames(2);
        }
    }

    /// <summary>
    /// Posts to the server's versioned API, so a path like "users/5/login" goes to BaseUrl + "v" +
    /// ApiVersion + "/users/5/login". The request blocks until the reply arrives. JSON data, if
    /// given, goes in the form field "data". The reply must carry status_code 200 in its body, and
    /// only its "data" node is returned.
    /// </summary>
    JsonNode Call(string path, JsonObject data = null)
    {
        var form = new Dictionary<string, string>();
        if (data != null)
        {
            form["data"] = data.ToJsonString();
        }
        string text = http.PostAsync(game.Server.BaseUrl + "v" + game.Server.ApiVersion + "/" + path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        var answer = JsonNode.Parse(text);
        Assert.Equal(200, (int)answer["status_code"]);
        return answer["data"];
    }

    /// <summary>A second player, logged in with a saved base; returns their id and session.</summary>
    (long id, string session) OtherPlayer()
    {
        // A random uuid makes a new account on every call, so each test gets a player of its own.
        long id = (long)Call("new?uuid=" + Guid.NewGuid().ToString("N"))["user"]["id"];
        string session = (string)Call("users/" + id + "/login")["session_id"];
        string path = game.Server.BaseUrl + "v" + game.Server.ApiVersion + "/users/" + id + "/game_data?session_id=" + session;
        // Uploads a copy of the game player's saved base, so the other player has one too.
        var bdata = new JsonObject { ["game_data"] = game.Server.GameDataOf(game.Player.playerID) }.ToJsonString();
        http.PostAsync(path, new FormUrlEncodedContent(new Dictionary<string, string> { ["bdata"] = bdata })).Result.EnsureSuccessStatusCode();
        return (id, session);
    }

    /// <summary>
    /// Waits through the fixture's frames until the condition holds and no dependency fetch is
    /// still running, so the checks that follow do not read half-loaded state.
    /// </summary>
    bool Run(Func<bool> condition) => game.RunUntil(() => condition() && !DependencyChains.dependenciesBeingFetched.Any());

    /// <summary>
    /// The menu must hold exactly one page of that type, whether active or not; Single throws
    /// otherwise.
    /// </summary>
    static T Page<T>(AllianceMenuController menu) where T : MenuPage => menu.GetComponentsInChildren<T>(true).Single();

    /// <summary>Leaves the alliance joined and closes the menu, for the tests after.</summary>
    void LeaveAndClose(AllianceMenuController menu)
    {
        bool left = false;
        Services.LeaveAlliance(ok => left = ok);
        // Waits for the server to confirm the leave before the menu closes.
        Assert.True(Run(() => left));
        menu.Close();
        game.RunUntil(() => !menu.gameObject.activeInHierarchy, 30);
    }

    [Fact]
    public void PlayersFoundAnAllianceJoinItAndLeaveIt()
    {
        var (other, session) = OtherPlayer();
        var menu = GUIControllers.GetController<AllianceMenuController>();
        GUIControllers.GetController<HomeController>().OnSelectAlliance();

        // Not in an alliance: the menu lists possible allies; picking one offers to found an alliance with them.
        var allyList = Page<AllianceMenu_AllyListPage>(menu);
        UI_PlayerListItem item = null;
        // Waits until the list shows an item for this test's other player, and keeps that item for
        // the click.
        Assert.True(Run(() => (item = allyList.GetComponentsInChildren<UI_PlayerListItem>(true).FirstOrDefault(i => i.playerInfo != null && (long)i.playerInfo.userId == other)) != null));
        UICamera.Click(item.gameObject);
        var create = Page<AllianceMenu_CreatePage>(menu);
        Assert.Same(create, menu.activeMenuPage);
        UICamera.Click(create.createButton.gameObject);

        var home = Page<AllianceMenu_HomePage>(menu);
        Assert.True(Run(() => menu.activeMenuPage == home));
        long alliance = game.Player.allianceId;
        // A positive alliance id shows that founding the alliance worked.
        Assert.True(alliance > 0);
        // The founding's loading screen has stopped, so its timer does not end a later load that takes longer.
        ApocGUI.StartLoading("Inviting...", new LoadingTimeout(10f, "Timed out sending invitation."));
        // The condition is never true, so this runs the full 180 frames. The message must still
        // read "Inviting...", showing that no earlier timeout replaced it.
        game.RunUntil(() => false, 180);
        Assert.Equal("Inviting...", LoadingScreenController.ms_instance.messageLabel.text);
        ApocGUI.StopLoading();

        // The invite reaches the other player, who joins; the alliance page then lists both members.
        var mailbox = Call("users/" + other + "/sync?session_id=" + session)["mailbox"].AsArray();
        // Syncing as the other player shows the invite in their mailbox, with a subject.
        Assert.Contains(mailbox, m => (string)m["type"] == "invite" && (string)m["subject"] != null);
        Call("alliance/" + alliance + "/join?session_id=" + session);
        UICamera.Click(home.leaveAllianceButton.gameObject);
        // Choosing "no" on the leave page keeps the player in the alliance; the wait below then
        // expects two active member items.
        UICamera.Click(Page<AllianceMenu_LeavePage>(menu).noButton.gameObject);
        Assert.True(Run(() => home.playerList.GetComponentsInChildren<UI_PlayerListItem>(true).Count(i => i.gameObject.activeSelf) == 2));
        // The page's body shows the server's alliance name in lower case.
        Assert.Equal(((string)Call("alliance/" + alliance + "?session_id=" + session)["alliance"]["name"]).ToLower(), home.bodyText.text);

        // Leaving takes the player back to the ally list, out of the alliance on both sides.
        UICamera.Click(home.leaveAllianceButton.gameObject);
        UICamera.Click(Page<AllianceMenu_LeavePage>(menu).yesButton.gameObject);
        Assert.True(Run(() => menu.activeMenuPage == allyList));
        Assert.False(game.Player.IsInAlliance());
        var members = Call("alliance/" + alliance + "?session_id=" + session)["alliance"]["memberData"].AsArray();
        // On the server, the alliance now has only the other player as a member.
        Assert.Equal(new[] { other }, members.Select(m => (long)m["userId"]));
        menu.Close();
        game.RunUntil(() => !menu.gameObject.activeInHierarchy, 30);
    }

    [Fact]
    public void TheAllyListOpensAnotherAlliancesPageAndThePlayerJoinsIt()
    {
        var (other, session) = OtherPlayer();
        // Reads the id of the other player's alliance, as the server reports it for their session.
        long alliance = (long)Call("alliance?session_id=" + session)["alliance"]["id"];
        var menu = GUIControllers.GetController<AllianceMenuController>();
        GUIControllers.GetController<HomeController>().OnSelectAlliance();
        var allyList = Page<AllianceMenu_AllyListPage>(menu);
        UI_PlayerListItem item = null;
        Assert.True(Run(() => (item = allyList.GetComponentsInChildren<UI_PlayerListItem>(true).FirstOrDefault(i => i.playerInfo != null && (long)i.playerInfo.userId == other)) != null));
        // The list item carries the other player's alliance, which is why clicking it opens that
        // alliance's page and not the create page.
        Assert.Equal(alliance, (long)item.playerInfo.allianceId);
        UICamera.Click(item.gameObject);
        var view = Page<AllianceMenu_ViewOtherAlliancePage>(menu);
        // allianceInfo being set means the page has its data, so the join button has an alliance
        // to join.
        Assert.True(Run(() => menu.activeMenuPage == view && view.allianceInfo != null));
        UICamera.Click(view.joinButton.gameObject);
        Assert.True(Run(() => menu.activeMenuPage == Page<AllianceMenu_HomePage>(menu)));
        Assert.Equal(alliance, game.Player.allianceId);

        LeaveAndClose(menu);
        // Shown again, the list says it is being fetched.
        GUIControllers.GetController<HomeController>().OnSelectAlliance();
        // Checked at once, before any frames run, while the fetch started by reopening the menu is
        // still going.
        Assert.True(allyList.statusLabel.gameObject.activeInHierarchy);
        Assert.Equal("Getting ally list...", allyList.statusLabel.text);
        menu.Close();
        game.RunUntil(() => !menu.gameObject.activeInHierarchy, 30);
    }

    [Fact]
    public void TheChatButtonOpensTheAlliancesChatPage()
    {
        var (other, session) = OtherPlayer();
        long alliance = (long)Call("alliance?session_id=" + session)["alliance"]["id"];
        bool joined = false;
        Services.JoinAlliance(ok => joined = ok, alliance);
        Assert.True(Run(() => joined));
        // Points the chat page at the fixture server, so the URL the web view gets can be fetched
        // below.
        DevelopmentSettings.DEBUG_SET_KEY_VALUE("FORUM_BASE_URL", game.Server.BaseUrl + "chat");
        var menu = GUIControllers.GetController<AllianceMenuController>();
        GUIControllers.GetController<HomeController>().OnSelectAlliance();
        var home = Page<AllianceMenu_HomePage>(menu);
        Assert.True(Run(() => menu.activeMenuPage == home));

        // The chat page is probed first; the web view is asked to open it once it answers.
        EtceteraAndroid.shown.Clear();
        UICamera.Click(home.forumButton.gameObject);
        // Waits for the web view request and for the buttons to unlock, which shows the probe of
        // the chat page has finished.
        Assert.True(Run(() => EtceteraAndroid.shown.Any(s => s[0] == "webview") && !UIBasicButton.LockButtons));
        // The list was cleared before the click, so the web view request must be its only entry;
        // its second element is the URL.
        string page = http.GetStringAsync(EtceteraAndroid.shown.Single()[1]).Result;
        Assert.Contains("Player " + other, page);
        Assert.Contains("Player " + game.Player.playerID, page);

        LeaveAndClose(menu);
    }

    [Fact]
    public void AnInviteArrivesBySyncAndThePlayerJoinsAndPicksASpecialty()
    {
        var (other, session) = OtherPlayer();
        long alliance = (long)Call("alliance?session_id=" + session)["alliance"]["id"];
        // The other player invites the game's player directly on the server; the target id is sent
        // as a string.
        Call("alliance/" + alliance + "/invite?session_id=" + session, new JsonObject { ["target_id"] = game.Player.playerID.ToString() });
        bool synced = false;
        Services.SyncUser(ok => synced = ok);
        Assert.True(Run(() => synced));
        // Only the sync brings the invite into the game's list of recent invites.
        Assert.Contains(game.Player.recentAllianceInvites, invite => (long)invite.allianceId == alliance);

        // Ally list, then the invites, then the inviting alliance's page, then join.
        var menu = GUIControllers.GetController<AllianceMenuController>();
        GUIControllers.GetController<HomeController>().OnSelectAlliance();
        var allyList = Page<AllianceMenu_AllyListPage>(menu);
        Assert.True(Run(() => menu.activeMenuPage == allyList));
        UICamera.Click(allyList.inviteButton.gameObject);
        var invites = Page<AllianceMenu_InvitePage>(menu);
        UI_PlayerListItem item = null;
        // Picks the invite by its alliance id, since the invite page lists alliances and not
        // players.
        Assert.True(Run(() => (item = invites.playerList.GetComponentsInChildren<UI_PlayerListItem>(true).FirstOrDefault(i => i.playerInfo != null && (long)i.playerInfo.allianceId == alliance)) != null));
        UICamera.Click(item.gameObject);
        var view = Page<AllianceMenu_ViewOtherAlliancePage>(menu);
        Assert.True(Run(() => menu.activeMenuPage == view && view.allianceInfo != null));
        UICamera.Click(view.joinButton.gameObject);
        var home = Page<AllianceMenu_HomePage>(menu);
        Assert.True(Run(() => menu.activeMenuPage == home));
        Assert.Equal(alliance, game.Player.allianceId);
        // Joining removes that alliance from the recent invites.
        Assert.DoesNotContain(game.Player.recentAllianceInvites, invite => (long)invite.allianceId == alliance);

        // A defense specialty is what the other members see.
        UICamera.Click(home.changeSpecialtyButton.gameObject);
        UICamera.Click(Page<AllianceMenu_ChangeSpecialtyPage>(menu).defenseButton.gameObject);
        Assert.True(Run(() => menu.activeMenuPage == home));
        var members = Call("alliance/" + alliance + "?session_id=" + session)["alliance"]["memberData"].AsArray();
        var me = members.Single(m => (long)m["userId"] == game.Player.playerID);
        string defense = Model.hardcodedGUIDs.getAllianceSpecDefense().itemId;
        Assert.Equal(defense, game.Player.allianceSpecialty);
        // The server stores the member's chosen specialty under "spec", with the same item id the
        // game keeps.
        Assert.Equal(defense, (string)me["spec"]);

        // The next sync turns the members' active specialties into the alliance's bonus.
        synced = false;
        Services.SyncUser(ok => synced = ok);
        Assert.True(Run(() => synced));
        Assert.True(game.Player.allianceSpecialtyEnabled);
        // Exactly one bonus results from the single defense specialty, and it covers the same
        // items as the defense equipment.
        var bonus = Assert.Single(game.Player.AllianceSpecCalculated);
        Assert.Equal(Model.hardcodedGUIDs.getAllianceSpecDefense().Equipment.applicableItems, bonus.applicableItems);

        LeaveAndClose(menu);
    }
}
