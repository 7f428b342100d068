// Stand-in for the game's Container (a chest: its inventory, kept in its ZDO).
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Container : MonoBehaviour
{
    public string m_name = "Container";
    public Sprite m_bkg;
    public int m_width = 4;
    public int m_height = 2;
    public bool m_checkGuardStone = true;
    public ZNetView m_rootObjectOverride;

    public Inventory m_inventory;

    private ZNetView m_nview;
    private bool m_loading;
    private bool m_loadedOnce;
    private byte[] m_lastData;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_nview = m_rootObjectOverride != null ? m_rootObjectOverride : GetComponent<ZNetView>();
        m_inventory = new Inventory(m_name, m_bkg, m_width, m_height);
        m_inventory.m_onChanged += OnContainerChanged;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (m_nview != null && m_nview.IsValid())
        {
            Load();
        }
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        int count = m_inventory != null ? m_inventory.GetAllItems().Sum(item => item.m_stack) : 0;
        string text = m_name + "\n" + (count == 0 ? "$piece_container_empty" : count + " $piece_container_items")
            + "\n[E] $piece_container_open";
        return Localization.instance.Localize(text);
    }

    public string GetHoverName()
    {
        return Localization.instance.Localize(m_name);
    }

    public bool IsInUse()
    {
        return m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetInt(ZDOVars.s_inUse) == 1;
    }

    public void SetInUse(bool inUse)
    {
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.GetZDO().Set(ZDOVars.s_inUse, inUse ? 1 : 0);
        }
    }

    private void OnContainerChanged()
    {
        if (m_loading || m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner())
        {
            return;
        }
        Save();
    }

    private void Save()
    {
        ZPackage pkg = new ZPackage();
        m_inventory.Save(pkg);
        byte[] data = pkg.GetArray();
        m_nview.GetZDO().Set(ZDOVars.s_items, data);
        m_lastData = data;
    }

    // Restores the items stored in the ZDO when they differ from what was last loaded or
    // saved here; the first call always restores. Returns whether it restored.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool Load()
    {
        if (m_nview == null || !m_nview.IsValid())
        {
            return false;
        }
        byte[] data = m_nview.GetZDO().GetByteArray(ZDOVars.s_items) ?? new byte[0];
        if (m_loadedOnce && m_lastData != null && data.SequenceEqual(m_lastData))
        {
            return false;
        }
        m_loadedOnce = true;
        m_lastData = data;
        m_loading = true;
        try
        {
            if (data.Length == 0)
            {
                m_inventory.RemoveAll();
            }
            else
            {
                m_inventory.Load(new ZPackage(data));
            }
        }
        finally
        {
            m_loading = false;
        }
        return true;
    }
}
