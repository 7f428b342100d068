// Stand-in for the game's Container (a chest: its inventory, kept in its ZDO).
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Container : MonoBehaviour
{
    public string m_name = "Container";
    public bool m_checkGuardStone = true;
    public ZNetView m_rootObjectOverride;

    private Inventory m_inventory;
    private ZNetView m_nview;
    private bool m_loading;
    private bool m_loadedOnce;
    private byte[] m_lastData;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_inventory = new Inventory(m_name, null, 4, 2);
        m_inventory.m_onChanged += OnContainerChanged;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        Load();
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        int count = m_inventory.GetAllItems().Sum(item => item.m_stack);
        string text = m_name + "\n" + (count == 0 ? "$piece_container_empty" : count + " $piece_container_items")
            + "\n[E] $piece_container_open";
        return Localization.instance.Localize(text);
    }

    public void SetInUse(bool inUse)
    {
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.GetZDO().Set(ZDOVars.s_inUse, inUse ? 1 : 0);
        }
    }

    // The owner keeps the items in the ZDO whenever they change (except while loading them).
    private void OnContainerChanged()
    {
        if (!m_loading && m_nview != null && m_nview.IsOwner())
        {
            ZPackage pkg = new ZPackage();
            m_inventory.Save(pkg);
            m_lastData = pkg.GetArray();
            m_nview.GetZDO().Set(ZDOVars.s_items, m_lastData);
        }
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
        if (m_loadedOnce && data.SequenceEqual(m_lastData))
        {
            return false;
        }
        m_loadedOnce = true;
        m_lastData = data;
        m_loading = true;
        m_inventory.Load(new ZPackage(data));
        m_loading = false;
        return true;
    }
}
