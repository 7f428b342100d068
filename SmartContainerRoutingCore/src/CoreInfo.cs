/*
 * Exposes the core library's version string as a fixed value.
 */
namespace SmartContainerRouting.Core;

public static class CoreInfo
{
    public static string Version => "0.2.3";
}
