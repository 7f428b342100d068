// Stand-in for the game's PrivateArea (a ward: who may use things within its radius).
using System.Collections.Generic;
using UnityEngine;

public class PrivateArea : MonoBehaviour
{
    public static List<PrivateArea> m_allAreas = new List<PrivateArea>();

    public string m_name = "Ward";
    public float m_radius = 32f;

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_allAreas.Add(this);
    }

    private void OnDestroy()
    {
        m_allAreas.Remove(this);
    }

    // A placed ward is on until it is turned off.
    public bool IsEnabled()
    {
        return m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_enabled, true);
    }

    // Host: turns the ward on or off.
    public void SetEnabled(bool enabled)
    {
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.GetZDO().Set(ZDOVars.s_enabled, enabled);
        }
    }

    public long GetCreator()
    {
        Piece piece = GetComponent<Piece>();
        return piece != null ? piece.GetCreator() : 0L;
    }

    // Horizontal distance only.
    public bool IsInside(Vector3 point, float radius)
    {
        Vector3 center = transform.position;
        float dx = point.x - center.x;
        float dz = point.z - center.z;
        float reach = m_radius + radius;
        return dx * dx + dz * dz <= reach * reach;
    }

    public bool IsPermitted(long playerID)
    {
        if (m_nview == null || !m_nview.IsValid())
        {
            return false;
        }
        ZDO zdo = m_nview.GetZDO();
        int count = zdo.GetInt("permitted");
        for (int i = 0; i < count; i++)
        {
            if (zdo.GetLong("pu_id" + i) == playerID)
            {
                return true;
            }
        }
        return false;
    }

    public void AddPermitted(long playerID, string playerName)
    {
        if (m_nview == null || !m_nview.IsValid() || IsPermitted(playerID))
        {
            return;
        }
        ZDO zdo = m_nview.GetZDO();
        int count = zdo.GetInt("permitted");
        zdo.Set("pu_id" + count, playerID);
        zdo.Set("pu_name" + count, playerName ?? string.Empty);
        zdo.Set("permitted", count + 1);
    }

    public bool HaveLocalAccess()
    {
        long local = Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerID() : 0L;
        return GetCreator() == local || IsPermitted(local);
    }

    // Whether the local player may use things there: no enabled ward covering the point
    // belongs to another player who hasn't permitted them. Without a local player, yes.
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        if (Player.m_localPlayer == null)
        {
            return true;
        }
        foreach (PrivateArea area in m_allAreas)
        {
            if (area != null && area.IsEnabled() && area.IsInside(point, radius) && !area.HaveLocalAccess())
            {
                return false;
            }
        }
        return true;
    }
}
