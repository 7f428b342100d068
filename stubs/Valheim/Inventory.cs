// Stand-in for the game's Inventory (a grid of item stacks; one stack per slot).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Inventory
{
    public Action m_onChanged;

    private readonly int m_slots;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_slots = w * h;
    }

    // The live list: the same item objects the inventory holds.
    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    public int GetEmptySlots()
    {
        return m_slots - m_inventory.Count;
    }

    public int CountItems(string name)
    {
        return m_inventory.Where(item => item.m_dropPrefab.name == name).Sum(item => item.m_stack);
    }

    // Fills partial stacks of the same type, then empty slots. The item itself goes in
    // when it fits whole in an empty slot. If not all of it fits, returns false with the
    // rest left in item.m_stack.
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item.m_stack <= 0)
        {
            return false;
        }
        int stackBefore = item.m_stack;
        int countBefore = m_inventory.Count;
        int max = item.m_shared.m_maxStackSize;
        foreach (ItemDrop.ItemData stack in m_inventory)
        {
            if (stack != item && stack.m_dropPrefab.name == item.m_dropPrefab.name && stack.m_stack < max)
            {
                int moved = Math.Min(max - stack.m_stack, item.m_stack);
                stack.m_stack += moved;
                item.m_stack -= moved;
            }
        }
        bool placedItself = false;
        while (item.m_stack > 0 && GetEmptySlots() > 0 && !placedItself)
        {
            if (item.m_stack <= max && !m_inventory.Contains(item))
            {
                m_inventory.Add(item);
                placedItself = true;
            }
            else
            {
                ItemDrop.ItemData part = item.Clone();
                part.m_stack = Math.Min(max, item.m_stack);
                item.m_stack -= part.m_stack;
                m_inventory.Add(part);
            }
        }
        if (item.m_stack != stackBefore || m_inventory.Count != countBefore)
        {
            m_onChanged?.Invoke();
        }
        return placedItself || item.m_stack <= 0;
    }

    // Takes `amount` from that stack; the stack leaves the inventory (its m_stack untouched)
    // when all of it is taken.
    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item))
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
        m_onChanged?.Invoke();
        return true;
    }

    // Takes up to `amount` of the items of that prefab name, across stacks.
    public void RemoveItem(string name, int amount)
    {
        bool changed = false;
        foreach (ItemDrop.ItemData item in m_inventory.Where(item => item.m_dropPrefab.name == name).ToArray())
        {
            int taken = Math.Min(amount, item.m_stack);
            if (taken <= 0)
            {
                break;
            }
            if (taken == item.m_stack)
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
            m_onChanged?.Invoke();
        }
    }

    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.Count);
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            pkg.Write(item.m_dropPrefab.name);
            pkg.Write(item.m_stack);
        }
    }

    // Replaces the contents with new items made from the ObjectDB prefabs; an empty package
    // holds no items.
    public void Load(ZPackage pkg)
    {
        m_inventory.Clear();
        for (int count = pkg.Size() == 0 ? 0 : pkg.ReadInt(); count > 0; count--)
        {
            ItemDrop.ItemData item = ObjectDB.instance.GetItemPrefab(pkg.ReadString()).GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_stack = pkg.ReadInt();
            m_inventory.Add(item);
        }
        m_onChanged?.Invoke();
    }
}
