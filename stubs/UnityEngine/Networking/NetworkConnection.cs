// Stand-in for UNET's NetworkConnection and PlayerController: messages go out through TransportSend and come in through TransportReceive, which calls the handler registered for their id.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        public int hostId = -1;
        public int connectionId = -1;
        public bool isReady;
        public string address;

        /// <summary>The handler table of the server or client that owns this connection (shared, so later registrations apply).</summary>
        internal Dictionary<short, NetworkMessageDelegate> handlers;
        internal readonly HashSet<NetworkInstanceId> clientOwnedObjects = new HashSet<NetworkInstanceId>();
        readonly List<PlayerController> controllers = new List<PlayerController>();

        public List<PlayerController> playerControllers { get { return controllers; } }

        public bool isConnected { get { return hostId != -1; } }

        public NetworkError lastError { get; internal set; }

        public virtual void Initialize(string networkAddress, int networkHostId, int networkConnectionId, HostTopology hostTopology)
        {
            address = networkAddress;
            hostId = networkHostId;
            connectionId = networkConnectionId;
        }

        /// <summary>Hands bytes to the transport. The stand-in has no socket layer, so only subclasses (custom transports, the host's local connections) deliver anything.</summary>
        public virtual bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
        {
            error = (byte)NetworkError.WrongConnection;
            return false;
        }

        /// <summary>Splits the bytes into messages ([ushort size][short id][payload]) and calls each one's handler.</summary>
        public virtual void TransportReceive(byte[] bytes, int numBytes, int channelId)
        {
            NetworkReader reader = new NetworkReader(bytes, numBytes);
            while (reader.Position < numBytes)
            {
                ushort size = reader.ReadUInt16();
                short msgType = reader.ReadInt16();
                byte[] payload = reader.ReadBytes(size);
                InvokeHandler(msgType, new NetworkReader(payload), channelId);
            }
        }

        public bool InvokeHandlerNoData(short msgType)
        {
            return InvokeHandler(msgType, null, 0);
        }

        internal bool InvokeHandler(short msgType, NetworkReader reader, int channelId)
        {
            NetworkMessageDelegate handler;
            if (handlers == null || !handlers.TryGetValue(msgType, out handler))
            {
                Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
                return false;
            }
            handler(new NetworkMessage { msgType = msgType, conn = this, reader = reader, channelId = channelId });
            return true;
        }

        /// <summary>Marks the connection not ready. No transport event follows in-process: the custom transport or the caller removes the connection.</summary>
        public void Disconnect()
        {
            isReady = false;
            if (ClientScene.readyConnection == this) ClientScene.ClearReady();
        }

        /// <summary>Sends are never buffered in the stand-in (each goes to the transport at once), so there is no delay to set.</summary>
        public void SetMaxDelay(float seconds)
        {
        }

        /// <summary>Nothing is buffered (see SetMaxDelay), so there is nothing to flush.</summary>
        public void FlushChannels()
        {
        }

        internal bool Send(short msgType, MessageBase msg)
        {
            return SendByChannel(msgType, msg, 0);
        }

        internal bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(msgType);
            msg.Serialize(writer);
            writer.FinishMessage();
            return SendWriter(writer, channelId);
        }

        internal bool SendWriter(NetworkWriter writer, int channelId)
        {
            byte error;
            if (TransportSend(writer.AsArray(), writer.Position, channelId, out error)) return true;
            lastError = (NetworkError)error;
            return false;
        }

        internal PlayerController GetController(short playerControllerId)
        {
            return controllers.Find(p => p.playerControllerId == playerControllerId);
        }

        public override string ToString()
        {
            return "hostId: " + hostId + " connectionId: " + connectionId + " isReady: " + isReady;
        }
    }

    public class PlayerController
    {
        public short playerControllerId = -1;
        public GameObject gameObject;

        internal PlayerController(GameObject gameObject, short playerControllerId)
        {
            this.gameObject = gameObject;
            this.playerControllerId = playerControllerId;
        }

        public bool IsValid { get { return playerControllerId != -1; } }
    }

    /// <summary>The host's server-side connection to its own client: messages are queued for that client's next frame.</summary>
    internal class ULocalConnectionToClient : NetworkConnection
    {
        internal readonly NetworkClient localClient;

        internal ULocalConnectionToClient(NetworkClient localClient)
        {
            address = "localClient";
            this.localClient = localClient;
        }

        public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
        {
            byte[] copy = new byte[numBytes];
            System.Array.Copy(bytes, copy, numBytes);
            localClient.PostInternal(copy, channelId);
            error = 0;
            return true;
        }
    }

    /// <summary>The host client's connection to its own server: messages are handled by the server at once.</summary>
    internal class ULocalConnectionToServer : NetworkConnection
    {
        internal ULocalConnectionToServer()
        {
            address = "localServer";
        }

        public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
        {
            error = 0;
            NetworkConnection server = NetworkServer.LocalConnection;
            if (server == null)
            {
                error = (byte)NetworkError.WrongConnection;
                return false;
            }
            server.TransportReceive(bytes, numBytes, channelId);
            return true;
        }
    }
}
