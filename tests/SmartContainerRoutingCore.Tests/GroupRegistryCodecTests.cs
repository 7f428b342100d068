/*
 * Tests GroupRegistryCodec's text form, whose header line is followed by one tab-separated line
 * per group. A value that fails to parse is refused as a whole.
 */
namespace SmartContainerRouting.Core.Tests;

public class GroupRegistryCodecTests
{
    /// <summary>
    /// Flattens each group into one comparable string, so a round trip can be checked field by
    /// field and in order.
    /// </summary>
    private static IEnumerable<string> Shape(GroupRegistry registry) =>
        registry.Groups.Select(g => $"{g.Id}|{g.Name}|{g.EvictMismatching}|{string.Join("|", g.ItemTypes)}");

    [Fact]
    public void RoundTripKeepsTabsPercentSignsAndNewlines()
    {
        // Ids, names and item types hold tabs, percent signs, "%25" and line breaks, which must
        // all come back unchanged.
        var registry = Registry.Of(
            ("id\t1%", "A\tb%25\nc", true, new[] { "x\ty", "50%", "l1\r\nl2" }),
            ("g2", "Plain", false, new string[0]));

        Assert.True(GroupRegistryCodec.TryDeserialize(GroupRegistryCodec.Serialize(registry), out var back));
        Assert.Equal(Shape(registry), Shape(back));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("")]
    public void EmptyBlobIsTheEmptyRegistry(string? blob)
    {
        Assert.True(GroupRegistryCodec.TryDeserialize(blob, out var registry));
        Assert.Empty(registry.Groups);
    }

    /// <summary>
    /// The refused cases are: no header; a flag other than 0 or 1; a missing field; a bad "%zz"
    /// escape; a repeated id; and two names that differ only in case. Each refusal gives the shared
    /// GroupRegistry.Empty instance.
    /// </summary>
    [Theory]
    [InlineData("garbage")]
    [InlineData("SCR-groups 1\ng1\tOre\t2")]
    [InlineData("SCR-groups 1\ng1\tOre")]
    [InlineData("SCR-groups 1\ng1\tO%zz\t0")]
    [InlineData("SCR-groups 1\ng1\tOre\t0\ng1\tWood\t0")]
    [InlineData("SCR-groups 1\ng1\tOre\t0\ng2\tORE\t1")]
    public void CorruptBlobIsRefusedWithEmptyRegistry(string blob)
    {
        Assert.False(GroupRegistryCodec.TryDeserialize(blob, out var registry));
        Assert.Same(GroupRegistry.Empty, registry);
    }

    [Fact]
    public void RegistryCreatedByMutationWithMarkupEdgedNameSurvives()
    {
        // The name starts with "<>", which sanitizing removes, and a registry built this way must
        // still round-trip.
        var registry = GroupRegistryMutation.CreateGroup("<> Ore", 1, "g1").ApplyTo(GroupRegistry.Empty);

        Assert.True(GroupRegistryCodec.TryDeserialize(GroupRegistryCodec.Serialize(registry), out var back));
        Assert.Equal(Shape(registry), Shape(back));
    }
}
