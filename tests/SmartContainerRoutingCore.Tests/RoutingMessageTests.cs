/*
 * Checks RoutingMessage wording. Describe rounds the distance, so 2.6 becomes 3 m, and adds ward
 * and relay notes. Combine keeps four lines and then adds an "and N more" line.
 */
namespace SmartContainerRouting.Core.Tests;

public class RoutingMessageTests
{
    [Theory]
    [InlineData(true, null, false, false, "Evicted 1 Stone to an ungrouped chest (3 m)")]
    [InlineData(false, "Ore", true, true, "Routed 1 Stone to [Ore] (3 m, inside ward, via another player)")]
    public void DescribesMove(bool eviction, string? group, bool ward, bool relayed, string expected)
    {
        Assert.Equal(expected, RoutingMessage.Describe("Stone", 1, eviction, group, 2.6, ward, relayed));
    }

    [Theory]
    [InlineData(4, "a\nb\nc\nd")]
    [InlineData(6, "a\nb\nc\nd\nand 2 more")]
    public void CombineCapsLines(int count, string expected)
    {
        Assert.Equal(expected, RoutingMessage.Combine("abcdef".Take(count).Select(c => c.ToString()).ToList()));
    }
}
