/*
 * Turns inventory items into a string item type, and looks that type up in ObjectDB to get a
 * localized display name and an icon.
 */
using UnityEngine;

namespace SmartContainerRouting.Plugin.Ui
{
    internal static class ItemTypeResolver
    {
        public static string GetItemType(ItemDrop.ItemData item)
        {
            // Uses the drop prefab's name when there is one, otherwise the shared item name.
            return item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name;
        }

        public static string GetDisplayName(string itemType)
        {
            // Falls back to the type string itself when the prefab, its item data, its name or
            // Localization is missing.
            string englishName = ObjectDB.instance?.GetItemPrefab(itemType)
                ?.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_name;
            return string.IsNullOrEmpty(englishName)
                ? itemType
                : Localization.instance?.Localize(englishName) ?? itemType;
        }

        public static Sprite GetIcon(string itemType)
        {
            GameObject prefab = ObjectDB.instance != null
                ? ObjectDB.instance.GetItemPrefab(itemType)
                : null;
            Sprite[] icons = prefab != null
                ? prefab.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_icons
                : null;
            return icons != null && icons.Length > 0 ? icons[0] : null;
        }
    }
}
