// Stand-in for the game's ZRoutedRpc (calls routed between the sessions of one world).
// Every session lives in this process: a call to another peer is queued and delivered on
// ZNet's next Update with that peer's session current, as if it arrived over the network.
using System;
using System.Collections.Generic;

public class ZRoutedRpc
{
    public const long Everybody = 0L;

    public static ZRoutedRpc instance;

    private readonly bool m_server;
    private readonly Dictionary<string, Action<long, object[]>> m_functions = new Dictionary<string, Action<long, object[]>>();
    private readonly List<RoutedCall> m_queue = new List<RoutedCall>();

    public ZRoutedRpc(bool server)
    {
        m_server = server;
        instance = this;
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

    public long GetServerPeerID()
    {
        if (m_server)
        {
            return ZDOMan.GetLocalSessionID();
        }
        ZNetPeer server = ZNet.instance != null ? ZNet.instance.FindServerPeer() : null;
        return server != null ? server.m_uid : 0L;
    }

    public void InvokeRoutedRPC(string methodName, params object[] parameters)
    {
        InvokeRoutedRPC(Everybody, ZDOID.None, methodName, parameters);
    }

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        InvokeRoutedRPC(targetPeerID, ZDOID.None, methodName, parameters);
    }

    public void InvokeRoutedRPC(long targetPeerID, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        long sender = ZDOMan.GetSessionID();
        object[] data = RpcArgs.Snapshot(parameters);
        if (targetPeerID == Everybody)
        {
            foreach (long session in WorldSessions())
            {
                if (session != sender)
                {
                    m_queue.Add(new RoutedCall(sender, session, targetZDO, methodName, data));
                }
            }
            Dispatch(new RoutedCall(sender, sender, targetZDO, methodName, data));
        }
        else if (targetPeerID == sender)
        {
            Dispatch(new RoutedCall(sender, sender, targetZDO, methodName, data));
        }
        else
        {
            m_queue.Add(new RoutedCall(sender, targetPeerID, targetZDO, methodName, data));
        }
    }

    // Called by ZNet.Update: delivers what was queued before this frame, in order.
    internal void DeliverQueued()
    {
        if (m_queue.Count == 0)
        {
            return;
        }
        RoutedCall[] calls = m_queue.ToArray();
        m_queue.Clear();
        foreach (RoutedCall call in calls)
        {
            if (!RunsPlugin(call.Target))
            {
                continue;
            }
            long previous = ZDOMan.SwitchSession(call.Target);
            try
            {
                Dispatch(call);
            }
            finally
            {
                ZDOMan.SwitchSession(previous);
            }
        }
    }

    private void Dispatch(RoutedCall call)
    {
        Action<long, object[]> handler;
        if (call.TargetZDO.IsNone())
        {
            if (!m_functions.TryGetValue(call.Method, out handler))
            {
                return;
            }
        }
        else
        {
            ZNetView view = ZNetView.Find(call.TargetZDO);
            if (view == null || !view.TryGetHandler(call.Method, out handler))
            {
                return;
            }
        }
        try
        {
            handler(call.Sender, RpcArgs.Materialize(call.Data));
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("[ZRoutedRpc] " + call.Method + " from " + call.Sender + " to " + call.Target + " failed: " + ex);
        }
    }

    private static IEnumerable<long> WorldSessions()
    {
        yield return ZDOMan.GetLocalSessionID();
        if (ZNet.instance == null)
        {
            yield break;
        }
        foreach (ZNetPeer peer in ZNet.instance.AllPeers())
        {
            yield return peer.m_uid;
        }
    }

    // The local machine runs the plug-in; a peer only if it joined saying so and is still here.
    private static bool RunsPlugin(long session)
    {
        if (session == ZDOMan.GetLocalSessionID())
        {
            return true;
        }
        ZNetPeer peer = ZNet.instance != null ? ZNet.instance.GetPeer(session) : null;
        return peer != null && peer.m_runsPlugin;
    }

    private sealed class RoutedCall
    {
        public RoutedCall(long sender, long target, ZDOID targetZDO, string method, object[] data)
        {
            Sender = sender;
            Target = target;
            TargetZDO = targetZDO;
            Method = method;
            Data = data;
        }

        public long Sender { get; }
        public long Target { get; }
        public ZDOID TargetZDO { get; }
        public string Method { get; }
        public object[] Data { get; }
    }
}

// Turns typed handlers into (sender, arguments) delegates, and copies arguments the way
// the network would: a ZPackage or byte[] reaches every handler as its own copy.
internal static class RpcArgs
{
    private sealed class PackageBytes
    {
        public byte[] Bytes;
    }

    public static object[] Snapshot(object[] parameters)
    {
        parameters = parameters ?? new object[0];
        object[] data = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            object value = parameters[i];
            if (value is ZPackage package)
            {
                value = new PackageBytes { Bytes = package.GetArray() };
            }
            else if (value is byte[] bytes)
            {
                value = bytes.Clone();
            }
            data[i] = value;
        }
        return data;
    }

    public static object[] Materialize(object[] data)
    {
        object[] args = new object[data.Length];
        for (int i = 0; i < data.Length; i++)
        {
            object value = data[i];
            if (value is PackageBytes package)
            {
                value = new ZPackage(package.Bytes);
            }
            else if (value is byte[] bytes)
            {
                value = bytes.Clone();
            }
            args[i] = value;
        }
        return args;
    }

    public static Action<long, object[]> Wrap(string name, Action<long> f)
    {
        return (sender, args) => f(sender);
    }

    public static Action<long, object[]> Wrap<T>(string name, Action<long, T> f)
    {
        return (sender, args) => f(sender, Get<T>(name, args, 0));
    }

    public static Action<long, object[]> Wrap<T, U>(string name, Action<long, T, U> f)
    {
        return (sender, args) => f(sender, Get<T>(name, args, 0), Get<U>(name, args, 1));
    }

    public static Action<long, object[]> Wrap<T, U, V>(string name, Action<long, T, U, V> f)
    {
        return (sender, args) => f(sender, Get<T>(name, args, 0), Get<U>(name, args, 1), Get<V>(name, args, 2));
    }

    // Strict, like a real deserializer: the argument must be of the handler's type.
    private static T Get<T>(string name, object[] args, int index)
    {
        if (index >= args.Length)
        {
            throw new ArgumentException("RPC " + name + ": argument " + index + " is missing");
        }
        object value = args[index];
        if (value is T typed)
        {
            return typed;
        }
        if (value == null && default(T) == null)
        {
            return default(T);
        }
        throw new InvalidCastException("RPC " + name + ": argument " + index + " is "
            + (value == null ? "null" : value.GetType().Name) + ", the handler takes " + typeof(T).Name);
    }
}
