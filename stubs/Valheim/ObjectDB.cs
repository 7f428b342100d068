// Stand-in for the game's ObjectDB (the item prefabs by name).
using System.Collections.Generic;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    // Item prefabs: inactive GameObjects with an ItemDrop, named by item type.
    public List<GameObject> m_items = new List<GameObject>();

    // Points each prefab's item data at the prefab.
    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_items)
        {
            prefab.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = prefab;
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public GameObject GetItemPrefab(string name)
    {
        return m_items.Find(prefab => prefab.name == name);
    }
}
