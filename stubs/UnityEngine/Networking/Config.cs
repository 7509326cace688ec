// Stand-in for UNET transport configuration (QosType, ChannelQOS, ConnectionConfig, HostTopology, NetworkError, NetworkTransport): plain holders; there is no socket transport in-process.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
    public enum QosType
    {
        Unreliable = 0,
        UnreliableFragmented = 1,
        UnreliableSequenced = 2,
        Reliable = 3,
        ReliableFragmented = 4,
        ReliableSequenced = 5
    }

    public enum NetworkError
    {
        Ok = 0,
        WrongHost = 1,
        WrongConnection = 2
    }

    [Serializable]
    public class ChannelQOS
    {
        readonly QosType qos;

        public ChannelQOS(QosType value) { qos = value; }

        public QosType QOS { get { return qos; } }
    }

    /// <summary>Channel list and connection settings; the index in Channels is the channel id.</summary>
    [Serializable]
    public class ConnectionConfig
    {
        readonly List<ChannelQOS> channels = new List<ChannelQOS>();

        public ushort PacketSize = 1440;
        public uint ConnectTimeout = 2000;
        public uint PingTimeout = 500;
        public byte NetworkDropThreshold = 5;
        public byte MaxConnectionAttempt = 10;
        public ushort MaxSentMessageQueueSize = 128;

        public List<ChannelQOS> Channels { get { return channels; } }

        public int ChannelCount { get { return channels.Count; } }

        public QosType GetChannel(byte idx)
        {
            if (idx >= channels.Count) throw new ArgumentOutOfRangeException("idx", "requested index greater than maximum channels count");
            return channels[idx].QOS;
        }
    }

    public class HostTopology
    {
        readonly ConnectionConfig defaultConfig;
        readonly int maxDefaultConnections;

        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            this.defaultConfig = defaultConfig;
            this.maxDefaultConnections = maxDefaultConnections;
        }
    }

    /// <summary>The low-level socket layer. Nothing is ever connected through it in the stand-in, so every query answers "wrong host".</summary>
    public static class NetworkTransport
    {
        public static void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error)
        {
            address = string.Empty;
            port = 0;
            network = NetworkID.Invalid;
            dstNode = NodeID.Invalid;
            error = (byte)NetworkError.WrongHost;
        }

        public static int GetCurrentRTT(int hostId, int connectionId, out byte error)
        {
            error = (byte)NetworkError.WrongHost;
            return 0;
        }
    }
}
