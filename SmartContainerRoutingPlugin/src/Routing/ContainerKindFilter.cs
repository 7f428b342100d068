namespace SmartContainerRouting.Plugin.Routing
{
    /// <summary>
    /// Routing touches player-built storage only: not tombstones, not world or dungeon chests
    /// (they are no built pieces), not the hold of a ship or cart (it belongs to the vehicle).
    /// </summary>
    internal static class ContainerKindFilter
    {
        public static bool IsRoutable(Container container)
        {
            return container != null
                && container.GetComponent<Piece>() != null
                && container.GetComponent<TombStone>() == null
                && container.m_rootObjectOverride == null;
        }
    }
}
