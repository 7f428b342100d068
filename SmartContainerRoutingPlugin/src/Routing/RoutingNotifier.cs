using System.Collections.Generic;
using SmartContainerRouting.Core.Text;
using SmartContainerRouting.Plugin.Ui;

namespace SmartContainerRouting.Plugin.Routing
{
    /// <summary>
    /// Reports routed moves as a message on screen, so the player can see what the
    /// mod did rather than wondering where the item went. The same line is written to
    /// the BepInEx log.
    /// </summary>
    internal static class RoutingNotifier
    {
        private const float MaxMessageDistance = 40f;

        public static bool Enabled
        {
            get { return RoutingConfig.ShowRoutingMessages?.Value ?? false; }
            set { if (RoutingConfig.ShowRoutingMessages != null) { RoutingConfig.ShowRoutingMessages.Value = value; } }
        }

        private static readonly List<string> PendingLines = new List<string>();

        public static void Moved(ContainerRoutingBehaviour source, ContainerRoutingBehaviour? destination, UnityEngine.Vector3 destinationPosition, string itemType, int amount, bool relayed = false)
        {
            if (!Enabled || amount <= 0)
            {
                return;
            }

            var registry = GroupRegistryAccess.Load();
            var groupName = (destination?.GetSettings() ?? Core.Model.ContainerSettings.Default).GroupName;
            // Misplaced when the chest has no group, or its group isn't the one the
            // item belongs to.
            var misplaced = groupName == null
                || !string.Equals(registry.GetGroupForItem(itemType), registry.GetGroup(groupName)?.Name, System.StringComparison.OrdinalIgnoreCase);
            var sharedWard = source.CoveringWardIds();
            var line = RoutingMessage.Describe(
                ItemTypeResolver.GetDisplayName(itemType),
                amount,
                misplaced,
                groupName == null ? null : GroupRegistryAccess.DisplayName(groupName),
                UnityEngine.Vector3.Distance(source.transform.position, destinationPosition),
                sharedWard.Count > 0,
                relayed);
            SmartContainerRoutingPlugin.Log.LogInfo(
                $"[Routing] {line} | from {source.RoutingId} (group {source.GetSettings().GroupName ?? "none"}, wards [{string.Join(",", sharedWard)}]) to {destination?.RoutingId ?? "?"} (wards [{(destination != null ? string.Join(",", destination.CoveringWardIds()) : "?")}])");

            var player = Player.m_localPlayer;
            if (player != null && UnityEngine.Vector3.Distance(player.transform.position, source.transform.position) <= MaxMessageDistance)
            {
                PendingLines.Add(line);
            }
        }

        /// <summary>Shows the accumulated moves as a single message and clears them.</summary>
        public static void Flush()
        {
            if (PendingLines.Count == 0)
            {
                return;
            }
            var text = RoutingMessage.Combine(PendingLines, 4);
            PendingLines.Clear();
            Player.m_localPlayer?.Message(MessageHud.MessageType.Center, text);
        }
    }
}
