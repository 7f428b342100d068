/*
 * Tests NewArrivalFilter, which picks out the stacks that arrived in a container by comparing item
 * counts with a budget.
 */
namespace SmartContainerRouting.Core.Tests;

public class NewArrivalFilterTests
{
    private static ItemTypeQuantity Q(string type, int stack) => new(type, stack);

    [Fact]
    public void SelectsOnlyWholeStacksThatFitTheArrivedAmount()
    {
        var current = new[] { Q("wood", 10), Q("wood", 5), Q("stone", 4) };

        // Wood went from 10 to 15, so 5 arrived, and stone 4 is new. Only the stacks that fit
        // these amounts are picked: wood 5 and stone 4, not wood 10.
        var selected = NewArrivalFilter.SelectGenuinelyNew(new[] { Q("wood", 10) }, current, current, q => q);

        Assert.Equal(new[] { current[1], current[2] }, selected);
    }

    [Fact]
    public void BudgetIsSpentInCandidateOrder()
    {
        var candidates = new[] { Q("wood", 3), Q("wood", 4), Q("wood", 2) };

        // With a budget of 5 wood, the 3-stack is taken, leaving 2. The 4-stack no longer fits,
        // but the 2-stack does.
        var selected = NewArrivalFilter.SelectWithinBudget(new Dictionary<string, int> { ["wood"] = 5 }, candidates, q => q);

        Assert.Equal(new[] { candidates[0], candidates[2] }, selected);
    }
}
