// Stand-in for the game's Inventory (a grid of item stacks; one stack per slot).
using System;
using System.Collections.Generic;
using UnityEngine;

public class Inventory
{
    public Action m_onChanged;

    private readonly string m_name;
    private readonly Sprite m_bkg;
    private readonly int m_width;
    private readonly int m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_bkg = bkg;
        m_width = w;
        m_height = h;
    }

    public string GetName()
    {
        return m_name;
    }

    public Sprite GetBkg()
    {
        return m_bkg;
    }

    public int GetWidth()
    {
        return m_width;
    }

    public int GetHeight()
    {
        return m_height;
    }

    // The live list: the same item objects the inventory holds.
    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    public int NrOfItems()
    {
        return m_inventory.Count;
    }

    public int GetEmptySlots()
    {
        return m_width * m_height - m_inventory.Count;
    }

    public bool HaveEmptySlot()
    {
        return GetEmptySlots() > 0;
    }

    public int CountItems(string name)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (IsNamed(item, name))
            {
                count += item.m_stack;
            }
        }
        return count;
    }

    // Fills partial stacks of the same type, then empty slots. The item itself goes in
    // when it fits whole in an empty slot. If not all of it fits, returns false with the
    // rest left in item.m_stack.
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || item.m_stack <= 0)
        {
            return false;
        }
        bool changed = false;
        int max = Math.Max(1, item.m_shared.m_maxStackSize);
        foreach (ItemDrop.ItemData stack in m_inventory)
        {
            if (item.m_stack <= 0)
            {
                break;
            }
            if (stack != item && SameType(stack, item) && stack.m_stack < max)
            {
                int moved = Math.Min(max - stack.m_stack, item.m_stack);
                stack.m_stack += moved;
                item.m_stack -= moved;
                changed = true;
            }
        }
        bool placedItself = false;
        while (item.m_stack > 0 && GetEmptySlots() > 0)
        {
            if (item.m_stack <= max && !m_inventory.Contains(item))
            {
                m_inventory.Add(item);
                placedItself = true;
                changed = true;
                break;
            }
            ItemDrop.ItemData part = item.Clone();
            part.m_stack = Math.Min(max, item.m_stack);
            item.m_stack -= part.m_stack;
            m_inventory.Add(part);
            changed = true;
        }
        if (changed)
        {
            Changed();
        }
        return placedItself || item.m_stack <= 0;
    }

    // Takes `amount` from that stack; the stack leaves the inventory (its m_stack untouched)
    // when all of it is taken.
    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (item == null || !m_inventory.Contains(item))
        {
            return false;
        }
        if (amount >= item.m_stack)
        {
            m_inventory.Remove(item);
        }
        else
        {
            item.m_stack -= amount;
        }
        Changed();
        return true;
    }

    // Takes up to `amount` of the items of that prefab (or shared) name, across stacks.
    public void RemoveItem(string name, int amount)
    {
        bool changed = false;
        foreach (ItemDrop.ItemData item in m_inventory.ToArray())
        {
            if (amount <= 0)
            {
                break;
            }
            if (!IsNamed(item, name))
            {
                continue;
            }
            int taken = Math.Min(amount, item.m_stack);
            if (taken >= item.m_stack)
            {
                m_inventory.Remove(item);
            }
            else
            {
                item.m_stack -= taken;
            }
            amount -= taken;
            changed = true;
        }
        if (changed)
        {
            Changed();
        }
    }

    public void RemoveAll()
    {
        m_inventory.Clear();
        Changed();
    }

    public void Save(ZPackage pkg)
    {
        pkg.Write(1);
        pkg.Write(m_inventory.Count);
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            pkg.Write(item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name);
            pkg.Write(item.m_stack);
        }
    }

    // Replaces the contents with new items made from the ObjectDB prefabs; unknown ones are skipped.
    public void Load(ZPackage pkg)
    {
        pkg.ReadInt();
        int count = pkg.ReadInt();
        m_inventory.Clear();
        for (int i = 0; i < count; i++)
        {
            string name = pkg.ReadString();
            int stack = pkg.ReadInt();
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                Console.Error.WriteLine("[Inventory] " + m_name + ": unknown item " + name + " not loaded");
                continue;
            }
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = stack;
            m_inventory.Add(item);
        }
        Changed();
    }

    private void Changed()
    {
        m_onChanged?.Invoke();
    }

    private static bool SameType(ItemDrop.ItemData a, ItemDrop.ItemData b)
    {
        if (a.m_dropPrefab != null && b.m_dropPrefab != null)
        {
            return a.m_dropPrefab.name == b.m_dropPrefab.name;
        }
        return a.m_shared.m_name == b.m_shared.m_name;
    }

    private static bool IsNamed(ItemDrop.ItemData item, string name)
    {
        return item.m_dropPrefab != null ? item.m_dropPrefab.name == name : item.m_shared.m_name == name;
    }
}
