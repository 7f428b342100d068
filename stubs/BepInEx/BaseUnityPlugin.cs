// Stand-in for the BepInEx loader: the base class of a plug-in component.
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    /// <summary>
    /// A plug-in is a Unity component. Its log source and its config file are
    /// set up here, in the constructor, so they are ready by the plug-in's Awake.
    /// </summary>
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            string name = metadata?.Name ?? GetType().Name;
            string guid = metadata?.GUID ?? GetType().FullName;

            Logger = new ManualLogSource(name);
            if (metadata == null)
            {
                Logger.LogWarning($"{GetType().FullName} has no BepInPlugin attribute; using its type name.");
            }

            string configPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", guid + ".cfg");
            Config = new ConfigFile(configPath, false, metadata);
        }

        protected ManualLogSource Logger { get; }

        protected ConfigFile Config { get; }
    }
}
