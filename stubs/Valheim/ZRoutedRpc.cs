// Stand-in for the game's ZRoutedRpc (calls routed between the sessions of one world).
// Every session lives in this process: a call to another peer is queued and delivered on
// ZNet's next Update with that peer's session current, as if it arrived over the network.
using System;
using System.Collections.Generic;
using System.Linq;

public class ZRoutedRpc
{
    public const long Everybody = 0L;

    public static ZRoutedRpc instance;

    private readonly bool m_server;
    private readonly Dictionary<string, Action<long, object[]>> m_functions = new Dictionary<string, Action<long, object[]>>();
    private readonly List<(long Sender, long Target, ZDOID TargetZDO, string Method, object[] Args)> m_queue =
        new List<(long, long, ZDOID, string, object[])>();

    public ZRoutedRpc(bool server)
    {
        m_server = server;
        instance = this;
    }

    // A handler's arguments must be of its types (unboxing is strict), like a real deserializer's.
    public void Register<T>(string name, Action<long, T> f)
    {
        m_functions[name] = (sender, args) => f(sender, (T)args[0]);
    }

    public void Register<T, U>(string name, Action<long, T, U> f)
    {
        m_functions[name] = (sender, args) => f(sender, (T)args[0], (U)args[1]);
    }

    // The local machine when it is the server; there are no other servers here.
    public long GetServerPeerID()
    {
        return m_server ? ZDOMan.GetLocalSessionID() : 0L;
    }

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        InvokeRoutedRPC(targetPeerID, default(ZDOID), methodName, parameters);
    }

    // To everybody: queued for every other session and run at once for the sender. To the
    // sender itself: run at once. To another session: queued.
    public void InvokeRoutedRPC(long targetPeerID, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        long sender = ZDOMan.GetSessionID();
        IEnumerable<long> targets = targetPeerID == Everybody
            ? ZNet.instance.m_peers.Select(peer => peer.m_uid).Prepend(ZDOMan.GetLocalSessionID())
            : new[] { targetPeerID };
        foreach (long target in targets.Where(target => target != sender))
        {
            m_queue.Add((sender, target, targetZDO, methodName, Copy(parameters)));
        }
        if (targetPeerID == Everybody || targetPeerID == sender)
        {
            Dispatch(sender, targetZDO, methodName, Copy(parameters));
        }
    }

    // Called by ZNet.Update: delivers what was queued before, in order, to the sessions that
    // run the plug-in: the local one, and peers that joined saying so and are still here.
    internal void DeliverQueued()
    {
        var calls = m_queue.ToArray();
        m_queue.Clear();
        foreach (var call in calls)
        {
            if (call.Target == ZDOMan.GetLocalSessionID() || ZNet.instance.m_peers.Any(peer => peer.m_uid == call.Target && peer.m_runsPlugin))
            {
                ZNet.instance.RunAs(call.Target, () => Dispatch(call.Sender, call.TargetZDO, call.Method, call.Args));
            }
        }
    }

    // Each delivery gets its own copy of a package, as if it came over the network.
    private static object[] Copy(object[] parameters)
    {
        return parameters.Select(value => value is ZPackage package ? new ZPackage(package.GetArray()) : value).ToArray();
    }

    private void Dispatch(long sender, ZDOID targetZDO, string method, object[] args)
    {
        Action<long, object[]> handler = null;
        if (targetZDO.IsNone())
        {
            m_functions.TryGetValue(method, out handler);
        }
        else
        {
            ZNetView.Find(targetZDO)?.m_functions.TryGetValue(method, out handler);
        }
        try
        {
            handler?.Invoke(sender, args);
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("[ZRoutedRpc] " + method + " from " + sender + " to " + ZDOMan.GetSessionID() + " failed: " + ex);
        }
    }
}
