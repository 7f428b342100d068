// Stand-in for the BepInEx loader: the loader ships its own Harmony build,
// whose Harmony class has an UnpatchSelf() instance method. The Lib.Harmony
// package this stub uses lacks it, so this extension method stands in for it.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        /// <summary>Removes every patch made under this Harmony instance's id.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
