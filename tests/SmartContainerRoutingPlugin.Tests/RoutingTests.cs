/*
 * In-game tests of routing between chests A and B, 5 m apart, and sometimes a third. Items move to
 * their group's chest in range, and a paused chest waits until it is closed. What did not fit is
 * sent again once room appears. A strict chest evicts foreign items to a chest that is not Locked,
 * and routing messages appear only once enabled.
 */
using Xunit;

namespace SmartContainerRouting.Plugin.Tests;

public class RoutingTests : GameTest
{
    [Fact]
    public void An_item_put_into_a_chest_moves_to_the_chest_of_its_group_in_range()
    {
        OreGroupAtB();
        Do("put A CopperOre 10");
        Assert.Equal(0, Count("A", "CopperOre"));
        Assert.Equal(11, Count("B", "CopperOre"));
    }

    [Fact]
    public void A_paused_chest_keeps_its_items_until_it_is_closed()
    {
        OreGroupAtB();
        Do("open A", "click Pause sorting", "put A CopperOre 10");
        Assert.Equal(10, Count("A", "CopperOre"));

        Do("close");
        Assert.Equal(11, Count("B", "CopperOre"));
    }

    [Fact]
    public void What_did_not_fit_is_sent_again_when_the_destination_gains_room()
    {
        OreGroupAtB();
        // B fills after taking 29 of the 40 ore, so 11 stay in A.
        Do("put B Wood 350", "put A CopperOre 40");
        Assert.Equal(11, Count("A", "CopperOre"));

        // Taking 50 wood frees room, and the 11 left in A follow without another put.
        Do("take B Wood 50");
        Assert.Equal(0, Count("A", "CopperOre"));
        Assert.Equal(41, Count("B", "CopperOre"));
    }

    [Fact]
    public void A_strict_chest_evicts_foreign_items_and_a_Locked_chest_keeps_everything()
    {
        OreGroupAtB();
        Do("chest C 8 0", "open B", "click Group", "click Strict", "close", "put B Wood 5");
        // The evicted wood goes to C, 3 m from B, rather than to A at 5 m.
        Assert.Equal(5, Count("C", "Wood"));

        Do("open C", "click Group", "click Locked", "close", "put C CopperOre 3");
        Assert.Equal(3, Count("C", "CopperOre"));
        // C is nearer to B than A, but Locked.
        Do("put B Wood 2");
        Assert.Equal(2, Count("A", "Wood"));
        Assert.Equal(5, Count("C", "Wood"));
    }

    [Fact]
    public void Routing_messages_show_one_message_and_one_log_line_per_move_while_enabled()
    {
        OreGroupAtB();
        Do("put A CopperOre 4");
        // Routing messages are off by default, so this first move prints no message.
        Assert.DoesNotContain("Routed 4", Output);

        Do("open B", "click Group", "click Show routing", "close", "put A CopperOre 10");
        Assert.Contains("[Message Center] Routed 10 Copper ore to [Ore] (5 m)", Output);
        Assert.Contains("[Info   :Storage Groups] [Routing] Routed 10 Copper ore to [Ore] (5 m) | from", Output);
    }
}
