using System;
using System.IO;
using SmartContainerRouting.Core.Model;
using SmartContainerRouting.Example;
using SmartContainerRouting.Plugin.Ui;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartContainerRouting.Plugin.Tests;

/// <summary>
/// One world with the plug-in loaded the way the host loads it; the plug-in's static state and
/// Harmony's patches are shared, so tests run one at a time and the world is unloaded after each.
/// </summary>
public abstract class GameTest : IDisposable
{
    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _output = new();

    protected GameTest(string config = null)
    {
        Console.SetOut(_output);
        // Each world starts well after the last one, so nothing timed carries over.
        PlayerLoop.RunFrame(300f);
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllText(ConfigPath, config ?? string.Empty);
        Host = new ExampleHost();
    }

    protected static string ConfigPath => Path.Combine("BepInEx", "config", SmartContainerRoutingPlugin.PluginGuid + ".cfg");

    protected ExampleHost Host { get; }

    /// <summary>Everything printed so far: log lines, messages, action output.</summary>
    protected string Output => _output.ToString();

    protected void Do(params string[] lines)
    {
        foreach (var line in lines)
        {
            Host.Execute(line);
        }
    }

    /// <summary>Prints a list and returns what it printed.</summary>
    protected string Print(string line)
    {
        var before = Output.Length;
        Host.Execute(line);
        return Output.Substring(before);
    }

    protected int Count(string chest, string itemType)
    {
        var total = 0;
        foreach (var item in Host.Chest(chest).GetInventory().GetAllItems())
        {
            total += item.m_dropPrefab.name == itemType ? item.m_stack : 0;
        }

        return total;
    }

    protected ZDO Zdo(string chest) => Host.Chest(chest).GetComponent<ZNetView>().GetZDO();

    protected ContainerSettings Settings(string chest) =>
        Host.Chest(chest).GetComponent<ContainerRoutingBehaviour>().GetSettings();

    protected static GroupRegistry Registry() => GroupRegistryAccess.Load();

    /// <summary>Chests A and B 5 m apart; B in group Ore, which holds CopperOre.</summary>
    protected void OreGroupAtB()
    {
        Do("chest A 0 0", "chest B 5 0", "put B CopperOre 1", "open B", "click New Group", "type Ore", "close");
    }

    public void Dispose()
    {
        Host.Quit();
        PlayerLoop.Reset();
        Console.SetOut(_console);
    }
}
