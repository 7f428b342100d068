using HarmonyLib;
using SmartContainerRouting.Core.Text;
using SmartContainerRouting.Plugin.Routing;
using UnityEngine;

namespace SmartContainerRouting.Plugin.Ui
{
    /// <summary>
    /// Under a chest's hover text appends its group, Strict and ward line,
    /// but only on chests routing can touch. Formatting lives in
    /// Core.Text.ContainerHoverText.
    /// </summary>
    [HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
    internal static class ContainerHoverTextPatch
    {
        private static void Postfix(Container __instance, ref string __result)
        {
            ContainerRoutingBehaviour behaviour = __instance.GetComponent<ContainerRoutingBehaviour>();
            if (behaviour == null)
            {
                return;
            }

            string extra = ContainerHoverText.BuildExtraLine(
                behaviour.GetSettings(),
                GroupRegistryAccess.DisplayName,
                GroupRegistryAccess.IsEvicting,
                ContainerAccessGuard.GetCoveringWardIds(__instance).Count > 0);
            if (!string.IsNullOrEmpty(extra))
            {
                __result += "\n" + extra;
            }
        }
    }
}
