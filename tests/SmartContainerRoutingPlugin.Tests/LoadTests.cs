/*
 * In-game tests of what loading the plug-in does. It writes the default config, adds localized
 * words, and puts the Locked group into the world registry. It attaches routing to a built chest
 * but not to a world chest without a Piece, and fills in a group id for a chest that only stored a
 * name. It obeys a configured range and turns itself off beside an older Core. RangeConfigTests
 * hands config text to GameTest, and OldCoreTests patches the version reader before the base
 * constructor starts the host.
 */
using System.IO;
using SmartContainerRouting.Core.Model;
using SmartContainerRouting.Plugin.Ui;
using UnityEngine;
using Xunit;

namespace SmartContainerRouting.Plugin.Tests;

public class LoadTests : GameTest
{
    [Fact]
    public void Loading_binds_the_config_adds_the_words_and_ticks_the_Locked_group_into_the_world()
    {
        // GameTest wrote the config empty, so these values are the defaults the plug-in binds.
        var config = File.ReadAllText(ConfigPath);
        Assert.Contains("RangeMeters = 10", config);
        Assert.Contains("ShowRoutingMessages = false", config);
        Assert.Contains("WarnAboutPlayersWithoutMod = true", config);
        Assert.Equal("Group name", Localization.instance.Localize("$scr_group_name"));
        Assert.Equal("Container name", Localization.instance.Localize("$scr_container_name"));
        // After load, Locked is found by its id and carries its built-in name.
        Assert.Equal(BuiltInGroups.LockedName, Registry().GetGroupById(BuiltInGroups.LockedId)?.Name);
    }

    [Fact]
    public void A_built_chest_gets_routing_and_becomes_ready_but_a_world_chest_does_not()
    {
        Do("chest A 0 0");
        Assert.True(Host.Chest("A").GetComponent<ContainerRoutingBehaviour>().IsRoutingReady);

        // Components are added while the object is inactive, so all of them exist when it wakes;
        // this chest has no Piece.
        var world = new GameObject("dungeon chest");
        world.SetActive(false);
        world.AddComponent<ZNetView>();
        world.AddComponent<Container>();
        world.SetActive(true);
        Assert.Null(world.GetComponent<ContainerRoutingBehaviour>());
    }

    [Fact]
    public void A_chest_that_loads_with_a_group_name_but_no_id_is_pinned_to_the_group()
    {
        OreGroupAtB();
        var zdo = Zdo("A");
        // A had no group, so its ZDO now holds a group name and no id, and the name's case differs
        // from the stored lower-case form.
        zdo.Set("SCR_Group", "Ore");
        Object.Destroy(Host.Chest("A").gameObject);

        // The chest comes back into view with its stored data.
        var chest = new GameObject("A again");
        chest.SetActive(false);
        // The new view reuses the old ZDO, so the chest wakes with A's stored data.
        chest.AddComponent<ZNetView>().m_zdo = zdo;
        chest.AddComponent<Piece>();
        chest.AddComponent<Container>();
        chest.SetActive(true);
        // Two steps let the chest match Ore to the registry's group and write that group's id.
        Host.Step(2);

        Assert.Equal(Registry().GetGroup("Ore").Id, zdo.GetString("SCR_GroupId"));
    }
}

/// <summary>
/// The config sets RangeMeters to 3, so B, 5 m from A, is out of reach and A keeps all its ore.
/// </summary>
public class RangeConfigTests() : GameTest("[Routing]\nRangeMeters = 3\n")
{
    [Fact]
    public void The_range_set_in_the_config_file_keeps_farther_chests_out_of_reach()
    {
        OreGroupAtB();
        Do("put A CopperOre 10");
        Assert.Equal(10, Count("A", "CopperOre"));
    }
}

public class OldCoreTests() : GameTest(LoadBesideOldCore())
{
    private static readonly HarmonyLib.Harmony OldCore = new("tests.old-core");

    // The Core that the game happened to load first reports an older version.
    private static string LoadBesideOldCore()
    {
        // A Harmony prefix that returns false skips ReadCoreVersion, and the value it sets, 0.2.0,
        // becomes the result.
        OldCore.Patch(HarmonyLib.AccessTools.Method(typeof(SmartContainerRoutingPlugin), "ReadCoreVersion"),
            prefix: new HarmonyLib.HarmonyMethod(typeof(OldCoreTests), nameof(OldVersion)));
        // Returning null gives an empty config; the call is only there to patch before the base
        // constructor runs.
        return null;
    }

    private static bool OldVersion(ref string __result)
    {
        __result = "0.2.0";
        return false;
    }

    [Fact]
    public void A_plugin_beside_an_old_Core_turns_itself_off_and_says_so_once()
    {
        // The patch is removed so later test classes see the real version; the host built in the
        // constructor has already read 0.2.0.
        OldCore.UnpatchAll(OldCore.Id);
        Do("chest A 0 0", "wait 1");
        Assert.Contains("[Error  :Storage Groups] Storage Groups 0.2.3 is turned off: an old StorageGroups.Core.dll (0.2.0)", Output);
        // Splitting on the message and dropping the first piece leaves one piece per occurrence,
        // so Single means it was shown once.
        Assert.Single(Output.Split("[Message Center] Storage Groups is turned off")[1..]);
        Assert.Null(Host.Chest("A").GetComponent<ContainerRoutingBehaviour>());
    }
}
