/*
 * Allows a route only when the destination's ward ids are exactly the source's, compared ordinally
 * and ignoring order and duplicates; two empty sets match.
 */
using System;
using System.Collections.Generic;

namespace SmartContainerRouting.Core.Routing
{
    /// <summary>
    /// Enforces the containment invariant: a destination must belong to exactly the source's
    /// ward set.
    /// </summary>
    public static class WardWall
    {
        public static bool CanRoute(IEnumerable<string> sourceWardIds, IEnumerable<string> destinationWardIds) =>
            new HashSet<string>(sourceWardIds, StringComparer.Ordinal)
                .SetEquals(destinationWardIds);
    }
}
