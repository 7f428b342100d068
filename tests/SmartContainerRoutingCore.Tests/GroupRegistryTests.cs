/*
 * Tests name lookup and renaming on GroupRegistry.
 */
namespace SmartContainerRouting.Core.Tests;

public class GroupRegistryTests
{
    private static readonly GroupRegistry Groups = Registry.Of(
        ("g1", "Ore", false, new string[0]),
        ("g2", "Wood", false, new string[0]));

    [Fact]
    public void GetGroupMatchesNormalizedName()
    {
        // Lookup trims, strips markup and ignores case, so "  <ORE> " finds g1.
        Assert.Equal("g1", Groups.GetGroup("  <ORE> ")!.Id);
    }

    /// <summary>
    /// Renaming throws ArgumentException for an old name that does not exist, a new name that
    /// sanitizes to nothing, or a new name that another group already holds, compared without case.
    /// </summary>
    [Theory]
    [InlineData("Ghost", "New")]
    [InlineData("Ore", " <> ")]
    [InlineData("Ore", " WOOD ")]
    public void WithRenamedGroupThrowsForMissingEmptyOrDuplicate(string oldName, string newName)
    {
        Assert.Throws<ArgumentException>(() => Groups.WithRenamedGroup(oldName, newName));
    }

    [Fact]
    public void WithRenamedGroupAllowsCaseOnlyChange()
    {
        // A change of case only is allowed, since the only group it clashes with is itself, and
        // the id stays g1.
        var renamed = Groups.WithRenamedGroup("ore", "ORE").GetGroup("ore")!;

        Assert.Equal(("g1", "ORE"), (renamed.Id, renamed.Name));
    }
}
