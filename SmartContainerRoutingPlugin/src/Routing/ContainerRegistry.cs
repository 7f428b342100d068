/*
 * Keeps one shared list of the routable chest behaviours on this machine. Chests are added to it
 * and taken from it one at a time, and callers read it through All. ClearGroup walks the list to
 * take every valid chest in a named group out of that group.
 */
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
            // Contains keeps a chest from being listed twice if Register runs again for it.
            if (!Chests.Contains(chest))
            {
                Chests.Add(chest);
            }
        }

        public static void Unregister(ContainerRoutingBehaviour chest)
        {
            Chests.Remove(chest);
        }

        /// <summary>Every loaded chest in the group leaves it.</summary>
        public static void ClearGroup(string groupName)
        {
            var key = GroupNameNormalizer.Normalize(groupName);
            // A name that normalizes to null names no group, so nothing is cleared.
            if (key == null)
            {
                return;
            }

            // Iterates a copy, so the loop stays valid even if a SetGroup call adds or removes
            // chests.
            foreach (var chest in Chests.ToArray())
            {
                // Null entries and chests whose IsValid is false are skipped before their settings
                // are read.
                if (chest != null && chest.IsValid && chest.GetSettings().GroupName == key)
                {
                    chest.SetGroup(null);
                }
            }
        }
    }
}
