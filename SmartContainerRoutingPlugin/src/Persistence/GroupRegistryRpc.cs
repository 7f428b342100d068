using SmartContainerRouting.Core.Model;
using SmartContainerRouting.Plugin.Routing;
using SmartContainerRouting.Plugin.Ui;

namespace SmartContainerRouting.Plugin.Persistence
{
    /// <summary>
    /// Group changes go to the server, which applies them to the registry on the anchor ZDO
    /// and writes it back; every machine then reads it through GroupRegistryAccess.
    /// </summary>
    internal static class GroupRegistryRpc
    {
        private const string MutationRpc = "SCR_GroupMutation";

        public static void RegisterGlobal()
        {
            ZRoutedRpc.instance?.Register<string>(MutationRpc, OnMutation);
        }

        public static void Request(GroupRegistryMutation mutation)
        {
            ZRoutedRpc.instance?.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), MutationRpc, mutation.Serialize());
        }

        public static void RequestLockedGroup()
        {
            Request(GroupRegistryMutation.CreateGroup(
                BuiltInGroups.LockedName, Player.m_localPlayer?.GetPlayerID() ?? 0L, BuiltInGroups.LockedId));
        }

        /// <summary>On the server, adds the Locked group once the registry is loaded and lacks it.</summary>
        public static void EnsureBuiltInGroups()
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer()
                || !GroupRegistryAccess.TryLoad(out var registry)
                || registry.GetGroupById(BuiltInGroups.LockedId) != null)
            {
                return;
            }

            Apply(GroupRegistryMutation.CreateGroup(BuiltInGroups.LockedName, 0L, BuiltInGroups.LockedId));
        }

        private static void OnMutation(long sender, string payload)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer())
            {
                return;
            }

            VersionCheck.SawModTraffic(sender);
            if (!GroupRegistryMutation.TryParse(payload, out var mutation))
            {
                SmartContainerRoutingPlugin.Log.LogWarning($"Ignored a group change from player {sender} that couldn't be read.");
                return;
            }

            if (!Apply(mutation))
            {
                SmartContainerRoutingPlugin.Log.LogWarning("The groups stored in this world couldn't be read; the group change was not saved.");
            }
        }

        // Writes only over a registry that decodes, so a corrupt one is never replaced by a guess.
        private static bool Apply(GroupRegistryMutation mutation)
        {
            var anchor = ModDataAnchorProvider.GetOrCreate();
            if (anchor == null || !GroupRegistryCodec.TryDeserialize(anchor.GetString("SCR_Groups", string.Empty), out var registry))
            {
                return false;
            }

            var changed = mutation.ApplyTo(registry);
            if (!ReferenceEquals(changed, registry))
            {
                anchor.Set("SCR_Groups", GroupRegistryCodec.Serialize(changed));
            }

            return true;
        }
    }
}
