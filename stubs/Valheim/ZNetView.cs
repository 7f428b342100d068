// Stand-in for the game's ZNetView (ties a GameObject to its ZDO; per-object routed calls).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ties a GameObject to a ZDO, made in Awake from its position and name hash unless preset, and
/// maps ZDO ids to live views for Find.
/// </summary>
public class ZNetView : MonoBehaviour
{
    private static readonly Dictionary<ZDOID, ZNetView> s_views = new Dictionary<ZDOID, ZNetView>();

    // The host may preset it before the object wakes; otherwise Awake creates one.
    public ZDO m_zdo;

    private bool m_destroyed;
    internal readonly Dictionary<string, Action<long, object[]>> m_functions = new Dictionary<string, Action<long, object[]>>();

    private void Awake()
    {
        if (m_zdo == null && ZDOMan.instance != null)
        {
            m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, name.GetStableHashCode());
        }
        if (m_zdo != null)
        {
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

    public void Register(string name, Action<long> f)
    {
        m_functions[name] = (sender, args) => f(sender);
    }

    public void Register<T>(string name, Action<long, T> f)
    {
        m_functions[name] = (sender, args) => f(sender, (T)args[0]);
    }

    public void Register<T, U>(string name, Action<long, T, U> f)
    {
        m_functions[name] = (sender, args) => f(sender, (T)args[0], (U)args[1]);
    }

    public void Unregister(string name)
    {
        m_functions.Remove(name);
    }
}
