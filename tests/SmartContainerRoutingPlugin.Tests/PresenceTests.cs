/*
 * In-game tests of how the plug-in treats other players by what they report. A player without it
 * is warned about once, after a grace period. Chests such a player holds are not routed into.
 * Players on an older version are named in the Locked tooltips, and the version check stays quiet
 * after shutdown.
 */
using Xunit;

namespace SmartContainerRouting.Plugin.Tests;

public class PresenceTests : GameTest
{
    [Fact]
    public void A_player_without_the_plugin_is_warned_about_once_after_the_grace_period()
    {
        Do("player 2003 Eve nomod", "wait 20");
        // Nothing is shown after 20; after 40 in total the warning has appeared exactly once.
        Assert.DoesNotContain("Eve doesn't have Storage Groups", Output);

        Do("wait 15", "wait 5");
        Assert.Single(Output.Split("Eve doesn't have Storage Groups 0.2 or newer.")[1..]);
    }

    [Fact]
    public void A_chest_held_by_a_player_without_the_plugin_is_not_routed_to()
    {
        OreGroupAtB();
        Do("player 2003 Eve nomod", "hold B 2003", "put A CopperOre 10");
        // Peer 2003 holds B, so all 10 ore stay in A.
        Assert.Equal(10, Count("A", "CopperOre"));
        Assert.Contains("Not routing into chests held by Eve (2003)", Output);
    }

    [Fact]
    public void Players_on_an_outdated_version_are_named_under_the_Locked_tooltips()
    {
        Do("chest A 0 0", "player 2004 Old mod 0.1.0", "player 2002 Bob mod 0.2.3", "wait 2", "open A", "click Group");
        var tooltip = Print("hover Locked");
        Assert.Contains("On an outdated Storage Groups: Old.", tooltip);
        // Bob reports 0.2.3 and is not named, while Old on 0.1.0 is.
        Assert.DoesNotContain("Bob", tooltip);

        Do("click Locked", "click Close");
        // The same line shows on the Group button once the chest is Locked.
        Assert.Contains("On an outdated Storage Groups: Old.", Print("hover Group"));
    }

    [Fact]
    public void The_version_check_stays_quiet_once_the_world_has_shut_down()
    {
        Do("player 2002 Bob mod 0.2.3", "wait 2", "quit");
        Host.Step(40);
        Assert.DoesNotContain("error in the version check", Output);
    }
}
