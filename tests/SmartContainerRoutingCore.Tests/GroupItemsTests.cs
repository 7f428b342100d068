/*
 * Tests four helpers that work out what changes when item types are put into a group, each
 * matching the group name without regard to case or spaces.
 */
namespace SmartContainerRouting.Core.Tests;

public class GroupItemsTests
{
    private static readonly GroupRegistry Groups = Registry.Of(
        ("g1", "Ore", false, new[] { "Copper" }),
        ("g2", "Wood", false, new[] { "Oak", "Pine" }));

    [Fact]
    public void AdditionsAreDistinctTypesNotInTheGroup()
    {
        // Missing keeps the first occurrence of each type that is not in the target group, in
        // input order. Oak counts as missing from Ore even though Wood holds it. Every type is
        // missing for a group the registry lacks.
        Assert.Equal(new[] { "Gem", "Oak" }, GroupItemAdditions.Missing(Groups, "ORE", new[] { "Copper", "Gem", "Gem", "Oak" }));
        Assert.Equal(new[] { "Copper" }, GroupItemAdditions.Missing(Groups, "Ghost", new[] { "Copper", "Copper" }));
    }

    [Fact]
    public void TransfersNameTypesMovingOutOfOtherGroups()
    {
        // Copper is already in Ore, so the distinct newcomers are Pine, Gem and Oak, making 3.
        // Pine and Oak leave Wood and are listed in input order through the display function.
        var text = GroupItemTransfers.Describe(Groups, "ore", new[] { "Copper", "Pine", "Gem", "Oak", "Pine" }, t => t.ToUpperInvariant());

        Assert.Equal("Added 3 item types to [Ore]\nMoved from [Wood]: PINE, OAK", text);
    }

    [Fact]
    public void TransferToNewGroupUsesSanitizedNameAndSingular()
    {
        // The target name is sanitized (" <New> " becomes "New"), and a count of 1 takes the
        // singular "item type".
        Assert.Equal("Added 1 item type to [New]", GroupItemTransfers.Describe(Groups, " <New> ", new[] { "Gem" }, t => t));
    }

    [Fact]
    public void TransferIsNullWhenNothingChangesGroup()
    {
        // Nothing changes group when every type is already in Ore, so the description is null.
        Assert.Null(GroupItemTransfers.Describe(Groups, "Ore", new[] { "Copper" }, t => t));
    }

    [Fact]
    public void PinCandidatesAreDistinctChestTypesLessOthers()
    {
        // InChest keeps each chest type once, in first-seen order, minus the types given as
        // others.
        Assert.Equal(new[] { "A", "C" }, ItemPinCandidates.Build(new[] { "A", "B", "A", "C" }, new[] { "B" }).InChest);
    }
}
