// Stand-in for UNET's NetworkClient: a client on a connection handed in by a custom transport, or the host's local client, whose messages from the server are queued and handled on the next frame.
using System.Collections.Generic;
using System.Net;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
        static bool s_Active;
        static readonly byte[] ConnectMessage = { 0, 0, (byte)MsgType.Connect, 0 };

        readonly Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        readonly List<KeyValuePair<byte[], int>> m_Internal = new List<KeyValuePair<byte[], int>>();
        NetworkConnection m_Connection;
        bool m_Connected;
        bool m_IsLocal;

        static NetworkClient()
        {
            EngineLoop.Resetting += () =>
            {
                s_Clients.Clear();
                s_Active = false;
            };
        }

        public NetworkClient()
        {
            s_Clients.Add(this);
            ClientScene.RegisterSystemHandlers(m_Handlers);
            NetworkUpdater.Ensure();
        }

        /// <summary>A client on an already open connection (a custom transport's): connected at once.</summary>
        public NetworkClient(NetworkConnection conn) : this()
        {
            SetConnection(conn);
        }

        public static bool active { get { return s_Active; } }

        public NetworkConnection connection { get { return m_Connection; } }

        public bool isConnected { get { return m_Connected; } }

        public Dictionary<short, NetworkMessageDelegate> handlers { get { return m_Handlers; } }

        void SetConnection(NetworkConnection conn)
        {
            m_Connection = conn;
            conn.handlers = m_Handlers;
            m_Connected = true;
            s_Active = true;
        }

        /// <summary>Socket settings; the stand-in opens no socket, so they are not kept.</summary>
        public bool Configure(ConnectionConfig config, int maxConnections)
        {
            return true;
        }

        /// <summary>The connection class a socket connect would create; the stand-in never creates one.</summary>
        public void SetNetworkConnectionClass<T>() where T : NetworkConnection
        {
        }

        /// <summary>Socket connect: there is no socket transport in the stand-in, so the client stays unconnected.</summary>
        public void Connect(EndPoint secureTunnelEndPoint)
        {
            Debug.LogError("NetworkClient.Connect: no socket transport in this build; use a custom transport connection.");
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            m_Handlers[msgType] = handler;
        }

        public bool Send(short msgType, MessageBase msg)
        {
            return SendByChannel(msgType, msg, 0);
        }

        public bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            if (m_Connection == null)
            {
                Debug.LogError("NetworkClient Send with no connection");
                return false;
            }
            if (!m_Connected)
            {
                Debug.LogError("NetworkClient Send when not connected to a server");
                return false;
            }
            return m_Connection.SendByChannel(msgType, msg, channelId);
        }

        public static void ShutdownAll()
        {
            foreach (NetworkClient client in s_Clients.ToArray()) client.Shutdown();
            s_Clients.Clear();
            s_Active = false;
            ClientScene.Shutdown();
        }

        internal void Shutdown()
        {
            Disconnect();
            s_Clients.Remove(this);
            if (s_Clients.Count == 0) s_Active = false;
        }

        internal void Disconnect()
        {
            m_Connected = false;
            m_Internal.Clear();
            if (m_Connection != null)
            {
                m_Connection.Disconnect();
                m_Connection = null;
            }
            if (m_IsLocal)
            {
                m_IsLocal = false;
                NetworkServer.RemoveLocalClient();
            }
        }

        internal static NetworkClient ConnectLocalServer()
        {
            NetworkClient client = new NetworkClient();
            client.ConnectLocal(true);
            return client;
        }

        /// <summary>Makes this the host's local client. Its Connect message arrives on the next frame, unless it takes over an existing session (host migration).</summary>
        internal void ConnectLocal(bool generateConnectMsg)
        {
            if (m_Connection != null && ClientScene.readyConnection == m_Connection) ClientScene.ClearReady();
            m_IsLocal = true;
            SetConnection(new ULocalConnectionToServer { connectionId = 0 });
            NetworkServer.AddLocalClient(this);
            if (generateConnectMsg)
            {
                PostInternal(ConnectMessage, 0);
            }
            else
            {
                ClientScene.SetReady(m_Connection);
                NetworkServer.LocalConnection.isReady = true;
            }
        }

        internal void PostInternal(byte[] bytes, int channelId)
        {
            m_Internal.Add(new KeyValuePair<byte[], int>(bytes, channelId));
        }

        /// <summary>Once a frame: the host's local client handles what its server sent since the last frame.</summary>
        internal static void UpdateLocalClients()
        {
            foreach (NetworkClient client in s_Clients.ToArray())
            {
                if (!client.m_IsLocal || client.m_Internal.Count == 0) continue;
                KeyValuePair<byte[], int>[] batch = client.m_Internal.ToArray();
                client.m_Internal.Clear();
                foreach (KeyValuePair<byte[], int> message in batch)
                {
                    if (client.m_Connection == null) break;
                    client.m_Connection.TransportReceive(message.Key, message.Key.Length, message.Value);
                }
            }
        }
    }

    /// <summary>Hidden object whose frame messages drive the network: local client queues on Update, SyncVar sends on LateUpdate.</summary>
    internal class NetworkUpdater : MonoBehaviour
    {
        static NetworkUpdater instance;

        internal static void Ensure()
        {
            if (instance != null) return;
            GameObject go = new GameObject("UNET");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            instance = go.AddComponent<NetworkUpdater>();
        }

        void Update()
        {
            NetworkClient.UpdateLocalClients();
        }

        void LateUpdate()
        {
            NetworkServer.Update();
        }
    }
}
