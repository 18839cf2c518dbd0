// Stand-in for Valheim's network (ZNet, ZNetPeer, ZRpc, ZPackage): no game server, just two games
// on this machine joined over TCP on the loopback address, at the port that the host sets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public class ZPackage
{
    private readonly MemoryStream m_stream = new();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    /// <summary>A package to read from its start.</summary>
    public ZPackage(byte[] data) : this()
    {
        m_writer.Write(data);
        m_stream.Position = 0;
    }

    public byte[] GetArray() => m_stream.ToArray();

    public void Write(string data) => m_writer.Write(data);
    public void Write(int data) => m_writer.Write(data);
    public void Write(float data) => m_writer.Write(data);
    public void Write(bool data) => m_writer.Write(data);

    public void Write(byte[] data)
    {
        m_writer.Write(data.Length);
        m_writer.Write(data);
    }

    public string ReadString() => m_reader.ReadString();
    public int ReadInt() => m_reader.ReadInt32();
    public float ReadSingle() => m_reader.ReadSingle();
    public bool ReadBool() => m_reader.ReadBoolean();
    public byte[] ReadByteArray() => m_reader.ReadBytes(m_reader.ReadInt32());
}

/// <summary>Remote calls over one connection; calls that arrive are handled on the game's frames.</summary>
public class ZRpc : IDisposable
{
    private readonly TcpClient m_socket;
    private readonly BinaryReader m_reader;
    private readonly BinaryWriter m_writer;
    private readonly Dictionary<string, Action<ZPackage>> m_functions = new();

    /// <summary>Calls sent so far.</summary>
    public int m_sentPackages;

    public ZRpc(TcpClient socket)
    {
        m_socket = socket;
        m_reader = new BinaryReader(socket.GetStream());
        m_writer = new BinaryWriter(socket.GetStream());
    }

    public bool IsConnected() => m_socket.Connected && !(m_socket.Client.Poll(0, SelectMode.SelectRead) && m_socket.Available == 0);

    /// <summary>The handler gets the ZPackage argument as a fresh package read from its start.</summary>
    public void Register<T>(string name, Action<ZRpc, T> f) => m_functions[name] = pkg => f(this, (T)(object)new ZPackage(pkg.ReadByteArray()));

    public void Invoke(string method, params object[] parameters)
    {
        if (!IsConnected()) return;
        var pkg = new ZPackage();
        pkg.Write(method);
        foreach (ZPackage parameter in parameters) pkg.Write(parameter.GetArray());
        var data = pkg.GetArray();
        m_writer.Write(data.Length);
        m_writer.Write(data);
        m_writer.Flush();
        m_sentPackages++;
    }

    /// <summary>Handles the calls that have arrived; a call with no handler is dropped.</summary>
    public void Update()
    {
        while (m_socket.Available > 0)
        {
            var pkg = new ZPackage(m_reader.ReadBytes(m_reader.ReadInt32()));
            if (m_functions.TryGetValue(pkg.ReadString(), out var handler)) handler(pkg);
        }
    }

    public void Dispose() => m_socket.Close();
}

public class ZNetPeer
{
    public ZNetPeer(TcpClient socket) => m_rpc = new ZRpc(socket);

    public ZRpc m_rpc;
}

/// <summary>A server hosts at m_port on this machine; a client joins it there.</summary>
public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public static bool m_isServer;
    public static int m_port;

    private readonly List<ZNetPeer> m_peers = new();
    private TcpListener m_listener;

    private void Awake()
    {
        instance = this;
        if (!m_isServer)
        {
            var socket = new TcpClient();
            socket.Connect(IPAddress.Loopback, m_port);
            OnNewConnection(new ZNetPeer(socket));
            return;
        }
        m_listener = new TcpListener(IPAddress.Loopback, m_port);
        m_listener.Start();
    }

    public bool IsServer() => m_isServer;

    public List<ZNetPeer> GetPeers() => m_peers;

    /// <summary>The server waits for the client's peer info; the client sends it.</summary>
    public void OnNewConnection(ZNetPeer peer)
    {
        m_peers.Add(peer);
        if (m_isServer)
        {
            peer.m_rpc.Register<ZPackage>("PeerInfo", RPC_PeerInfo);
            return;
        }
        var info = new ZPackage();
        info.Write(Environment.UserName);
        peer.m_rpc.Invoke("PeerInfo", info);
    }

    public void RPC_PeerInfo(ZRpc rpc, ZPackage pkg) => Console.WriteLine($"ZNet: peer info from {pkg.ReadString()}.");

    private void Update()
    {
        while (m_listener != null && m_listener.Pending()) OnNewConnection(new ZNetPeer(m_listener.AcceptTcpClient()));
        m_peers.RemoveAll(peer => !peer.m_rpc.IsConnected());
        foreach (var peer in m_peers.ToArray()) peer.m_rpc.Update();
    }

    /// <summary>The game leaves the session.</summary>
    public void OnDestroy()
    {
        foreach (var peer in m_peers) peer.m_rpc.Dispose();
        m_listener?.Stop();
        instance = null;
    }
}
