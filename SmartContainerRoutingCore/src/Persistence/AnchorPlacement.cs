/*
 * Tests whether a point lies in a different 64-unit zone from the fixed park coordinates on either
 * horizontal axis. Zone shifts the value by 32 before dividing, so zone 0 spans -32 up to but not
 * including 32, and Floor keeps negative coordinates in the correct zone.
 */
using System;

namespace SmartContainerRouting.Core.Persistence
{
    /// <summary>
    /// Decides whether an anchor lies outside the 64 m zone that holds the parking cell, in
    /// which case callers move it there.
    /// </summary>
    public static class AnchorPlacement
    {
        public const float ParkX = -16300;
        public const float ParkZ = -16300;
        private const double ZoneSize = 64;

        public static bool NeedsParking(float x, float z) =>
            Zone(x) != Zone(ParkX) || Zone(z) != Zone(ParkZ);

        private static int Zone(float position) => (int)Math.Floor((position + 32d) / ZoneSize);
    }
}
