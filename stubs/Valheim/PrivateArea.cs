// Stand-in for the game's PrivateArea (a ward: who may use things within its radius).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PrivateArea : MonoBehaviour
{
    public static List<PrivateArea> m_allAreas = new List<PrivateArea>();

    public float m_radius = 32f;

    private void Awake()
    {
        m_allAreas.Add(this);
    }

    private void OnDestroy()
    {
        m_allAreas.Remove(this);
    }

    // Wards are never turned off here.
    public bool IsEnabled()
    {
        return true;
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

    // Whether the local player may use things there: no ward covering the point was built
    // by another player. Without a local player, yes.
    public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck)
    {
        return Player.m_localPlayer == null || m_allAreas.All(area => !area.IsInside(point, radius)
            || area.GetComponent<Piece>().m_creator == Player.m_localPlayer.GetPlayerID());
    }
}
