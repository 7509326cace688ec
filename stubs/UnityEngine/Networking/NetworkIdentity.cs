// Stand-in for UNET's NetworkIdentity: the object's netId, its server/client/authority/local-player state and the dispatch of commands and RPCs to its behaviours.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    [DisallowMultipleComponent]
    public sealed class NetworkIdentity : MonoBehaviour
    {
        internal NetworkInstanceId m_NetId;
        internal string m_AssetId;
        internal bool m_IsServer;
        internal bool m_IsClient;
        internal bool m_HasAuthority;
        internal bool m_IsLocalPlayer;
        internal short m_PlayerId = -1;
        internal NetworkConnection m_ConnectionToClient;
        internal NetworkConnection m_ConnectionToServer;
        internal NetworkConnection m_ClientAuthorityOwner;

        /// <summary>Set on the prefab: the owning client, not the server, moves this object.</summary>
        public bool localPlayerAuthority { get; set; }

        public NetworkInstanceId netId { get { return m_NetId; } }

        public NetworkConnection clientAuthorityOwner { get { return m_ClientAuthorityOwner; } }

        internal bool isServer { get { return m_IsServer && NetworkServer.active; } }

        /// <summary>Every ready connection observes every spawned object in the stand-in, so there is nothing to rebuild.</summary>
        public void RebuildObservers(bool initialize)
        {
        }

        /// <summary>The registered-prefab key: the prefab's name (a clone's name without "(Clone)").</summary>
        internal string AssetId
        {
            get
            {
                // UNET keys registered prefabs by a NetworkHash128 asset GUID. This stub uses the
                // object's name instead.
                if (!string.IsNullOrEmpty(m_AssetId)) return m_AssetId;
                string n = gameObject.name;
                while (n.EndsWith("(Clone)")) n = n.Substring(0, n.Length - "(Clone)".Length).TrimEnd();
                return n;
            }
        }

        internal NetworkBehaviour[] Behaviours { get { return GetComponents<NetworkBehaviour>(); } }

        internal void StartServer(NetworkInstanceId id)
        {
            m_NetId = id;
            m_IsServer = true;
            m_HasAuthority = !localPlayerAuthority;
            foreach (NetworkBehaviour b in Behaviours) b.OnStartServer();
        }

        internal void StartClient()
        {
            if (m_IsClient) return;
            m_IsClient = true;
            foreach (NetworkBehaviour b in Behaviours) b.OnStartClient();
        }

        internal void SetLocalPlayer(short playerControllerId)
        {
            m_IsLocalPlayer = true;
            m_PlayerId = playerControllerId;
            if (localPlayerAuthority) m_HasAuthority = true;
            foreach (NetworkBehaviour b in Behaviours) b.OnStartLocalPlayer();
        }

        internal void WriteState(NetworkWriter writer, bool initialState)
        {
            foreach (NetworkBehaviour b in Behaviours) b.OnSerialize(writer, initialState);
        }

        internal void ReadState(NetworkReader reader, bool initialState)
        {
            foreach (NetworkBehaviour b in Behaviours) b.OnDeserialize(reader, initialState);
        }

        internal bool IsDirty()
        {
            foreach (NetworkBehaviour b in Behaviours)
                if (b.syncVarDirtyBitsInternal != 0) return true;
            return false;
        }

        internal void ClearAllDirtyBits()
        {
            foreach (NetworkBehaviour b in Behaviours) b.ClearAllDirtyBits();
        }

        internal void HandleCommand(int cmdHash, NetworkReader reader)
        {
            Invoke(NetworkBehaviour.FindInvoker(true, cmdHash), cmdHash, reader, "Command");
        }

        internal void HandleRPC(int rpcHash, NetworkReader reader)
        {
            Invoke(NetworkBehaviour.FindInvoker(false, rpcHash), rpcHash, reader, "ClientRpc");
        }

        void Invoke(NetworkBehaviour.Invoker invoker, int hash, NetworkReader reader, string kind)
        {
            if (invoker != null)
            {
                foreach (NetworkBehaviour b in Behaviours)
                {
                    if (invoker.invokeClass.IsInstanceOfType(b))
                    {
                        invoker.invokeFunction(b, reader);
                        return;
                    }
                }
            }
            Debug.LogError("Found no receiver for incoming " + kind + " [" + hash + "] on " + gameObject + ", the server and client should have the same NetworkBehaviour instances [netId=" + netId + "].");
        }

        internal bool AssignClientAuthority(NetworkConnection conn)
        {
            // Unlike UNET, this stub does not refuse a non-server or non-localPlayerAuthority
            // object. A null conn throws at the Add below rather than logging and returning false.
            if (m_ClientAuthorityOwner != null && m_ClientAuthorityOwner != conn)
            {
                Debug.LogError("AssignClientAuthority for " + gameObject + " already has an owner. Use RemoveClientAuthority() first.");
                return false;
            }
            m_ClientAuthorityOwner = conn;
            conn.clientOwnedObjects.Add(m_NetId);
            m_HasAuthority = false;
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(MsgType.LocalClientAuthority);
            writer.Write(m_NetId);
            writer.Write(true);
            writer.FinishMessage();
            conn.SendWriter(writer, 0);
            return true;
        }
    }
}
