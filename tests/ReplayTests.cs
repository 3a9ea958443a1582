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
