using HarmonyLib;
using SmartContainerRouting.Plugin.Persistence;

namespace SmartContainerRouting.Plugin.Routing
{
    /// <summary>Registers the mod's RPCs each time the game creates ZRoutedRpc.instance for a world.</summary>
    [HarmonyPatch(typeof(ZNet), "Awake")]
    internal static class RpcRegistrationPatch
    {
        private static void Postfix()
        {
            ModPresence.RegisterGlobal();
            RouteRelay.RegisterGlobal();
            GroupRegistryRpc.RegisterGlobal();
        }
    }
}
