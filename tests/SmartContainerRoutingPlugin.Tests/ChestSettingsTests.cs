/*
 * In-game tests of a chest's own settings. Clicks in its panel write the group name, group id and
 * flags to the chest's ZDO. A chest held by another player still takes the change. A priority
 * chest pulls its group's items out of the group's other chests.
 */
using Xunit;

namespace SmartContainerRouting.Plugin.Tests;

public class ChestSettingsTests : GameTest
{
    [Fact]
    public void A_chest_stores_its_group_and_priority_on_its_zdo()
    {
        OreGroupAtB();
        Do("open B", "click Priority");
        var zdo = Zdo("B");
        // The group name is stored lower-cased, while the id comes from the registry entry.
        Assert.Equal("ore", zdo.GetString("SCR_Group"));
        Assert.Equal(Registry().GetGroup("Ore").Id, zdo.GetString("SCR_GroupId"));
        Assert.True(zdo.GetBool("SCR_Priority"));
        Assert.False(zdo.GetBool("SCR_EvictNonGroup"));

        Do("click Pause sorting");
        Assert.True(Host.Chest("B").GetComponent<Ui.ContainerRoutingBehaviour>().IsHeld);
    }

    [Fact]
    public void A_chest_another_player_holds_is_changed_by_its_holder()
    {
        OreGroupAtB();
        // Peer 2002 holds B, yet the Priority click still ends up on B's ZDO.
        Do("player 2002 Bob mod 0.2.3", "hold B 2002", "open B", "click Priority");
        Assert.True(Zdo("B").GetBool("SCR_Priority"));
        Assert.Equal("ore", Zdo("B").GetString("SCR_Group"));
    }

    [Fact]
    public void A_priority_chest_of_the_group_draws_items_from_the_groups_other_chests()
    {
        OreGroupAtB();
        Do("chest P 3 0", "open P", "click Group", "click Ore", "click Close", "click Priority", "close");
        Do("put B CopperOre 4");
        // B's original 1 ore plus the 4 put in make the 5 now in P.
        Assert.Equal(5, Count("P", "CopperOre"));
        Assert.Equal(0, Count("B", "CopperOre"));
    }
}
