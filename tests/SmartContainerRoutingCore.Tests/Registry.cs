/*
 * Test helpers that turn id, name, strict flag and item-type tuples into a GroupRegistry, offer
 * the built-in Locked group as one such tuple, and serialize a registry to text.
 */
namespace SmartContainerRouting.Core.Tests;

internal static class Registry
{
    public static readonly (string, string, bool, string[]) Locked =
        (BuiltInGroups.LockedId, BuiltInGroups.LockedName, false, new string[0]);

    public static GroupRegistry Of(params (string Id, string Name, bool Strict, string[] Types)[] groups) =>
        new(groups.Select(g => new GroupDefinition(g.Id, g.Name, g.Types, g.Strict)));

    public static string Text(GroupRegistry registry) => GroupRegistryCodec.Serialize(registry);
}
