/*
 * One change to the group registry that a player asks the server for. It travels as one string
 * (Serialize and TryParse) and is applied to the server's registry with ApplyTo. A change that
 * can't apply (a missing group, an empty or duplicate name, the built-in Locked group renamed,
 * deleted or given items) returns the registry unchanged. The player id names who asked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SmartContainerRouting.Core.Text;

namespace SmartContainerRouting.Core.Model
{
    /// <summary>
    /// A requested group change held as a kind, the asking player's id and positional arguments
    /// whose meaning depends on the kind; ApplyTo reads them by index.
    /// </summary>
    public sealed class GroupRegistryMutation
    {
        /// <summary>
        /// These strings are the kind field of the serialised text, so changing one makes TryParse
        /// refuse text written with the old value.
        /// </summary>
        private const string Create = "create";
        private const string Delete = "delete";
        private const string Rename = "rename";
        private const string Evict = "evict";
        private const string Assign = "assign";
        private const string Unassign = "unassign";
        private const string Replace = "replace";

        private GroupRegistryMutation(string kind, long playerId, params string[] arguments)
        {
            Kind = kind;
            PlayerId = playerId;
            Arguments = arguments;
        }

        public string Kind { get; }

        public long PlayerId { get; }

        private IReadOnlyList<string> Arguments { get; }

        /// <summary>
        /// Arguments are name then id, the order the Create case in ApplyTo reads them.
        /// </summary>
        public static GroupRegistryMutation CreateGroup(string name, long playerId, string id) =>
            new GroupRegistryMutation(Create, playerId, name, id);

        public static GroupRegistryMutation DeleteGroup(string name, long playerId) =>
            new GroupRegistryMutation(Delete, playerId, name);

        public static GroupRegistryMutation RenameGroup(string oldName, string newName, long playerId) =>
            new GroupRegistryMutation(Rename, playerId, oldName, newName);

        public static GroupRegistryMutation SetGroupEviction(string name, bool evict, long playerId) =>
            new GroupRegistryMutation(Evict, playerId, name, evict ? "1" : "0");

        /// <summary>
        /// Item changes carry player id 0, and the group name comes first so that ApplyTo's lookup
        /// of Arguments[0] finds the group.
        /// </summary>
        public static GroupRegistryMutation AssignItem(string itemType, string groupName) =>
            new GroupRegistryMutation(Assign, 0L, groupName, itemType);

        public static GroupRegistryMutation UnassignItem(string itemType) =>
            new GroupRegistryMutation(Unassign, 0L, itemType);

        /// <summary>
        /// The name is Arguments[0] and every later argument is an item type, so this kind has no
        /// fixed argument count.
        /// </summary>
        public static GroupRegistryMutation ReplaceGroupItems(string name, IEnumerable<string> itemTypes, long playerId) =>
            new GroupRegistryMutation(Replace, playerId, new[] { name }.Concat(itemTypes).ToArray());

        /// <summary>
        /// Fields are kind, player id in invariant digits, then the arguments, joined and escaped
        /// by FieldText; TryParse expects this same order.
        /// </summary>
        public string Serialize() =>
            FieldText.Join(new[] { Kind, PlayerId.ToString(CultureInfo.InvariantCulture) }.Concat(Arguments));

        public static bool TryParse(string? text, out GroupRegistryMutation? mutation)
        {
            mutation = null;
            var fields = text is null ? null : FieldText.Split(text);
            // Requiring three fields guarantees at least one argument, so ApplyTo can always read
            // Arguments[0].
            if (fields is null || fields.Length < 3 ||
                !long.TryParse(fields[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var playerId))
            {
                return false;
            }

            var arguments = fields.Skip(2).ToArray();
            // -1 lets Replace take any count from one up, and 0 marks an unknown kind; for example
            // "rename\t5\tOre" has one argument against the two expected and is refused.
            var expected = fields[0] switch
            {
                Create or Rename or Evict or Assign => 2,
                Delete or Unassign => 1,
                Replace => -1,
                _ => 0,
            };
            if (expected == 0 || (expected > 0 && arguments.Length != expected))
            {
                return false;
            }

            mutation = new GroupRegistryMutation(fields[0], playerId, arguments);
            return true;
        }

        /// <summary>The registry with this change, or the same registry when it can't apply.</summary>
        public GroupRegistry ApplyTo(GroupRegistry registry)
        {
            // For Unassign, Arguments[0] is an item type, so this lookup goes unused in that case.
            var group = registry.GetGroup(Arguments[0]);
            switch (Kind)
            {
                case Create:
                    // Create is refused for a blank name, a name whose key already exists, an
                    // empty id or an id already taken.
                    var name = DisplayNameSanitizer.Sanitize(Arguments[0]);
                    return name is null || group is not null || Arguments[1].Length == 0 ||
                           registry.GetGroupById(Arguments[1]) is not null
                        ? registry
                        : registry.WithGroup(new GroupDefinition(Arguments[1], name));
                case Delete:
                    return group is null || BuiltInGroups.IsLocked(group) ? registry : registry.Without(group);
                case Rename:
                    // Locked is tested here because WithRenamedGroup only checks names; its
                    // ArgumentException for an empty or duplicate name becomes an unchanged
                    // registry through TryChange.
                    return group is null || BuiltInGroups.IsLocked(group) ? registry : TryChange(registry, r => r.WithRenamedGroup(Arguments[0], Arguments[1]));
                case Evict:
                    // An unknown group makes the registry throw, which TryChange turns into the
                    // unchanged registry.
                    return TryChange(registry, r => r.WithEvictMismatching(Arguments[0], Arguments[1] == "1"));
                case Assign:
                    // WithItemTypes also strips the type from every other group, so it ends in
                    // exactly one group; a type already present is dropped again by
                    // GroupDefinition's Distinct.
                    return group is null || BuiltInGroups.IsLocked(group) || Arguments[1].Length == 0
                        ? registry
                        : registry.WithItemTypes(group, group.ItemTypes.Concat(new[] { Arguments[1] }).ToArray());
                case Unassign:
                    // GetGroupForItem yields the holder's name, looked up again for its
                    // definition; a type held by no group leaves the registry unchanged.
                    return registry.GetGroup(registry.GetGroupForItem(Arguments[0])) is { } holder
                        ? registry.Replace(holder, holder.WithItemTypes(holder.ItemTypes.Where(type => type != Arguments[0])))
                        : registry;
                case Replace:
                    return group is null || BuiltInGroups.IsLocked(group)
                        ? registry
                        : registry.WithItemTypes(group, Arguments.Skip(1).Where(type => type.Length > 0).Distinct().ToArray());
                default:
                    return registry;
            }
        }

        /// <summary>
        /// Only ArgumentException, which the registry's With methods throw for unknown groups and
        /// empty or duplicate names, is caught; anything else still propagates.
        /// </summary>
        private static GroupRegistry TryChange(GroupRegistry registry, Func<GroupRegistry, GroupRegistry> change)
        {
            try
            {
                return change(registry);
            }
            catch (ArgumentException)
            {
                // Returning the same instance lets GroupRegistryRpc's ReferenceEquals check skip
                // rewriting the anchor ZDO.
                return registry;
            }
        }
    }
}
