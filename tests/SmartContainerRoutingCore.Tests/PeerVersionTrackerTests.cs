/*
 * Tests PeerVersionTracker, which tracks each connected peer's announced version of the plug-in,
 * its unannounced plug-in traffic and its spawn times. Against a local version of 0.2.5 these
 * decide who is outdated, who is missing the plug-in and who runs it. Peers are kept a while after
 * they disconnect.
 */
namespace SmartContainerRouting.Core.Tests;

public class PeerVersionTrackerTests
{
    /// <summary>
    /// Makes a tracker for local version 0.2.5 whose given peers are connected at time 0.
    /// </summary>
    private static PeerVersionTracker Connected(params (long Id, string? Name)[] peers)
    {
        var tracker = new PeerVersionTracker("0.2.5");
        tracker.SyncConnected(peers, 0);
        return tracker;
    }

    [Theory]
    [InlineData("0.3.0", true)]
    [InlineData("0.2.2", true)]
    [InlineData("0.2.3", false)]
    public void OutdatedWhenIncompatibleOrBelowMinimumSafe(string version, bool expected)
    {
        // 0.3.0 counts as outdated against 0.2.5, and so does 0.2.2, while 0.2.3 passes.
        var tracker = Connected((1, "Ann"));
        tracker.Announced(1, version, 1);

        Assert.Equal(expected, tracker.Outdated().SequenceEqual(new[] { "Ann" }));
    }

    [Fact]
    public void UnannouncedModTrafficCountsAsOutdated()
    {
        // A peer that sends plug-in traffic without announcing counts as outdated, and a peer that
        // stays silent does not. Blank and null names both show as "A player".
        var tracker = Connected((1, ""), (2, "Bob"), (3, null));
        tracker.SawUnannouncedModTraffic(1, 1);
        tracker.SawUnannouncedModTraffic(3, 1);

        Assert.Equal(new[] { "A player", "A player" }, tracker.Outdated());
        Assert.Equal(new[] { 1L, 3L }, tracker.ConfirmedOutdatedPeerIds());
        Assert.Equal("A player", tracker.NameOf(3));
    }

    [Fact]
    public void MissingModOnlyAfterGraceSinceFirstSpawn()
    {
        // Peers 1, 2 and 4 first spawn at 5. Peer 2 announces and peer 4 sends traffic, so only
        // peer 1 lacks the plug-in. Its spawn again at 30 does not restart the wait. So the report
        // comes at 35, 30 after the first spawn, and peer 3, which never spawned, is never listed.
        var tracker = Connected((1, "Ann"), (2, "Bob"), (3, "Cy"), (4, "Di"));
        foreach (var id in new long[] { 1, 2, 4 })
        {
            tracker.SawSpawned(id, 5);
        }

        tracker.Announced(2, "0.2.5", 6);
        tracker.SawUnannouncedModTraffic(4, 6);
        tracker.SawSpawned(1, 30);

        Assert.Empty(tracker.MissingModPastGrace(34.9f));
        Assert.Equal(new[] { 1L }, tracker.MissingModPastGrace(35));
    }

    [Fact]
    public void RunningTheModNeedsConnectionAndSafeVersion()
    {
        // Peer 1 runs 0.2.3 and counts. Peer 2's 0.2.2 is too old, peer 3 never announced, and
        // peer 4 announced without being connected.
        var tracker = Connected((1, "Ann"), (2, "Bob"), (3, "Cy"));
        tracker.Announced(1, "0.2.3", 1);
        tracker.Announced(2, "0.2.2", 1);
        tracker.Announced(4, "0.2.5", 1);

        Assert.Equal(new[] { 1L }, tracker.RunningTheMod());
    }

    [Fact]
    public void DisconnectedPeersAreIgnoredThenForgotten()
    {
        // The peer was last seen at 0. At 19 it is gone from the lists but still kept, and at 20
        // it is forgotten.
        var tracker = Connected((1, "Ann"));
        tracker.Announced(1, "0.1.0", 0);
        tracker.SyncConnected(new (long, string?)[0], 19);

        Assert.Empty(tracker.Outdated());
        Assert.Contains(1L, tracker.PeerIds);
        tracker.SyncConnected(new (long, string?)[0], 20);
        Assert.Empty(tracker.PeerIds);
    }
}
