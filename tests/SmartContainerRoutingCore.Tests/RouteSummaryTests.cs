/*
 * Checks the text RouteSummary.Describe builds for a chest. Its inputs are the chest's settings,
 * the group registry, neighbour chests with distance, room and ward flags, a range and a paused
 * flag. The text holds a paused line, a routes header, and per-group lines ordered by distance.
 * Past six lines the rest are counted, and a closing line lists strict groups.
 */
namespace SmartContainerRouting.Core.Tests;

public class RouteSummaryTests
{
    private static RouteSummary.Neighbour N(string? group, double distance, bool room = true, bool sameWard = true) =>
        new(new ContainerSettings(null, group), distance, room, sameWard);

    [Fact]
    public void ListsKnownGroupsInRangeByNearestUsefulChestAndStrictGroups()
    {
        var groups = Registry.Of(
            ("g0", "Home", true, new string[0]), ("g1", "Ore", true, new string[0]), ("g2", "Wood", false, new string[0]),
            ("g3", "Gem", false, new string[0]), ("g4", "Far", true, new string[0]));
        // Wood's nearest chest at 2 has no room, so Wood is listed at 3.4, shown as 3 m. Ore has
        // only a full chest and is marked full. Far at 50 is out of range, ghost is in no known
        // group and the null one has no group.
        var neighbours = new[]
        {
            N("wood", 3.4), N("WOOD", 2, room: false), N("gem", 5, sameWard: false), N("ore", 1, room: false),
            N("far", 50), N("ghost", 1), N(null, 1),
        };

        // Home has no neighbour but is the chest's own strict group, and Far is strict yet out of
        // range, so the Strict line names only Home and Ore.
        var text = RouteSummary.Describe(new ContainerSettings(null, "home"), groups, neighbours, 20, held: true);

        Assert.Equal("Sorting paused\nRoutes (20 m)\n[Ore] 1 m, full\n[Wood] 3 m\n[Gem] 5 m, ward edge\nStrict: [Home], [Ore]", text);
    }

    [Fact]
    public void CapsGroupLinesAndCountsTheRest()
    {
        var names = Enumerable.Range(1, 7).Select(i => "G" + i).ToArray();
        var groups = Registry.Of(names.Select(n => (n, n, false, new string[0])).ToArray());

        var text = RouteSummary.Describe(ContainerSettings.Default, groups, names.Select((n, i) => N(n, i)), 10, held: false);

        // Seven groups at 0 to 6 m give six group lines and a count of one more.
        Assert.Equal("Routes (10 m)\n[G1] 0 m\n[G2] 1 m\n[G3] 2 m\n[G4] 3 m\n[G5] 4 m\n[G6] 5 m\n+1 more", text);
    }

    [Fact]
    public void SaysWhenNoGroupChestIsInRange()
    {
        // The registry is empty, so the ore neighbour matches no known group.
        Assert.Equal("Routes (10 m)\nNo group chests in range",
            RouteSummary.Describe(ContainerSettings.Default, GroupRegistry.Empty, new[] { N("ore", 1) }, 10, held: false));
    }
}
