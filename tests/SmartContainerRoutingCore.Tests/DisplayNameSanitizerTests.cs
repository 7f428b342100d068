/*
 * Checks that Sanitize trims the name, removes only the < and > characters (so "<b>Ore</b>"
 * becomes "bOre/b"), and gives null for null, blank or bracket-only input. Longer names are cut to
 * 32 characters: the 36-character input keeps "…012345".
 */
namespace SmartContainerRouting.Core.Tests;

public class DisplayNameSanitizerTests
{
    [Theory]
    [InlineData(null, null)]
    [InlineData(" \t ", null)]
    [InlineData("<>", null)]
    [InlineData("  <b>Ore</b> ", "bOre/b")]
    [InlineData("abcdefghijklmnopqrstuvwxyz0123456789", "abcdefghijklmnopqrstuvwxyz012345")]
    public void TrimsStripsMarkupAndTruncates(string? input, string? expected)
    {
        Assert.Equal(expected, DisplayNameSanitizer.Sanitize(input));
    }
}
