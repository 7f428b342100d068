/*
 * Acts as the BepInEx entry point. It first checks that the loaded Core assembly reports exactly
 * this plugin's version, and if not, it stays disabled. Otherwise it applies Harmony patches,
 * registers two localization words, copies three config values into RoutingConfig, installs the
 * anchor provider and adds two UI controllers. Each frame, Update runs the routing services in a
 * fixed order, then makes two calls wrapped by RunGuarded so their errors are logged at a
 * throttled rate. While disabled, Update only tries to show a one-time message, and OnDestroy
 * removes patches only if they were applied.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using SmartContainerRouting.Plugin.Persistence;
using SmartContainerRouting.Plugin.Routing;
using SmartContainerRouting.Plugin.Ui;
using UnityEngine;

namespace SmartContainerRouting.Plugin
{
    /// <summary>
    /// BepInIncompatibility stops BepInEx from loading this plugin when the plugin with
    /// SmartContainersGuid is also present.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInIncompatibility(SmartContainersGuid)]
    public sealed class SmartContainerRoutingPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.obvivia.valheim.storagegroups";
        public const string PluginName = "Storage Groups";
        public const string PluginVersion = "0.2.3";

        private const string SmartContainersGuid = "otherdev.SmartContainers";

        private Harmony _harmony;
        private string _disabledReason;
        private bool _disabledMessageShown;
        /// <summary>
        /// RunGuarded suppresses error logs until Time.unscaledTime reaches this value; it starts
        /// at 0, so the first error is always logged.
        /// </summary>
        private float _nextGuardedErrorLog;

        /// <summary>
        /// The logger is static so that patches and services can log through the plugin's source,
        /// and it is assigned first in Awake, before anything can use it.
        /// </summary>
        internal static ManualLogSource Log { get; private set; }

        private void Awake()
        {
            Log = Logger;

            // The check runs before patching: a non-null reason returns early, so no patches,
            // config, provider or controllers are set up and _harmony stays null.
            _disabledReason = CheckCoreVersion();
            if (_disabledReason != null)
            {
                Log.LogError(_disabledReason);
                return;
            }

            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll();

            if (Localization.instance != null)
            {
                LocalizationPatch.AddWord(
                    Localization.instance,
                    "scr_container_name",
                    "Container name");
                LocalizationPatch.AddWord(
                    Localization.instance,
                    "scr_group_name",
                    "Group name");
            }

            // .Value copies each setting once at startup, so changing the config entry later does
            // not update RoutingConfig through this code.
            RoutingConfig.RangeMeters = Config.Bind(
                "Routing",
                "RangeMeters",
                10f,
                "Maximum distance, in meters, between a container that just received an item and an eligible destination container for the item to route there.").Value;
            RoutingConfig.ShowRoutingMessages = Config.Bind(
                "UI",
                "ShowRoutingMessages",
                false,
                "Show a short message for every item routed near you, and log the details. Also toggled from the Storage Groups menu.");
            RoutingConfig.WarnAboutPlayersWithoutMod = Config.Bind(
                "UI",
                "WarnAboutPlayersWithoutMod",
                true,
                "Show a message when a player joins without Storage Groups. Chests their game holds can't sort while they're around.");

            GroupRegistryAccess.AnchorZdoProvider = ModDataAnchorProvider.GetOrCreate;
            gameObject.AddComponent<GroupManagementController>();
            gameObject.AddComponent<GroupItemsController>();
        }

        private void Update()
        {
            if (_disabledReason != null)
            {
                ShowDisabledMessageOnce();
                return;
            }

            ModDataAnchorProvider.GetOrCreate();
            ContainerRoutingService.ObserveGroupRegistry();
            ContainerRoutingService.ProcessPendingInventoryChanges();
            ModPresence.Tick();
            RouteRelay.Tick();
            RoutingNotifier.Flush();
            // Unlike the calls above, these two cannot throw out of Update, and their failures are
            // logged at most once per 30 seconds.
            RunGuarded(GroupRegistryRpc.EnsureBuiltInGroups, "ensuring the Locked group");
            RunGuarded(VersionCheck.Tick, "the version check");
        }

        private void RunGuarded(System.Action action, string what)
        {
            try
            {
                action();
            }
            catch (System.Exception e)
            {
                // For example, an error at t=5 is logged and moves the limit to 35, errors from
                // t=10 to 34 are dropped, and one at t=35 is logged again. Both guarded actions
                // share the same timer, so errors from one can hide errors from the other.
                if (Time.unscaledTime >= _nextGuardedErrorLog)
                {
                    _nextGuardedErrorLog = Time.unscaledTime + 30f;
                    Log.LogError($"Storage Groups: error in {what}: {e}");
                }
            }
        }

        // If an old Storage Groups Core left an explicit DLL next to the copy
        // shared by the plugins, the mod that happens to load it first wins.
        // Turn the plugin off (and say so) rather than run against it.
        private static string CheckCoreVersion()
        {
            string location = SafeCoreLocation();
            string version;
            try
            {
                // Reading the version can throw if the loaded Core lacks CoreInfo, and that case
                // is reported as "older than 0.2.0".
                version = ReadCoreVersion();
            }
            catch (System.Exception)
            {
                version = "older than 0.2.0";
            }
            // Strings are compared exactly, so any mismatch, whether the Core is newer or older,
            // disables the plugin.
            if (version != PluginVersion)
            {
                return $"Storage Groups {PluginVersion} is turned off: an old StorageGroups.Core.dll ({version}) was loaded from {location}. Delete any loose StorageGroups*.dll directly in BepInEx/plugins (keep the mod's own folder) and restart the game.";
            }
            return null;
        }

        // Split out so reading CoreInfo can fail on the *old* Core's layout
        // without failing the calling method.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ReadCoreVersion()
        {
            return Core.CoreInfo.Version;
        }

        // Likewise kept separate, so a failure to resolve the Core's type
        // stays inside this method.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string SafeCoreLocation()
        {
            try
            {
                return typeof(Core.Model.GroupRegistry).Assembly.Location;
            }
            catch (System.Exception)
            {
                return "an unknown location";
            }
        }

        private void ShowDisabledMessageOnce()
        {
            // The method returns without setting the flag, so the message is retried every frame
            // until a local player and MessageHud exist.
            if (_disabledMessageShown || Player.m_localPlayer == null || MessageHud.instance == null)
            {
                return;
            }

            _disabledMessageShown = true;
            MessageHud.instance.ShowMessage(
                MessageHud.MessageType.Center,
                "Storage Groups is turned off: an old copy of the mod was found.\nSee the BepInEx log (LogOutput.log) for the file to delete.",
                0,
                null,
                false,
                true);
        }

        private void OnDestroy()
        {
            // The null-conditional call is needed because _harmony stays null when the version
            // check disabled the plugin in Awake.
            _harmony?.UnpatchSelf();
        }
    }
}
