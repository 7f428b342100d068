/*
 * In-game tests of what a chest shows. Its hover text names its group, the strict rule and the
 * ward rule. Its panel offers controls that depend on whether it has a group. The group popup
 * lists groups with their controls and assigns Locked on a click.
 */
using Xunit;

namespace SmartContainerRouting.Plugin.Tests;

public class PanelTests : GameTest
{
    [Fact]
    public void The_hover_text_names_the_group_the_strict_rule_and_the_ward()
    {
        OreGroupAtB();
        Assert.Contains("\n[Ore]", Print("look B"));

        Do("open B", "click Group", "click Strict", "close", "ward 0 0 20");
        Assert.Contains("[Ore] | Strict: only group items | Routes within this ward only", Print("look B"));
        // [E] is removed first, so any other bracket would mean A's hover text shows a group.
        Assert.DoesNotContain("[", Print("look A").Replace("[E]", string.Empty));
    }

    [Fact]
    public void The_chest_panel_offers_the_controls_for_the_chests_state()
    {
        Do("chest A 0 0", "open A");
        var ui = Print("ui");
        Assert.Contains("[button] Group: (none)", ui);
        Assert.Contains("[button] New Group From Contents (disabled)", ui);
        Assert.Contains("[ ] Pause sorting", ui);
        // Priority is not offered while the chest has no group.
        Assert.DoesNotContain("Priority", ui);
        Assert.Contains("No group assigned", Print("hover Group"));
        Do("close");

        OreGroupAtB();
        Do("open B");
        ui = Print("ui");
        Assert.Contains("[button] Group: Ore", ui);
        Assert.Contains("[button] Add Contents", ui);
        Assert.Contains("[button] Edit Items...", ui);
        Assert.Contains("[ ] Priority", ui);
        var hover = Print("hover Group");
        Assert.Contains("Items in current group [Ore]:\nCopper ore", hover);
        // B's only neighbour, A, is in no group, so no route is listed.
        Assert.Contains("Routes (10 m)\nNo group chests in range", hover);
        Assert.Contains("Adds this chest's items to the group", Print("hover Add Contents"));
    }

    [Fact]
    public void The_group_popup_lists_the_groups_with_their_controls()
    {
        OreGroupAtB();
        Do("open B", "click Group");
        var ui = Print("ui");
        foreach (var control in new[] { "[button] Locked", "[button] Ore (1)", "[ ] Strict", "[button] Rename", "[button] X", "[button] +", "[ ] Show routing messages" })
        {
            Assert.Contains(control, ui);
        }

        Assert.Contains("Strict: only group items", Print("hover Strict"));
        Do("click Locked");
        Assert.Equal("locked", Settings("B").GroupName);
        Assert.Contains("[button] Group: Locked", Print("ui"));
    }
}
