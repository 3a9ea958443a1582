using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class ReplayTests
{
    readonly GameFixture game;

    public ReplayTests(GameFixture game)
    {
        this.game = game;
        game.Settle();
    }

    static ItemInstance Factory()
    {
        return Combat.Defenders.Items.First(d => d.Properties == Model.hardcodedGUIDs.getScrapFactoryProperty());
    }

    static List<Vector3> InvaderPositions()
    {
        return Combat.Invaders.Items.OrderBy(u => u.itemReplayID).Select(u => u.transform.position).ToList();
    }

    static DialogBox OpenDialog(string title)
    {
        return Object.FindObjectsOfType(typeof(DialogBox)).Cast<DialogBox>().FirstOrDefault(d => d.gameObject.activeInHierarchy && string.Equals(d.titleLabel.text, title, System.StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Troopers sent at the scrap factory of a copy of the player's base, taped as AttackState tapes a battle;
    /// gives the tape's JSON and where the troopers stood at the end.
    /// </summary>
    string RecordBattle(out List<Vector3> ends)
    {
        LoadMapState.LoadMapStateParameters.SetAttackParameters(JsonReader.Deserialize<List<SerializedItemInstance>>(JsonWriter.Serialize(game.Player.itemInstances)), game.Player.terrainParameters, new List<string>());
        State.setState(LoadMapState.instance, null, true);
        Assert.True(game.RunUntil(() => State.currentState == LoadMapState.instance));
        ReplayRecorder recorder = ReplayRecorder.instance;
        recorder.LoadNewTape();
        recorder.SetAttackingPlayer(game.Player.playerID);
        recorder.SetDefenderEquipment(new List<string>());
        recorder.SetInvaderEquipment(new List<string>());
        recorder.SetDefenders(Combat.Defenders.Items, LoadMapState.LoadMapStateParameters.terrainParameters);
        recorder.StartRecording(true);
        ItemInstance factory = Factory();
        for (int i = 0; i < 3; i++)
        {
            ItemInstance trooper = ItemInstanceManager.Instance.CreateInstanceFromStaticProperties(Model.dictionaryOfStaticProperties["trooper_1"], null, ArmyName.Invaders);
            trooper.transform.position = factory.GetCenterPosition() + new Vector3(i - 15f, 0f, -15f);
            recorder.AddInvader(trooper.getSerializedVersion(), trooper.transform.position, trooper.transform.rotation);
            trooper.SetTarget(factory, true);
        }
        Assert.True(game.RunUntil(() => factory.IsDead, 900));
        Engine.RunFrames(30);
        ends = InvaderPositions();
        recorder.StopRecording();
        recorder.EndTape();
        Replay.SerializeCurrentTape();
        Assert.True(game.RunUntil(() => !Replay.TapeIsSerializing(), 300));
        string tape = Replay.GetLastSerializedReplayTape();
        Replay.ClearLastSerializedReplayTape();
        return tape;
    }

    [Fact]
    public void AttackedBaseShowsTheDamageAndItsReplayPlaysTheBattleBackTheSame()
    {
        List<Vector3> ends;
        string tape = RecordBattle(out ends);
        var results = new AttackResultsCall.AttackResultData { target_id = game.Player.playerID, win = true };
        results.metadata.buildingsDestroyed.Add(new AttackResultsCall.AttackResultsMetadataVO.AttackResultsGridIndex(
            game.Player.itemInstances.First(i => i.itemTypeIDString == Model.hardcodedGUIDs.getScrapFactoryProperty().itemId.DefinitionID).gridIndex));
        bool sent = false;
        Services.SendAttackResults(ok => sent = ok, results, tape);
        Assert.True(game.RunUntil(() => sent));

        // Back home, the sync brings the attack made on this base.
        LoadMapState.LoadMapStateParameters.SetGoHomeParameters();
        State.setState(HomeState.instance, null, true);
        Assert.True(game.RunUntil(() => State.currentState == HomeState.instance && Model.model.attacksSinceLastSession.Count == 1));
        ItemInstance homeFactory = Factory();

        State.setState(BaseAttackedState.instance);
        DialogBox ask = null;
        Assert.True(game.RunUntil(() => (ask = OpenDialog("Replay")) != null, 900));
        Assert.True(homeFactory.NeedsRepair);
        UICamera.Click(ask.button1.gameObject);
        Assert.True(game.RunUntil(() => State.currentState == ReplayState.instance, 300));
        ItemInstance factory = Factory();
        Assert.True(factory.replayMode && !factory.IsDead);
        DialogBox done = null;
        Assert.True(game.RunUntil(() => (done = OpenDialog("Done?")) != null, 1800));
        Assert.True(factory.IsDead);
        List<Vector3> replayed = InvaderPositions();
        Assert.Equal(ends.Count, replayed.Count);
        for (int i = 0; i < ends.Count; i++)
        {
            Assert.True(Vector3.Distance(ends[i], replayed[i]) < 0.5f, ends[i] + " replayed at " + replayed[i]);
        }

        UICamera.Click(done.button1.gameObject);
        Assert.True(game.RunUntil(() => State.currentState == HomeState.instance && OpenDialog("Done?") == null));
        Factory().NeedsRepair = false;
        Model.model.save();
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
