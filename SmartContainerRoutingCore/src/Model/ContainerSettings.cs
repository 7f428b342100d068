/*
 * The routing settings of one container: a display name, the key of its group, whether it pushes
 * out items foreign to its group, and whether it fills first. The group is kept as its normalised
 * key, so every caller can compare it with GroupNameNormalizer.Normalize of a group's name.
 */
using System;
using SmartContainerRouting.Core.Text;

namespace SmartContainerRouting.Core.Model
{
    /// <summary>
    /// Immutable settings of a container; the With methods return a changed copy.
    /// </summary>
    public sealed class ContainerSettings : IEquatable<ContainerSettings>
    {
        public static ContainerSettings Default { get; } = new ContainerSettings(null, null);

        public ContainerSettings(string? name, string? groupName, bool evictNonGroupItems = false, bool priority = false)
        {
            Name = string.IsNullOrEmpty(name) ? null : name;
            // Empty or blank names normalise to null, which means "no group".
            GroupName = GroupNameNormalizer.Normalize(groupName);
            EvictNonGroupItems = evictNonGroupItems;
            Priority = priority;
        }

        public string? Name { get; }

        public string? GroupName { get; }

        public bool EvictNonGroupItems { get; }

        public bool Priority { get; }

        public bool IsEvicting => EvictNonGroupItems;

        public ContainerSettings WithGroupName(string? groupName) =>
            new ContainerSettings(Name, groupName, EvictNonGroupItems, Priority);

        public ContainerSettings WithEvictNonGroupItems(bool evict) =>
            new ContainerSettings(Name, GroupName, evict, Priority);

        public ContainerSettings WithPriority(bool priority) =>
            new ContainerSettings(Name, GroupName, EvictNonGroupItems, priority);

        public bool Equals(ContainerSettings? other) =>
            other is not null &&
            string.Equals(Name, other.Name, StringComparison.Ordinal) &&
            string.Equals(GroupName, other.GroupName, StringComparison.Ordinal) &&
            EvictNonGroupItems == other.EvictNonGroupItems &&
            Priority == other.Priority;

        public override bool Equals(object? obj) => obj is ContainerSettings other && Equals(other);

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                hash = hash * 31 + (Name is null ? 0 : StringComparer.Ordinal.GetHashCode(Name));
                hash = hash * 31 + (GroupName is null ? 0 : StringComparer.Ordinal.GetHashCode(GroupName));
                hash = hash * 31 + (EvictNonGroupItems ? 1 : 0);
                return hash * 31 + (Priority ? 1 : 0);
            }
        }
    }
}
