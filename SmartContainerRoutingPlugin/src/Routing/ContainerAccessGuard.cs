using System;
using System.Collections.Generic;
using System.Linq;
using SmartContainerRouting.Core.Routing;

namespace SmartContainerRouting.Plugin.Routing
{
    /// <summary>Wards (the game's PrivateArea) wall routing in: items stay inside one ward set.</summary>
    internal static class ContainerAccessGuard
    {
        /// <summary>The ids of the enabled wards whose area covers the chest.</summary>
        public static List<string> GetCoveringWardIds(Container container)
        {
            var position = container.transform.position;
            return PrivateArea.m_allAreas
                .Where(ward => ward != null && ward.IsEnabled() && ward.IsInside(position, 0f))
                .Select(ward => ward.GetComponent<ZNetView>())
                .Where(nview => nview != null && nview.IsValid())
                .Select(nview => nview.GetZDO().m_uid.ToString())
                .Distinct()
                .OrderBy(id => id, StringComparer.Ordinal)
                .ToList();
        }

        public static bool CanRouteBetween(Container source, Container destination)
        {
            return WardWall.CanRoute(GetCoveringWardIds(source), GetCoveringWardIds(destination));
        }

        /// <summary>Whether the local player may use the chest under the wards around it.</summary>
        public static bool IsEligibleRoutingDestination(Container container)
        {
            return !container.m_checkGuardStone
                || PrivateArea.CheckAccess(container.transform.position, 0f, false, false);
        }
    }
}
