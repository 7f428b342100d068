// Stand-in for the game's ZNetView (ties a GameObject to its ZDO; per-object routed calls).
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    private static readonly Dictionary<ZDOID, ZNetView> s_views = new Dictionary<ZDOID, ZNetView>();

    // The host may preset it before the object wakes; otherwise Awake creates one.
    public ZDO m_zdo;

    private bool m_destroyed;
    private readonly Dictionary<string, Action<long, object[]>> m_functions = new Dictionary<string, Action<long, object[]>>();

    private void Awake()
    {
        if (m_zdo == null && ZDOMan.instance != null)
        {
            m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, GetPrefabName().GetStableHashCode());
        }
        if (m_zdo != null)
        {
            ZDOMan.instance?.AddZDO(m_zdo);
            s_views[m_zdo.m_uid] = this;
        }
    }

    private void OnDestroy()
    {
        m_destroyed = true;
        if (m_zdo != null && s_views.TryGetValue(m_zdo.m_uid, out ZNetView view) && view == this)
        {
            s_views.Remove(m_zdo.m_uid);
        }
    }

    internal static ZNetView Find(ZDOID id)
    {
        return s_views.TryGetValue(id, out ZNetView view) && view.IsValid() ? view : null;
    }

    public bool IsValid()
    {
        return m_zdo != null && !m_destroyed;
    }

    public ZDO GetZDO()
    {
        return m_zdo;
    }

    public bool IsOwner()
    {
        return IsValid() && m_zdo.IsOwner();
    }

    public bool HasOwner()
    {
        return IsValid() && m_zdo.HasOwner();
    }

    public void ClaimOwnership()
    {
        if (IsValid())
        {
            m_zdo.SetOwner(ZDOMan.GetSessionID());
        }
    }

    public string GetPrefabName()
    {
        string name = gameObject.name ?? string.Empty;
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return (clone >= 0 ? name.Substring(0, clone) : name).Trim();
    }

    public void Register(string name, Action<long> f)
    {
        m_functions[name] = RpcArgs.Wrap(name, f);
    }

    public void Register<T>(string name, Action<long, T> f)
    {
        m_functions[name] = RpcArgs.Wrap(name, f);
    }

    public void Register<T, U>(string name, Action<long, T, U> f)
    {
        m_functions[name] = RpcArgs.Wrap(name, f);
    }

    public void Register<T, U, V>(string name, Action<long, T, U, V> f)
    {
        m_functions[name] = RpcArgs.Wrap(name, f);
    }

    public void Unregister(string name)
    {
        m_functions.Remove(name);
    }

    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (IsValid() && ZRoutedRpc.instance != null)
        {
            ZRoutedRpc.instance.InvokeRoutedRPC(targetID, m_zdo.m_uid, method, parameters);
        }
    }

    public void InvokeRPC(string method, params object[] parameters)
    {
        InvokeRPC(ZRoutedRpc.Everybody, method, parameters);
    }

    internal bool TryGetHandler(string method, out Action<long, object[]> handler)
    {
        return m_functions.TryGetValue(method, out handler);
    }
}
