/*
 * Carries an item type and a stack count as one immutable pair, which NewArrivalFilter sums per
 * type and spends against its budget.
 */
using System.Collections.Generic;

namespace SmartContainerRouting.Core.Routing
{
    /// <summary>
    /// One item type and its stack count in one container, used by
    /// <see cref="NewArrivalFilter"/>.
    /// </summary>
    public sealed class ItemTypeQuantity
    {
        public string ItemType { get; }

        public int Stack { get; }

        public ItemTypeQuantity(string itemType, int stack)
        {
            ItemType = itemType;
            Stack = stack;
        }
    }
}
