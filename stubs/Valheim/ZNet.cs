// Stand-in for the game's ZNet (the session: server flag, peers, player list) and ZNetPeer.
// No sockets: other players are peers added by the host program, and their machines'
// part is played in this process (see ZRoutedRpc and RunAs).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public struct PlayerInfo
    {
        public string m_name;
        public ZDOID m_characterID;
    }

    public static ZNet instance;

    // Set by the host before the GameObject is activated.
    public bool m_isServer;
    public long m_localSessionId;
    public string m_localPlayerName;

    internal readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        new ZDOMan(m_localSessionId);
        new ZRoutedRpc(m_isServer);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        ZRoutedRpc.instance.DeliverQueued();
    }

    private void OnDestroy()
    {
        instance = null;
        ZDOMan.instance = null;
        ZRoutedRpc.instance = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Shutdown()
    {
        Destroy(gameObject);
    }

    // True while the server's session is the current one (so the other machines'
    // handlers see themselves as clients).
    public bool IsServer()
    {
        return m_isServer && ZDOMan.GetSessionID() == m_localSessionId;
    }

    public bool IsDedicated()
    {
        return false;
    }

    // The other machines' connection to the server, which is the local machine.
    public ZNetPeer GetServerPeer()
    {
        return IsServer() || !m_isServer ? null : new ZNetPeer { m_uid = m_localSessionId };
    }

    // The local player and every peer; a character's id carries its player's session.
    public List<PlayerInfo> GetPlayerList()
    {
        List<PlayerInfo> players = m_peers.ConvertAll(peer => new PlayerInfo { m_name = peer.m_playerName, m_characterID = new ZDOID(peer.m_uid, 1u) });
        if (Player.m_localPlayer != null)
        {
            players.Insert(0, new PlayerInfo { m_name = m_localPlayerName, m_characterID = new ZDOID(m_localSessionId, 1u) });
        }
        return players;
    }

    // Host: a player joins the world.
    public void AddPeer(long uid, string name, bool runsPlugin)
    {
        m_peers.RemoveAll(peer => peer.m_uid == uid);
        m_peers.Add(new ZNetPeer { m_uid = uid, m_playerName = name, m_runsPlugin = runsPlugin });
    }

    // Host: runs the action as that session (ZDOMan.GetSessionID() returns it meanwhile).
    public void RunAs(long sessionId, Action action)
    {
        long previous = ZDOMan.SwitchSession(sessionId);
        try
        {
            action();
        }
        finally
        {
            ZDOMan.SwitchSession(previous);
        }
    }
}

public class ZNetPeer
{
    public long m_uid;
    public string m_playerName;

    // Stand-in only: whether that player's game runs the plug-in (routed calls to it are dropped if not).
    public bool m_runsPlugin;
}
