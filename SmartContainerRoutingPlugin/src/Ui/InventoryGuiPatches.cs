using HarmonyLib;
using UnityEngine;

namespace SmartContainerRouting.Plugin.Ui
{
    /// <summary>
    /// Captures vanilla styling when the inventory GUI wakes.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "Awake")]
    internal static class InventoryGuiAwakePatch
    {
        private static void Postfix(InventoryGui __instance)
        {
            UiFactory.CaptureVanillaStyle(__instance);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show), typeof(Container), typeof(int))]
    internal static class InventoryGuiContainerShowPatch
    {
        private static void Postfix(InventoryGui __instance, Container container)
        {
            if (container == null) return;

            ContainerPanelController.ShowFor(__instance, container);
        }
    }

    /// <summary>
    /// While the group name editor is open, the "Use" and "JoyUse" button presses are consumed
    /// before vanilla InventoryGui.Update runs, so keys typed into the editor don't close the chest.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "Update")]
    internal static class InventoryGuiNameEditInputPatch
    {
        private static void Prefix()
        {
            if (!GroupManagementController.IsNameEditorOpen) return;

            ZInput.ResetButtonStatus("Use");
            ZInput.ResetButtonStatus("JoyUse");
        }
    }
}
