using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Game")]
public class CombatTests
{
    readonly GameFixture game;
    readonly ITestOutputHelper output;

    public CombatTests(GameFixture game, ITestOutputHelper output)
    {
        this.game = game;
        this.output = output;
    }

    static SerializedItemInstance Item(string id, int col, int row)
    {
        return new SerializedItemInstance { itemTypeIDString = id, gridIndex = new GridIndex(col, row), hasBeenBuilt = true };
    }

    /// <summary>The enemy base loaded as the map of an attack, as LoadMapState builds it.</summary>
    void LoadEnemyBase(params SerializedItemInstance[] items)
    {
        LoadMapState.LoadMapStateParameters.SetAttackParameters(new List<SerializedItemInstance>(items), game.Player.terrainParameters, new List<string>());
        State.setState(LoadMapState.instance, null, true);
        Assert.True(game.RunUntil(() => State.currentState == LoadMapState.instance));
    }

    static ItemInstance Spawn(string id, ArmyName army, Vector3 position)
    {
        ItemInstance item = ItemInstanceManager.Instance.CreateInstanceFromStaticProperties(Model.dictionaryOfStaticProperties[id], null, army);
        item.transform.position = position;
        return item;
    }

    void GoHome()
    {
        LoadMapState.LoadMapStateParameters.SetGoHomeParameters();
        State.setState(HomeState.instance, null, true);
        Assert.True(game.RunUntil(() => State.currentState == HomeState.instance));
    }

    [Fact]
    public void InvadersSentAtABuildingWalkToItAndDestroyIt()
    {
        LoadEnemyBase(JsonReader.Deserialize<SerializedItemInstance[]>(JsonWriter.Serialize(game.Player.itemInstances)));
        output.WriteLine(string.Join(", ", Combat.Defenders.Items.Select(d => d.name + d.transform.position)));
        ItemInstance factory = Combat.Defenders.Items.First(d => d.Properties == Model.hardcodedGUIDs.getScrapFactoryProperty());
        Vector3 start = factory.GetCenterPosition() + new Vector3(-15f, 0f, -15f);
        for (int i = 0; i < 3; i++) Spawn("trooper_1", ArmyName.Invaders, start + new Vector3(i, 0f, 0f));
        foreach (ItemInstance u in Combat.Invaders.Items) u.SetTarget(factory, true);
        for (int i = 0; i < 40 && !factory.IsDead; i++)
        {
            game.RunUntil(() => factory.IsDead, 30);
            output.WriteLine(string.Join(" | ", Combat.Invaders.Items.Select(u => u.transform.position + " t=" + (u.CurrentTarget ? u.CurrentTarget.name : "-"))) + " hp " + factory.mortal.CurrentHealth);
        }
        Assert.True(factory.IsDead);
        GoHome();
    }
}
