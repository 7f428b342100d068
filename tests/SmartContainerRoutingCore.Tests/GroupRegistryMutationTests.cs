/*
 * Tests GroupRegistryMutation, the single change that is sent as text and applied to a group
 * registry. The base registry holds Locked, Ore (Copper, Tin) and Wood (Oak). Every change goes
 * through Apply, so each test also checks that the mutation survives its own text form before it
 * is applied. The refusal cases check that a rejected change leaves the registry text exactly as
 * it was.
 */
namespace SmartContainerRouting.Core.Tests;

public class GroupRegistryMutationTests
{
    private static readonly GroupRegistry Base = Registry.Of(
        Registry.Locked,
        ("g1", "Ore", false, new[] { "Copper", "Tin" }),
        ("g2", "Wood", false, new[] { "Oak" }));

    /// <summary>
    /// Serializes the mutation, parses it back, and checks that Kind and PlayerId survived. It then
    /// applies the parsed copy to the base registry, or to the registry given.
    /// </summary>
    private static GroupRegistry Apply(GroupRegistryMutation mutation, GroupRegistry? registry = null)
    {
        Assert.True(GroupRegistryMutation.TryParse(mutation.Serialize(), out var parsed));
        Assert.Equal((mutation.Kind, mutation.PlayerId), (parsed!.Kind, parsed.PlayerId));
        return parsed.ApplyTo(registry ?? Base);
    }

    [Fact]
    public void CreateAddsGroupWithGivenIdAndSanitizedName()
    {
        // The name " Gems\t% " is trimmed but keeps its inner tab and percent sign. The group
        // takes the given id g3 and is found again by its name in lower case.
        var created = Apply(GroupRegistryMutation.CreateGroup(" Gems\t% ", 42, "g3")).GetGroup("gems\t%");

        Assert.Equal(("g3", "Gems\t%"), (created!.Id, created.Name));
    }

    [Fact]
    public void DeleteRemovesOnlyThatGroup()
    {
        // Delete finds Ore by its name in any case and leaves Wood alone.
        var registry = Apply(GroupRegistryMutation.DeleteGroup("ORE", 1));

        Assert.Null(registry.GetGroupById("g1"));
        Assert.NotNull(registry.GetGroupById("g2"));
    }

    [Fact]
    public void RenameKeepsIdAndItems()
    {
        // Rename keeps id g1 and the items in their order, and the old name no longer resolves.
        var registry = Apply(GroupRegistryMutation.RenameGroup("ore", "Metal", 1));

        var metal = registry.GetGroup("metal")!;

        Assert.Null(registry.GetGroup("ore"));
        Assert.Equal(("g1", "Copper Tin"), (metal.Id, string.Join(" ", metal.ItemTypes)));
    }

    [Fact]
    public void StrictTurnsOnAndOff()
    {
        var on = Apply(GroupRegistryMutation.SetGroupEviction("Ore", true, 1));
        // The off change is applied to the registry that was already turned on, so the flag really
        // goes back.
        var off = Apply(GroupRegistryMutation.SetGroupEviction("Ore", false, 1), on);

        Assert.True(on.GetGroup("ore")!.EvictMismatching);
        Assert.False(off.GetGroup("ore")!.EvictMismatching);
    }

    [Fact]
    public void AssignItemMovesTypeOutOfOtherGroup()
    {
        // AssignItem takes no player id. Oak is appended after Ore's items and leaves Wood, which
        // becomes empty.
        var registry = Apply(GroupRegistryMutation.AssignItem("Oak", "Ore"));

        Assert.Equal(new[] { "Copper", "Tin", "Oak" }, registry.GetGroup("ore")!.ItemTypes);
        Assert.Empty(registry.GetGroup("wood")!.ItemTypes);
    }

    [Fact]
    public void UnassignItemLeavesTypeWithoutGroup()
    {
        var registry = Apply(GroupRegistryMutation.UnassignItem("Tin"));

        Assert.Null(registry.GetGroupForItem("Tin"));
        Assert.Equal(new[] { "Copper" }, registry.GetGroup("ore")!.ItemTypes);
    }

    [Fact]
    public void ReplaceGroupItemsSetsDistinctNonEmptyTypesTakenFromOthers()
    {
        // The empty entry and the second Oak are dropped, and the order is kept. Copper and Tin
        // leave Ore, and Oak is taken from Wood.
        var registry = Apply(GroupRegistryMutation.ReplaceGroupItems("Ore", new[] { "Oak", "Oak", "", "Iron" }, 1));

        Assert.Equal(new[] { "Oak", "Iron" }, registry.GetGroup("ore")!.ItemTypes);
        Assert.Empty(registry.GetGroup("wood")!.ItemTypes);
    }

    [Fact]
    public void ReplaceGroupItemsWithNoneClearsAll()
    {
        Assert.Empty(Apply(GroupRegistryMutation.ReplaceGroupItems("Ore", new string[0], 1)).GetGroup("ore")!.ItemTypes);
    }

    [Theory]
    [InlineData("duplicate create")]
    [InlineData("create with used id")]
    [InlineData("rename onto other group")]
    [InlineData("rename Locked")]
    [InlineData("delete Locked")]
    [InlineData("delete missing")]
    [InlineData("assign to Locked")]
    [InlineData("replace Locked items")]
    public void RefusedChangeLeavesRegistryUnchanged(string change)
    {
        // The refused changes are: a create whose name clashes with Ore once trimmed and compared
        // without case; a create reusing id g2; a rename onto Wood's name; renaming or deleting
        // Locked, even as "locked"; deleting a group that does not exist; and assigning or
        // replacing items in Locked.
        var mutation = change switch
        {
            "duplicate create" => GroupRegistryMutation.CreateGroup(" ORE ", 1, "g9"),
            "create with used id" => GroupRegistryMutation.CreateGroup("New", 1, "g2"),
            "rename onto other group" => GroupRegistryMutation.RenameGroup("Ore", "wood", 1),
            "rename Locked" => GroupRegistryMutation.RenameGroup("Locked", "Safe", 1),
            "delete Locked" => GroupRegistryMutation.DeleteGroup("locked", 1),
            "delete missing" => GroupRegistryMutation.DeleteGroup("Ghost", 1),
            "assign to Locked" => GroupRegistryMutation.AssignItem("Oak", "Locked"),
            "replace Locked items" => GroupRegistryMutation.ReplaceGroupItems("Locked", new[] { "Oak" }, 1),
            _ => throw new ArgumentOutOfRangeException(nameof(change)),
        };

        Assert.Equal(Registry.Text(Base), Registry.Text(Apply(mutation)));
    }

    /// <summary>
    /// The refused texts are: null; a delete without a name; a create with too few fields; an
    /// unknown kind; a non-numeric player id; and a bad escape. Each leaves the output null.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("delete\t1")]
    [InlineData("create\t1\tonly")]
    [InlineData("bogus\t1\tx")]
    [InlineData("delete\tme\tOre")]
    [InlineData("delete\t1\t%zz")]
    public void TryParseRefusesMalformedText(string? text)
    {
        Assert.False(GroupRegistryMutation.TryParse(text, out var mutation));
        Assert.Null(mutation);
    }
}
