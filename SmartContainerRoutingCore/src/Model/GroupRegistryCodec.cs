/*
 * Stores a group registry as one plain-text string: a version line, then one line per group with
 * its id, name, strict flag (0 or 1) and item types as tab-separated fields (see FieldText). An
 * empty string is the empty registry. Anything else that doesn't parse, or that holds two groups
 * with one id or one name, is refused.
 */
using System.Collections.Generic;
using System.Linq;
using SmartContainerRouting.Core.Text;

namespace SmartContainerRouting.Core.Model
{
    public static class GroupRegistryCodec
    {
        private const string Header = "SCR-groups 1";

        public static string Serialize(GroupRegistry registry) =>
            string.Join("\n", new[] { Header }.Concat(registry.Groups.Select(group => FieldText.Join(
                new[] { group.Id, group.Name, group.EvictMismatching ? "1" : "0" }.Concat(group.ItemTypes)))));

        /// <summary>False with <see cref="GroupRegistry.Empty"/> for a blob that doesn't decode.</summary>
        public static bool TryDeserialize(string? blob, out GroupRegistry registry)
        {
            registry = GroupRegistry.Empty;
            if (string.IsNullOrEmpty(blob))
            {
                return true;
            }

            var lines = blob!.Split('\n');
            if (lines[0] != Header)
            {
                return false;
            }

            var groups = new List<GroupDefinition>();
            foreach (var line in lines.Skip(1))
            {
                var fields = FieldText.Split(line);
                if (fields is null || fields.Length < 3 || fields[0].Length == 0 ||
                    (fields[2] != "0" && fields[2] != "1") ||
                    fields[1].Length == 0 ||
                    groups.Any(group => group.Id == fields[0] ||
                                        GroupNameNormalizer.Normalize(group.Name) == GroupNameNormalizer.Normalize(fields[1])))
                {
                    return false;
                }

                groups.Add(new GroupDefinition(fields[0], fields[1], fields.Skip(3), fields[2] == "1"));
            }

            registry = new GroupRegistry(groups);
            return true;
        }
    }
}
