/*
 * Tests GroupNameSuggestion.Suggest, which proposes a group name from a chest's stacks and avoids
 * names the registry already uses.
 */
namespace SmartContainerRouting.Core.Tests;

public class GroupNameSuggestionTests
{
    private static string? Suggest(GroupRegistry registry, params (string Name, int Count)[] stacks) =>
        GroupNameSuggestion.Suggest(stacks.Select(s => new KeyValuePair<string, int>(s.Name, s.Count)), registry);

    [Fact]
    public void PicksLargestTotalThenOrdinalName()
    {
        // "Stone" and "<Stone>" sanitize to the same name, so they total 6 and beat Wood's 5. A
        // 2–2 tie goes to "A" by ordinal order, in which upper case sorts first. A name that is
        // blank after sanitizing gives null.
        Assert.Equal("Stone", Suggest(GroupRegistry.Empty, ("Wood", 5), ("Stone", 3), ("<Stone>", 3)));
        Assert.Equal("A", Suggest(GroupRegistry.Empty, ("b", 2), ("A", 2)));
        Assert.Null(Suggest(GroupRegistry.Empty, ("  ", 9)));
    }

    [Fact]
    public void AddsFirstFreeSuffixWhenNameIsTaken()
    {
        var registry = Registry.Of(("g1", "stone", false, new string[0]), ("g2", "Stone 2", false, new string[0]));

        // "stone" takes Stone regardless of case and "Stone 2" is also taken, so the first free
        // suffix is 3.
        Assert.Equal("Stone 3", Suggest(registry, ("Stone", 1)));
    }

    [Fact]
    public void SuffixedNameFitsMaxLength()
    {
        // The name is 32 characters. Adding " 2" would go past 32, so the base is cut to make
        // room, and the expected result has just 29 letters and one space before the 2.
        var name = new string('a', 29) + " bc";
        var registry = Registry.Of(("g1", name, false, new string[0]));

        Assert.Equal(new string('a', 29) + " 2", Suggest(registry, (name, 1)));
    }
}
