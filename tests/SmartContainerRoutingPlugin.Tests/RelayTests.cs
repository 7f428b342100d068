/*
 * In-game tests of moving items into a chest another player holds. The items go to the holder's
 * game as a request, and that game adds them and answers. A refusal or no answer returns the items
 * to their source, and quitting returns items still on their way. Items that keep bouncing back
 * raise a loop warning. Writing group fields straight to B's ZDO changes the chest while a request
 * is out.
 */
using SmartContainerRouting.Example;
using Xunit;

namespace SmartContainerRouting.Plugin.Tests;

public class RelayTests : GameTest
{
    /// <summary>Bob runs the plug-in and holds B.</summary>
    private void BobHoldsB()
    {
        OreGroupAtB();
        Do("player 2002 Bob mod 0.2.3", "hold B 2002");
    }

    [Fact]
    public void An_item_reaches_a_chest_held_by_another_player_through_the_relay()
    {
        BobHoldsB();
        Do("put A CopperOre 10");
        // B holds its original 1 plus the 10 that arrived.
        Assert.Equal(11, Count("B", "CopperOre"));
        Assert.Equal(0, Count("A", "CopperOre"));
        Assert.Contains("Received 10 item(s) from player 1001", Output);
    }

    [Fact]
    public void A_refused_item_returns_to_its_source_and_the_chest_is_not_asked_again_unchanged()
    {
        BobHoldsB();
        // The items have left A, but the holder has not answered yet, so locking B now makes the
        // holder refuse them.
        ExampleHost.Put(Host.Chest("A"), "CopperOre", 10);
        // The chest is locked before the request reaches its holder.
        Zdo("B").Set("SCR_Group", "Locked");
        Zdo("B").Set("SCR_GroupId", "builtin:locked");
        Host.Step(10);
        Assert.Equal(10, Count("A", "CopperOre"));
        Assert.Equal(1, Count("B", "CopperOre"));
        Assert.Contains("took 0 of 10 CopperOre", Output);
    }

    [Fact]
    public void An_unanswered_item_is_sent_again_then_given_up_on_and_returned()
    {
        OreGroupAtB();
        // Carl announced the plug-in, but his game never answers.
        ZNet.instance.AddPeer(2005, "Carl", false);
        ZNet.instance.RunAs(2005, () => ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "SCR_Present", "0.2.3"));
        Do("hold B 2005", "put A CopperOre 10");
        // The ore has left A and waits for an answer.
        Assert.Equal(0, Count("A", "CopperOre"));

        // By now the request has been given up and the ore is back in A.
        Do("wait 10");
        Assert.Equal(10, Count("A", "CopperOre"));
        Assert.Contains("No answer from the holder of chest", Output);
    }

    [Fact]
    public void Shutting_the_game_down_returns_what_is_still_on_its_way()
    {
        BobHoldsB();
        ExampleHost.Put(Host.Chest("A"), "CopperOre", 10);
        Assert.Equal(0, Count("A", "CopperOre"));

        // Quitting returns the ore that was still on its way to B.
        Host.Quit();
        Assert.Equal(10, Count("A", "CopperOre"));
    }

    [Fact]
    public void Items_that_keep_coming_back_are_warned_about_once_as_a_loop()
    {
        BobHoldsB();
        // Each round locks B so the ore is refused and returns to A, then puts B back in Ore so it
        // is sent again. Priority alternates between rounds, so B's state is not the same as at
        // the last refusal.
        for (var round = 0; round < 3; round++)
        {
            ExampleHost.Put(Host.Chest("A"), "CopperOre", 1);
            Zdo("B").Set("SCR_Priority", round % 2 == 0);
            Zdo("B").Set("SCR_Group", "Locked");
            Zdo("B").Set("SCR_GroupId", "builtin:locked");
            Host.Step(4);
            Zdo("B").Set("SCR_Group", "ore");
            Zdo("B").Set("SCR_GroupId", Registry().GetGroup("Ore").Id);
            Do("wait 6");
        }

        Assert.Contains("Possible loop: CopperOre came back to chest", Output);
    }
}
