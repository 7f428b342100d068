/*
 * Tests GroupRegistryCache, which decodes a registry from a source string through the function it
 * is given and remembers the last result. _decodes counts how often that function runs.
 */
namespace SmartContainerRouting.Core.Tests;

public class GroupRegistryCacheTests
{
    private int _decodes;

    /// <summary>
    /// The decoder builds a registry with one group whose id and name are both the source text, so
    /// a test can see which source was decoded.
    /// </summary>
    private GroupRegistryCache NewCache() => new(source =>
    {
        _decodes++;
        return Registry.Of((source, source, false, new string[0]));
    });

    [Fact]
    public void DecodesOnlyWhenTheSourceChanges()
    {
        // Going from "a" to "a" reuses the same instance, but going on to "b" and back to "a"
        // decodes again. Only the latest source is remembered, so the count is 3.
        var cache = NewCache();
        var first = cache.Get("a");

        Assert.Same(first, cache.Get("a"));
        Assert.Equal("b", cache.Get("b").Groups[0].Id);
        cache.Get("a");
        Assert.Equal(3, _decodes);
    }

    [Fact]
    public void SetSeedsTheMemoWithoutDecoding()
    {
        // Set stores a registry under a source, so the next Get of that source returns it without
        // decoding.
        var cache = NewCache();
        var seeded = Registry.Of(("s", "Seed", false, new string[0]));
        cache.Set("blob", seeded);

        Assert.Same(seeded, cache.Get("blob"));
        Assert.Equal(0, _decodes);
    }

    [Fact]
    public void TryGetOfNullIsEmptyAndKeepsTheMemo()
    {
        // TryGet of null reports false with an empty registry and does not forget the remembered
        // "a".
        var cache = NewCache();
        cache.Get("a");

        Assert.False(cache.TryGet(null, out var registry));
        Assert.Empty(registry.Groups);
        Assert.True(cache.TryGet("a", out _));
        Assert.Equal(1, _decodes);
    }
}
