/*
 * The immutable set of storage groups. Groups are found by their normalised name, so "Ore" finds
 * the group "ore", or by id. An item type belongs to at most one group. The With methods return a
 * new registry and throw ArgumentException for a change that can't apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartContainerRouting.Core.Text;

namespace SmartContainerRouting.Core.Model
{
    public sealed class GroupRegistry
    {
        public static GroupRegistry Empty { get; } = new GroupRegistry(Array.Empty<GroupDefinition>());

        public GroupRegistry(IEnumerable<GroupDefinition> groups)
        {
            Groups = groups.ToArray();
        }

        public IReadOnlyList<GroupDefinition> Groups { get; }

        public GroupDefinition? GetGroup(string? name)
        {
            var key = GroupNameNormalizer.Normalize(name);
            return key is null ? null : Groups.FirstOrDefault(group => GroupNameNormalizer.Normalize(group.Name) == key);
        }

        public GroupDefinition? GetGroupById(string? id) =>
            string.IsNullOrEmpty(id) ? null : Groups.FirstOrDefault(group => group.Id == id);

        public bool HasGroup(string? name) => GetGroup(name) is not null;

        /// <summary>The name of the group that holds the item type, or null.</summary>
        public string? GetGroupForItem(string itemType) =>
            Groups.FirstOrDefault(group => group.ItemTypes.Contains(itemType, StringComparer.Ordinal))?.Name;

        public GroupRegistry WithEvictMismatching(string groupName, bool evict)
        {
            var group = Require(groupName);
            return Replace(group, group.WithEvictMismatching(evict));
        }

        public GroupRegistry WithRenamedGroup(string oldName, string newName)
        {
            var group = Require(oldName);
            var sanitized = DisplayNameSanitizer.Sanitize(newName) ?? throw new ArgumentException("Empty group name.", nameof(newName));
            // Renaming to the same key, for example only a change of case, is allowed.
            if (GetGroup(sanitized) is { } other && other.Id != group.Id)
            {
                throw new ArgumentException("Duplicate group name.", nameof(newName));
            }

            return Replace(group, group.WithName(sanitized));
        }

        internal GroupRegistry WithGroup(GroupDefinition group) => new GroupRegistry(Groups.Concat(new[] { group }));

        internal GroupRegistry Without(GroupDefinition group) => new GroupRegistry(Groups.Where(g => g.Id != group.Id));

        /// <summary>Gives the types to one group, taking them out of every other group.</summary>
        internal GroupRegistry WithItemTypes(GroupDefinition target, IReadOnlyCollection<string> itemTypes) =>
            new GroupRegistry(Groups.Select(group => group.Id == target.Id
                ? group.WithItemTypes(itemTypes)
                : group.WithItemTypes(group.ItemTypes.Where(type => !itemTypes.Contains(type, StringComparer.Ordinal)))));

        internal GroupRegistry Replace(GroupDefinition old, GroupDefinition replacement) =>
            new GroupRegistry(Groups.Select(group => group.Id == old.Id ? replacement : group));

        private GroupDefinition Require(string groupName) =>
            GetGroup(groupName) ?? throw new ArgumentException("Unknown group.", nameof(groupName));
    }
}
