using System.Linq;
using SmartContainerRouting.Core.Versioning;
using UnityEngine;

namespace SmartContainerRouting.Plugin.Routing
{
    /// <summary>
    /// Follows which version of the mod each player runs. Players on an outdated version are
    /// named under the Locked tooltips; the server also tells everyone running the mod who runs
    /// it and who still lacks it after the grace period.
    /// </summary>
    internal static class VersionCheck
    {
        private const float CheckIntervalSeconds = 1f;

        private static ZNet _world;
        private static PeerVersionTracker _tracker;
        private static float _nextCheck;

        /// <summary>Null, or a line naming the players on an outdated version.</summary>
        public static string LockedWarning { get; private set; }

        public static void Tick()
        {
            var tracker = Tracker();
            if (tracker == null || Time.unscaledTime < _nextCheck)
            {
                return;
            }

            var now = Time.unscaledTime;
            _nextCheck = now + CheckIntervalSeconds;
            var self = ZDOMan.GetSessionID();
            // A player has spawned once the list carries their character.
            var players = ZNet.instance.GetPlayerList()
                .Where(player => player.m_characterID.UserID != 0L && player.m_characterID.UserID != self)
                .ToArray();
            tracker.SyncConnected(players.Select(player => (player.m_characterID.UserID, (string)player.m_name)), now);
            foreach (var player in players)
            {
                tracker.SawSpawned(player.m_characterID.UserID, now);
            }

            var outdated = tracker.Outdated();
            LockedWarning = outdated.Count == 0
                ? null
                : $"On an outdated Storage Groups: {string.Join(", ", outdated)}.\nTheir game may still move items in Locked chests.";

            if (ZNet.instance.IsServer())
            {
                var running = tracker.RunningTheMod();
                ModPresence.SendModdedPeers(
                    running.Concat(new[] { self }),
                    running,
                    tracker.MissingModPastGrace(now).Select(id => (id, tracker.NameOf(id))).ToArray());
            }
        }

        /// <summary>A presence beacon: the version the sender runs.</summary>
        public static void Announced(long sender, string version)
        {
            TrackerFor(sender)?.Announced(sender, version, Time.unscaledTime);
        }

        /// <summary>Mod traffic from a peer, which shows it runs some version even without a beacon.</summary>
        public static void SawModTraffic(long sender)
        {
            TrackerFor(sender)?.SawUnannouncedModTraffic(sender, Time.unscaledTime);
        }

        // Only other players are tracked.
        private static PeerVersionTracker TrackerFor(long sender)
        {
            return sender != 0L && sender != ZDOMan.GetSessionID() ? Tracker() : null;
        }

        private static PeerVersionTracker Tracker()
        {
            // By reference: a destroyed world compares equal to null under Unity's ==.
            if (!ReferenceEquals(ZNet.instance, _world))
            {
                _world = ZNet.instance;
                _tracker = _world == null ? null : new PeerVersionTracker(SmartContainerRoutingPlugin.PluginVersion);
                _nextCheck = 0f;
                LockedWarning = null;
            }

            return _tracker;
        }
    }
}
