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

    // A new ZDO created by, and owned by, the current session.
    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        ZDO zdo = new ZDO(new ZDOID(s_sessionID, m_nextUid++), position) { m_prefab = prefabHash };
        zdo.SetOwner(s_sessionID);
        m_objects.Add(zdo);
        return zdo;
    }

    public ZDO GetZDO(ZDOID id)
    {
        return m_objects.Find(zdo => zdo.m_uid == id);
    }

    // Adds every ZDO of that prefab; this stand-in always finishes in one call.
    public bool GetAllZDOsWithPrefabIterative(string prefab, List<ZDO> zdos, ref int index)
    {
        zdos.AddRange(m_objects.FindAll(zdo => zdo.m_prefab == prefab.GetStableHashCode()));
        return true;
    }
}
