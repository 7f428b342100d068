// Stand-in for the game's ObjectDB (the item prefabs by name).
using System.Collections.Generic;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    // Item prefabs: inactive GameObjects with an ItemDrop, named by item type.
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    // Points each prefab's item data at the prefab; call again after adding prefabs late.
    public void UpdateRegisters()
    {
        foreach (GameObject prefab in m_items)
        {
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop != null)
            {
                drop.m_itemData.m_dropPrefab = prefab;
            }
        }
    }

    public GameObject GetItemPrefab(string name)
    {
        foreach (GameObject prefab in m_items)
        {
            if (prefab != null && prefab.name == name)
            {
                return prefab;
            }
        }
        return null;
    }

    public GameObject GetItemPrefab(int hash)
    {
        foreach (GameObject prefab in m_items)
        {
            if (prefab != null && prefab.name.GetStableHashCode() == hash)
            {
                return prefab;
            }
        }
        return null;
    }
}
