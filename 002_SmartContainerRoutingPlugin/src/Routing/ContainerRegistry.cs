using System.Collections.Generic;
using SmartContainerRouting.Core.Text;
using SmartContainerRouting.Plugin.Ui;

namespace SmartContainerRouting.Plugin.Routing
{
    /// <summary>The routable chests loaded on this machine.</summary>
    internal static class ContainerRegistry
    {
        private static readonly List<ContainerRoutingBehaviour> Chests = new List<ContainerRoutingBehaviour>();

        public static IEnumerable<ContainerRoutingBehaviour> All => Chests;

        public static void Register(ContainerRoutingBehaviour chest)
        {
            if (!Chests.Contains(chest))
            {
                Chests.Add(chest);
            }
        }

        public static void Unregister(ContainerRoutingBehaviour chest)
        {
            Chests.Remove(chest);
        }

        /// <summary>
        /// Every loaded chest in the group leaves it. Called right after the deletion is asked for:
        /// where the server already applied it, a chest of a renamed group still stores the old
        /// name, so a stored id the registry no longer holds marks it too.
        /// </summary>
        public static void ClearGroup(string groupName)
        {
            var key = GroupNameNormalizer.Normalize(groupName);
            var loaded = GroupRegistryAccess.TryLoad(out var registry);
            foreach (var chest in Chests.ToArray())
            {
                if (chest == null || !chest.IsValid || key == null || chest.ZdoId is not { } id)
                {
                    continue;
                }

                var storedId = ZDOMan.instance.GetZDO(id).GetString("SCR_GroupId", string.Empty);
                if (chest.GetSettings().GroupName == key
                    || loaded && storedId.Length > 0 && registry.GetGroupById(storedId) == null)
                {
                    chest.SetGroup(null);
                }
            }
        }
    }
}
