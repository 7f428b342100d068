// Stand-in for the game's ZDO (a networked object's data) and ZDOVars (well-known key hashes).
using System.Collections.Generic;
using UnityEngine;

public class ZDO
{
    public ZDOID m_uid;
    internal int m_prefab;

    private long m_owner;
    private Vector3 m_position;
    /// <summary>
    /// One value per key hash across all types, so a Set of another type replaces it; the game
    /// keeps each type's values apart.
    /// </summary>
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

    public ZDO(ZDOID uid, Vector3 position)
    {
        m_uid = uid;
        m_position = position;
    }

    public bool HasOwner()
    {
        return m_owner != 0L;
    }

    public long GetOwner()
    {
        return m_owner;
    }

    public void SetOwner(long uid)
    {
        m_owner = uid;
    }

    public bool IsOwner()
    {
        return HasOwner() && m_owner == ZDOMan.GetSessionID();
    }

    public Vector3 GetPosition()
    {
        return m_position;
    }

    public void SetPosition(Vector3 position)
    {
        m_position = position;
    }

    public string GetString(string name, string defaultValue = "")
    {
        return Get(name.GetStableHashCode(), defaultValue);
    }

    // Bools are stored as ints (1/0), so GetInt sees them too.
    public bool GetBool(string name, bool defaultValue = false)
    {
        return GetInt(name.GetStableHashCode(), defaultValue ? 1 : 0) != 0;
    }

    public int GetInt(int hash, int defaultValue)
    {
        return Get(hash, defaultValue);
    }

    public byte[] GetByteArray(int hash)
    {
        return Get<byte[]>(hash, null);
    }

    public void Set(string name, string value)
    {
        m_values[name.GetStableHashCode()] = value;
    }

    public void Set(string name, bool value)
    {
        Set(name.GetStableHashCode(), value ? 1 : 0);
    }

    public void Set(int hash, int value)
    {
        m_values[hash] = value;
    }

    public void Set(int hash, byte[] value)
    {
        m_values[hash] = value;
    }

    private T Get<T>(int hash, T defaultValue)
    {
        return m_values.TryGetValue(hash, out object value) && value is T typed ? typed : defaultValue;
    }
}

public static class ZDOVars
{
    public static readonly int s_items = "items".GetStableHashCode();
    public static readonly int s_inUse = "inUse".GetStableHashCode();
}
