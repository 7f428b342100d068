using HarmonyLib;
using SmartContainerRouting.Plugin.Routing;

namespace SmartContainerRouting.Plugin.Ui
{
    /// <summary>
    /// Prefix/Postfix pair bracketing Container.Load. The flag tells other
    /// code a Load is running, and once a chest has loaded its routing
    /// state is refreshed.
    /// </summary>
    [HarmonyPatch(typeof(Container), "Load")]
    internal static class ContainerLoadPatch
    {
        public static bool IsLoading { get; private set; }

        private static void Prefix()
        {
            IsLoading = true;
        }

        // __result: whether Load actually restored the data.
        private static void Postfix(Container __instance, bool __result)
        {
            IsLoading = false;
            ContainerRoutingBehaviour behaviour = __instance.GetComponent<ContainerRoutingBehaviour>();
            if (behaviour == null)
            {
                return;
            }

            behaviour.RefreshKnownItems();
            if (__result)
            {
                bool becameReady = !behaviour.IsRoutingReady;
                behaviour.MarkRoutingReady();
                if (becameReady)
                {
                    ContainerRoutingService.QueueCapacityAvailable(behaviour);
                }

                // Reconciles the chest's group with the current registry.
                if (GroupRegistryAccess.TryLoad(out Core.Model.GroupRegistry registry))
                {
                    behaviour.ReconcileGroup(registry);
                }
            }
        }

        private static System.Exception Finalizer(System.Exception __exception)
        {
            IsLoading = false;
            return __exception;
        }
    }
}
