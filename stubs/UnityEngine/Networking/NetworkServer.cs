// Stand-in for UNET's NetworkServer, in one process: connections are the host's local one (index 0) and those a custom transport hands in; spawned objects get netIds and are shown to every ready connection.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking
{
    public class NetworkServer
    {
        static bool s_Active;
        static bool s_LocalClientActive;
        static HostTopology s_HostTopology;
        static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
        static readonly ReadOnlyCollection<NetworkConnection> s_ConnectionsView = s_Connections.AsReadOnly();
        static readonly List<NetworkConnection> s_LocalConnections = new List<NetworkConnection>();
        static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Spawned = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        static uint s_NextNetId = 1;

        static NetworkServer()
        {
            EngineLoop.Resetting += Reset;
        }

        public static bool active { get { return s_Active; } }

        /// <summary>There is never a socket in the stand-in; remote peers only arrive through AddExternalConnection.</summary>
        public static bool dontListen { get; set; }

        public static bool localClientActive { get { return s_LocalClientActive; } }

        public static HostTopology hostTopology { get { return s_HostTopology; } }

        /// <summary>Indexed by connectionId; removed connections leave null entries.</summary>
        public static ReadOnlyCollection<NetworkConnection> connections { get { return s_ConnectionsView; } }

        public static List<NetworkConnection> localConnections { get { return s_LocalConnections; } }

        internal static NetworkConnection LocalConnection { get { return s_LocalConnections.Count > 0 ? s_LocalConnections[0] : null; } }

        internal static bool TryGetSpawned(NetworkInstanceId netId, out NetworkIdentity identity)
        {
            return s_Spawned.TryGetValue(netId, out identity) && identity != null;
        }

        public static bool Configure(ConnectionConfig config, int maxConnections)
        {
            s_HostTopology = new HostTopology(config, maxConnections);
            return true;
        }

        /// <summary>Starts the server (no socket is opened).</summary>
        internal static void Listen()
        {
            if (s_HostTopology == null) Configure(new ConnectionConfig(), 8);
            s_Active = true;
            s_Handlers[MsgType.Ready] = msg => SetClientReady(msg.conn);
            s_Handlers[MsgType.Command] = OnCommandMessage;
            NetworkUpdater.Ensure();
        }

        public static void Shutdown()
        {
            foreach (NetworkConnection conn in s_Connections)
                if (conn != null) conn.Disconnect();
            Reset();
        }

        /// <summary>Forgets every connection, handler and spawned object (the objects themselves stay).</summary>
        public static void Reset()
        {
            s_Connections.Clear();
            s_LocalConnections.Clear();
            s_Handlers.Clear();
            s_Spawned.Clear();
            s_Active = false;
            s_LocalClientActive = false;
            s_HostTopology = null;
            dontListen = false;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            s_Handlers[msgType] = handler;
        }

        static void SetConnectionAtIndex(NetworkConnection conn, int index)
        {
            while (s_Connections.Count <= index) s_Connections.Add(null);
            s_Connections[index] = conn;
            conn.handlers = s_Handlers;
        }

        internal static void AddLocalClient(NetworkClient client)
        {
            ULocalConnectionToClient local = new ULocalConnectionToClient(client);
            local.connectionId = 0;
            SetConnectionAtIndex(local, 0);
            s_LocalConnections.Clear();
            s_LocalConnections.Add(local);
            s_LocalClientActive = true;
            local.InvokeHandlerNoData(MsgType.Connect);
        }

        internal static void RemoveLocalClient()
        {
            NetworkConnection local = LocalConnection;
            if (local != null && s_Connections.Count > 0 && s_Connections[0] == local) s_Connections[0] = null;
            s_LocalConnections.Clear();
            s_LocalClientActive = false;
        }

        public static bool AddExternalConnection(NetworkConnection conn)
        {
            int id = conn.connectionId;
            if (id < 0 || (id < s_Connections.Count && s_Connections[id] != null))
            {
                Debug.LogError("AddExternalConnection failed, already connection for id:" + id);
                return false;
            }
            SetConnectionAtIndex(conn, id);
            conn.InvokeHandlerNoData(MsgType.Connect);
            return true;
        }

        public static bool RemoveExternalConnection(int connectionId)
        {
            if (connectionId < 0 || connectionId >= s_Connections.Count || s_Connections[connectionId] == null) return false;
            s_Connections[connectionId] = null;
            return true;
        }

        /// <summary>Marks the connection ready and shows it every object spawned so far.</summary>
        internal static void SetClientReady(NetworkConnection conn)
        {
            if (conn.isReady) return;
            conn.isReady = true;
            // Unlike UNET, no spawn-started or spawn-finished messages bracket these, and every
            // spawned object is sent, not only the ones this connection observes.
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(s_Spawned.Values))
                if (identity != null) SendSpawnMessage(identity, conn);
        }

        static void SendSpawnMessage(NetworkIdentity identity, NetworkConnection conn)
        {
            NetworkWriter writer = new NetworkWriter();
            // Scene objects also go out as ObjectSpawn here. UNET sends them as ObjectSpawnScene
            // with a sceneId.
            writer.StartMessage(MsgType.ObjectSpawn);
            writer.Write(identity.netId);
            writer.Write(identity.AssetId);
            writer.Write(identity.transform.position);
            writer.Write(identity.transform.rotation);
            NetworkWriter state = new NetworkWriter();
            // The host's own client shares the server's object, so it needs no state.
            if (!(conn is ULocalConnectionToClient)) identity.WriteState(state, true);
            writer.WriteBytesAndSize(state.AsArray(), state.Position);
            writer.FinishMessage();
            conn.SendWriter(writer, 0);
        }

        static void SendOwnerMessage(NetworkIdentity identity, NetworkConnection conn, short playerControllerId)
        {
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(MsgType.Owner);
            writer.Write(identity.netId);
            writer.Write(playerControllerId);
            writer.FinishMessage();
            conn.SendWriter(writer, 0);
        }

        static bool SpawnObject(GameObject obj)
        {
            if (!s_Active)
            {
                Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return false;
            }
            NetworkIdentity identity = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
            if (identity == null)
            {
                Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
                return false;
            }
            if (TryGetSpawned(identity.netId, out NetworkIdentity existing) && existing == identity) return true;
            identity.m_IsClient = false;
            identity.m_IsLocalPlayer = false;
            identity.StartServer(new NetworkInstanceId(s_NextNetId++));
            s_Spawned[identity.netId] = identity;
            foreach (NetworkConnection conn in s_Connections)
                if (conn != null && conn.isReady) SendSpawnMessage(identity, conn);
            return true;
        }

        public static void Spawn(GameObject obj)
        {
            SpawnObject(obj);
        }

        public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn)
        {
            if (conn == null || !conn.isReady)
            {
                Debug.LogError("SpawnWithClientAuthority NetworkConnection is not ready!");
                return false;
            }
            if (!SpawnObject(obj)) return false;
            return obj.GetComponent<NetworkIdentity>().AssignClientAuthority(conn);
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            NetworkIdentity identity = player != null ? player.GetComponent<NetworkIdentity>() : null;
            if (identity == null)
            {
                Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
                return false;
            }
            PlayerController existing = conn.GetController(playerControllerId);
            if (existing != null && existing.gameObject != null)
            {
                Debug.LogError("AddPlayer: player object already exists for playerControllerId of " + playerControllerId);
                return false;
            }
            conn.playerControllers.Remove(existing);
            conn.playerControllers.Add(new PlayerController(player, playerControllerId));
            identity.m_PlayerId = playerControllerId;
            identity.m_ConnectionToClient = conn;
            SetClientReady(conn);
            if (!SpawnObject(player)) return false;
            identity.m_PlayerId = playerControllerId;
            if (identity.localPlayerAuthority)
            {
                identity.m_ClientAuthorityOwner = conn;
                conn.clientOwnedObjects.Add(identity.netId);
            }
            SendOwnerMessage(identity, conn, playerControllerId);
            return true;
        }

        /// <summary>Makes player the connection's player for that controller id (spawning it if needed); the old player object stays.</summary>
        public static bool ReplacePlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            NetworkIdentity identity = player != null ? player.GetComponent<NetworkIdentity>() : null;
            if (conn == null || identity == null)
            {
                Debug.LogError("ReplacePlayer: no connection or no NetworkIdentity on " + player);
                return false;
            }
            conn.playerControllers.Remove(conn.GetController(playerControllerId));
            conn.playerControllers.Add(new PlayerController(player, playerControllerId));
            identity.m_PlayerId = playerControllerId;
            identity.m_ConnectionToClient = conn;
            if (!TryGetSpawned(identity.netId, out NetworkIdentity spawned) || spawned != identity)
            {
                if (!SpawnObject(player)) return false;
                identity.m_PlayerId = playerControllerId;
            }
            if (identity.localPlayerAuthority)
            {
                identity.m_ClientAuthorityOwner = conn;
                conn.clientOwnedObjects.Add(identity.netId);
            }
            SendOwnerMessage(identity, conn, playerControllerId);
            return true;
        }

        public static void Destroy(GameObject obj)
        {
            NetworkIdentity identity = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
            if (identity == null)
            {
                Debug.Log("NetworkServer DestroyObject is null");
                return;
            }
            DestroyObject(identity);
        }

        static void DestroyObject(NetworkIdentity identity)
        {
            NetworkInstanceId netId = identity.netId;
            if (!s_Spawned.Remove(netId))
            {
                Object.Destroy(identity.gameObject);
                return;
            }
            if (identity.m_ClientAuthorityOwner != null) identity.m_ClientAuthorityOwner.clientOwnedObjects.Remove(netId);
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(MsgType.ObjectDestroy);
            writer.Write(netId);
            writer.FinishMessage();
            foreach (NetworkConnection conn in s_Connections)
                if (conn != null && conn.isReady && !(conn is ULocalConnectionToClient)) conn.SendWriter(writer, 0);
            if (s_LocalClientActive) ClientScene.RemoveObject(netId);
            Object.Destroy(identity.gameObject);
        }

        /// <summary>Destroys the connection's player objects and the objects it has authority over.</summary>
        public static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            if (conn == null) return;
            foreach (NetworkInstanceId netId in new List<NetworkInstanceId>(conn.clientOwnedObjects))
                if (TryGetSpawned(netId, out NetworkIdentity owned)) DestroyObject(owned);
            foreach (PlayerController pc in conn.playerControllers)
            {
                NetworkIdentity identity = pc.gameObject != null ? pc.gameObject.GetComponent<NetworkIdentity>() : null;
                if (identity != null && TryGetSpawned(identity.netId, out NetworkIdentity spawned) && spawned == identity) DestroyObject(identity);
                pc.gameObject = null;
            }
            conn.playerControllers.Clear();
        }

        public static bool SendToAll(short msgType, MessageBase msg)
        {
            return SendByChannelToAll(msgType, msg, 0);
        }

        public static bool SendByChannelToAll(short msgType, MessageBase msg, int channelId)
        {
            bool result = true;
            foreach (NetworkConnection conn in new List<NetworkConnection>(s_Connections))
                if (conn != null) result &= conn.SendByChannel(msgType, msg, channelId);
            return result;
        }

        /// <summary>Sends to every ready connection (all of them observe contextObj in the stand-in).</summary>
        public static bool SendToReady(GameObject contextObj, short msgType, MessageBase msg)
        {
            return SendByChannelToReady(contextObj, msgType, msg, 0);
        }

        public static bool SendByChannelToReady(GameObject contextObj, short msgType, MessageBase msg, int channelId)
        {
            bool result = true;
            foreach (NetworkConnection conn in new List<NetworkConnection>(s_Connections))
                if (conn != null && conn.isReady) result &= conn.SendByChannel(msgType, msg, channelId);
            return result;
        }

        internal static void SendWriterToReady(NetworkWriter writer, int channelId)
        {
            foreach (NetworkConnection conn in new List<NetworkConnection>(s_Connections))
                if (conn != null && conn.isReady) conn.SendWriter(writer, channelId);
        }

        public static void SendToClient(int connectionId, short msgType, MessageBase msg)
        {
            NetworkConnection conn = connectionId >= 0 && connectionId < s_Connections.Count ? s_Connections[connectionId] : null;
            if (conn == null)
            {
                Debug.LogError("Failed to send message to connection ID '" + connectionId + ", not found in connection list");
                return;
            }
            conn.Send(msgType, msg);
        }

        /// <summary>Runs a command that a client sent for one of the spawned objects it owns.</summary>
        static void OnCommandMessage(NetworkMessage netMsg)
        {
            int cmdHash = (int)netMsg.reader.ReadPackedUInt32();
            NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
            if (!TryGetSpawned(netId, out NetworkIdentity identity))
            {
                Debug.LogWarning("Instance not found when handling Command message [netId=" + netId + "]");
                return;
            }
            bool ownsPlayer = netMsg.conn.playerControllers.Exists(p => p.gameObject != null && p.gameObject == identity.gameObject);
            if (!ownsPlayer && identity.clientAuthorityOwner != netMsg.conn)
            {
                Debug.LogWarning("Command for object without authority [netId=" + netId + "]");
                return;
            }
            identity.HandleCommand(cmdHash, netMsg.reader);
        }

        /// <summary>Once a frame: sends the SyncVar changes of spawned objects to the remote ready clients.</summary>
        internal static void Update()
        {
            if (!s_Active) return;
            foreach (KeyValuePair<NetworkInstanceId, NetworkIdentity> pair in new List<KeyValuePair<NetworkInstanceId, NetworkIdentity>>(s_Spawned))
            {
                NetworkIdentity identity = pair.Value;
                if (identity == null)
                {
                    s_Spawned.Remove(pair.Key);
                    continue;
                }
                // Unlike UNET, all behaviours' state goes on channel 0 every frame the object is
                // dirty, ignoring each behaviour's send interval and channel.
                if (!identity.IsDirty()) continue;
                NetworkWriter writer = new NetworkWriter();
                writer.StartMessage(MsgType.UpdateVars);
                writer.Write(identity.netId);
                identity.WriteState(writer, false);
                writer.FinishMessage();
                foreach (NetworkConnection conn in s_Connections)
                    if (conn != null && conn.isReady && !(conn is ULocalConnectionToClient)) conn.SendWriter(writer, 0);
                identity.ClearAllDirtyBits();
            }
        }

        /// <summary>Host migration: the old client becomes this process's local client and the objects it knew become the server's.</summary>
        internal static NetworkClient BecomeHost(NetworkClient oldClient, int oldConnectionId)
        {
            if (s_Active)
            {
                Debug.LogError("BecomeHost already a server.");
                return null;
            }
            if (oldClient == null)
            {
                Debug.LogError("BecomeHost NetworkClient not active.");
                return null;
            }
            Listen();
            foreach (NetworkIdentity identity in ClientScene.Objects)
            {
                s_Spawned[identity.netId] = identity;
                if (identity.netId.Value >= s_NextNetId) s_NextNetId = identity.netId.Value + 1;
                identity.StartServer(identity.netId);
            }
            ClientScene.SetReconnectId(oldConnectionId);
            oldClient.ConnectLocal(false);
            return oldClient;
        }
    }
}
