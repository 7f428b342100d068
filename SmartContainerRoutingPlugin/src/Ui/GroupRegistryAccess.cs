using System;
using SmartContainerRouting.Core.Model;
using SmartContainerRouting.Core.Persistence;

namespace SmartContainerRouting.Plugin.Ui
{
    public static class GroupRegistryAccess
    {
        /// <summary>
        /// Supplies the ZDO that carries the group registry. Returns null until a provider is assigned.
        /// </summary>
        public static Func<ZDO> AnchorZdoProvider { get; set; } = () => null;

        private static readonly GroupRegistryCache Cache = new GroupRegistryCache(DecodeAndBackUpIfCorrupt);

        // Always returns a usable registry (empty fallback). Callers that would *write* based
        // on this must use TryLoad and bail when it returns false — the empty fallback also
        // covers "registry not synced yet", where an invented empty registry would later
        // overwrite the server's real data.
        public static GroupRegistry Load()
        {
            TryLoad(out var registry);
            return registry;
        }

        public static bool TryLoad(out GroupRegistry registry)
            => Cache.TryGet(CurrentBlob(), out registry);

        /// <summary>
        /// Loads the registry only when the anchor holds a blob that decodes; otherwise returns
        /// the empty registry and false.
        /// </summary>
        public static bool TryLoadTrusted(out GroupRegistry registry)
        {
            string blob = CurrentBlob();
            if (string.IsNullOrEmpty(blob)
                || !GroupRegistryCodec.TryDeserialize(blob, out _))
            {
                registry = GroupRegistry.Empty;
                return false;
            }
            return TryLoad(out registry);
        }

        public static string CurrentBlob()
            => AnchorZdoProvider()?.GetString("SCR_Groups", string.Empty);

        // A corrupt registry blob falls back to empty; on the server the blob is backed up
        // first so it can't be lost when the registry is written again.
        private static GroupRegistry DecodeAndBackUpIfCorrupt(string blob)
        {
            if (GroupRegistryCodec.TryDeserialize(blob, out GroupRegistry registry))
            {
                return registry;
            }

            if (ZNet.instance != null && ZNet.instance.IsServer())
            {
                ZDO zdo = AnchorZdoProvider();
                zdo?.Set("SCR_GroupsCorruptBackup", blob ?? string.Empty);
            }
            return registry;  // empty fallback
        }

        public static string DisplayName(string groupKey)
        {
            return groupKey == null ? null : Load().GetGroup(groupKey)?.Name ?? groupKey;
        }

        public static bool IsEvicting(string groupKey)
        {
            return Load().GetGroup(groupKey)?.EvictMismatching == true;
        }
    }
}
