// Stand-in for UNET's ClientScene: the client's ready connection, registered prefabs and spawned objects, and the client-side handling of spawn, destroy, owner, authority, SyncVar and RPC messages.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class ClientScene
    {
        static bool s_IsReady;
        static NetworkConnection s_ReadyConnection;
        static int s_ReconnectId = -1;
        static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();

        static ClientScene()
        {
            EngineLoop.Resetting += Shutdown;
        }

        public static NetworkConnection readyConnection { get { return s_ReadyConnection; } }

        /// <summary>The host connection id this client had before a host migration (-1 if none).</summary>
        public static int reconnectId { get { return s_ReconnectId; } }

        internal static List<NetworkIdentity> Objects
        {
            get
            {
                List<NetworkIdentity> list = new List<NetworkIdentity>();
                foreach (NetworkIdentity identity in s_Objects.Values)
                    if (identity != null) list.Add(identity);
                return list;
            }
        }

        /// <summary>Registers a prefab the server may spawn, keyed by its name. A missing prefab (null) is reported and skipped.</summary>
        public static void RegisterPrefab(GameObject prefab)
        {
            if (prefab == null)
            {
                Debug.LogError("Could not register prefab because it was null");
                return;
            }
            if (prefab.GetComponent<NetworkIdentity>() == null)
            {
                Debug.LogError("Could not register '" + prefab.name + "' since it contains no NetworkIdentity component");
                return;
            }
            // This keys prefabs by name; UNET keys registered prefabs by the NetworkIdentity asset
            // id instead.
            s_Prefabs[prefab.name] = prefab;
        }

        /// <summary>Asks the server for a player object; readyConn (if given) becomes the ready connection.</summary>
        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId)
        {
            if (playerControllerId < 0 || playerControllerId >= 32)
            {
                Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is out of range.");
                return false;
            }
            if (readyConn != null)
            {
                s_IsReady = true;
                s_ReadyConnection = readyConn;
            }
            if (!s_IsReady)
            {
                Debug.LogError("Must call AddPlayer() with a connection the first time to become ready.");
                return false;
            }
            PlayerController existing = s_ReadyConnection.GetController(playerControllerId);
            if (existing != null && existing.gameObject != null)
            {
                Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " already in use.");
                return false;
            }
            // This always sends AddPlayer, even when a reconnect id is set; after host migration
            // UNET's ClientScene sends a reconnect message instead.
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(MsgType.AddPlayer);
            writer.Write(playerControllerId);
            writer.FinishMessage();
            return s_ReadyConnection.SendWriter(writer, 0);
        }

        internal static bool Ready(NetworkConnection conn)
        {
            if (s_IsReady)
            {
                Debug.LogError("A connection has already been set as ready. There can only be one.");
                return false;
            }
            if (conn == null)
            {
                Debug.LogError("Ready() called with invalid connection object: conn=null");
                return false;
            }
            SetReady(conn);
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(MsgType.Ready);
            writer.FinishMessage();
            return conn.SendWriter(writer, 0);
        }

        internal static void SetReady(NetworkConnection conn)
        {
            s_IsReady = true;
            s_ReadyConnection = conn;
            conn.isReady = true;
        }

        internal static void ClearReady()
        {
            s_IsReady = false;
            s_ReadyConnection = null;
        }

        internal static void SetReconnectId(int id)
        {
            s_ReconnectId = id;
        }

        internal static void RemoveObject(NetworkInstanceId netId)
        {
            s_Objects.Remove(netId);
        }

        internal static void DestroyAllClientObjects()
        {
            foreach (NetworkIdentity identity in Objects) Object.Destroy(identity.gameObject);
            s_Objects.Clear();
        }

        internal static void Shutdown()
        {
            s_Objects.Clear();
            s_Prefabs.Clear();
            ClearReady();
            s_ReconnectId = -1;
        }

        internal static void RegisterSystemHandlers(Dictionary<short, NetworkMessageDelegate> handlers)
        {
            handlers[MsgType.ObjectSpawn] = OnObjectSpawn;
            handlers[MsgType.ObjectDestroy] = OnObjectDestroy;
            handlers[MsgType.Owner] = OnOwner;
            handlers[MsgType.LocalClientAuthority] = OnClientAuthority;
            handlers[MsgType.UpdateVars] = OnUpdateVars;
            handlers[MsgType.Rpc] = OnRpc;
        }

        static bool Find(NetworkInstanceId netId, out NetworkIdentity identity)
        {
            return s_Objects.TryGetValue(netId, out identity) && identity != null;
        }

        /// <summary>The host's client takes the server's own object; a remote client instantiates the registered prefab and applies the initial state.</summary>
        static void OnObjectSpawn(NetworkMessage msg)
        {
            NetworkReader reader = msg.reader;
            NetworkInstanceId netId = reader.ReadNetworkId();
            string assetId = reader.ReadString();
            Vector3 position = reader.ReadVector3();
            Quaternion rotation = reader.ReadQuaternion();
            byte[] state = reader.ReadBytesAndSize();
            NetworkIdentity identity;
            if (msg.conn is ULocalConnectionToServer)
            {
                if (!NetworkServer.TryGetSpawned(netId, out identity)) return;
            }
            else
            {
                if (!Find(netId, out identity))
                {
                    GameObject prefab;
                    if (!s_Prefabs.TryGetValue(assetId, out prefab) || prefab == null)
                    {
                        Debug.LogError("Failed to spawn server object, did you forget to add it to the NetworkManager? assetId=" + assetId + " netId=" + netId);
                        return;
                    }
                    identity = Object.Instantiate(prefab, position, rotation).GetComponent<NetworkIdentity>();
                    identity.m_NetId = netId;
                    identity.m_AssetId = assetId;
                }
                identity.ReadState(new NetworkReader(state), true);
            }
            identity.m_ConnectionToServer = msg.conn;
            s_Objects[netId] = identity;
            identity.StartClient();
        }

        static void OnObjectDestroy(NetworkMessage msg)
        {
            NetworkInstanceId netId = msg.reader.ReadNetworkId();
            NetworkIdentity identity;
            // Unknown netIds are ignored without a log, and a found object is always destroyed;
            // UNET also calls OnNetworkDestroy, runs any unspawn handler and only deactivates
            // scene objects.
            if (!Find(netId, out identity)) return;
            s_Objects.Remove(netId);
            Object.Destroy(identity.gameObject);
        }

        static void OnOwner(NetworkMessage msg)
        {
            NetworkInstanceId netId = msg.reader.ReadNetworkId();
            short playerControllerId = msg.reader.ReadInt16();
            NetworkIdentity identity;
            if (!Find(netId, out identity))
            {
                Debug.LogWarning("OnOwnerMessage: no object with netId " + netId);
                return;
            }
            identity.m_ConnectionToServer = msg.conn;
            msg.conn.playerControllers.Remove(msg.conn.GetController(playerControllerId));
            msg.conn.playerControllers.Add(new PlayerController(identity.gameObject, playerControllerId));
            identity.SetLocalPlayer(playerControllerId);
        }

        static void OnClientAuthority(NetworkMessage msg)
        {
            NetworkInstanceId netId = msg.reader.ReadNetworkId();
            bool authority = msg.reader.ReadBoolean();
            NetworkIdentity identity;
            if (!Find(netId, out identity)) return;
            // Only the flag changes here; UNET's client also calls OnStartAuthority or
            // OnStopAuthority on the object's behaviours.
            identity.m_HasAuthority = authority;
            NetworkManager manager = NetworkManager.singleton;
            NetworkMigrationManager migration = manager != null ? manager.migrationManager : null;
            if (migration != null) migration.AuthorityUpdated(identity.gameObject, msg.conn.connectionId, authority);
        }

        static void OnUpdateVars(NetworkMessage msg)
        {
            NetworkInstanceId netId = msg.reader.ReadNetworkId();
            NetworkIdentity identity;
            if (msg.conn is ULocalConnectionToServer || !Find(netId, out identity)) return;
            identity.ReadState(msg.reader, false);
        }

        static void OnRpc(NetworkMessage msg)
        {
            int rpcHash = (int)msg.reader.ReadPackedUInt32();
            NetworkInstanceId netId = msg.reader.ReadNetworkId();
            NetworkIdentity identity;
            if (!Find(netId, out identity))
            {
                Debug.LogWarning("Could not find target object with netId:" + netId + " for RPC call");
                return;
            }
            identity.HandleRPC(rpcHash, msg.reader);
        }
    }
}
