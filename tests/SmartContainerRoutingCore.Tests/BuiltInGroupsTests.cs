/*
 * Checks BuiltInGroups.IsLocked, which counts a key as locked in two cases. The first is when the
 * key names the group whose id is BuiltInGroups.LockedId; " LOCKED " still matches, so case and
 * outer spaces are ignored. The second is when the registry has no such group and the key itself
 * reads locked. A user group that is only named Locked, under another id, does not count, and a
 * null key is never locked.
 */
namespace SmartContainerRouting.Core.Tests;

public class BuiltInGroupsTests
{
    [Theory]
    [InlineData("builtin", " LOCKED ", true)]
    [InlineData("user", "Locked", false)]
    [InlineData("none", "locked", true)]
    [InlineData("none", "Ore", false)]
    [InlineData("none", null, false)]
    public void LockedIsKnownByIdOrByItsOwnMissingKey(string registry, string? key, bool expected)
    {
        // The builtin registry holds the real LockedId group. The user registry holds a look-alike
        // under id u1. Any other value gets the empty registry, which tests the fallback to the
        // key's own text.
        var groups = registry switch
        {
            "builtin" => Registry.Of(("x", "Ore", false, new string[0]), (BuiltInGroups.LockedId, "Locked", false, new string[0])),
            "user" => Registry.Of(("u1", "Locked", false, new string[0])),
            _ => GroupRegistry.Empty,
        };

        Assert.Equal(expected, BuiltInGroups.IsLocked(groups, key));
    }
}
