// Stand-in for UNET's NetworkManager: starts and stops the in-process host (server plus local client) or a client on an external connection, and calls the lifecycle virtuals as UNET does.
using UnityEngine.Networking.Match;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public int networkPort = 7777;
        public int maxConnections = 4;
        public bool runInBackground = true;
        public GameObject playerPrefab;
        public MatchInfo matchInfo;
        public NetworkMatch matchMaker;
        public NetworkClient client;

        ConnectionConfig m_ConnectionConfig;
        NetworkMigrationManager m_MigrationManager;

        static NetworkManager()
        {
            EngineLoop.Resetting += () => singleton = null;
        }

        public ConnectionConfig connectionConfig
        {
            get
            {
                if (m_ConnectionConfig == null) m_ConnectionConfig = new ConnectionConfig();
                return m_ConnectionConfig;
            }
        }

        /// <summary>The NetworkMigrationManager on the manager's own object, if any.</summary>
        public NetworkMigrationManager migrationManager
        {
            get
            {
                if (m_MigrationManager == null) m_MigrationManager = GetComponent<NetworkMigrationManager>();
                return m_MigrationManager;
            }
        }

        /// <summary>Player objects over all server connections.</summary>
        public int numPlayers
        {
            get
            {
                int count = 0;
                foreach (NetworkConnection conn in NetworkServer.connections)
                {
                    if (conn == null) continue;
                    foreach (PlayerController p in conn.playerControllers)
                        if (p.IsValid) count++;
                }
                return count;
            }
        }

        void Awake()
        {
            singleton = this;
        }

        public bool IsClientConnected()
        {
            return client != null && client.isConnected;
        }

        /// <summary>Starts the server (no socket; remote peers come through NetworkServer.AddExternalConnection) and its local client, which connects on the next frame.</summary>
        public NetworkClient StartHost()
        {
            OnStartHost();
            NetworkServer.Configure(connectionConfig, maxConnections);
            NetworkServer.Listen();
            RegisterServerMessages();
            OnStartServer();
            client = NetworkClient.ConnectLocalServer();
            RegisterClientMessages(client);
            if (migrationManager != null) migrationManager.Initialize(client, matchInfo);
            OnStartClient(client);
            return client;
        }

        public NetworkClient StartHost(MatchInfo info)
        {
            matchInfo = info;
            return StartHost();
        }

        public void UseExternalClient(NetworkClient externalClient)
        {
            if (externalClient != null)
            {
                client = externalClient;
                RegisterClientMessages(client);
                OnStartClient(client);
                return;
            }
            OnStopClient();
            ClientScene.DestroyAllClientObjects();
            client = null;
        }

        public void StopHost()
        {
            OnStopHost();
            if (NetworkServer.active)
            {
                OnStopServer();
                NetworkServer.Shutdown();
            }
            StopClient();
        }

        public void StopClient()
        {
            OnStopClient();
            ClientScene.DestroyAllClientObjects();
            if (client != null)
            {
                client.Shutdown();
                client = null;
            }
            ClientScene.ClearReady();
        }

        internal void RegisterServerMessages()
        {
            NetworkServer.RegisterHandler(MsgType.Connect, msg =>
            {
                OnServerConnect(msg.conn);
                if (migrationManager != null) migrationManager.SendPeerInfo();
            });
            NetworkServer.RegisterHandler(MsgType.Disconnect, msg =>
            {
                OnServerDisconnect(msg.conn);
                if (migrationManager != null) migrationManager.SendPeerInfo();
            });
            NetworkServer.RegisterHandler(MsgType.Ready, msg => OnServerReady(msg.conn));
            // Unlike UNET, no RemovePlayer or Error handler is registered here, so
            // OnServerRemovePlayer and OnServerError are never called from this stub.
            NetworkServer.RegisterHandler(MsgType.AddPlayer, msg => OnServerAddPlayer(msg.conn, msg.reader.ReadInt16()));
        }

        void RegisterClientMessages(NetworkClient networkClient)
        {
            if (playerPrefab != null) ClientScene.RegisterPrefab(playerPrefab);
            networkClient.RegisterHandler(MsgType.Connect, msg => OnClientConnect(msg.conn));
            networkClient.RegisterHandler(MsgType.Disconnect, msg =>
            {
                if (migrationManager != null && migrationManager.LostHostOnClient(msg.conn)) return;
                OnClientDisconnect(msg.conn);
            });
        }

        public virtual void OnServerConnect(NetworkConnection conn)
        {
        }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            NetworkServer.DestroyPlayersForConnection(conn);
        }

        public virtual void OnServerReady(NetworkConnection conn)
        {
            NetworkServer.SetClientReady(conn);
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            if (playerPrefab == null)
            {
                Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
                return;
            }
            // Always spawns at the origin. UNET uses a registered NetworkStartPosition when one
            // exists.
            GameObject player = Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
            NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        }

        public virtual void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
        {
            if (player.gameObject != null) NetworkServer.Destroy(player.gameObject);
        }

        public virtual void OnServerError(NetworkConnection conn, int errorCode)
        {
        }

        /// <summary>Becomes ready and asks for a player object.</summary>
        public virtual void OnClientConnect(NetworkConnection conn)
        {
            // Unlike UNET, this runs even after a scene change and ignores autoCreatePlayer.
            ClientScene.Ready(conn);
            ClientScene.AddPlayer(null, 0);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            StopClient();
        }

        public virtual void OnClientError(NetworkConnection conn, int errorCode)
        {
        }

        public virtual void OnStartHost()
        {
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient(NetworkClient client)
        {
        }

        public virtual void OnStopHost()
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnStopClient()
        {
        }
    }
}
