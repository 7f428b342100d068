/*
 * Tests GroupReference. Resolve turns a stored group id and name into a current group name, and
 * WasDeleted tells whether the group behind a name vanished between two registries.
 */
namespace SmartContainerRouting.Core.Tests;

public class GroupReferenceTests
{
    private static readonly GroupRegistry Before = Registry.Of(("g1", "Ore", false, new string[0]));

    /// <summary>
    /// A known id wins and gives the registry's current name in lower case ("metal"). An unknown id
    /// falls back to the stored name, trimmed and lower-cased. Without a registry the stored name
    /// is used as well, and when id and name are both null the result is null.
    /// </summary>
    [Theory]
    [InlineData("g1", "Ore", true, "metal")]
    [InlineData("gX", " ORE ", true, "ore")]
    [InlineData("g1", "Ore", false, "ore")]
    [InlineData(null, null, true, null)]
    public void ResolvePrefersKnownIdOverStoredName(string? id, string? name, bool withRegistry, string? expected)
    {
        var registry = withRegistry ? Registry.Of(("g1", "Metal", false, new string[0])) : null;

        Assert.Equal(expected, GroupReference.Resolve(id, name, registry));
    }

    [Theory]
    [InlineData("unknown", false)]
    [InlineData("renamed", false)]
    [InlineData("deleted", true)]
    public void WasDeletedOnlyWhenTheIdIsGone(string change, bool expected)
    {
        // With no earlier registry nothing counts as deleted. A rename keeps id g1, so it is not a
        // deletion. In the deleted case g1 is gone, and that counts as deleted even though a new
        // group g2 now carries the name Ore.
        var previous = change == "unknown" ? null : Before;
        var current = change == "deleted"
            ? Registry.Of(("g2", "Ore", false, new string[0]))
            : Registry.Of(("g1", "Metal", false, new string[0]));

        Assert.Equal(expected, GroupReference.WasDeleted(previous, current, "ore"));
    }
}
