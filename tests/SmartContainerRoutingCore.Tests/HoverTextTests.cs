/*
 * Tests the hover text of the group button and the extra line shown on a container.
 */
namespace SmartContainerRouting.Core.Tests;

public class HoverTextTests
{
    [Fact]
    public void ButtonHoverWithoutGroup()
    {
        // With no group the text says so, and any items passed in are ignored.
        Assert.Equal("Open group settings\nNo group assigned", GroupButtonHover.Describe(null, new[] { "x" }));
    }

    [Fact]
    public void ButtonHoverWithEmptyGroup()
    {
        Assert.Equal("Open group settings\nItems in current group [Ore]:\n(none yet, use Add Contents)",
            GroupButtonHover.Describe("Ore", new string[0]));
    }

    [Fact]
    public void ButtonHoverSortsDistinctItemsAndCapsThem()
    {
        // Eleven entries with "a" twice leave 10 distinct items. They are sorted, the first 8 are
        // listed, and "+2 more" stands for the rest.
        var items = new[] { "j", "i", "h", "g", "f", "e", "d", "c", "b", "a", "a" };

        Assert.Equal("Open group settings\nItems in current group [Ore]:\na\nb\nc\nd\ne\nf\ng\nh\n+2 more",
            GroupButtonHover.Describe("Ore", items));
    }

    [Fact]
    public void ContainerHoverIsNullWithNothingToSay()
    {
        // A container without a group gets no extra line, even with its strict setting on and a
        // name given.
        Assert.Null(ContainerHoverText.BuildExtraLine(new ContainerSettings("Box", null, evictNonGroupItems: true), _ => "X"));
    }

    [Fact]
    public void ContainerHoverFallsBackToKeyAndSettingsStrictness()
    {
        // The lookup knows no name, so the bracket shows the key as the settings hold it ("ore").
        // Strictness comes from the settings, and the ward note appears only when isWarded is set.
        Assert.Equal("[ore] | Strict: only group items | Routes within this ward only",
            ContainerHoverText.BuildExtraLine(new ContainerSettings(null, "Ore", evictNonGroupItems: true), _ => null, isWarded: true));
    }

    [Fact]
    public void ContainerHoverPrefersLiveGroupStrictness()
    {
        // The live group says it is not strict, which overrides the settings' true, so only the
        // bracketed name is shown.
        Assert.Equal("[Ore]", ContainerHoverText.BuildExtraLine(
            new ContainerSettings(null, "Ore", evictNonGroupItems: true), _ => "Ore", _ => false));
    }
}
