/*
 * Tracks network peers by numeric id and classifies them by the mod version they announced.
 * SyncConnected refreshes connection state and forgets peers that have been disconnected for
 * ForgetSeconds. The event methods record announcements, mod traffic and spawns, creating entries
 * for unknown ids. The queries consider only peers currently marked connected, and all times are
 * caller-supplied seconds on one clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartContainerRouting.Core.Versioning;

public sealed class PeerVersionTracker
{
    public const float ForgetSeconds = 20f;
    public const float MissingModGraceSeconds = 30f;
    public const string MinimumSafeVersion = "0.2.3";

    /// <summary>
    /// Per-peer record: LastSeen drives forgetting, SpawnedAt drives the missing-mod grace period,
    /// and Version or SentUnannouncedTraffic drives the outdated check.
    /// </summary>
    private sealed class Peer
    {
        public string? Name { get; set; }
        public float FirstSeen { get; }
        public float LastSeen { get; set; }
        public bool Connected { get; set; }
        public string? Version { get; set; }
        public bool SentUnannouncedTraffic { get; set; }
        public float? SpawnedAt { get; set; }

        public Peer(string? name, float firstSeen)
        {
            Name = name;
            FirstSeen = firstSeen;
            LastSeen = firstSeen;
        }

        /// <summary>
        /// An announced version is outdated when its major.minor differs from the server's or it is
        /// below MinimumSafeVersion. Without an announcement, any mod traffic marks the peer as
        /// outdated.
        /// </summary>
        public bool IsConfirmedOutdated(string serverVersion)
        {
            if (Version is not null)
            {
                return !IsCompatible(Version, serverVersion) || IsOlderThan(Version, MinimumSafeVersion);
            }

            return SentUnannouncedTraffic;
        }
    }

    private readonly string _serverVersion;
    private readonly Dictionary<long, Peer> _peers = new();

    public PeerVersionTracker(string serverVersion) => _serverVersion = serverVersion;

    public static bool IsOlderThan(string? version, string minimum)
    {
        var a = Numbers(version);
        var b = Numbers(minimum);
        if (a is null || b is null)
        {
            // Unparseable versions, including null, count as older. They are excluded from
            // RunningTheMod and count as outdated.
            return true;
        }

        // Compares major, minor and patch in that order. For example, 0.2.10 against 0.2.3 first
        // differs at the patch number; 10 is greater than 3, so it is not older.
        for (var i = 0; i < 3; i++)
        {
            if (a[i] != b[i])
            {
                return a[i] < b[i];
            }
        }

        return false;
    }

    public static bool IsCompatible(string? a, string? b)
    {
        var first = MajorMinor(a);
        var second = MajorMinor(b);
        return first is not null && second is not null && first.Value == second.Value;
    }

    public void SyncConnected(IEnumerable<(long PeerId, string? Name)> connected, float now)
    {
        var peers = connected.ToArray();
        var connectedIds = new HashSet<long>(peers.Select(peer => peer.PeerId));
        // Iterating over a snapshot lets entries be removed inside the loop. A disconnected peer
        // last seen at 100 is removed by a sync at 120 or later.
        foreach (var entry in _peers.ToArray())
        {
            entry.Value.Connected = connectedIds.Contains(entry.Key);
            if (!entry.Value.Connected && now - entry.Value.LastSeen >= ForgetSeconds)
            {
                _peers.Remove(entry.Key);
            }
        }

        foreach (var (peerId, name) in peers)
        {
            if (!_peers.TryGetValue(peerId, out var peer))
            {
                peer = new Peer(name, now);
                _peers[peerId] = peer;
            }

            // Names are refreshed on every sync, replacing the empty name that the event methods
            // give to peers seen before their first sync.
            peer.Name = name;
            peer.Connected = true;
            peer.LastSeen = now;
        }
    }

    public IReadOnlyCollection<long> PeerIds => _peers.Keys.ToArray();

    public void Announced(long peerId, string version, float now)
    {
        if (!_peers.TryGetValue(peerId, out var peer))
        {
            peer = new Peer(string.Empty, now);
            _peers[peerId] = peer;
        }

        peer.Version = version;
        peer.LastSeen = now;
    }

    public void SawUnannouncedModTraffic(long peerId, float now)
    {
        if (!_peers.TryGetValue(peerId, out var peer))
        {
            peer = new Peer(string.Empty, now);
            _peers[peerId] = peer;
        }

        peer.SentUnannouncedTraffic = true;
        peer.LastSeen = now;
    }

    public void SawSpawned(long peerId, float now)
    {
        if (!_peers.TryGetValue(peerId, out var peer))
        {
            peer = new Peer(string.Empty, now);
            _peers[peerId] = peer;
        }

        // Only the first spawn time is kept, so later spawns do not restart the grace period.
        peer.SpawnedAt ??= now;
    }

    /// <summary>
    /// Reports connected peers that never announced or sent mod traffic and spawned at least
    /// MissingModGraceSeconds ago. A peer that never spawned is not reported.
    /// </summary>
    public IReadOnlyList<long> MissingModPastGrace(float now) => _peers
        .Where(pair => pair.Value.Connected && pair.Value.Version is null
            && !pair.Value.SentUnannouncedTraffic && pair.Value.SpawnedAt is { } spawned
            && now - spawned >= MissingModGraceSeconds)
        .Select(pair => pair.Key)
        .OrderBy(id => id)
        .ToArray();

    public IReadOnlyList<long> RunningTheMod() => _peers
        .Where(pair => pair.Value.Connected && pair.Value.Version is { } version && !IsOlderThan(version, MinimumSafeVersion))
        .Select(pair => pair.Key)
        .OrderBy(id => id)
        .ToArray();

    /// <summary>
    /// Returns "A player" for unknown ids or empty names.
    /// </summary>
    public string NameOf(long peerId) => _peers.TryGetValue(peerId, out var peer) && !string.IsNullOrEmpty(peer.Name)
        ? peer.Name!
        : "A player";

    /// <summary>
    /// Names are sorted but not de-duplicated, so two peers with the same name both appear.
    /// </summary>
    public IReadOnlyList<string> Outdated() => ConfirmedOutdated()
        .Select(pair => NameOf(pair.Key))
        .OrderBy(name => name, StringComparer.Ordinal)
        .ToArray();

    public IReadOnlyList<long> ConfirmedOutdatedPeerIds() => ConfirmedOutdated().Select(pair => pair.Key).ToArray();

    private IEnumerable<KeyValuePair<long, Peer>> ConfirmedOutdated() => _peers
        .Where(pair => pair.Value.Connected && pair.Value.IsConfirmedOutdated(_serverVersion));

    private static (int Major, int Minor)? MajorMinor(string? version)
    {
        var parts = version?.Split('.');
        // Only the first two parts are compared, so "0.2.3" and "0.2.9" are compatible.
        return parts is null || parts.Length < 2
            || !int.TryParse(parts[0], out var major)
            || !int.TryParse(parts[1], out var minor)
            ? null
            : (major, minor);
    }

    internal static int[]? Numbers(string? text)
    {
        // Anything after '-' or '+' is dropped, and a missing patch becomes 0, so "1.4-beta"
        // yields 1, 4, 0. Fewer than two parts, or a non-numeric part, yields null.
        var parts = text?.Split('-', '+')[0].Split('.');
        if (parts is null || parts.Length < 2)
        {
            return null;
        }

        var result = new int[3];
        for (var i = 0; i < 3; i++)
        {
            if (i < parts.Length && !int.TryParse(parts[i], out result[i]))
            {
                return null;
            }
        }

        return result;
    }
}
