// Stand-in for the game's ZDOMan (the world's ZDOs and the current session id).
using System.Collections.Generic;
using UnityEngine;

public class ZDOMan
{
    public static ZDOMan instance;

    // The session whose code is running now: the local machine's, or another peer's
    // while ZRoutedRpc delivers to it or ZNet.RunAs runs as it.
    private static long s_sessionID;
    private static long s_localSessionID;

    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    private readonly List<ZDO> m_objects = new List<ZDO>();
    private uint m_nextUid = 1u;

    public ZDOMan(long sessionID)
    {
        instance = this;
        s_sessionID = sessionID;
        s_localSessionID = sessionID;
    }

    public static long GetSessionID()
    {
        return s_sessionID;
    }

    internal static long GetLocalSessionID()
    {
        return s_localSessionID;
    }

    // Makes another session current and returns the one that was.
    internal static long SwitchSession(long sessionID)
    {
        long previous = s_sessionID;
        s_sessionID = sessionID;
        return previous;
    }

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        return CreateOwnedZDO(GetSessionID(), position, prefabHash);
    }

    // Stand-in helper: a new ZDO created by, and owned by, the given session.
    public ZDO CreateOwnedZDO(long owner, Vector3 position, int prefabHash)
    {
        ZDOID uid = new ZDOID(owner, m_nextUid++);
        while (m_objectsByID.ContainsKey(uid))
        {
            uid = new ZDOID(owner, m_nextUid++);
        }
        ZDO zdo = new ZDO(uid, position);
        zdo.SetPrefab(prefabHash);
        zdo.SetOwner(owner);
        AddZDO(zdo);
        return zdo;
    }

    internal void AddZDO(ZDO zdo)
    {
        if (m_objectsByID.ContainsKey(zdo.m_uid))
        {
            return;
        }
        m_objectsByID[zdo.m_uid] = zdo;
        m_objects.Add(zdo);
    }

    public ZDO GetZDO(ZDOID id)
    {
        if (id.IsNone())
        {
            return null;
        }
        return m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;
    }

    public void DestroyZDO(ZDO zdo)
    {
        if (zdo != null && m_objectsByID.Remove(zdo.m_uid))
        {
            m_objects.Remove(zdo);
        }
    }

    // Adds every ZDO of that prefab; this stand-in always finishes in one call.
    public bool GetAllZDOsWithPrefabIterative(string prefab, List<ZDO> zdos, ref int index)
    {
        int hash = prefab.GetStableHashCode();
        foreach (ZDO zdo in m_objects)
        {
            if (zdo.GetPrefab() == hash)
            {
                zdos.Add(zdo);
            }
        }
        index = m_objects.Count;
        return true;
    }

    // A session left: its ZDOs are taken over by another session.
    internal void ReassignOwner(long from, long to)
    {
        foreach (ZDO zdo in m_objects)
        {
            if (zdo.GetOwner() == from)
            {
                zdo.SetOwner(to);
            }
        }
    }
}
