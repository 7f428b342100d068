using System.Reflection;
using HarmonyLib;

namespace SmartContainerRouting.Plugin.Ui;

/// <summary>
/// Registers the mod's localized UI string. Runs after the game
/// sets up its language, so the key is available to Localize().
/// </summary>
[HarmonyPatch(typeof(Localization), nameof(Localization.SetupLanguage))]
internal static class LocalizationPatch
{
    private static readonly MethodInfo AddWordMethod =
        AccessTools.Method(typeof(Localization), "AddWord");

    internal static void AddWord(Localization instance, string key, string text)
    {
        AddWordMethod.Invoke(instance, new object[] { key, text });
    }

    private static void Postfix(Localization __instance)
    {
        AddWord(__instance, "scr_group_name", "Group name");
    }
}
