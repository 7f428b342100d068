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
        public string m_host;
        public ZDOID m_characterID;
    }

    public static ZNet instance;

    // Set by the host before the GameObject is activated.
    public bool m_isServer = true;
    public bool m_isDedicated;
    public long m_localSessionId = 1001L;
    public string m_localPlayerName = "Player";

    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    private ZNetPeer m_localPeer;
    private ZDOID m_localCharacter = ZDOID.None;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_localPeer = new ZNetPeer { m_uid = m_localSessionId, m_playerName = m_localPlayerName, m_server = m_isServer };
        new ZDOMan(m_localSessionId);
        new ZRoutedRpc(m_isServer);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        ZRoutedRpc.instance?.DeliverQueued();
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            ClearInstances();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Shutdown()
    {
        ClearInstances();
        m_peers.Clear();
        Destroy(gameObject);
    }

    private void ClearInstances()
    {
        instance = null;
        ZDOMan.instance = null;
        ZRoutedRpc.instance = null;
    }

    // True while the server's session is the current one (so the other machines'
    // handlers see themselves as clients).
    public bool IsServer()
    {
        return ZDOMan.GetSessionID() == ServerSessionId();
    }

    public bool IsDedicated()
    {
        return ZDOMan.GetSessionID() == m_localSessionId && m_isDedicated;
    }

    public ZNetPeer GetServerPeer()
    {
        if (IsServer())
        {
            return null;
        }
        return m_isServer ? m_localPeer : FindServerPeer();
    }

    // The connections of the current session: on the server every peer, on a client the server.
    public List<ZNetPeer> GetPeers()
    {
        if (IsServer())
        {
            return new List<ZNetPeer>(m_peers);
        }
        List<ZNetPeer> peers = new List<ZNetPeer>();
        ZNetPeer server = GetServerPeer();
        if (server != null)
        {
            peers.Add(server);
        }
        return peers;
    }

    public ZNetPeer GetPeer(long uid)
    {
        return m_peers.Find(peer => peer.m_uid == uid);
    }

    public List<PlayerInfo> GetPlayerList()
    {
        List<PlayerInfo> players = new List<PlayerInfo>();
        if (Player.m_localPlayer != null && !m_isDedicated)
        {
            players.Add(new PlayerInfo { m_name = m_localPlayerName, m_host = "local", m_characterID = LocalCharacter() });
        }
        foreach (ZNetPeer peer in m_peers)
        {
            if (!peer.m_characterID.IsNone())
            {
                players.Add(new PlayerInfo { m_name = peer.m_playerName, m_host = "peer" + peer.m_uid, m_characterID = peer.m_characterID });
            }
        }
        return players;
    }

    // Host: a player joins the world (and spawns unless told not to).
    public ZNetPeer AddPeer(long uid, string name, bool runsPlugin, bool isServer = false, bool spawned = true)
    {
        DropPeer(GetPeer(uid));
        ZNetPeer peer = new ZNetPeer { m_uid = uid, m_playerName = name, m_runsPlugin = runsPlugin, m_server = isServer };
        if (spawned && ZDOMan.instance != null)
        {
            peer.m_characterID = ZDOMan.instance.CreateOwnedZDO(uid, default(Vector3), "Player".GetStableHashCode()).m_uid;
        }
        m_peers.Add(peer);
        return peer;
    }

    // Host: a player leaves. Its character goes away and the local session takes over its objects.
    public void RemovePeer(long uid)
    {
        if (DropPeer(GetPeer(uid)) && ZDOMan.instance != null)
        {
            ZDOMan.instance.ReassignOwner(uid, m_localSessionId);
        }
    }

    private bool DropPeer(ZNetPeer peer)
    {
        if (peer == null)
        {
            return false;
        }
        m_peers.Remove(peer);
        ZDOMan.instance?.DestroyZDO(ZDOMan.instance.GetZDO(peer.m_characterID));
        return true;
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

    internal IEnumerable<ZNetPeer> AllPeers()
    {
        return m_peers.ToArray();
    }

    internal ZNetPeer FindServerPeer()
    {
        return m_peers.Find(peer => peer.m_server);
    }

    private long ServerSessionId()
    {
        if (m_isServer)
        {
            return m_localSessionId;
        }
        ZNetPeer server = FindServerPeer();
        return server != null ? server.m_uid : -1L;
    }

    private ZDOID LocalCharacter()
    {
        ZNetView view = Player.m_localPlayer.GetComponent<ZNetView>();
        if (view != null && view.IsValid())
        {
            return view.GetZDO().m_uid;
        }
        if (m_localCharacter.IsNone() && ZDOMan.instance != null)
        {
            m_localCharacter = ZDOMan.instance.CreateOwnedZDO(m_localSessionId, default(Vector3), "Player".GetStableHashCode()).m_uid;
        }
        return m_localCharacter;
    }
}

public class ZNetPeer
{
    public long m_uid;
    public string m_playerName;
    public ZDOID m_characterID = ZDOID.None;
    public bool m_server;

    // Stand-in only: whether that player's game runs the plug-in (routed calls to it are dropped if not).
    public bool m_runsPlugin;
}
