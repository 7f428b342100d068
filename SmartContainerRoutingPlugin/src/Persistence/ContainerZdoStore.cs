using SmartContainerRouting.Core.Model;
using SmartContainerRouting.Core.Persistence;
using SmartContainerRouting.Core.Text;
using SmartContainerRouting.Plugin.Ui;

namespace SmartContainerRouting.Plugin.Persistence
{
    /// <summary>
    /// Reads and writes a chest's settings on its ZDO through ContainerSettingsCodec, resolving
    /// the group with the registry whenever it is loaded.
    /// </summary>
    internal static class ContainerZdoStore
    {
        public static ContainerSettings Load(ZDO zdo)
        {
            return ContainerSettingsCodec.Decode(
                key => zdo.GetString(key, string.Empty),
                key => zdo.GetBool(key, false),
                LoadedRegistry());
        }

        public static void Save(ZDO zdo, ContainerSettings settings, string knownGroupId)
        {
            ContainerSettingsCodec.Encode(
                settings,
                zdo.Set,
                zdo.Set,
                LoadedRegistry(),
                knownGroupId,
                key => zdo.GetString(key, string.Empty));
        }

        // A chest that names a group but stores no id for it.
        public static bool LacksGroupId(ZDO zdo)
        {
            return zdo.GetString("SCR_Group", string.Empty).Length > 0
                && zdo.GetString("SCR_GroupId", string.Empty).Length == 0;
        }

        // A chest of a renamed group still stores the group's old name until it is saved.
        public static bool StoresOtherName(ZDO zdo, string groupKey)
        {
            return GroupNameNormalizer.Normalize(zdo.GetString("SCR_Group", string.Empty)) != groupKey;
        }

        private static GroupRegistry LoadedRegistry()
        {
            return GroupRegistryAccess.TryLoad(out var registry) ? registry : null;
        }
    }
}
