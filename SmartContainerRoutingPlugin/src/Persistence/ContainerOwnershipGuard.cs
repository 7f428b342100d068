namespace SmartContainerRouting.Plugin.Persistence
{
    /// <summary>Only the machine that holds a chest writes its ZDO; others ask the holder.</summary>
    internal static class ContainerOwnershipGuard
    {
        public static bool CanWrite(ZNetView nview)
        {
            return nview != null && nview.IsValid() && nview.IsOwner();
        }
    }
}
