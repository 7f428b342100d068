/*
 * Checks RelayLedger<string>, which is driven by handing a time to Tick. A started request
 * reappears in Resend at each interval. After the resends it comes back in GiveUp, and its target
 * cools down. TryComplete succeeds only once for a request id.
 */
namespace SmartContainerRouting.Core.Tests;

public class RelayLedgerTests
{
    [Fact]
    public void ResendsEachIntervalThenGivesUpWithCooldown()
    {
        // With these arguments, a request started at 0 is resent at 5 and 10 and given up at 15.
        // Its target then cools down until 45, which is 15 plus 30.
        var ledger = new RelayLedger<string>(5, 3, 30);
        var id = ledger.Start("chest", "wood", 0);

        Assert.Empty(ledger.Tick(4.9).Resend);
        Assert.Equal(id, Assert.Single(ledger.Tick(5).Resend).RequestId);
        Assert.Empty(ledger.Tick(9.9).Resend);
        Assert.Single(ledger.Tick(10).Resend);
        var due = ledger.Tick(15);

        Assert.Empty(due.Resend);
        Assert.Equal(id, Assert.Single(due.GiveUp).RequestId);
        Assert.Equal(0, ledger.PendingCount);
        Assert.True(ledger.IsCoolingDown("chest", 44.9));
        Assert.False(ledger.IsCoolingDown("chest", 45));
        Assert.False(ledger.IsCoolingDown("other", 20));
    }

    [Fact]
    public void OnlyTheFirstAnswerCompletesARequest()
    {
        var ledger = new RelayLedger<string>(5, 3, 30);
        var first = ledger.Start("a", "wood", 0);
        // A second pending request shows that completing the first one leaves only this one
        // counted.
        ledger.Start("b", "stone", 0);

        Assert.True(ledger.TryComplete(first, out var request));
        Assert.Equal("wood", request.Payload);
        Assert.False(ledger.TryComplete(first, out _));
        Assert.Equal(1, ledger.PendingCount);
    }
}
