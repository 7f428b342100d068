using HarmonyLib;
using SmartContainerRouting.Plugin.Routing;
using UnityEngine;

namespace SmartContainerRouting.Plugin.Ui
{
    /// <summary>Attaches routing to every routable chest as the game creates it.</summary>
    [HarmonyPatch(typeof(Container), "Awake")]
    internal static class ContainerAwakePatch
    {
        private static void Postfix(Container __instance)
        {
            if (!ContainerKindFilter.IsRoutable(__instance))
            {
                return;
            }

            // Idempotent: GetComponent finds a behaviour that is already attached.
            if (__instance.GetComponent<ContainerRoutingBehaviour>() == null)
            {
                __instance.gameObject.AddComponent<ContainerRoutingBehaviour>();
            }
        }
    }
}
