/*
 * The item types a new group is seeded with: a chest's distinct types, less the other ones given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartContainerRouting.Core.Model
{
    public sealed class ItemPinCandidates
    {
        private ItemPinCandidates(IReadOnlyList<string> inChest)
        {
            InChest = inChest;
        }

        public IReadOnlyList<string> InChest { get; }

        public static ItemPinCandidates Build(IEnumerable<string> chestItemTypes, IEnumerable<string> otherTypes)
        {
            var others = new HashSet<string>(otherTypes, StringComparer.Ordinal);
            return new ItemPinCandidates(chestItemTypes
                .Distinct(StringComparer.Ordinal)
                .Where(type => !others.Contains(type))
                .ToArray());
        }
    }
}
