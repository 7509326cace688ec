// Stand-in for UNET's NetworkMigrationManager: keeps the peer list the host sends (NetworkInfo), tells the game when the host is lost, and turns this client into the new host.
using System.Collections.Generic;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    public class NetworkMigrationManager : MonoBehaviour
    {
        public enum SceneChangeOption
        {
            StayInOnlineScene,
            SwitchToOfflineScene
        }

        NetworkClient m_Client;
        MatchInfo m_MatchInfo;
        PeerInfoMessage[] m_Peers = new PeerInfoMessage[0];
        int m_OldServerConnectionId = -1;

        public PeerInfoMessage[] peers { get { return m_Peers; } }

        public void Initialize(NetworkClient newClient, MatchInfo newMatchInfo)
        {
            m_Client = newClient;
            m_MatchInfo = newMatchInfo;
            newClient.RegisterHandler(MsgType.NetworkInfo, OnPeerInfo);
        }

        void OnPeerInfo(NetworkMessage msg)
        {
            int count = (int)msg.reader.ReadPackedUInt32();
            PeerInfoMessage[] list = new PeerInfoMessage[count];
            for (int i = 0; i < count; i++)
            {
                list[i] = new PeerInfoMessage();
                list[i].Deserialize(msg.reader);
            }
            m_Peers = list;
        }

        /// <summary>On the host: tells every connection who the peers are (and which one it is).</summary>
        internal void SendPeerInfo()
        {
            if (!NetworkServer.active) return;
            List<NetworkConnection> conns = new List<NetworkConnection>();
            foreach (NetworkConnection conn in NetworkServer.connections)
                if (conn != null) conns.Add(conn);
            foreach (NetworkConnection target in conns)
            {
                NetworkWriter writer = new NetworkWriter();
                writer.StartMessage(MsgType.NetworkInfo);
                writer.WritePackedUInt32((uint)conns.Count);
                foreach (NetworkConnection peer in conns)
                {
                    PeerInfoMessage info = new PeerInfoMessage();
                    info.connectionId = peer.connectionId;
                    info.address = peer.address ?? string.Empty;
                    info.isHost = peer is ULocalConnectionToClient;
                    info.isYou = peer == target;
                    info.Serialize(writer);
                }
                writer.FinishMessage();
                target.SendWriter(writer, 0);
            }
        }

        /// <summary>A client lost its host: true when the game chose to stay in the online scene and wait for a new host.</summary>
        internal bool LostHostOnClient(NetworkConnection conn)
        {
            if (m_Client == null || NetworkServer.active) return false;
            m_OldServerConnectionId = conn.connectionId;
            SceneChangeOption sceneChange;
            OnClientDisconnectedFromHost(conn, out sceneChange);
            return sceneChange == SceneChangeOption.StayInOnlineScene;
        }

        internal void AuthorityUpdated(GameObject go, int connectionId, bool authorityState)
        {
            OnAuthorityUpdated(go, connectionId, authorityState);
        }

        /// <summary>Turns this client into the host of the objects it knows, with its own client as the local client.</summary>
        public bool BecomeNewHost(int port)
        {
            NetworkManager manager = NetworkManager.singleton;
            if (manager != null) manager.RegisterServerMessages();
            NetworkClient newClient = NetworkServer.BecomeHost(m_Client, m_OldServerConnectionId);
            if (newClient == null) return false;
            if (manager != null) manager.UseExternalClient(newClient);
            Initialize(newClient, m_MatchInfo);
            return true;
        }

        protected virtual void OnClientDisconnectedFromHost(NetworkConnection conn, out SceneChangeOption sceneChange)
        {
            sceneChange = SceneChangeOption.StayInOnlineScene;
        }

        protected virtual void OnAuthorityUpdated(GameObject go, int connectionId, bool authorityState)
        {
        }

        protected virtual void OnServerReconnectPlayer(NetworkConnection newConnection, GameObject oldPlayer, int oldConnectionId, short playerControllerId, NetworkReader extraMessageReader)
        {
            NetworkServer.ReplacePlayerForConnection(newConnection, oldPlayer, playerControllerId);
        }
    }
}
