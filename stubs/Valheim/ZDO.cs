// Stand-in for the game's ZDO (a networked object's data) and ZDOVars (well-known key hashes).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZDO
{
    public ZDOID m_uid;

    private long m_owner;
    private Vector3 m_position;
    private int m_prefab;
    private readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    private readonly Dictionary<int, byte[]> m_byteArrays = new Dictionary<int, byte[]>();

    public ZDO(ZDOID uid, Vector3 position)
    {
        m_uid = uid;
        m_position = position;
    }

    // Goes up by one for every Set that changes a value.
    public uint DataRevision { get; set; }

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
        return m_owner != 0L && m_owner == ZDOMan.GetSessionID();
    }

    public Vector3 GetPosition()
    {
        return m_position;
    }

    public void SetPosition(Vector3 position)
    {
        m_position = position;
    }

    public int GetPrefab()
    {
        return m_prefab;
    }

    public void SetPrefab(int prefab)
    {
        m_prefab = prefab;
    }

    public string GetString(string name, string defaultValue = "")
    {
        return GetString(name.GetStableHashCode(), defaultValue);
    }

    public string GetString(int hash, string defaultValue = "")
    {
        return m_strings.TryGetValue(hash, out string value) ? value : defaultValue;
    }

    public bool GetBool(string name, bool defaultValue = false)
    {
        return GetBool(name.GetStableHashCode(), defaultValue);
    }

    // Bools are stored as ints (1/0), so GetInt sees them too.
    public bool GetBool(int hash, bool defaultValue = false)
    {
        return m_ints.TryGetValue(hash, out int value) ? value != 0 : defaultValue;
    }

    public int GetInt(string name, int defaultValue = 0)
    {
        return GetInt(name.GetStableHashCode(), defaultValue);
    }

    public int GetInt(int hash, int defaultValue = 0)
    {
        return m_ints.TryGetValue(hash, out int value) ? value : defaultValue;
    }

    public long GetLong(string name, long defaultValue = 0L)
    {
        return GetLong(name.GetStableHashCode(), defaultValue);
    }

    public long GetLong(int hash, long defaultValue = 0L)
    {
        return m_longs.TryGetValue(hash, out long value) ? value : defaultValue;
    }

    public float GetFloat(string name, float defaultValue = 0f)
    {
        return GetFloat(name.GetStableHashCode(), defaultValue);
    }

    public float GetFloat(int hash, float defaultValue = 0f)
    {
        return m_floats.TryGetValue(hash, out float value) ? value : defaultValue;
    }

    public byte[] GetByteArray(string name, byte[] defaultValue = null)
    {
        return GetByteArray(name.GetStableHashCode(), defaultValue);
    }

    public byte[] GetByteArray(int hash, byte[] defaultValue = null)
    {
        return m_byteArrays.TryGetValue(hash, out byte[] value) ? value : defaultValue;
    }

    public void Set(string name, string value)
    {
        Set(name.GetStableHashCode(), value);
    }

    public void Set(int hash, string value)
    {
        Store(m_strings, hash, value ?? string.Empty, (a, b) => a == b);
    }

    public void Set(string name, bool value)
    {
        Set(name.GetStableHashCode(), value);
    }

    public void Set(int hash, bool value)
    {
        Set(hash, value ? 1 : 0);
    }

    public void Set(string name, int value)
    {
        Set(name.GetStableHashCode(), value);
    }

    public void Set(int hash, int value)
    {
        Store(m_ints, hash, value, (a, b) => a == b);
    }

    public void Set(string name, long value)
    {
        Set(name.GetStableHashCode(), value);
    }

    public void Set(int hash, long value)
    {
        Store(m_longs, hash, value, (a, b) => a == b);
    }

    public void Set(string name, float value)
    {
        Set(name.GetStableHashCode(), value);
    }

    public void Set(int hash, float value)
    {
        Store(m_floats, hash, value, (a, b) => a.Equals(b));
    }

    public void Set(string name, byte[] value)
    {
        Set(name.GetStableHashCode(), value);
    }

    public void Set(int hash, byte[] value)
    {
        byte[] copy = value == null ? new byte[0] : (byte[])value.Clone();
        Store(m_byteArrays, hash, copy, (a, b) => a.SequenceEqual(b));
    }

    private void Store<T>(Dictionary<int, T> values, int hash, T value, System.Func<T, T, bool> same)
    {
        if (values.TryGetValue(hash, out T old) && same(old, value))
        {
            return;
        }
        values[hash] = value;
        DataRevision++;
    }

    public override string ToString()
    {
        return "ZDO " + m_uid;
    }
}

public static class ZDOVars
{
    public static readonly int s_items = "items".GetStableHashCode();
    public static readonly int s_inUse = "inUse".GetStableHashCode();
    public static readonly int s_enabled = "enabled".GetStableHashCode();
    public static readonly int s_creator = "creator".GetStableHashCode();
}
