using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("TestOrder", "Game.Tests")]

/// <summary>
/// The test classes share one live game (GameFixture), one class after another: the first boot is looked at first,
/// then the ones that need the server and the base as they were first set up, before those that build on them.
/// </summary>
public class TestOrder : ITestCollectionOrderer
{
    static readonly string[] Classes = { "BootTests", "CoreTests", "CombatTests", "ReplayTests", "MissionTests", "StoreTests", "HomeTests", "AllianceTests", "BattleTests" };

    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
    {
        return testCollections.OrderBy(c => System.Array.IndexOf(Classes, c.DisplayName.Split(' ').Last()));
    }
}
