/*
 * Drives the running game through its own menus and state machine to check attacks end to end,
 * using a second player made on the test server as the opponent. Each test logs in, grants troops
 * and reaches staging, either by clicking UI buttons or by calling RequestAttack directly. Deploy
 * then sends three of each unit, and game.RunUntil advances frames until a condition holds,
 * tapping targets through State.currentState.handleClick along the way. Win finishes a battle and
 * returns home, and Post talks to the server as the opponent to read what it stored. The fixture's
 * player is shared by all tests, so tests put back state they change, such as alliance membership
 * or the tutorial key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class BattleTests : IClassFixture<GameFixture>
{
    /// <summary>
    /// Definition id of the infantry unit, looked up in Model.dictionaryOfStaticProperties wherever
    /// a test needs that unit.
    /// </summary>
    const string InfantryId = "3c1f2a9e8b7d4c6a9e0f1b2c3d4e5f60";
    readonly GameFixture game;

    /// <summary>
    /// xUnit builds a new instance for each test while sharing one GameFixture, so Settle runs
    /// before every test.
    /// </summary>
    public BattleTests(GameFixture game)
    {
        this.game = game;
        game.Settle();
    }

    [Fact]
    public void PlayerFindsAMatchBeatsItAndTheResultIsStoredForTheDefender()
    {
        // The opponent is made first; its session is kept so the test can later sync as the
        // defender.
        var (target, session) = NewOpponent();
        LogIn();
        var infantry = Model.dictionaryOfStaticProperties[InfantryId];
        // Deploy picks exactly three of each unit and then checks none are left, so three are
        // granted here.
        game.Player.AddAvailableUnits(infantry, 3);

        Click(GUIControllers.GetController<HomeController>().attackButton);
        Click(GUIControllers.GetController<SelectAttackController>().findAMatchButton);
        // The list fills over several frames; WaitForListItem polls until the opponent's entry
        // appears.
        var item = WaitForListItem(GUIControllers.GetController<MatchmakingMenuController>().playerList, target);
        Click(item);
        Assert.True(game.RunUntil(() => State.currentState == StagingState.instance), "staging was not reached");
        Assert.Equal(target, AttackState.instance.userWeAreAttacking.playerID);
        // The mission is read before the battle so its event count can be compared after Win.
        var mission = MissionSystem.GetActiveMission(MissionType.Long);
        Assert.StartsWith("MISSION_LONG_DIRTBAG_", mission.missionID);
        int battles = mission.objective.currentEventCount;
        Win(infantry);
        // A battle won against another player does not count for the camp mission.
        Assert.Equal(battles, mission.objective.currentEventCount);

        // The defender sees the attack, its result and its replay at their next sync.
        JsonArray attacks = null;
        // Polls the defender's sync for up to 60 until an attack shows; the lambda stores each
        // reply in attacks, so the checks below read the last one.
        Assert.True(game.RunUntil(() => (attacks = Post($"v1/users/{target}/sync?session_id={session}", null)["attacks"].AsArray()).Count > 0, 60));
        Assert.Equal(game.Player.playerID, (long)attacks[0]["attacker"]);
        Assert.True((bool)attacks[0]["win"]);
        // The metadata is a JSON string, and it must hold a "d" array with at least one object.
        Assert.Contains("\"d\":[{", (string)attacks[0]["metadata"]);
        Assert.NotNull(attacks[0]["replayDataUrl"]);
    }

    [Fact]
    public void CampaignOpponentFromTheMissionsIsLoadedForAnAttack()
    {
        LogIn();
        Click(GUIControllers.GetController<HomeController>().attackButton);
        Click(GUIControllers.GetController<SelectAttackController>().fightTheDirtbagsButton);
        // Campaign entries are found by the user id they show, here 301.
        var npc = WaitForListItem(GUIControllers.GetController<CampaignController>().playerList, 301);
        Assert.True(npc.playerInfo.npcUnlocked);
        Click(npc);
        Assert.True(game.RunUntil(() => State.currentState == StagingState.instance), "staging was not reached");
        Assert.Equal(Player.Type.NPC, AttackState.instance.userWeAreAttacking.playerType);
        // The loaded defenders must include a command center, which shows the camp's base was
        // loaded.
        Assert.Contains(Combat.Defenders.Items, i => Model.hardcodedGUIDs.IsCommandCenter(i.Properties));
        // The cancel action is called directly instead of through a click, and must lead from
        // staging back home.
        GUIControllers.GetController<StagingController2>().closeSelectSoldiersAction();
        Assert.True(game.RunUntil(() => State.currentState == HomeState.instance));
        Assert.Empty(OpenDialogs());
    }

    [Fact]
    public void HalfTheFirstCampDestroyedIsKeptAndUnlocksTheSecond()
    {
        LogIn();
        var infantry = Model.dictionaryOfStaticProperties[InfantryId];
        game.Player.AddAvailableUnits(infantry, 3);
        Click(GUIControllers.GetController<HomeController>().attackButton);
        Click(GUIControllers.GetController<SelectAttackController>().fightTheDirtbagsButton);
        var campaign = GUIControllers.GetController<CampaignController>();
        // The lock on 302 follows the progress on 301. At 30 percent the left side is true, so 302
        // must be locked; at 50 or more it must be unlocked. Reading the state before the battle
        // keeps the check valid whatever earlier runs left.
        Assert.Equal(game.Player.getPercentCompleteOfNPC(301) < 50, !WaitForListItem(campaign.playerList, 302).playerInfo.npcUnlocked);
        Click(WaitForListItem(campaign.playerList, 301));
        Assert.True(game.RunUntil(() => State.currentState == StagingState.instance), "staging was not reached");
        // Read before the battle; Win's result must then show on this same mission object.
        var mission = MissionSystem.GetActiveMission(MissionType.Long);
        Win(infantry);
        // The won battle against the camp counts for "Wipe out the Dirtbag Camp".
        Assert.Equal("MISSION_LONG_DIRTBAG_CAMP", mission.missionID);
        Assert.Equal(1, mission.objective.currentEventCount);

        // Both ends are inclusive: after the win, 301 must be at least half destroyed.
        Assert.InRange(game.Player.getPercentCompleteOfNPC(301), 50, 100);
        // The progress must reach the saved player data, keyed by the camp id.
        Assert.Contains("\"301\":", PlayerPrefs.GetString(PlayerSerializationHelper.PLAYER_DATA_KEY));
        Click(GUIControllers.GetController<HomeController>().attackButton);
        Click(GUIControllers.GetController<SelectAttackController>().fightTheDirtbagsButton);
        Assert.True(WaitForListItem(campaign.playerList, 302).playerInfo.npcUnlocked);
        // Closes the campaign list, which this test leaves open.
        campaign.Close();
    }

    [Fact]
    public void AfterEachSpyIsCalledBackTheSpyButtonOffersThemAgainAndTroopsArePicked()
    {
        LogIn();
        var infantry = Model.dictionaryOfStaticProperties[InfantryId];
        game.Player.AddAvailableUnits(infantry, 1);
        // Goes straight to the attack request for a fresh opponent, skipping the home and
        // matchmaking menus.
        GUIControllers.GetController<MatchmakingMenuController>().RequestAttack(NewOpponent().Item1, true);
        Assert.True(game.RunUntil(() => State.currentState == StagingState.instance), "staging was not reached");
        var staging = GUIControllers.GetController<StagingController2>();
        // Cash before the spies, compared with the cash after the loop.
        long cash = game.Player.cashMoney;
        // Each spy, bought for blood money, scouts the base; calling it back ends the spying. The menus slide a moment.
        foreach (var spy in staging.spyButtons)
        {
            Click(staging.spyButton);
            Assert.True(staging.spyOptions.isUnfolded);
            // A condition that is never met makes RunUntil spend its whole limit, here 15, while
            // the menu slides.
            game.RunUntil(() => false, 15);
            Click(spy.button.GetComponent<UIBasicButton>());
            // Picking a spy opens exactly one dialog; its first button confirms the purchase.
            Click(Assert.Single(OpenDialogs()).button1);
            // Deploying sends the spy, which must then be among the invaders.
            Click(staging.deployAcceptButton);
            Assert.True(StagingState.instance.isSpying);
            Assert.Contains(Combat.Invaders.Items, i => i.Properties.itemId.type == ItemType.Spy);
            // The back button calls the spy back, so spying ends and no spy is left among the
            // invaders.
            Click(staging.backButton);
            Assert.False(StagingState.instance.isSpying);
            Assert.DoesNotContain(Combat.Invaders.Items, i => i.Properties.itemId.type == ItemType.Spy);
            game.RunUntil(() => false, 15);
        }
        // Together the spies must have taken 1 + 5 + 10 = 16 of the player's cash.
        Assert.Equal(cash - 1 - 5 - 10, game.Player.cashMoney);
        // During the tutorial a spy goes out as soon as it is picked; calling it back still returns to troop selection.
        game.Player.RemoveMissionKey("MISSION_TUTORIAL");
        Click(staging.spyButton);
        game.RunUntil(() => false, 15);
        Click(staging.spyButtons[0].button.GetComponent<UIBasicButton>());
        // No deploy click follows here: the confirmation alone must start spying.
        Click(Assert.Single(OpenDialogs()).button1);
        Assert.True(StagingState.instance.isSpying);
        Click(staging.backButton);
        // The key goes back to COMPLETE before the next assertion, so a failure below still leaves
        // the shared player out of the tutorial.
        game.Player.SetMissionValue("MISSION_TUTORIAL", "COMPLETE");
        Assert.False(StagingState.instance.isSpying);
        game.RunUntil(() => false, 15);
        // Back from spying, troop selection must work again: one click picks one infantry.
        Click(staging.selectSoldiersController.buttonsToDisplay.First(b => b.propsToDisplay == infantry));
        Assert.Equal(1, UnitDeployManager.instance.NumUnitsOfType(infantry));
        Click(staging.backButton);
        Assert.True(game.RunUntil(() => State.currentState == HomeState.instance));
        // Takes back the single infantry this test granted.
        game.Player.AddAvailableUnits(infantry, -1);
    }

    [Fact]
    public void AttackOnAnAllyIsRefused()
    {
        LogIn();
        var (target, session) = NewOpponent();
        // Stays null until the callback answers, then holds true or false.
        bool? created = null;
        Services.CreateAlliance(ok => created = ok, 20f);
        // Both parts are checked: RunUntil shows that an answer came, and created shows that it
        // was a success.
        Assert.True(game.RunUntil(() => created != null) && created == true);
        // The opponent joins the player's new alliance through its own session.
        Post($"v1/alliance/{game.Player.allianceId}/join?session_id={session}", null);
        try
        {
            Assert.Equal("They're in your alliance. No friendly fire!", AttackRefusal(target));
        }
        finally
        {
            bool? left = null;
            // Runs even when the assertion fails, so the shared player does not stay in the
            // alliance.
            Services.LeaveAlliance(ok => left = ok);
            game.RunUntil(() => left != null);
        }
    }

    [Fact]
    public void ResultsTheServerMissedAreSentBeforeTheNextAttack()
    {
        LogIn();
        var (missed, session) = NewOpponent();
        var (next, _) = NewOpponent();
        // A result the server never got: a won attack on the first opponent, held as pending on
        // the player.
        game.Player.pendingAttackResultsData = new AttackResultsCall.AttackResultData { target_id = missed, win = true };

        // Attacking the second opponent must first send the pending result.
        GUIControllers.GetController<MatchmakingMenuController>().RequestAttack(next, true);
        Assert.True(game.RunUntil(() => State.currentState == StagingState.instance), "staging was not reached");
        // Once the result has been sent, the pending data is cleared.
        Assert.Null(game.Player.pendingAttackResultsData);
        Click(GUIControllers.GetController<StagingController2>().backButton);
        Assert.True(game.RunUntil(() => State.currentState == HomeState.instance));
        // The missed opponent's sync must list exactly that one attack.
        Assert.Single(Post($"v1/users/{missed}/sync?session_id={session}", null)["attacks"].AsArray());
    }

    [Fact]
    public void TroopsTappedOntoTheCommandCenterAgainBreakThroughTheWallAndTheBattleEnds()
    {
        LogIn();
        var infantry = Model.dictionaryOfStaticProperties[InfantryId];
        var trooper = Model.dictionaryOfStaticProperties["trooper_1"];
        // Two attacks in a row, each on a player's walled base with a Gun Turret west of its command center (the first
        // item placed): infantry, then troopers alone, so that each meets a wall itself.
        foreach (var unit in new[] { infantry, trooper })
        {
            // Three of the unit for Deploy, which spends them all in each pass.
            game.Player.AddAvailableUnits(unit, 3);
            // The turret is placed at column − 5 and row + 2 from the first item's grid index, and
            // is marked as built.
            var (target, _) = NewOpponent(vo => vo.itemInstances.Add(new SerializedItemInstance { itemTypeIDString = "gun_turret_1", gridIndex = new GridIndex(vo.itemInstances[0].gridIndex.col - 5, vo.itemInstances[0].gridIndex.row + 2), hasBeenBuilt = true }));
            GUIControllers.GetController<MatchmakingMenuController>().RequestAttack(target, true);
            Assert.True(game.RunUntil(() => State.currentState == StagingState.instance), "staging was not reached");
            // The troops land west of the base, where the wall has no gap on the way in.
            State.currentState.handleClick(Vector2.zero, new Vector3(-50f, 0f, 3f));
            Deploy(unit);
            // The private tape is read before the fight, so afterwards it holds this attack's
            // events.
            var tape = Field<ReplayTape_v6>(ReplayRecorder.instance, "currentTape");
            var troops = Combat.Invaders.Items.ToList();
            // Definition id of the first wall among the defenders, used to count the walls each
            // troop destroyed.
            var wall = Combat.Defenders.Items.First(d => Util.HasTag(d.Properties.itemTags, ItemTags.Wall)).Properties.itemId.DefinitionID;
            var cc = Combat.Defenders.Items.First(i => Model.hardcodedGUIDs.IsCommandCenter(i.Properties));
            // The player taps the command center, again every 300 frames while the troops walk, and as soon as one hits
            // a wall. The battle ends with the base or the troops (downed by the turret) gone, or the player claims the
            // victory once the command center is down.
            State.currentState.handleClick(Vector2.zero, cc.transform.position);
            // Precedence groups this as: a dialog, or the command center dead, or (tap check) &&
            // tap && false. The tap runs on every 300th frame, or when a troop attacks something
            // other than the command center. The trailing false keeps that branch from ending the
            // wait, so only a dialog or the fall of the command center ends it within 3000.
            Assert.True(game.RunUntil(() => OpenDialogs().Any() || cc.IsDead || (Time.frameCount % 300 == 0 || troops.Any(t => t.attacker.IsAttacking && t.CurrentTarget != cc)) && State.currentState.handleClick(Vector2.zero, cc.transform.position) && false, 3000), "the troops stalled");
            // At least one troop must have destroyed a wall of that type.
            Assert.Contains(troops, t => t.attacker.howManyOfTypesKilled.GetValueOrDefault(wall) > 0);
            // The replay keeps the end of each attack: the wall's, then the next one's.
            Assert.Contains(tape.replayTapeItems.Values, i => i.replayEvents.Count(e => e.replayEventCallback is Attacker_EndAttack_Callback) > 1);
            // If the battle did not end by itself with a dialog, the victory is claimed. Either
            // way, exactly one dialog is then closed with its first button.
            if (!OpenDialogs().Any())
                Click(GUIControllers.GetController<AttackController>().victoryButton);
            Click(OpenDialogs().Single().button1);
            Assert.True(game.RunUntil(() => State.currentState == HomeState.instance));
        }
    }

    [Fact]
    public void TroopsTappedOntoTheGroundGoToTheLastSpotTappedWhetherHittingAWallOrWalking()
    {
        LogIn();
        var infantry = Model.dictionaryOfStaticProperties[InfantryId];
        var trooper = Model.dictionaryOfStaticProperties["trooper_1"];
        game.Player.AddAvailableUnits(infantry, 3);
        game.Player.AddAvailableUnits(trooper, 3);
        var (target, _) = NewOpponent();
        GUIControllers.GetController<MatchmakingMenuController>().RequestAttack(target, true);
        Assert.True(game.RunUntil(() => State.currentState == StagingState.instance), "staging was not reached");
        // The same landing spot as the other wall test, west of the base.
        State.currentState.handleClick(Vector2.zero, new Vector3(-50f, 0f, 3f));
        // Three infantry and three troopers go out together.
        Deploy(infantry, trooper);
        var troops = Combat.Invaders.Items.ToList();
        // A troop is at a spot when its position, flattened to the ground, lies within 3.5 of it.
        // For example, a troop at (-78, 1, 5) is about 2.8 from (-80, 0, 3) and counts.
        Func<ItemInstance, Vector3, bool> at = (t, spot) => Vector3.Distance(new Vector3(t.transform.position.x, 0f, t.transform.position.z), spot) < 3.5f;
        // allAt needs every deployed troop there, not just one.
        Func<Vector3, bool> allAt = spot => troops.All(t => at(t, spot));
        // Sent at the command center, the troops meet the wall; as soon as one hits it, the player taps the ground.
        var cc = Combat.Defenders.Items.First(i => Model.hardcodedGUIDs.IsCommandCenter(i.Properties));
        State.currentState.handleClick(Vector2.zero, cc.transform.position);
        // The first troop found attacking is taken as the wall being hit.
        Assert.True(game.RunUntil(() => troops.Any(t => t.attacker.IsAttacking), 3000), "no wall was hit");
        var spot = new Vector3(-80f, 0f, 3f);
        State.currentState.handleClick(Vector2.zero, spot);
        // Every troop, including any still hitting the wall, must reach the tapped spot.
        Assert.True(game.RunUntil(() => allAt(spot), 1500), "a unit hitting the wall stayed");
        // Two taps on the ground, the second while the troops walk to the first: they turn at once, none gets there.
        var first = new Vector3(-80f, 0f, -30f);
        State.currentState.handleClick(Vector2.zero, first);
        // 60 of the limit pass, so the troops are already walking to the first spot.
        game.RunUntil(() => false, 60);
        spot = new Vector3(-60f, 0f, -45f);
        State.currentState.handleClick(Vector2.zero, spot);
        // The wait ends early if any troop reaches the first spot. The trailing allAt(spot) then
        // fails the test, since the two spots lie 25 apart.
        Assert.True(game.RunUntil(() => allAt(spot) || troops.Any(t => at(t, first)), 1500) && allAt(spot), "a unit did not follow the second tap");
        // Not retreating after all brings back no tutorial finder.
        Click(GUIControllers.GetController<AttackController>().retreatButton);
        // The second button cancels the retreat, and the finder must stay hidden.
        Click(OpenDialogs().Single().button2);
        Assert.False(EffectsUIController.Instance.finder.activeSelf);
        Click(GUIControllers.GetController<AttackController>().retreatButton);
        // The first button confirms the retreat; a result dialog follows, and its first button
        // returns home.
        Click(OpenDialogs().Single().button1);
        Assert.True(game.RunUntil(() => OpenDialogs().Any()));
        Click(OpenDialogs().Single().button1);
        Assert.True(game.RunUntil(() => State.currentState == HomeState.instance));
    }

    /// <summary>From staging, sends three infantry, taps the command center until it falls, claims the victory and goes home.</summary>
    void Win(ItemStaticProperties infantry)
    {
        Deploy(infantry);
        // Found once; its IsDead ends the wait below.
        var cc = Combat.Defenders.Items.First(i => Model.hardcodedGUIDs.IsCommandCenter(i.Properties));
        // The player taps the command center, again now and then as troops lose their way.
        Assert.True(game.RunUntil(() => cc.IsDead || Time.frameCount % 300 == 0 && State.currentState.handleClick(Vector2.zero, cc.transform.position) && false, 3000), "the troops did not destroy the command center");
        Click(GUIControllers.GetController<AttackController>().victoryButton);
        var result = Assert.Single(OpenDialogs());
        // The title check ignores case.
        Assert.Equal("Victory!", result.titleLabel.text, ignoreCase: true);
        Click(result.button1);
        Assert.True(game.RunUntil(() => State.currentState == HomeState.instance));
    }

    /// <summary>From staging, picks three of each unit and sends them: Attack, Next, Deploy.</summary>
    void Deploy(params ItemStaticProperties[] units)
    {
        var staging = GUIControllers.GetController<StagingController2>();
        foreach (var unit in units)
        {
            // The unit's button in troop selection; First throws if the unit is not offered.
            var soldier = staging.selectSoldiersController.buttonsToDisplay.First(b => b.propsToDisplay == unit);
            for (int i = 0; i < 3; i++)
                Click(soldier);
            // Three clicks must give three of the unit, which holds only if none were picked
            // before.
            Assert.Equal(3, UnitDeployManager.instance.NumUnitsOfType(unit));
        }
        Click(staging.attackButton);
        // The private screen state shows that Attack moved staging on to equipment selection.
        Assert.Equal(StagingController2.ScreenState.SelectEquipment, Field<StagingController2.ScreenState>(staging, "currentScreenState"));
        // The equipment screen's Next button is private and is reached through its private
        // controller.
        Click(Field<UIBasicButton>(Field<EquipController>(staging, "equipController"), "nextButton"));
        Click(staging.deployAcceptButton);
        Assert.Same(AttackState.instance, State.currentState);
        // Every granted unit must be spent, so the caller must grant exactly three of each unit.
        Assert.All(units, unit => Assert.Equal(0, game.Player.GetAvailableUnitCount(unit)));
    }

    /// <summary>Asks to attack the player, returns the error shown, and closes it.</summary>
    string AttackRefusal(long target)
    {
        GUIControllers.GetController<MatchmakingMenuController>().RequestAttack(target, true);
        DialogBox error = null;
        // The first active dialog is taken as the error and kept for its text.
        Assert.True(game.RunUntil(() => (error = OpenDialogs().FirstOrDefault()) != null), "no error shown");
        Click(error.button1);
        // A refusal keeps the game at home and leaves no dialog open.
        Assert.Same(HomeState.instance, State.currentState);
        Assert.Empty(OpenDialogs());
        return error.textLabel.text;
    }

    /// <summary>A second player, made as the game makes one: a new id, a login, and the default base (with what build adds) saved.</summary>
    (long, string) NewOpponent(Action<PlayerVO> build = null)
    {
        // "N" gives 32 hex digits without hyphens; a new value on each call makes a new user.
        string uuid = Guid.NewGuid().ToString("N");
        // The server returns the new user's id under user.id.
        long id = (long)Post("v1/new?uuid=" + uuid, null)["user"]["id"];
        string session = (string)Post($"v1/users/{id}/login?uuid={uuid}", null)["session_id"];
        // The base is the game's own default player, so the opponent has a new player's base.
        PlayerVO vo = DefaultPlayerHelper.getDefaultPlayer();
        vo.userID = id;
        // build may change the base, for example by adding items, before it is saved.
        build?.Invoke(vo);
        // The save goes in the bdata form field, as a JSON object whose game_data holds the
        // serialized player.
        Post($"v1/users/{id}/game_data?session_id={session}", new JsonObject { ["game_data"] = PlayerSerializationHelper.getJsonBlob(vo) }.ToJsonString());
        return (id, session);
    }

    /// <summary>
    /// Posts a form to the test server and returns the data part of its answer. A null bdata sends
    /// an empty form, the call blocks on Result, and any status_code other than 200 fails the test.
    /// </summary>
    JsonNode Post(string url, string bdata)
    {
        // A new client for each call, disposed when Post returns.
        using var http = new HttpClient { BaseAddress = new Uri(game.Server.BaseUrl) };
        var form = new FormUrlEncodedContent(bdata == null ? new Dictionary<string, string>() : new Dictionary<string, string> { ["bdata"] = bdata });
        var reply = JsonNode.Parse(http.PostAsync(url, form).Result.Content.ReadAsStringAsync().Result);
        Assert.Equal(200, (int)reply["status_code"]);
        return reply["data"];
    }

    /// <summary>
    /// Polls each frame until an item for userId exists, searching inactive children too and
    /// skipping items whose playerInfo is not yet set.
    /// </summary>
    UI_PlayerListItem WaitForListItem(UI_PlayerList list, long userId)
    {
        UI_PlayerListItem found = null;
        Assert.True(game.RunUntil(() => (found = list.GetComponentsInChildren<UI_PlayerListItem>(true).FirstOrDefault(i => i.playerInfo != null && i.playerInfo.userId == userId)) != null), "the player was not listed");
        return found;
    }

    /// <summary>Logs in afresh: another launch of this player may have taken the session over.</summary>
    void LogIn()
    {
        bool? loggedIn = null;
        // Resetting the dependency makes the session token be fetched again.
        DependencyChains.ResetDependency(RegularDependencyName.SESSION_ID_TOKEN);
        Services.GetSessionIdToken(ok => loggedIn = ok, 20f);
        Assert.True(game.RunUntil(() => loggedIn != null) && loggedIn == true, "no session");
    }

    /// <summary>
    /// Dialogs that exist but are inactive do not count as open.
    /// </summary>
    static IEnumerable<DialogBox> OpenDialogs() => UnityEngine.Object.FindObjectsOfType(typeof(DialogBox)).Cast<DialogBox>().Where(d => d.gameObject.activeInHierarchy);

    /// <summary>
    /// Reads a private instance field by name; a wrong name makes GetField return null, and the
    /// read then throws.
    /// </summary>
    static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

    static void Click(Component button)
    {
        // The click is followed by one engine step, so its effects are in place before the next
        // check.
        UICamera.Click(button.gameObject);
        Engine.Step();
    }
}
