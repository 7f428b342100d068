/*
 * Tests ContainerSettingsCodec. Encode writes strings and bools through two callbacks, and Decode
 * reads them back through two lookups. The group is stored as a name under SCR_Group and as an id
 * under SCR_GroupId, with the registry in use deciding which id is written.
 */
namespace SmartContainerRouting.Core.Tests;

public class ContainerSettingsCodecTests
{
    private static readonly GroupRegistry Before = Registry.Of(("g1", "Ore", false, new string[0]));

    /// <summary>
    /// Both setter callbacks write into one dictionary. getExisting stands in for the values
    /// already stored on the chest.
    /// </summary>
    private static Dictionary<string, object> Encode(
        ContainerSettings settings, GroupRegistry? groups, Func<string, string?>? existing = null)
    {
        var stored = new Dictionary<string, object>();
        ContainerSettingsCodec.Encode(settings, (k, v) => stored[k] = v, (k, v) => stored[k] = v, groups,
            getExisting: existing);
        return stored;
    }

    /// <summary>
    /// A missing or non-string key reads as null, and a bool reads as false unless it was stored as
    /// true.
    /// </summary>
    private static ContainerSettings Decode(Dictionary<string, object> stored, GroupRegistry? groups) =>
        ContainerSettingsCodec.Decode(k => stored.GetValueOrDefault(k) as string,
            k => stored.GetValueOrDefault(k) is true, groups);

    [Theory]
    [InlineData("Chest A", "Ore", true, true)]
    [InlineData(null, null, false, false)]
    public void RoundTripsThroughDictionaries(string? name, string? group, bool evict, bool priority)
    {
        var settings = new ContainerSettings(name, group, evict, priority);

        Assert.Equal(settings, Decode(Encode(settings, Before), Before));
    }

    [Fact]
    public void ChestOfRenamedGroupDecodesToNewName()
    {
        // The chest stores id g1. After the registry renames g1 to Metal, decoding follows the id
        // and gives the new name in lower case.
        var stored = Encode(new ContainerSettings(null, "Ore"), Before);

        Assert.Equal("metal", Decode(stored, Registry.Of(("g1", "Metal", false, new string[0]))).GroupName);
    }

    [Theory]
    [InlineData(" ORE ", false, "g1")]
    [InlineData("Wood", false, "")]
    [InlineData("Ore", true, "")]
    public void StoredIdKeptWithoutRegistryOnlyWhileStoredNameMatches(string storedName, bool withRegistry, string expected)
    {
        // getExisting gives storedName for SCR_Group and g1 for any other key. With no registry
        // (null), the old id g1 is kept only while the stored name matches "ore" after trimming
        // and ignoring case. An empty registry does not know g1, so the id is written empty.
        var stored = Encode(new ContainerSettings(null, "ore"), withRegistry ? GroupRegistry.Empty : null,
            k => k == "SCR_Group" ? storedName : "g1");

        Assert.Equal(expected, stored["SCR_GroupId"]);
    }
}
