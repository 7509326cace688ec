/*
 * Handles host migration when a client loses its host. The disconnect callback keeps the online
 * scene and starts a coroutine. For up to 10 seconds of real time, the coroutine waits for the
 * session to report this player as host. Then it configures and starts a server on the manager's
 * port and reports the result. If no takeover happens in time, the manager gets a normal client
 * disconnect.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

class MilkMigrationManager : NetworkMigrationManager {

    #region Initialization

    protected override void OnClientDisconnectedFromHost(NetworkConnection conn, out SceneChangeOption sceneChange) {
        Debug.Log("OnClientDisconnectedFromHost");
        sceneChange = SceneChangeOption.StayInOnlineScene;

        StartCoroutine(WaitForNewHost(conn));
    }

    private void EmptyMethod(NetworkMessage msg) {

    }

    /// <summary>
    /// Initializes only if the client has no NetworkInfo handler yet, since base initialization
    /// registers it; repeat calls for the same client do nothing.
    /// </summary>
    public void ClientStarted(NetworkClient client) {
        if(!client.handlers.ContainsKey(MsgType.NetworkInfo)) {
            base.Initialize(client, MilkNetworkManager.singleton.matchInfo);
        }
    }

    #endregion

    #region BecomeNewHost

    private IEnumerator WaitForNewHost(NetworkConnection conn) {
        var networkManager = MilkNetworkManager.singleton;

        // Real time keeps the 10 second window running while Time.timeScale is 0, as during a
        // pause.
        float time = Time.realtimeSinceStartup;

        Debug.Log("Host migration started");

        while(Time.realtimeSinceStartup - time < 10f) {

            if(MilkNetworkManager.singleton.Session.IsHost) {
                // Being host is not enough: this peer must also appear in the list as itself;
                // otherwise polling continues until the timeout.
                for(int i = 0; i < peers.Length; i++) {
                    if(peers[i].isYou) {

                        //New host is found

                        //Wait for new host to create match
                        yield return null;

                        NetworkServer.Configure(networkManager.connectionConfig, networkManager.maxPlayers);

                        bool success = BecomeNewHost(networkManager.networkPort);
                        Debug.Log("BecomeNewHost: " + success);

                        if(success) {
                            // Other players are told about the new host only if starting it
                            // succeeded; failure is handled as a normal disconnect.
                            networkManager.BecameHost(peers[i].connectionId, peers);
                        } else {
                            networkManager.OnClientDisconnect(conn);
                        }
                        yield break;
                    }
                }
            }
            yield return null;
        }
        Debug.Log("Host Migration ended, no new host found!");
        networkManager.OnClientDisconnect(conn);
    }
    #endregion

    #region Callbacks
    private void OnGUI() {
    }

    protected override void OnServerReconnectPlayer(NetworkConnection newConnection,
        GameObject oldPlayer,
        int oldConnectionId,
        short playerControllerId,
        NetworkReader extraMessageReader) {
        Debug.Log("OnServerReconnectPlayer");
        base.OnServerReconnectPlayer(newConnection, oldPlayer, oldConnectionId, playerControllerId, extraMessageReader);
    }

    protected override void OnAuthorityUpdated(GameObject go, int connectionId, bool authorityState) {
        base.OnAuthorityUpdated(go, connectionId, authorityState);
    }

    #endregion
}
