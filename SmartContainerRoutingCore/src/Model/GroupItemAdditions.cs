/*
 * Works out which item types Add Contents would give a group: the distinct types not in it yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartContainerRouting.Core.Model
{
    public static class GroupItemAdditions
    {
        public static IReadOnlyList<string> Missing(GroupRegistry registry, string groupName, IEnumerable<string> itemTypes)
        {
            var present = registry.GetGroup(groupName)?.ItemTypes ?? Array.Empty<string>();
            return itemTypes
                .Distinct(StringComparer.Ordinal)
                .Where(type => !present.Contains(type, StringComparer.Ordinal))
                .ToArray();
        }
    }
}
