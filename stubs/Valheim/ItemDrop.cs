// Stand-in for the game's ItemDrop (an item lying in the world) with its ItemData and SharedData.
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public static readonly List<ItemDrop> s_instances = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();

    private void Awake()
    {
        s_instances.Add(this);
    }

    private void OnDestroy()
    {
        s_instances.Remove(this);
    }

    // The item lies on the ground: a new object named after its prefab, holding `amount` of it.
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        string name = item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name;
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.transform.rotation = rotation;
        ItemDrop drop = go.AddComponent<ItemDrop>();
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_stack = amount;
        return drop;
    }

    public class ItemData
    {
        public int m_stack = 1;
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        // Memberwise: the copy shares m_shared and m_dropPrefab.
        public ItemData Clone()
        {
            return (ItemData)MemberwiseClone();
        }

        public override string ToString()
        {
            return m_stack + " " + (m_dropPrefab != null ? m_dropPrefab.name : m_shared.m_name);
        }
    }

    public class SharedData
    {
        public string m_name = string.Empty;
        public int m_maxStackSize = 1;
        public float m_weight = 1f;
        public Sprite[] m_icons = new Sprite[0];
    }
}
