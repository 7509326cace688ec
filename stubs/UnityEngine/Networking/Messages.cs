// Stand-in for UNET messages: MessageBase, NetworkMessage, MsgType ids, NetworkInstanceId and the NetworkSystem/Match/Types helpers the game uses.
using System;

namespace UnityEngine.Networking
{
    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader) { }

        public virtual void Serialize(NetworkWriter writer) { }
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    /// <summary>A received message as handed to a handler: its id, the connection it came on and a reader over its payload.</summary>
    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
        public int channelId;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }

        public void ReadMessage<TMsg>(TMsg msg) where TMsg : MessageBase
        {
            msg.Deserialize(reader);
        }
    }

    /// <summary>UNET's message ids (the engine's own values); game ids start above Highest.</summary>
    public class MsgType
    {
        internal const short ObjectDestroy = 1;
        public const short Rpc = 2;
        internal const short ObjectSpawn = 3;
        internal const short Owner = 4;
        public const short Command = 5;
        internal const short UpdateVars = 8;
        public const short NetworkInfo = 11;
        internal const short LocalClientAuthority = 15;
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Ready = 35;
        internal const short AddPlayer = 37;
        public const short LobbyReadyToBegin = 43;
        public const short Highest = 47;
    }

    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        readonly uint value;

        public NetworkInstanceId(uint value) { this.value = value; }

        public uint Value { get { return value; } }

        public bool Equals(NetworkInstanceId other) { return value == other.value; }
        public override bool Equals(object obj) { return obj is NetworkInstanceId other && Equals(other); }
        public override int GetHashCode() { return (int)value; }
        public override string ToString() { return value.ToString(); }

        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) { return a.value == b.value; }
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) { return a.value != b.value; }
    }

    public static class LogFilter
    {
        public static bool logDebug { get { return false; } }
        public static bool logWarn { get { return true; } }
        public static bool logError { get { return true; } }
    }

    /// <summary>Keeps the behaviour names and channels registered by the weaver output; nothing checks them in one process.</summary>
    public static class NetworkCRC
    {
        static readonly System.Collections.Generic.Dictionary<string, int> scripts = new System.Collections.Generic.Dictionary<string, int>();

        public static void RegisterBehaviour(string name, int channel) { scripts[name] = channel; }
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class EmptyMessage : MessageBase
    {
    }

    /// <summary>One peer of the session as the host reports it for host migration.</summary>
    public class PeerInfoMessage : MessageBase
    {
        public int connectionId;
        public string address;
        public bool isHost;
        public bool isYou;

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)connectionId);
            writer.Write(address);
            writer.Write(isHost);
            writer.Write(isYou);
        }

        public override void Deserialize(NetworkReader reader)
        {
            connectionId = (int)reader.ReadPackedUInt32();
            address = reader.ReadString();
            isHost = reader.ReadBoolean();
            isYou = reader.ReadBoolean();
        }
    }
}

namespace UnityEngine.Networking.Match
{
    /// <summary>Unity matchmaker match details; the in-process stand-in has no matchmaker, so this is only passed around.</summary>
    public class MatchInfo
    {
    }

    public class NetworkMatch : MonoBehaviour
    {
    }
}

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong
    {
        Invalid = ulong.MaxValue
    }

    public enum NodeID : ushort
    {
        Invalid = 0
    }
}
