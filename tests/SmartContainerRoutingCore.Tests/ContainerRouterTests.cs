/*
 * Tests ContainerRouter.SelectRoute against one fixed registry: Locked, Ore (Copper), Wood (Oak)
 * and the strict group Strict (Flint). Every chest sits on the x axis and the item sits at the
 * origin, so each chest's distance is its x. The cases cover matching a group, priority chests,
 * eviction from strict chests, locked chests, the range limit, ties, and partial stacks.
 */
namespace SmartContainerRouting.Core.Tests;

public class ContainerRouterTests
{
    private static readonly GroupRegistry Groups = Registry.Of(
        Registry.Locked,
        ("g1", "Ore", false, new[] { "Copper" }),
        ("g2", "Wood", false, new[] { "Oak" }),
        ("g3", "Strict", true, new[] { "Flint" }));

    /// <summary>
    /// Builds a candidate chest with its free slot count and an optional stack of 3 of one item
    /// type. The chests give group names in mixed case ("ORE", "ore"), so every match here must
    /// ignore case.
    /// </summary>
    private static ContainerRoutingCandidate Chest(
        string id, float x, string? group, bool priority = false, int free = 1, string? partialType = null) =>
        new(id, new Position(x, 0, 0), free, new ContainerSettings(null, group, priority: priority),
            partialType is null ? null : new Dictionary<string, int> { [partialType] = 3 });

    /// <summary>
    /// Places the item at the origin with a range of 10 and returns the chosen chest's id, or null
    /// when nothing is chosen.
    /// </summary>
    private static string? Route(ContainerSettings source, string type, params ContainerRoutingCandidate[] chests) =>
        ContainerRouter.SelectRoute(source, new PlacedItem(type, new Position(0, 0, 0)), chests, Groups, 10)?.Id;

    [Fact]
    public void ItemGoesToItsGroupsChestOverCloserOthers()
    {
        // Copper belongs to Ore, so the "ore" chest at 5 beats two chests at 1: one of another
        // group and one with no group.
        Assert.Equal("ore", Route(ContainerSettings.Default, "Copper",
            Chest("wood", 1, "Wood"), Chest("free", 1, null), Chest("ore", 5, "ORE")));
    }

    [Fact]
    public void PriorityChestWinsWhileItHasRoom()
    {
        // A priority chest of the right group wins over a nearer plain one, but only while it has
        // a free slot: with free set to 0 the nearer chest wins again.
        Assert.Equal("prio", Route(ContainerSettings.Default, "Copper",
            Chest("near", 1, "ore"), Chest("prio", 8, "ore", priority: true)));
        Assert.Equal("near", Route(ContainerSettings.Default, "Copper",
            Chest("near", 1, "ore"), Chest("prio", 8, "ore", priority: true, free: 0)));
    }

    [Fact]
    public void StrictSourceEvictsToUngroupedBeforeKnownNonStrictGroups()
    {
        // The source is strict and Gem is in no group, so the Gem gets evicted. The "never" chests
        // are never chosen: the source's own group, a group the registry lacks, and Locked. Among
        // the rest, the ungrouped chest at 9 beats the Wood chest at 2. With no ungrouped chest
        // left, the Wood chest takes the Gem, and with only the never chests there is no route.
        var strict = new ContainerSettings(null, "strict");
        var never = new[] { Chest("self", 1, "strict"), Chest("ghost", 1, "ghost"), Chest("lock", 1, "locked") };
        var nonStrict = Chest("wood", 2, "wood");
        var ungrouped = Chest("free", 9, null);

        Assert.Equal("free", Route(strict, "Gem", never.Append(nonStrict).Append(ungrouped).ToArray()));
        Assert.Equal("wood", Route(strict, "Gem", never.Append(nonStrict).ToArray()));
        Assert.Null(Route(strict, "Gem", never));
        // A Wood source is not strict, so a Gem that does not belong there stays put even though
        // chests are free.
        Assert.Null(Route(new ContainerSettings(null, "wood"), "Gem", nonStrict, ungrouped));
    }

    [Fact]
    public void LockedNeverGivesNorTakes()
    {
        var locked = new ContainerSettings(null, "Locked");

        // A Locked chest gives nothing away. A strict source cannot evict into a locked chest, and
        // a locked chest refuses even returned items.
        Assert.Null(Route(locked, "Copper", Chest("ore", 1, "ore")));
        Assert.Null(Route(new ContainerSettings(null, "strict"), "Gem", Chest("lock", 1, "locked")));
        Assert.False(ContainerRouter.CanAccept(locked, Groups, "Gem", isReturn: true));
    }

    /// <summary>
    /// The range limit includes its edge: a chest at exactly 10 is taken, while one at 10.5 is
    /// skipped.
    /// </summary>
    [Theory]
    [InlineData(10f, "edge")]
    [InlineData(10.5f, null)]
    public void CandidatesBeyondRangeAreSkipped(float x, string? expected)
    {
        Assert.Equal(expected, Route(ContainerSettings.Default, "Copper", Chest("edge", x, "ore")));
    }

    [Fact]
    public void EqualDistanceGoesToSmallerOrdinalIdWhateverTheOrder()
    {
        // Both chests are 3 away. "a" wins by ordinal id comparison in either input order, so the
        // result does not depend on the list's order.
        Assert.Equal("a", Route(ContainerSettings.Default, "Copper", Chest("b", 3, "ore"), Chest("a", -3, "ore")));
        Assert.Equal("a", Route(ContainerSettings.Default, "Copper", Chest("a", -3, "ore"), Chest("b", 3, "ore")));
    }

    [Fact]
    public void PartialStackOfTheSameTypeCountsAsRoom()
    {
        // Neither chest has a free slot. A partial Copper stack still counts as room for Copper,
        // but a partial Tin stack does not.
        Assert.Equal("partial", Route(ContainerSettings.Default, "Copper",
            Chest("full", 1, "ore", free: 0, partialType: "Tin"),
            Chest("partial", 4, "ore", free: 0, partialType: "Copper")));
    }

    [Theory]
    [InlineData(false, false, null)]
    [InlineData(false, true, "other")]
    [InlineData(true, true, null)]
    public void ItemInItsGroupsChestOnlyMovesUpToPriority(bool sourcePriority, bool otherPriority, string? expected)
    {
        // Copper already sits in an Ore chest. It moves only to a priority chest and only when its
        // own chest is not priority. So a plain source gives null against a plain chest and
        // "other" against a priority one, and a priority source stays put. The ungrouped chest is
        // never chosen.
        var source = new ContainerSettings(null, "Ore", priority: sourcePriority);

        Assert.Equal(expected, Route(source, "Copper",
            Chest("other", 1, "ore", priority: otherPriority), Chest("free", 1, null)));
    }
}
