/*
 * In-game tests of group editing. Clicks in the group and items popups create groups, toggle
 * strict, fill, rename and delete them in the registry that GroupRegistryAccess.Load reads, and
 * the open chest's settings follow. Store writes a whole serialized registry to the anchor ZDO.
 * After stepping the host, chests follow renames and deletions made that way, and a missing Locked
 * group is brought back.
 */
using System.Linq;
using SmartContainerRouting.Core.Model;
using SmartContainerRouting.Plugin.Ui;
using Xunit;

namespace SmartContainerRouting.Plugin.Tests;

public class GroupTests : GameTest
{
    // Writes the registry into the world as another machine's change would arrive.
    private static void Store(GroupRegistry registry) =>
        GroupRegistryAccess.AnchorZdoProvider().Set("SCR_Groups", GroupRegistryCodec.Serialize(registry));

    [Fact]
    public void The_group_popup_changes_the_registry_on_the_server()
    {
        OreGroupAtB();
        // The + button creates the group and assigns it to the open chest, so A's group name
        // becomes metal.
        Do("open A", "click Group", "click +", "type Metal");
        Assert.True(Registry().HasGroup("Metal"));
        Assert.Equal("metal", Settings("A").GroupName);

        // Each click on Strict flips EvictMismatching.
        Do("click Strict");
        Assert.True(Registry().GetGroup("Metal").EvictMismatching);
        Do("click Strict");
        Assert.False(Registry().GetGroup("Metal").EvictMismatching);

        // Add Contents copies the item types now in A, here only TinOre, into the group.
        Do("click Close", "put A TinOre 3", "click Add Contents");
        Assert.Equal(new[] { "TinOre" }, Registry().GetGroup("Metal").ItemTypes);

        Do("click Group", "click Rename", "type Metals");
        Assert.False(Registry().HasGroup("Metal"));
        Assert.Equal("metals", Settings("A").GroupName);

        // X deletes the chest's current group; A is left without a group while Ore, used by B,
        // stays.
        Do("click X");
        Assert.False(Registry().HasGroup("Metals"));
        Assert.Null(Settings("A").GroupName);
        Assert.True(Registry().HasGroup("Ore"));
    }

    [Fact]
    public void Naming_a_group_after_another_one_is_refused_in_the_popup()
    {
        OreGroupAtB();
        Do("open A", "click Group", "click +", "type ore");
        Assert.Contains("A group with that name already exists.", Print("ui"));
        // The two groups are Locked and Ore; the refused name added nothing.
        Assert.Equal(2, Registry().Groups.Count);
    }

    [Fact]
    public void The_items_popup_removes_one_type_and_clears_all_on_the_second_click()
    {
        OreGroupAtB();
        Do("put B TinOre 2", "open B", "click Add Contents", "click Edit Items");
        var ui = Print("ui");
        Assert.Contains("[text] Copper ore", ui);
        Assert.Contains("[text] Tin ore", ui);

        Do("click Remove");
        Assert.Single(Registry().GetGroup("Ore").ItemTypes);

        // Clear all needs a second click, so the first one leaves the remaining type in place.
        Do("click Clear all");
        Assert.Single(Registry().GetGroup("Ore").ItemTypes);
        Do("click Click again to clear all");
        Assert.Empty(Registry().GetGroup("Ore").ItemTypes);
    }

    [Fact]
    public void Typing_a_name_keeps_the_chest_open()
    {
        Do("chest A 0 0", "open A", "click Group", "click +");
        Host.Step(1);
        // While a name is typed, the Use input is reset, and the inventory stays visible.
        Assert.True(ZInput.WasResetThisFrame("Use"));
        Assert.True(InventoryGui.IsVisible());
    }

    [Fact]
    public void A_chest_follows_a_renamed_group_and_leaves_a_deleted_one()
    {
        OreGroupAtB();
        Do("chest C 9 0", "open C", "click Group", "click +", "type Metal", "close");
        // Each mutation is applied to a fresh load of the registry and stored. Ten steps later, B
        // carries the new name rock and C has dropped the deleted Metal.
        Store(GroupRegistryMutation.RenameGroup("Ore", "Rock", 0).ApplyTo(Registry()));
        Store(GroupRegistryMutation.DeleteGroup("Metal", 0).ApplyTo(Registry()));
        Host.Step(10);
        Assert.Equal("rock", Settings("B").GroupName);
        Assert.Null(Settings("C").GroupName);

        // Deleted elsewhere after the rename: the chest stored the new name and leaves the group.
        Store(GroupRegistryMutation.DeleteGroup("Rock", 0).ApplyTo(Registry()));
        Host.Step(10);
        Assert.Null(Settings("B").GroupName);
    }

    [Fact]
    public void A_Locked_chest_keeps_its_group_and_the_server_brings_Locked_back_when_the_registry_lost_it()
    {
        OreGroupAtB();
        Do("open B", "click Group", "click Locked", "close");
        // Stores a registry without Locked; after stepping, Locked is back under its built-in id
        // and B is still in it.
        Store(new GroupRegistry(Registry().Groups.Where(group => !BuiltInGroups.IsLocked(group))));
        Host.Step(10);
        Assert.NotNull(Registry().GetGroupById(BuiltInGroups.LockedId));
        Assert.Equal("locked", Settings("B").GroupName);
    }
}
