/*
 * Pairs an item type with the world position that routing measures distances from; both are fixed
 * at construction.
 */
namespace SmartContainerRouting.Core.Routing
{
    /// <summary>
    /// One item stack presently owned by a routable container.
    /// </summary>
    public sealed class PlacedItem
    {
        public string ItemType { get; }

        public Position Position { get; }

        public PlacedItem(string itemType, Position position)
        {
            ItemType = itemType;
            Position = position;
        }
    }
}
