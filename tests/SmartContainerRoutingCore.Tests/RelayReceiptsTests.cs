/*
 * Checks RelayReceipts, static helpers over a semicolon-separated string of sender:request:added
 * entries. Add appends an entry and can keep only the newest ones. TryFind returns the added
 * amount for a sender and request id.
 */
namespace SmartContainerRouting.Core.Tests;

public class RelayReceiptsTests
{
    [Fact]
    public void FindsReceiptBySenderAndRequestId()
    {
        var stored = RelayReceipts.Add(RelayReceipts.Add(null, 7, 100, 3), 8, 100, 5);

        Assert.True(RelayReceipts.TryFind(stored, 8, 100, out var added));
        Assert.Equal(5, added);
        Assert.False(RelayReceipts.TryFind(stored, 7, 101, out _));
    }

    [Fact]
    public void CapacityKeepsTheNewest()
    {
        // The fifth argument, 2, limits the string to two entries, so adding the third drops the
        // first.
        var stored = RelayReceipts.Add(RelayReceipts.Add(RelayReceipts.Add(null, 1, 1, 1, 2), 1, 2, 2, 2), 1, 3, 3, 2);

        Assert.False(RelayReceipts.TryFind(stored, 1, 1, out _));
        Assert.True(RelayReceipts.TryFind(stored, 1, 2, out _));
        Assert.True(RelayReceipts.TryFind(stored, 1, 3, out _));
    }

    [Fact]
    public void CorruptSegmentsAreSkipped()
    {
        // Only 3:4:5 has three numeric parts, so it is the one entry found and the one Add keeps.
        const string stored = "junk;1:2;;3:4:5;x:1:2;1:2:3:4";

        Assert.True(RelayReceipts.TryFind(stored, 3, 4, out var added));
        Assert.Equal(5, added);
        Assert.Equal("3:4:5;9:9:1", RelayReceipts.Add(stored, 9, 9, 1));
    }
}
