/*
 * Holds shared routing settings: two BepInEx config entries, null until assigned, and a range that
 * defaults to 10 meters.
 */
using BepInEx.Configuration;

namespace SmartContainerRouting.Plugin.Routing
{
    internal static class RoutingConfig
    {
        /// <summary>
        /// While this entry is unassigned, the notifier reads it as off and shows no messages.
        /// </summary>
        public static ConfigEntry<bool> ShowRoutingMessages { get; set; } = null!;
        public static ConfigEntry<bool> WarnAboutPlayersWithoutMod { get; set; } = null!;

        public static double RangeMeters { get; set; } = 10d;
    }
}
