/*
 * One storage group: a stable id that survives renames, the name as typed (sanitised), the item
 * types (prefab names) it holds, and whether its chests evict items that don't belong.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartContainerRouting.Core.Model
{
    public sealed class GroupDefinition
    {
        public GroupDefinition(string id, string name, IEnumerable<string>? itemTypes = null, bool evictMismatching = false)
        {
            Id = id;
            Name = name;
            // Duplicates are dropped, keeping the first occurrence's order.
            ItemTypes = (itemTypes ?? Enumerable.Empty<string>()).Distinct(StringComparer.Ordinal).ToArray();
            EvictMismatching = evictMismatching;
        }

        public string Id { get; }

        public string Name { get; }

        public IReadOnlyList<string> ItemTypes { get; }

        public bool EvictMismatching { get; }

        internal GroupDefinition WithName(string name) => new GroupDefinition(Id, name, ItemTypes, EvictMismatching);

        internal GroupDefinition WithEvictMismatching(bool evict) => new GroupDefinition(Id, Name, ItemTypes, evict);

        internal GroupDefinition WithItemTypes(IEnumerable<string> itemTypes) =>
            new GroupDefinition(Id, Name, itemTypes, EvictMismatching);
    }
}
