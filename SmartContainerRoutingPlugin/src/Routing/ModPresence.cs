/*
 * Tick refreshes the player list once a second and sends this peer's version beacon when one is
 * pending, at most every five seconds and never on a dedicated server. A pending beacon is set on
 * registration and whenever the player list changes. A peer counts as running the mod only while
 * it is in the list and is either confirmed by a beacon not older than the minimum safe version,
 * or listed by the server. RegisterGlobal resets all state and registers both handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartContainerRouting.Core.Versioning;
using UnityEngine;

namespace SmartContainerRouting.Plugin.Routing;

/// <summary>
/// Tracks which peers in the session run this mod, from their own presence beacons and
/// from the list the server sends, and warns about players reported without it.
/// </summary>
internal static class ModPresence
{
    private const string PresentRpc = "SCR_Present";
    private const string ModdedPeersRpc = "SCR_ModdedPeers";
    private const float PlayerListCheckSeconds = 1f;
    /// <summary>
    /// A peer missing from the player list for 30 s or less stays in InGame, so brief gaps cause no
    /// change.
    /// </summary>
    private const float LeftAfterSeconds = 30f;
    private const float RebroadcastSeconds = 5f;

    /// <summary>
    /// Confirmed comes from beacons and is trimmed to InGame whenever the list changes.
    /// ServerListed and ReportedWithoutMod are replaced by each server list.
    /// </summary>
    private static readonly HashSet<long> Confirmed = new HashSet<long>();
    private static readonly HashSet<long> ServerListed = new HashSet<long>();
    private static readonly HashSet<long> InGame = new HashSet<long>();
    private static readonly Dictionary<long, float> LastListed = new Dictionary<long, float>();
    private static readonly Dictionary<long, string> ReportedWithoutMod = new Dictionary<long, string>();
    private static readonly HashSet<long> WarnedWithoutMod = new HashSet<long>();

    private static float _nextPlayerListCheck;
    private static float _nextBroadcast;
    private static bool _broadcastPending;

    /// <summary>
    /// Raised only when the set of in-game peers actually changes.
    /// </summary>
    public static event Action PlayersChanged;

    public static void RegisterGlobal()
    {
        Confirmed.Clear();
        ServerListed.Clear();
        InGame.Clear();
        LastListed.Clear();
        ReportedWithoutMod.Clear();
        WarnedWithoutMod.Clear();
        _nextPlayerListCheck = 0f;
        _nextBroadcast = 0f;
        // The pending flag makes the first Tick after registration announce this peer.
        _broadcastPending = true;
        ZRoutedRpc.instance?.Register<string>(PresentRpc, OnPresent);
        ZRoutedRpc.instance?.Register<ZPackage>(ModdedPeersRpc, OnModdedPeers);
    }

    /// <summary>Whether the peer is known to run this mod, from its own beacon or the server's list.</summary>
    public static bool IsConfirmed(long sessionId)
    {
        // Zero is never confirmed, and this peer's own session id always is.
        return sessionId != 0L
               && (sessionId == ZDOMan.GetSessionID()
                   || InGame.Contains(sessionId) && (Confirmed.Contains(sessionId) || ServerListed.Contains(sessionId)));
    }

    public static bool IsReportedWithoutMod(long sessionId)
    {
        return InGame.Contains(sessionId) && ReportedWithoutMod.ContainsKey(sessionId)
               && !IsConfirmed(sessionId);
    }

    public static void Tick()
    {
        if (ZNet.instance == null || ZRoutedRpc.instance == null)
        {
            return;
        }

        float now = Time.unscaledTime;
        if (now >= _nextPlayerListCheck)
        {
            _nextPlayerListCheck = now + PlayerListCheckSeconds;
            RefreshPlayerList(now);
            ShowPendingWarnings();
        }

        if (_broadcastPending && now >= _nextBroadcast && !ZNet.instance.IsDedicated())
        {
            _broadcastPending = false;
            _nextBroadcast = now + RebroadcastSeconds;
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, PresentRpc, SmartContainerRoutingPlugin.PluginVersion);
        }
    }

    /// <summary>
    /// Writes the running count and ids, then the without-mod count and id/name pairs.
    /// OnModdedPeers reads them in that order, and the same package goes to every recipient.
    /// </summary>
    public static void SendModdedPeers(
            IEnumerable<long> recipients,
            IReadOnlyCollection<long> running,
            IReadOnlyCollection<(long, string)> withoutMod)
    {
        ZPackage package = new ZPackage();
        package.Write(running.Count);
        foreach (long id in running)
        {
            package.Write(id);
        }

        package.Write(withoutMod.Count);
        foreach ((long id, string name) in withoutMod)
        {
            package.Write(id);
            package.Write(name);
        }

        foreach (long recipient in recipients)
        {
            ZRoutedRpc.instance?.InvokeRoutedRPC(recipient, ModdedPeersRpc, package);
        }
    }

    private static void RefreshPlayerList(float now)
    {
        foreach (long sessionId in ZNet.instance.GetPlayerList()
                     .Select(player => player.m_characterID.UserID)
                     .Where(id => id != 0L))
        {
            LastListed[sessionId] = now;
        }

        // Drops peers not listed for over 30 s. For example, a peer last seen at 100 s is removed
        // at the check after 130 s.
        foreach (long sessionId in LastListed
                     .Where(pair => now - pair.Value > LeftAfterSeconds)
                     .Select(pair => pair.Key)
                     .ToArray())
        {
            LastListed.Remove(sessionId);
        }

        // An unchanged set raises no event and schedules no beacon.
        if (InGame.SetEquals(LastListed.Keys))
        {
            return;
        }

        InGame.Clear();
        InGame.UnionWith(LastListed.Keys);
        // Beacons from peers that have left are forgotten, so a rejoining peer must announce
        // again.
        Confirmed.IntersectWith(InGame);
        _broadcastPending = true;
        PlayersChanged?.Invoke();
    }

    private static void ShowPendingWarnings()
    {
        // Only a null or false WarnAboutPlayersWithoutMod value suppresses warnings; a missing
        // config entry still allows them.
        if (Player.m_localPlayer == null || RoutingConfig.WarnAboutPlayersWithoutMod?.Value == false)
        {
            return;
        }

        // Shows at most one message per call, and WarnedWithoutMod ensures each peer is warned
        // once per registration.
        foreach (KeyValuePair<long, string> reported in ReportedWithoutMod)
        {
            if (reported.Key == ZDOMan.GetSessionID() || !InGame.Contains(reported.Key)
                || IsConfirmed(reported.Key) || !WarnedWithoutMod.Add(reported.Key))
            {
                continue;
            }

            Player.m_localPlayer.Message(
                    MessageHud.MessageType.Center,
                    reported.Value + " doesn't have Storage Groups 0.2 or newer."
                    + "\nChests they hold won't sort until they leave or update.");
            break;
        }
    }

    private static void OnPresent(long sender, string version)
    {
        VersionCheck.Announced(sender, version);
        // VersionCheck sees every beacon, but only a non-zero remote sender that is not older than
        // the minimum safe version becomes confirmed.
        if (sender == 0L || sender == ZDOMan.GetSessionID()
            || PeerVersionTracker.IsOlderThan(version, PeerVersionTracker.MinimumSafeVersion))
        {
            return;
        }

        if (Confirmed.Add(sender))
        {
            RoutingDiagnostics.HolderConfirmed(sender, version);
        }
    }

    public static bool IsFromServer(long sender)
    {
        if (ZNet.instance == null)
        {
            return false;
        }

        // A client accepts only the server peer's uid; the server accepts only its own session id.
        if (!ZNet.instance.IsServer())
        {
            return ZNet.instance.GetServerPeer()?.m_uid == sender;
        }

        return sender == ZDOMan.GetSessionID();
    }

    private static void OnModdedPeers(long sender, ZPackage package)
    {
        if (!IsFromServer(sender))
        {
            return;
        }

        ServerListed.Clear();
        int count = package.ReadInt();
        for (int i = 0; i < count; i++)
        {
            ServerListed.Add(package.ReadLong());
        }

        ReportedWithoutMod.Clear();
        // A package that ends after the first section leaves the reported list empty.
        if (package.GetPos() >= package.Size())
        {
            return;
        }

        int reportedCount = package.ReadInt();
        for (int i = 0; i < reportedCount; i++)
        {
            long id = package.ReadLong();
            ReportedWithoutMod[id] = package.ReadString();
        }
    }
}
