/*
 * Tests LoopWatch(3, 10), which reports a key once it is recorded 3 times within a window of 10
 * time units. It reports at most once per window for each key.
 */
namespace SmartContainerRouting.Core.Tests;

public class LoopWatchTests
{
    [Fact]
    public void ThresholdWithinWindowReportsOncePerWindowPerKey()
    {
        // Records at 0, 4 and 8 make three within 10, so the call at 8 reports, and "other" does
        // not count toward "k". The call at 12 is still inside the reported window. A fresh burst
        // at 25, 26 and 27 reports again at 27.
        var watch = new LoopWatch(3, 10);

        Assert.False(watch.Record("k", 0));
        Assert.False(watch.Record("k", 4));
        Assert.False(watch.Record("other", 5));
        Assert.True(watch.Record("k", 8));
        Assert.False(watch.Record("k", 12));
        Assert.False(watch.Record("k", 25));
        Assert.False(watch.Record("k", 26));
        Assert.True(watch.Record("k", 27));
    }

    [Fact]
    public void MovesSpreadWiderThanTheWindowDoNotReport()
    {
        var watch = new LoopWatch(3, 10);
        watch.Record("k", 0);
        watch.Record("k", 5);

        // Times 0, 5 and 10 span exactly 10, which is too wide, so nothing is reported.
        Assert.False(watch.Record("k", 10));
    }
}
