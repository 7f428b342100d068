/*
 * Checks RelayReachability's blocking marks on a chest, a holder and a state. An unanswered mark
 * blocks the chest for that holder whatever the state. A refusal blocks only the exact chest,
 * holder and state. GroupsChanged clears refusals, and PlayersChanged clears unanswered marks.
 */
namespace SmartContainerRouting.Core.Tests;

public class RelayReachabilityTests
{
    [Fact]
    public void UnansweredBlocksOnlyForTheSameHolder()
    {
        var marks = new RelayReachability();
        marks.MarkUnanswered("c", 1);

        // 99 is just some state; an unanswered mark ignores it, so only a change of chest or
        // holder unblocks.
        Assert.True(marks.IsBlocked("c", 1, 99));
        Assert.False(marks.IsBlocked("c", 2, 99));
        Assert.False(marks.IsBlocked("d", 1, 99));
    }

    [Fact]
    public void RefusalBlocksOnlyForTheSameHolderAndState()
    {
        var marks = new RelayReachability();
        marks.MarkRefused("c", 1, 7);

        Assert.True(marks.IsBlocked("c", 1, 7));
        Assert.False(marks.IsBlocked("c", 1, 8));
        Assert.False(marks.IsBlocked("c", 2, 7));
    }

    [Fact]
    public void GroupsChangedDropsRefusalsButKeepsUnansweredMarks()
    {
        var marks = new RelayReachability();
        marks.MarkUnanswered("a", 1);
        marks.MarkRefused("b", 1, 7);
        marks.GroupsChanged();

        Assert.True(marks.IsBlocked("a", 1, 0));
        Assert.False(marks.IsBlocked("b", 1, 7));
        marks.PlayersChanged();
        Assert.False(marks.IsBlocked("a", 1, 0));
    }
}
