/*
 * Exercises combat pieces in isolation: enemy bases loaded through LoadMapState on a fixed terrain
 * seed, units spawned straight into an army, damage dealt by hand, terrain compared by seed, and
 * behaviour tree nodes built on a stub action. Each map test loads a copy of the player's own base
 * with LoadEnemyBase and ends with GoHome, so the next test finds HomeState and the player's own
 * map.
 */
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
using UnityEngine;
using BTree;
using Xunit;

public class CombatTests : IClassFixture<GameFixture>
{
    readonly GameFixture game;

    public CombatTests(GameFixture game)
    {
        this.game = game;
        game.Settle();
    }

    static SerializedItemInstance Item(string id, int col, int row)
    {
        return new SerializedItemInstance { itemTypeIDString = id, gridIndex = new GridIndex(col, row), hasBeenBuilt = true };
    }

    /// <summary>The enemy base loaded as the map of an attack, as LoadMapState builds it, on a terrain of a fixed seed.</summary>
    void LoadEnemyBase(params SerializedItemInstance[] items)
    {
        // Seed 7 gives every run the same terrain, with no extra list of names. The parameters
        // must be set before the state change that reads them.
        LoadMapState.LoadMapStateParameters.SetAttackParameters(new List<SerializedItemInstance>(items), new TileTerrain.GenerationParameters { randomSeed = 7 }, new List<string>());
        // The state is set even if the game is already there, so the map reloads.
        State.setState(LoadMapState.instance, null, true);
        Assert.True(game.RunUntil(() => State.currentState == LoadMapState.instance));
    }

    static ItemInstance Spawn(string id, ArmyName army, Vector3 position)
    {
        ItemInstance item = ItemInstanceManager.Instance.CreateInstanceFromStaticProperties(Model.dictionaryOfStaticProperties[id], null, army);
        // The position is set after creation, overriding where the manager put the unit.
        item.transform.position = position;
        return item;
    }

    void GoHome()
    {
        // Switches the load parameters back to the player's own base before going home.
        LoadMapState.LoadMapStateParameters.SetGoHomeParameters();
        State.setState(HomeState.instance, null, true);
        Assert.True(game.RunUntil(() => State.currentState == HomeState.instance));
    }

    [Fact]
    public void InvadersSentAtABuildingWalkToItAndDestroyIt()
    {
        LoadEnemyBase(PlayersBase());
        ItemInstance factory = Combat.Defenders.Items.First(d => d.Properties == Model.hardcodedGUIDs.getScrapFactoryProperty());
        // The start is 15 units west and 15 units south of the factory's centre.
        Vector3 start = factory.GetCenterPosition() + new Vector3(-15f, 0f, -15f);
        // Three troopers one unit apart in x: offsets 0, 1 and 2.
        for (int i = 0; i < 3; i++) Spawn("trooper_1", ArmyName.Invaders, start + new Vector3(i, 0f, 0f));
        foreach (ItemInstance u in Combat.Invaders.Items) u.SetTarget(factory, true);
        Assert.True(game.RunUntil(() => factory.IsDead, 900));
        Assert.DoesNotContain(factory, Combat.Defenders.Items);
        // Exactly one kill of the factory's type is credited across all three troopers.
        Assert.Equal(1, Combat.Invaders.Items.Sum(u => u.attacker.howManyOfTypesKilled.GetValueOrDefault(factory.Properties.itemId.DefinitionID)));
        GoHome();
    }

    static string TerrainFor(int seed)
    {
        TileTerrain terrain = TileTerrain.Instance;
        // Loads the terrain for real, which replaces the current one; the caller restores it
        // afterwards.
        terrain.LoadTerrain(new TileTerrain.GenerationParameters { randomSeed = seed });
        var roads = new System.Text.StringBuilder();
        // Samples a 60 by 60 patch, 3600 cells, one character each, at cell centres (+0.5). Joined
        // with corners, edges and road ends, any difference in generation shows up in the string.
        for (int x = -30; x < 30; x++)
            for (int z = -30; z < 30; z++)
                roads.Append(terrain.IsRoadAt(new Vector3(x + 0.5f, 0f, z + 0.5f)) ? '#' : '.');
        return string.Join("", terrain.m_corners) + "|" + string.Join(",", terrain.m_edges) + "|" + string.Join(" ", terrain.RoadEnds.Select(r => r.position)) + "|" + roads;
    }

    [Fact]
    public void TerrainIsTheSameForTheSameSeedAndItsRoadsAreNeverOwned()
    {
        // The player's own terrain settings, restored in finally whatever happens.
        TileTerrain.GenerationParameters home = game.Player.terrainParameters;
        try
        {
            string first = TerrainFor(1234);
            string other = TerrainFor(4321);
            Assert.Equal(first, TerrainFor(1234));
            Assert.NotEqual(first, other);

            GridSpace grid = GridSpace.Instance;
            int roads = 0, land = 0;
            for (int col = 0; col < grid.NumCols; col++)
                for (int row = 0; row < grid.NumRows; row++)
                    if (grid.IsDefaultGridIndex(col, row))
                    {
                        bool road = TileTerrain.Instance.IsRoadAt(grid.GetGridPos(col, row, false));
                        Assert.Equal(!road, grid.IsOwnedGridIndex(col, row));
                        if (road) roads++; else land++;
                    }
            // Both kinds must occur, or the ownership check above would prove nothing.
            Assert.True(roads > 0 && land > 0);
        }
        finally
        {
            TileTerrain.Instance.LoadTerrain(home, true);
        }
    }

    SerializedItemInstance[] PlayersBase(params SerializedItemInstance[] extra)
    {
        // The serialize and deserialize round trip copies the items, so adding extras never
        // touches the player's own list.
        return JsonReader.Deserialize<SerializedItemInstance[]>(JsonWriter.Serialize(game.Player.itemInstances)).Concat(extra).ToArray();
    }

    [Fact]
    public void TurretShootsTheInvaderInRangeAndLeavesTheOthers()
    {
        // The grid cell at (-15, 0, -15) holds the added turret.
        GridIndex spot = GridSpace.Instance.GetGridIndex(new Vector3(-15f, 0f, -15f));
        LoadEnemyBase(PlayersBase(Item("gun_turret_1", spot.col, spot.row)));
        ItemInstance turret = Combat.Defenders.Items.Single(d => d.Properties.itemId.DefinitionID == "gun_turret_1");
        Vector3 at = turret.GetCenterPosition();
        var far = new List<ItemInstance>();
        // Four troopers 20 to 23 units east of the turret.
        for (int i = 0; i < 4; i++) far.Add(Spawn("trooper_1", ArmyName.Invaders, at + new Vector3(20f + i, 0f, 0f)));
        // One trooper 6 units north, which the test expects inside the turret's range.
        ItemInstance near = Spawn("trooper_1", ArmyName.Invaders, at + new Vector3(0f, 0f, 6f));

        Assert.True(game.RunUntil(() => near.IsDead, 600));
        // Extra steps after the kill give the turret time to fire at others if it would.
        game.RunUntil(() => false, 90);
        // Untouched troopers keep their full health of 100.
        Assert.All(far, u => Assert.Equal(100, u.mortal.CurrentHealth));
        Assert.Null(turret.CurrentTarget);
        GoHome();
    }

    [Fact]
    public void DamageIsCutByTheTargetsResistanceToTheWeaponButNeverBelowOne()
    {
        GridIndex spot = GridSpace.Instance.GetGridIndex(new Vector3(-15f, 0f, -15f));
        LoadEnemyBase(PlayersBase(Item("gun_turret_1", spot.col, spot.row)));
        Mortal turret = Combat.Defenders.Items.Single(d => d.Properties.itemId.DefinitionID == "gun_turret_1").mortal;
        Attacker rifle = Spawn("trooper_1", ArmyName.Invaders, new Vector3(-40f, 0f, 40f)).attacker;
        int health = turret.CurrentHealth;

        // 50 damage from the rifle costs the turret 25 health.
        turret.TakeDamage(50, turret.me.GetHitboxCenter(), rifle);
        Assert.Equal(health - 25, turret.CurrentHealth);
        // 1 damage from the same weapon still costs 1, never 0.
        turret.TakeDamage(1, turret.me.GetHitboxCenter(), rifle);
        Assert.Equal(health - 26, turret.CurrentHealth);
        // Without an attacker the full 50 is taken: 76 in all.
        turret.TakeDamage(50, turret.me.GetHitboxCenter());
        Assert.Equal(health - 76, turret.CurrentHealth);
        GoHome();
    }

/// <summary>An action that reports the status its update argument names.</summary>
    public class FixedStatus : IAction
    {
        public bool CanStart(GameObject caller) { return true; }
        public bool Start(GameObject caller, ActionNodeArguments args) { return true; }
        /// <summary>
        /// The status comes from intArg, which Act sets for each node.
        /// </summary>
        public Status Update(GameObject caller, float deltaTime, ActionNodeArguments args) { return (Status)args.intArg; }
        public bool Stop(GameObject caller, ActionNodeArguments args) { return true; }
    }

    static Node Act(Status status)
    {
        // The assembly-qualified name lets InitAction find FixedStatus by name.
        var node = new Node(NodeType.Action) { actionClassName = typeof(FixedStatus).AssemblyQualifiedName };
        node.updateArgs.intArg = (int)status;
        // Init must resolve the class, or the node would not run.
        Assert.True(node.InitAction(null));
        return node;
    }

    static Node Parent(NodeType type, params Node[] children)
    {
        var node = new Node(type);
        node.Children.AddRange(children);
        return node;
    }

    [Fact]
    public void BehaviourTreeNodesCombineTheirChildrensStatus()
    {
        Node remap = Parent(NodeType.Decorator, Act(Status.Failure));
        remap.decoratorType = DecoratorType.AlterStatus;
        remap.statusMap = new[] { Status.Running, Status.Failure, Status.Success, Status.Error };
        // The map sends the child's Failure to Success.
        Assert.Equal(Status.Success, remap.Update(null, 0f));

        // A selector succeeds if any child succeeds, and fails only when all children fail.
        Assert.Equal(Status.Success, Parent(NodeType.Selector, Act(Status.Failure), Act(Status.Success)).Update(null, 0f));
        Assert.Equal(Status.Failure, Parent(NodeType.Selector, Act(Status.Failure), Act(Status.Failure)).Update(null, 0f));

        Node sequence = Parent(NodeType.Sequence, Act(Status.Success), Act(Status.Success));
        // With both children succeeding, the first Update gives Running and the second gives
        // Success.
        Assert.Equal(Status.Running, sequence.Update(null, 0f));
        Assert.Equal(Status.Success, sequence.Update(null, 0f));
        // A failing first child fails the sequence at once.
        Assert.Equal(Status.Failure, Parent(NodeType.Sequence, Act(Status.Failure), Act(Status.Success)).Update(null, 0f));

        Node parallel = Parent(NodeType.Parallel, Act(Status.Running), Act(Status.Failure));
        parallel.m_failurePolicy = Node.Policy.Any;
        parallel.m_successPolicy = Node.Policy.All;
        // With failure policy Any, one failing child fails the parallel node while the other is
        // still running.
        Assert.Equal(Status.Failure, parallel.Update(null, 0f));

        var tree = new BTree.Tree();
        tree.Root.Children.Add(Act(Status.Error));
        // A root child that reports Error makes the tree's Update return false.
        Assert.False(tree.Update(null, 0f));
        // An action class name that does not exist makes InitAction return false.
        Assert.False(new Node(NodeType.Action) { actionClassName = "Action_NoSuchThing" }.InitAction(null));
    }
}
