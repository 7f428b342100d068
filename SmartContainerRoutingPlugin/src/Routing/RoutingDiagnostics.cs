using System;
using System.Linq;
using SmartContainerRouting.Core.Routing;
using SmartContainerRouting.Plugin.Ui;

namespace SmartContainerRouting.Plugin.Routing
{
    /// <summary>
    /// The checks that turn repetition into a warning: things that keep happening over
    /// the same path in a short time are reported once, because that is what points to
    /// two chests sending things back and forth rather than one normal move.
    /// </summary>
    internal static class RoutingDiagnostics
    {
        private const int LoopThreshold = 3;
        private const double LoopWindowSeconds = 120d;

        private static readonly LoopWatch Returns = new LoopWatch(LoopThreshold, LoopWindowSeconds);
        private static readonly LoopWatch Drops = new LoopWatch(LoopThreshold, LoopWindowSeconds);
        private static readonly LoopWatch Moves = new LoopWatch(LoopThreshold, LoopWindowSeconds);
        private static readonly LoopWatch Bounces = new LoopWatch(LoopThreshold, LoopWindowSeconds);

        private static double Now => UnityEngine.Time.unscaledTime;

        /// <summary>Players joined or left, so skipped holders are worth mentioning once more.</summary>
        public static void PlayersChanged() => Safe(SkippedHolders.Clear);

        private static readonly System.Collections.Generic.HashSet<long> SkippedHolders = new System.Collections.Generic.HashSet<long>();

        public static void SkippedUnconfirmedHolder(long holder)
        {
            Safe(() =>
            {
                if (SkippedHolders.Add(holder))
                {
                    SmartContainerRoutingPlugin.Log.LogInfo(
                        $"[Routing] Not routing into chests held by {PlayerName(holder)}: not confirmed to run Storage Groups 0.2.3+ (no mod, an older version, or not announced yet). Their chests are skipped, nothing is sent there.");
                }
            });
        }

        public static void HolderConfirmed(long holder, string version)
        {
            Safe(() => SmartContainerRoutingPlugin.Log.LogInfo(
                $"[Routing] {PlayerName(holder)} runs Storage Groups {version}: chests they hold take routed items."));
        }

        /// <summary>A chest took part of what was offered; the rest is handed back like any rejected item.</summary>
        public static void NotFullyTaken(ZDOID destination, long holder, int added, int sent, ItemDrop.ItemData leftover, bool isReturn, bool blocked)
        {
            Safe(() =>
            {
                SmartContainerRoutingPlugin.Log.LogInfo(
                    $"[Routing] Chest {destination} ({PlayerName(holder)}) took {added} of {sent} {ItemTypeResolver.GetItemType(leftover)}{(isReturn ? " (a return)" : string.Empty)}: it was full or refused. The rest goes back." +
                    (blocked ? " Not sending there again until the chest, its holder, the groups or the players change." : string.Empty));
            });
        }

        public static void SendingBack(ZDOID source, ItemDrop.ItemData item)
        {
            Safe(() => SmartContainerRoutingPlugin.Log.LogInfo(
                $"[Routing] Sending {item.m_stack} {ItemTypeResolver.GetItemType(item)} back to chest {source} through its holder; if that fails it goes into a chest here or on the ground, never sent again."));
        }

        /// <summary>One routed move.</summary>
        public static void Moved(string sourceId, string destinationId, ItemDrop.ItemData item)
        {
            Safe(() =>
            {
                var now = Now;
                var itemType = ItemTypeResolver.GetItemType(item);
                // The same item crossing the same pair of chests in the opposite
                // direction shortly before: moving back and forth is how these loops look.
                if (Moves.HasRecent(destinationId + ">" + sourceId + "|" + itemType, now))
                {
                    if (Bounces.Record(Pair(sourceId, destinationId, itemType), now))
                    {
                        SmartContainerRoutingPlugin.Log.LogWarning(
                            $"[Routing] Possible loop: {itemType} keeps moving back and forth between chests {sourceId} and {destinationId} ({LoopThreshold}+ times in {LoopWindowSeconds / 60d:0} min).");
                    }
                }
                Moves.Record(sourceId + ">" + destinationId + "|" + itemType, now);
            });
        }

        public static void CameBack(ZDOID source, ItemDrop.ItemData item)
        {
            Safe(() =>
            {
                var itemType = ItemTypeResolver.GetItemType(item);
                if (Returns.Record(source + "|" + itemType, Now))
                {
                    SmartContainerRoutingPlugin.Log.LogWarning(
                        $"[Routing] Possible loop: {itemType} came back to chest {source} {LoopThreshold}+ times in {LoopWindowSeconds / 60d:0} min.");
                }
            });
        }

        public static void Dropped(string chestId, ItemDrop.ItemData item)
        {
            Safe(() =>
            {
                var itemType = ItemTypeResolver.GetItemType(item);
                if (Drops.Record(chestId + "|" + itemType, Now))
                {
                    SmartContainerRoutingPlugin.Log.LogWarning(
                        $"[Routing] Possible loop: {itemType} dropped on the ground at chest {chestId} {LoopThreshold}+ times in {LoopWindowSeconds / 60d:0} min.");
                }
            });
        }

        private static string PlayerName(long sessionId)
        {
            var name = ZNet.instance?.GetPlayerList()
                .Where(player => player.m_characterID.UserID == sessionId)
                .Select(player => player.m_name)
                .FirstOrDefault();
            return string.IsNullOrEmpty(name) ? $"player {sessionId}" : $"{name} ({sessionId})";
        }

        private static void Safe(Action log)
        {
            try
            {
                log();
            }
            catch (Exception ex)
            {
                // Diagnostics must never take down the routing path they observe.
                SmartContainerRoutingPlugin.Log.LogDebug($"[Routing] Diagnostics failed: {ex.Message}");
            }
        }

        private static string Pair(string a, string b, string itemType)
        {
            // Direction-free: a loop goes back and forth, so it is the same pair
            // of chests either way.
            return string.CompareOrdinal(a, b) < 0 ? a + "|" + b + "|" + itemType : b + "|" + a + "|" + itemType;
        }
    }
}
