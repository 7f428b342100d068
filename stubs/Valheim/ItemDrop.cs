// Stand-in for the game's ItemDrop (an item lying in the world) with its ItemData and SharedData.
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    // The item lies on the ground: a new object named after its prefab, holding `amount` of it.
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        GameObject go = new GameObject(item.m_dropPrefab.name);
        go.transform.position = position;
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
    }

    public class SharedData
    {
        public string m_name = string.Empty;
        public int m_maxStackSize = 1;
        public Sprite[] m_icons;
    }
}
