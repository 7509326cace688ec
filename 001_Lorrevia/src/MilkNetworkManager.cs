/*
 * Extends Unity's UNet NetworkManager to run a slot-based lobby and game session for up to
 * maxPlayers players, optionally over a custom transport supplied by an ISession. On the server,
 * connections are admitted or refused in OnServerConnect, _OnServerReady and OnServerAddPlayer
 * according to sessionState, AllowJoinInProgress and capacity. Each admitted player gets a byte
 * slot in the slots array, and the ready flags gathered through lobby messages feed readyToBegin,
 * which gates StartGame. StartGame and EndGame switch sessionState between Gameplay and Lobby and
 * broadcast custom message ids whose client handlers mirror that state. Voice from the session is
 * relayed through the host on its own channel, Update sends a keepalive every KEEPALIVE_INTERVAL
 * seconds, and BecameHost and EndHostMigration let a client take over as host.
 */
#define ENABLE_MIGRATION
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lorrevia.Game.Network;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;

public class MilkNetworkManager : NetworkManager
{
    /// <summary>
    /// Sizes the slots array when it is first allocated in OnStartServer or OnStartClient, and
    /// bounds the FindSlot scan. Changing it later does not resize slots. Slots are bytes and 255
    /// means "no slot", so the value must stay below 255.
    /// </summary>
    public int maxPlayers = 4;
    /// <summary>
    /// CheckReadyToBegin requires at least this many occupied slots when the value is above zero;
    /// zero or less turns the check off.
    /// </summary>
    public int minPlayers = 1;
    /// <summary>
    /// These are channel indices passed to SendByChannel, so they must match the order of channels
    /// in the connection configuration.
    /// </summary>
    public const int UnreliableChannel = 1;
    public const int VoiceChannel = 2;

    /// <summary>
    /// Bind id passed to GetBinds on the main player's controller to find the push-to-talk inputs.
    /// </summary>
    public const int VoiceInput = 11;

    /// <summary>
    /// In seconds, compared against Time.realtimeSinceStartup minus lastKeepAlive in Update.
    /// </summary>
    public const float KEEPALIVE_INTERVAL = 25;

    /// <summary>
    /// The first three ids reuse library message types, so their handlers replace or extend the
    /// library's own. Ids 48 and up are custom, and server and client register handlers for them,
    /// so both sides must use the same values.
    /// </summary>
    private const short MsgDisconnect = MsgType.Disconnect;
    private const short MsgReady = MsgType.Ready;
    private const short MsgLobbyReadyToBegin = MsgType.LobbyReadyToBegin;
    private const short MsgStartGame = 48;
    private const short MsgEndGame = 49;
    private const short MsgVoice = 51;
    private const short MsgKeepAlive = 52;
    private const short MsgSessionInfo = 53;

    /// <summary>
    /// When false, connections, ready messages and add-player requests that arrive while
    /// sessionState is Gameplay are refused, and StartGame sets NetworkServer.dontListen.
    /// OnStartServer copies the value to the session.
    /// </summary>
    public bool AllowJoinInProgress;
    /// <summary>
    /// Registered with ClientScene on both server and client so it can be spawned remotely.
    /// CheckServerBehaviour instantiates it once, when no server behaviour is set.
    /// </summary>
    public GameObject ServerObjectPrefab;

    /// <summary>
    /// Set either by CheckServerBehaviour on the server or through SetServerBehaviour. BecameHost
    /// reads and updates its host slot.
    /// </summary>
    private MilkNetworkServerBehaviour serverBehaviour;

    public Lorrevia.Game.Network.SessionState SessionState { get => sessionState; }
    /// <summary>
    /// Set on the server by StartGame and EndGame. On clients it is set by the start, end and
    /// session info messages.
    /// </summary>
    private Lorrevia.Game.Network.SessionState sessionState;

    public float SessionStateTime { get => sessionStateTime; }
    /// <summary>
    /// Realtime timestamp of the last state change, first set in Start. OnSessionInfoReceived does
    /// not update it.
    /// </summary>
    private float sessionStateTime;

    /// <summary>
    /// Indexed by slot byte, with null meaning a free slot. It is allocated lazily by whichever of
    /// OnStartServer and OnStartClient runs first, and kept across host migration. The server fills
    /// it when adding players, while playerList only grows through AddPlayer.
    /// </summary>
    private MilkNetworkPlayerBehaviour[] slots;
    /// <summary>
    /// Kept in AddPlayer call order, which is the order GetPlayerFromIndex uses.
    /// </summary>
    private List<MilkNetworkPlayerBehaviour> playerList = new List<MilkNetworkPlayerBehaviour>();

    private MilkNetworkPlayerBehaviour localPlayer;

    /// <summary>
    /// Cached result of CheckReadyToBegin, refreshed through UpdateReadyToBegin after each change
    /// to slots, connections or ready flags.
    /// </summary>
    private bool readyToBegin;
    /// <summary>
    /// Set in OnStartServer, which BecameHost also calls. The spawn, kick and destroy helpers do
    /// nothing unless it is true.
    /// </summary>
    private bool isHost;
    private bool isDedicated;
    private bool isStarted;
    /// <summary>
    /// True while host migration is in progress. During Gameplay it lets OnServerConnect accept
    /// peers listed in migrationPeers, and it lets OnServerConnect re-add the player on the
    /// reconnect connection.
    /// </summary>
    private bool migratingHosts;
    private List<PeerInfoMessage> migrationPeers;
    private bool stopped;

    /// <summary>
    /// Null when the library's singleton is a NetworkManager of another type.
    /// </summary>
    public static MilkNetworkManager singleton
    {
        get { return NetworkManager.singleton as MilkNetworkManager; }
    }

    /// <summary>
    /// Keyed by gamer UniqueId. Only the presence of a key is checked; the bool values are never
    /// read.
    /// </summary>
    Dictionary<string, bool> bannedPlayers;

    /// <summary>
    /// On the host this also pushes the local player's slot to the behaviour. If the local player
    /// is not set yet, the host slot is left unchanged here.
    /// </summary>
    public void SetServerBehaviour(MilkNetworkServerBehaviour go)
    {
        serverBehaviour = go;
        if (isHost)
        {
            if (localPlayer != null)
                go.SetHostSlot(localPlayer.slot);
        }
    }
    public MilkNetworkServerBehaviour ServerBehaviour { get => serverBehaviour; }
    public MilkNetworkPlayerBehaviour[] Slots { get => slots; }

    public List<MilkNetworkPlayerBehaviour> PlayerList { get => playerList; }

    public int PlayerCount { get => playerList.Count; }

    /// <summary>
    /// A player already in the list is ignored. Otherwise its slot entry is written from
    /// player.slot, so slots must already be allocated and the slot must lie inside it.
    /// </summary>
    public void AddPlayer(MilkNetworkPlayerBehaviour player)
    {
        if (!playerList.Contains(player))
        {
            playerList.Add(player);
            slots[player.slot] = player;
        }
    }
    /// <summary>
    /// Clears the slot entry even when the player was not in the list.
    /// </summary>
    public void RemovePlayer(MilkNetworkPlayerBehaviour player)
    {
        playerList.Remove(player);
        slots[player.slot] = null;
    }

    public MilkNetworkPlayerBehaviour LocalPlayer { get => localPlayer; }
    /// <summary>
    /// 255 is the "no slot" sentinel, the same value FindSlot returns when full.
    /// </summary>
    public byte LocalSlot
    {
        get
        {
            if (localPlayer != null)
                return localPlayer.slot;

            return 255;
        }
    }

    public bool ReadyToBegin { get => readyToBegin; }
    public bool IsHost { get => isHost; }
    public bool IsDedicated { get => isDedicated; }
    public bool IsStarted { get => isStarted; }
    public bool MigratingHost { get => migratingHosts; }


    /// <summary>
    /// Stores the reference, so later edits to the dictionary affect the ban check in
    /// PlayerGamerInfoReceived.
    /// </summary>
    public void SetBannedPlayers(Dictionary<string, bool> bannedPlayers)
    {
        this.bannedPlayers = bannedPlayers;
    }

    public event Action<NetworkMessage> OnStartGame;
    public event Action<MessageBase> OnServerStartGame;
    public event Action<NetworkMessage> OnEndGame;
    public event Action<MessageBase> OnServerEndGame;

    public event Action<NetworkConnection> Client_OnConnected;
    public event Action<NetworkClient> Client_OnStartClient;
    public event Action<NetworkConnection, int> Client_OnDisconnected;
    public event Action<bool, MatchInfo> Match_OnMatchCreated;
    public event Action<NetworkConnection, int> Client_OnError;

    public event Action<NetworkConnection> Server_OnServerReady;
    public event Action<MilkNetworkPlayerBehaviour> OnPlayerDisconnected;
    public event Action<MilkNetworkPlayerBehaviour> OnPlayerConnected;
    public event Action<MilkNetworkPlayerBehaviour, Lorrevia.Game.IGamer> OnPlayerGamerInfoReceived;
    public event Action<MilkNetworkManager> OnShutdown;
    public event Action<MilkNetworkManager> OnSessionLeft;
    public event Action<bool> OnHostMigration;


    public Lorrevia.Game.Network.ISession Session { get => session; }
    Lorrevia.Game.Network.ISession session;
    Lorrevia.Input.InputGroup voiceInput;
    float lastKeepAlive;

    const float VoiceInputTime = 1;

    /// <summary>
    /// Subscribes both the voice and leave handlers. ClearSession removes only the leave handler;
    /// the voice handler is removed in _Shutdown.
    /// </summary>
    public void SetSession(Lorrevia.Game.Network.ISession session)
    {
        this.session = session;
        if (session != null)
        {
            session.OnVoiceAvailable += OnVoiceAvailable;
            session.OnLeave += OnLeaveSession;
        }
    }
    public void ClearSession()
    {
        if (session != null)
            session.OnLeave -= OnLeaveSession;
        session = null;
    }

    /// <summary>
    /// Returns the first non-null player in playerList whose IsHost is true, or null when there is
    /// none.
    /// </summary>
    public MilkNetworkPlayerBehaviour GetHostPlayer()
    {
        if (playerList != null && playerList.Count > 0)
        {
            for (int i = 0; i < playerList.Count; i++)
            {
                if (playerList[i] != null && playerList[i].IsHost)
                    return playerList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Clears the session before raising OnSessionLeft, so handlers already see Session as null.
    /// </summary>
    void OnLeaveSession(Lorrevia.Game.Network.ISession session)
    {
        ClearSession();
        if (OnSessionLeft != null)
            OnSessionLeft(this);
    }

    public void LeaveSession()
    {
        if (session != null)
            session.Leave();
    }

    /// <summary>
    /// runInBackground keeps the manager running while the application is unfocused.
    /// OnSettingsChanged loads the voice mode and builds the push-to-talk input group.
    /// </summary>
    public void Start()
    {
        runInBackground = true;

        OnSettingsChanged();
        sessionStateTime = Time.realtimeSinceStartup;
    }

    public void SetLocalPlayer(MilkNetworkPlayerBehaviour player)
    {
        localPlayer = player;
    }

    public void InitVoice()
    {
        if (session != null)
            session.InitVoice();
    }

    public void PlayerConnected(MilkNetworkPlayerBehaviour player)
    {
        Debug.Log(DateTime.Now.ToString() + " Player connected: " + player.slot + " " + player.playerControllerId + " " + player.netId.Value);
        if (OnPlayerConnected != null)
            OnPlayerConnected(player);
    }

    /// <summary>
    /// A banned player is kicked one frame later through a coroutine rather than inside this call,
    /// and OnPlayerGamerInfoReceived is not raised for it.
    /// </summary>
    public void PlayerGamerInfoReceived(MilkNetworkPlayerBehaviour player, Lorrevia.Game.IGamer gamer)
    {
        if (bannedPlayers != null && bannedPlayers.ContainsKey(gamer.UniqueId))
        {
            Debug.Log("Kicking banned player " + gamer.UniqueId);
            StartCoroutine(Lorrevia.Utils.Coroutines.DelayOneFrame(() => KickPlayer(player.slot), false));
            return;
        }
        if (OnPlayerGamerInfoReceived != null)
            OnPlayerGamerInfoReceived(player, gamer);
    }

    /// <summary>
    /// Frees the slot and destroys the connection's player objects. With a custom transport it then
    /// detaches the connection: hostId -1, removal from the transport, and removal from the
    /// server's external connections. session must be non-null here because it is dereferenced
    /// unconditionally.
    /// </summary>
    public void PlayerLeaving(MilkNetworkPlayerBehaviour player)
    {
        if (player.connectionToClient != null)
            Debug.Log(DateTime.Now.ToString() + " Player Leaving - IP:" + player.connectionToClient.address + " - Id:" + player.connectionToClient.connectionId);

        slots[player.slot] = null;

        NetworkServer.DestroyPlayersForConnection(player.connectionToClient);
        if (session.HasCustomTransport)
        {
            player.connectionToClient.hostId = -1;
            session.Transport.RemoveConnection(player.connectionToClient);
            NetworkServer.RemoveExternalConnection(player.connectionToClient.connectionId);
        }

        UpdateReadyToBegin();
    }

    /// <summary>
    /// Ignored once isStarted is false, for example after _Shutdown, so late disconnect callbacks
    /// do not touch slots or raise events.
    /// </summary>
    public void PlayerDisconnected(MilkNetworkPlayerBehaviour player)
    {
        if (!isStarted)
            return;
        RemovePlayer(player);
        Debug.Log(DateTime.Now.ToString() + " Player disconnected: " + player.slot + " " + player.playerControllerId);
        if (OnPlayerDisconnected != null)
            OnPlayerDisconnected(player);
        UpdateReadyToBegin();
    }

    /// <summary>
    /// Resets the keepalive timer and makes sure the server object exists once any connection
    /// becomes ready.
    /// </summary>
    public override void OnServerReady(NetworkConnection conn)
    {
        Debug.Log("OnServerReady: " + conn.connectionId);
        base.OnServerReady(conn);

        lastKeepAlive = Time.realtimeSinceStartup;

        if (Server_OnServerReady != null)
            Server_OnServerReady(conn);

        CheckServerBehaviour();
    }

    /// <summary>
    /// Creates and spawns the server object only when none is set. ServerObjectPrefab must carry a
    /// MilkNetworkServerBehaviour component.
    /// </summary>
    private void CheckServerBehaviour()
    {
        if (serverBehaviour == null)
        {
            GameObject serverObject = Instantiate(ServerObjectPrefab);
            serverBehaviour = serverObject.GetComponent<MilkNetworkServerBehaviour>();

            NetworkServer.Spawn(serverObject);
        }
    }

    public override void OnStartHost()
    {
        base.OnStartHost();
    }

    /// <summary>
    /// BecameHost also runs this, so slots is allocated only if missing, which keeps the slot table
    /// from the client side during migration. CheckServerBehaviour is also deferred to the end of
    /// the frame, in case no connection becomes ready first.
    /// </summary>
    public override void OnStartServer()
    {
        isHost = true;
        Debug.Log("OnStartServer");
        base.OnStartServer();
        if (slots == null)
            slots = new MilkNetworkPlayerBehaviour[maxPlayers];

        ClientScene.RegisterPrefab(ServerObjectPrefab);

        NetworkServer.RegisterHandler(MsgLobbyReadyToBegin, OnServerReadyToBeginMessage);
        // Replaces the library's Ready handler with _OnServerReady, so the admission checks run
        // before base OnServerReady. OnServerConnect registers it again.
        NetworkServer.RegisterHandler(MsgReady, _OnServerReady);
        NetworkServer.RegisterHandler(MsgVoice, OnServerVoiceReceived);
        NetworkServer.RegisterHandler(MsgKeepAlive, OnKeepAliveReceived);

        if (session != null)
            session.AllowJoinInProgress = AllowJoinInProgress;

        isStarted = true;

        UpdateReadyToBegin();

        StartCoroutine(Lorrevia.Utils.Coroutines.DelayUntilEndOfFrame(CheckServerBehaviour));
    }

    /// <summary>
    /// On refusal the connection is only left unready; nothing is sent and the connection is not
    /// closed here.
    /// </summary>
    void _OnServerReady(NetworkMessage netMsg)
    {
        if (LogFilter.logDebug) { Debug.Log("Custom handler for ready message from " + netMsg.conn); }

        if (!AllowJoinInProgress)
        {
            if (sessionState == Lorrevia.Game.Network.SessionState.Gameplay)
            {
                Debug.Log("Game already in progress, kicking player");
                return;
            }
        }
        // numPlayers comes from the base class and counts players already added on the server.
        if (numPlayers >= maxPlayers)
        {
            Debug.Log("Game full, kicking player");
            return;
        }
        OnServerReady(netMsg.conn);
    }

    /// <summary>
    /// Registers the client-side handlers for the lobby, game state, voice, keepalive and session
    /// info messages. If a migration manager is set, it is told about the new client.
    /// </summary>
    public override void OnStartClient(NetworkClient client)
    {
        Debug.Log("OnStartClient");
        base.OnStartClient(client);

        client.RegisterHandler(MsgLobbyReadyToBegin, OnClientReadyToBegin);
        client.RegisterHandler(MsgStartGame, OnClientStartGame);
        client.RegisterHandler(MsgEndGame, OnClientEndGame);
        client.RegisterHandler(MsgVoice, OnClientVoiceReceived);
        client.RegisterHandler(MsgKeepAlive, OnKeepAliveReceived);
        client.RegisterHandler(MsgSessionInfo, OnSessionInfoReceived);
        if (migrationManager != null)
        {
            ((MilkMigrationManager)migrationManager).ClientStarted(client);
        }

        ClientScene.RegisterPrefab(ServerObjectPrefab);

        if (slots == null)
        {
            slots = new MilkNetworkPlayerBehaviour[maxPlayers];
        }

        isStarted = true;
        if (Client_OnStartClient != null)
            Client_OnStartClient(client);
    }

    /// <summary>
    /// Runs the same join-in-progress and capacity checks as _OnServerReady, then takes the lowest
    /// free slot. Example: with maxPlayers 4 and slots 0 and 2 taken, FindSlot returns 1.
    /// </summary>
    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
    {
        Debug.Log(DateTime.Now.ToString() + " OnServerAddPlayer: " + playerControllerId + " " + conn.address + " " + conn.connectionId);

        if (!AllowJoinInProgress)
        {
            if (sessionState == Lorrevia.Game.Network.SessionState.Gameplay)
            {
                Debug.Log("Game already in progress, kicking player");
                return;
            }
        }
        if (numPlayers >= maxPlayers)
        {
            Debug.Log("Game full, kicking player");
            return;
        }

        // FindSlot can return 255 even when numPlayers is below maxPlayers, because slots can hold
        // players that numPlayers does not count. In that case the connection is dropped.
        byte slot = FindSlot();
        if (slot == 255)
        {
            if (LogFilter.logWarn) { Debug.LogWarning("NetworkLobbyManager no space for more players"); }
            conn.Disconnect();
            return;
        }

        Debug.Log("Assigning slot " + slot);
        // playerPrefab must carry MilkNetworkPlayerBehaviour. The slot is set and recorded before
        // AddPlayerForConnection spawns the object.
        GameObject obj = Instantiate(playerPrefab, Vector3.zero, Quaternion.identity) as GameObject;

        MilkNetworkPlayerBehaviour player = obj.GetComponent<MilkNetworkPlayerBehaviour>();
        player.slot = slot;
        slots[slot] = player;

        NetworkServer.AddPlayerForConnection(conn, obj, playerControllerId);

        UpdateReadyToBegin();
    }

    /// <summary>
    /// Frees the removed player's slot. It then marks every remaining player not ready and
    /// broadcasts one not-ready message per slot, so any removal forces everyone to ready up again.
    /// </summary>
    public override void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
    {
        short playerControllerId = player.playerControllerId;
        byte slot = player.gameObject.GetComponent<MilkNetworkPlayerBehaviour>().slot;
        slots[slot] = null;
        //INFO: We let the base method handle that for now
        base.OnServerRemovePlayer(conn, player);

        foreach (MilkNetworkPlayerBehaviour lobbyPlayer in slots)
        {
            if (lobbyPlayer != null)
            {
                lobbyPlayer.GetComponent<MilkNetworkPlayerBehaviour>().readyToBegin = false;
                s_LobbyReadyToBeginMessage.slotId = lobbyPlayer.slot;
                s_LobbyReadyToBeginMessage.readyState = false;
                NetworkServer.SendToReady(null, MsgLobbyReadyToBegin, s_LobbyReadyToBeginMessage);
            }
        }
        UpdateReadyToBegin();
    }

    /// <summary>
    /// Waits until the end of the frame before closing the connection.
    /// </summary>
    IEnumerator RejectConnection(NetworkConnection conn)
    {
        //Close down transport connection.
        yield return new WaitForEndOfFrame();
        Debug.Log("Rejecting connection " + conn.connectionId);
        conn.Disconnect();
    }

    /// <summary>
    /// SetMaxDelay(0) sends buffered messages without waiting. During Gameplay with
    /// join-in-progress off, new connections are refused. The exception is migration: a connection
    /// whose address matches a non-host peer other than ourselves is let through.
    /// </summary>
    public override void OnServerConnect(NetworkConnection conn)
    {
        NetworkServer.RegisterHandler(MsgReady, _OnServerReady);
        conn.SetMaxDelay(0);
        if (!AllowJoinInProgress)
        {
            if (sessionState == Lorrevia.Game.Network.SessionState.Gameplay)
            {
                // isDataOk staying true means the connection is refused.
                bool isDataOk = true;

                if (MigratingHost && migrationManager != null)//maybe we're a new connection
                {
                    if (migrationPeers != null)
                    {
                        string connectionAddress = conn.address;
                        string connectionAddressTest = conn.address.Replace("::ffff:", string.Empty);
                        foreach (PeerInfoMessage info in migrationPeers)
                        {
                            if (info == null)
                                continue;
                            if (info.isYou)
                                continue;
                            if (info.isHost)
                                continue;
                            if (info.address == connectionAddressTest)
                            {
                                isDataOk = false;
                                break;
                            }
                        }
                    }
                }

                if (isDataOk)
                {
                    //Game In progress, refuse connection
                    Debug.Log("Game already in progress, kicking player");
                    // Closing is deferred, but the connection is removed from the transport and
                    // from the server's external connections at once. session must be non-null on
                    // this path.
                    StartCoroutine(RejectConnection(conn));
                    if (session.HasCustomTransport)
                    {
                        session.Transport.RemoveConnection(conn);
                    }
                    NetworkServer.RemoveExternalConnection(conn.connectionId);
                    return;
                }
            }
        }
        // The capacity check also applies to connections accepted during migration.
        if (numPlayers >= maxPlayers)
        {
            Debug.Log("Game full, kicking player");
            StartCoroutine(RejectConnection(conn));
            if (session.HasCustomTransport)
            {
                session.Transport.RemoveConnection(conn);
            }
            NetworkServer.RemoveExternalConnection(conn.connectionId);
            return;
        }
        Debug.Log(DateTime.Now.ToString() + " Client connected to server - IP:" + conn.address + " - Id:" + conn.connectionId);

        base.OnServerConnect(conn);

        // During migration, the connection whose id equals ClientScene.reconnectId gets player
        // controller 0 added again.
        if (MigratingHost && conn.connectionId == ClientScene.reconnectId)
        {
            Debug.Log("Adding player");
            ClientScene.AddPlayer(conn, 0);
        }

        UpdateReadyToBegin();

        // Only remote connections are sent the current session state, so a joining client learns
        // whether it arrived in Lobby or Gameplay.
        if (!NetworkServer.localConnections.Contains(conn))
        {
            NetworkServer.SendToClient(conn.connectionId, MsgSessionInfo, new SessionInfoMessage(sessionState));
        }
    }

    /// <summary>
    /// After the base handling, any slot player whose connectionToClient is this connection is
    /// freed and destroyed.
    /// </summary>
    public override void OnServerDisconnect(NetworkConnection conn)
    {
        Debug.Log("OnServerDisconnect - IP:" + conn.address + " - Id:" + conn.connectionId);

        bool minus = false;
        base.OnServerDisconnect(conn);

        if (!minus)
        {
            for (int i = 0; i < slots.Length; i++)
            {
                MilkNetworkPlayerBehaviour s = slots[i];
                if (s == null)
                    continue;
                if (s.connectionToClient == conn)
                {
                    slots[i] = null;
                    NetworkServer.Destroy(s.gameObject);
                }
            }
        }

        UpdateReadyToBegin();
    }

    public override void OnClientError(NetworkConnection conn, int errorCode)
    {
        base.OnClientError(conn, errorCode);

        if (Client_OnError != null)
            Client_OnError(conn, errorCode);
        Debug.Log("OnClientError: " + (conn != null ? conn.connectionId : -1) + " " + errorCode);
    }

    public override void OnServerError(NetworkConnection conn, int errorCode)
    {
        base.OnServerError(conn, errorCode);
        Debug.Log("OnServerError: " + (conn != null ? conn.connectionId : -1) + " " + errorCode);
    }

    /// <summary>
    /// Resets the keepalive timer so the first client keepalive is sent a full interval after
    /// connecting.
    /// </summary>
    public override void OnClientConnect(NetworkConnection conn)
    {
        Debug.Log(DateTime.Now.ToString() + " OnClientConnect: " + (conn != null ? conn.connectionId : -1) + " " + (conn != null ? conn.address : string.Empty));
        conn.SetMaxDelay(0);
        lastKeepAlive = Time.realtimeSinceStartup;
        base.OnClientConnect(conn);

        if (Client_OnConnected != null)
            Client_OnConnected(conn);
    }

    /// <summary>
    /// With a custom transport, hostId -1 detaches the connection from NetworkTransport before the
    /// base disconnect runs. The same marker is checked by GetRTT and DebugConnections.
    /// </summary>
    public override void OnClientDisconnect(NetworkConnection conn)
    {
        Debug.Log("OnClientDisconnect: " + conn.lastError);
        if (session != null && session.HasCustomTransport)
            conn.hostId = -1;
        base.OnClientDisconnect(conn);

        if (Client_OnDisconnected != null)
            Client_OnDisconnected(conn, (int)conn.lastError);
    }

    /// <summary>
    /// The counter also advances for null entries, so each logged number matches the index in
    /// NetworkServer.connections. Connections with hostId -1 are logged as the host.
    /// </summary>
    private void DebugConnections()
    {
        int i = 0;
        foreach (NetworkConnection nc in NetworkServer.connections)
        {
            if (nc == null)
            {
                i++;
                continue;
            }
            if (nc.hostId == -1)
            {
                Debug.Log("Connection " + (i++) + "- Host");
                continue;
            }
            int connectionId = GetTransportConnectionId(nc);
            NetworkError lastErr = nc.lastError;
            int port;
            UnityEngine.Networking.Types.NetworkID network;
            string ip;
            UnityEngine.Networking.Types.NodeID dstNode;
            byte error;
            NetworkTransport.GetConnectionInfo(nc.hostId, connectionId, out ip, out port, out network, out dstNode, out error);

            float rtt = GetRTT(nc);

            MilkNetworkPlayerBehaviour mnpb = GetPlayerFromConnection(nc);
            byte slot = 255;
            if (mnpb != null)
                slot = mnpb.slot;
            Debug.Log("Connection " + (i++) + "- Connected: " + nc.isConnected + " LastError: " + lastErr + " Address: " + nc.address + " Host:" + nc.hostId + " Connection:" + nc.connectionId + " Address2: " + ip + " Port:" + port + " Network:" + network + " DstNode: " + dstNode + " Error:" + error + " Slot: " + slot + " RTT: " + rtt);
        }
    }

    /// <summary>
    /// Only the host kicks. An empty slot or a player without a connection is ignored. The player
    /// is told through TargetKicked. With a custom transport the disconnect message is sent and
    /// flushed, then the connection is detached; otherwise it is disconnected normally.
    /// </summary>
    public void KickPlayer(byte slot)
    {
        if (!isHost)
            return;
        MilkNetworkPlayerBehaviour player = GetPlayerFromSlot(slot);
        if (player != null && player.connectionToClient != null)
        {
            player.CallTargetKicked(player.connectionToClient);
            if (session != null && session.HasCustomTransport)
            {
                NetworkServer.SendToClient(player.connectionToClient.connectionId, MsgDisconnect, s_emptyMessage);
                player.connectionToClient.FlushChannels();
                NetworkServer.DestroyPlayersForConnection(player.connectionToClient);

                player.connectionToClient.hostId = -1;
                session.Transport.RemoveConnection(player.connectionToClient);
                NetworkServer.RemoveExternalConnection(player.connectionToClient.connectionId);
            }
            else
                player.connectionToClient.Disconnect();
        }
    }

    /// <summary>
    /// Client side of a kick. Only the local player's notice stops the client, after detaching a
    /// custom transport connection.
    /// </summary>
    public void Kicked(MilkNetworkPlayerBehaviour mpb)
    {
        if (localPlayer != mpb)
            return;
        Debug.Log("Kicked!");
        if (session != null && session.HasCustomTransport)
        {
            client.connection.hostId = -1;
        }
        StopClient();
    }

    /// <summary>
    /// Returns null without spawning on non-hosts.
    /// </summary>
    public GameObject ServerSpawn(GameObject prefab)
    {
        if (!isHost)
            return null;
        GameObject go = Instantiate(prefab);
        NetworkServer.Spawn(go);
        return go;
    }

    /// <summary>
    /// The owner slot is set before spawning, while authority stays with the server.
    /// </summary>
    public GameObject ServerSpawnWithHostAuthority(GameObject prefab, byte ownerSlot)
    {
        if (!isHost)
            return null;
        GameObject go = Instantiate(prefab);
        MilkNetworkBehaviour mnb = go.GetComponent<MilkNetworkBehaviour>();
        if (mnb != null)
        {
            mnb.OnSetOwner(ownerSlot);
        }
        NetworkServer.Spawn(go);
        return go;
    }

    /// <summary>
    /// With instantiate false, the passed object itself is spawned. ownerSlot must hold a player,
    /// because its connection is dereferenced.
    /// </summary>
    public void ServerSpawnWithClientAuthority(GameObject prefab, byte ownerSlot, bool instantiate = true)
    {
        if (!isHost)
            return;
        GameObject go;
        if (instantiate)
        {
            go = Instantiate(prefab);
        }
        else
        {
            go = prefab;
        }
        MilkNetworkBehaviour mnb = go.GetComponent<MilkNetworkBehaviour>();
        if (mnb != null)
        {
            mnb.OnSetOwner(ownerSlot);
        }
        NetworkServer.SpawnWithClientAuthority(go, GetPlayerFromSlot(ownerSlot).connectionToClient);
    }

    /// <summary>
    /// Spawns one instance per occupied slot, in slot order, each owned by that slot's client.
    /// Non-hosts get an empty list.
    /// </summary>
    public List<GameObject> ServerSpawnForAllPlayers(GameObject prefab)
    {
        List<GameObject> instantiatedList = new List<GameObject>();
        if (!isHost)
            return instantiatedList;
        foreach (MilkNetworkPlayerBehaviour player in slots)
        {
            if (player == null)
                continue;
            GameObject go = Instantiate(prefab);
            MilkNetworkBehaviour mnb = go.GetComponent<MilkNetworkBehaviour>();
            if (mnb != null)
            {
                mnb.OnSetOwner(player.slot);
            }
            NetworkServer.SpawnWithClientAuthority(go, player.connectionToClient);
            instantiatedList.Add(go);
        }
        return instantiatedList;
    }

    public void DestroySpawned(GameObject instance)
    {
        if (!isHost)
            return;
        NetworkServer.Destroy(instance);
    }

    //only called on client
    void OnClientReadyToBegin(NetworkMessage netMsg)
    {
        netMsg.ReadMessage(s_LobbyReadyToBeginMessage);
        Debug.Log("Player " + s_LobbyReadyToBeginMessage.slotId + " ready to begin: " + s_LobbyReadyToBeginMessage.readyState);
        if (s_LobbyReadyToBeginMessage.slotId >= slots.Count())
        {
            if (LogFilter.logError) { Debug.LogError("MilkNetworkManager OnClientReadyToBegin invalid lobby slot " + s_LobbyReadyToBeginMessage.slotId); }
            return;
        }

        MilkNetworkPlayerBehaviour player = slots[s_LobbyReadyToBeginMessage.slotId];
        if (player == null || player.gameObject == null)
        {
            if (LogFilter.logError) { Debug.LogError("NetworkLobbyManager OnClientReadyToBegin no player at lobby slot " + s_LobbyReadyToBeginMessage.slotId); }
            return;
        }

        player.readyToBegin = s_LobbyReadyToBeginMessage.readyState;
        UpdateReadyToBegin();
    }

    /// <summary>
    /// Shared message instances reused across calls: each ReadMessage overwrites their fields, and
    /// being static they are shared by all manager instances.
    /// </summary>
    private static LobbyReadyToBeginMessage s_ReadyToBeginMessage = new LobbyReadyToBeginMessage();
    private static LobbyReadyToBeginMessage s_LobbyReadyToBeginMessage = new LobbyReadyToBeginMessage();
    private static EmptyMessage s_emptyMessage = new EmptyMessage();

    //only called on server
    void OnServerReadyToBeginMessage(NetworkMessage netMsg)
    {
        netMsg.ReadMessage(s_ReadyToBeginMessage);
        Debug.Log("Player " + s_ReadyToBeginMessage.slotId + " ready to begin: " + s_ReadyToBeginMessage.readyState);
        MilkNetworkPlayerBehaviour player = GetPlayerFromSlot(s_ReadyToBeginMessage.slotId);
        if (player == null)
        {
            if (LogFilter.logError) { Debug.LogError("NetworkLobbyManager OnServerReadyToBeginMessage invalid slotId " + s_ReadyToBeginMessage.slotId); }
            return;
        }

        player.readyToBegin = s_ReadyToBeginMessage.readyState;

        LobbyReadyToBeginMessage message = new LobbyReadyToBeginMessage();
        message.slotId = player.slot;
        message.readyState = s_ReadyToBeginMessage.readyState;
        NetworkServer.SendToReady(null, MsgLobbyReadyToBegin, message);

        UpdateReadyToBegin();
    }

    void UpdateReadyToBegin()
    {
        readyToBegin = CheckReadyToBegin();
    }

    /// <summary>
    /// Returns true when every occupied slot is ready and at least minPlayers slots are occupied.
    /// While the server is active, the occupied count must also equal the number of non-null
    /// connections. Example: 3 connections but only 2 ready players gives 2 != 3, so false. With no
    /// players and minPlayers 0, the result is true.
    /// </summary>
    public bool CheckReadyToBegin()
    {
        bool allReady = true;
        int num = 0;

        foreach (MilkNetworkPlayerBehaviour slot in slots)
        {
            if (slot == null)
                continue;

            if (!slot.readyToBegin)
                allReady = false;

            num++;
        }

        int conn = 0;
        foreach (NetworkConnection c in NetworkServer.connections)
        {
            if (c != null)
                conn++;
        }

        if (!allReady)
            return false;
        if (NetworkServer.active && num != conn)
        {
            return false;
        }
        if (minPlayers > 0 && num < minPlayers)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Counts ready players among the valid player controllers of one connection. Each valid
    /// controller's object must carry MilkNetworkPlayerBehaviour.
    /// </summary>
    static int CheckConnectionIsReadyToBegin(NetworkConnection conn)
    {
        int numberOfReadyThingsInThisConnection = 0;

        foreach (PlayerController p in conn.playerControllers)
        {
            if (p.IsValid)
            {
                MilkNetworkPlayerBehaviour player = p.gameObject.GetComponent<MilkNetworkPlayerBehaviour>();
                if (player.readyToBegin)
                    numberOfReadyThingsInThisConnection += 1; ;
            }
        }

        return numberOfReadyThingsInThisConnection;
    }


    /// <summary>
    /// Clears the ready flag of every valid player controller on one connection.
    /// </summary>
    static void ClearReadyToBegin(NetworkConnection conn)
    {
        foreach (PlayerController p in conn.playerControllers)
        {
            if (p.IsValid)
            {
                MilkNetworkPlayerBehaviour player = p.gameObject.GetComponent<MilkNetworkPlayerBehaviour>();
                player.readyToBegin = false;
            }
        }
    }

    /// <summary>
    /// Unless forceStart is set, this requires ReadyToBegin, and it works only on an active server.
    /// Clients switch state when the start message reaches OnClientStartGame.
    /// </summary>
    public void StartGame(MessageBase messageToSend, bool forceStart = false)
    {
        if (!forceStart && !ReadyToBegin)
            return;

        if (!NetworkServer.active)
            return;

        sessionState = Lorrevia.Game.Network.SessionState.Gameplay;
        sessionStateTime = Time.realtimeSinceStartup;

        NetworkServer.SendToReady(null, MsgStartGame, messageToSend);
        if (session != null)
            session.StartGame();

        // Stops listening for new connections while in Gameplay. EndGame turns listening back on.
        if (!AllowJoinInProgress)
            NetworkServer.dontListen = true;

        if (isDedicated && OnServerStartGame != null)
            OnServerStartGame(messageToSend);
    }
    /// <summary>
    /// Clears every ready flag before switching back to Lobby, so players must ready up again for
    /// the next game.
    /// </summary>
    public void EndGame(MessageBase messageToSend)
    {
        if (!NetworkServer.active)
            return;
        readyToBegin = false;
        foreach (MilkNetworkPlayerBehaviour slot in slots)
        {
            if (slot == null)
                continue;
            slot.readyToBegin = false;
        }

        sessionState = Lorrevia.Game.Network.SessionState.Lobby;
        sessionStateTime = Time.realtimeSinceStartup;

        NetworkServer.SendToReady(null, MsgEndGame, messageToSend);
        if (session != null)
            session.EndGame();

        if (isDedicated && OnServerEndGame != null)
            OnServerEndGame(messageToSend);
        NetworkServer.dontListen = false;
    }

    public override void OnStopHost()
    {
        Debug.Log(DateTime.Now.ToString() + " MilkNetworkManager::OnStopHost");
        base.OnStopHost();
    }

    public override void OnStopServer()
    {
        Debug.Log(DateTime.Now.ToString() + " MilkNetworkManager::OnStopServer");
        base.OnStopServer();
    }

    /// <summary>
    /// Runs its body once per start, because isStarted is cleared first. It raises OnShutdown and
    /// detaches the session voice handler.
    /// </summary>
    void _Shutdown()
    {
        if (isStarted)
        {
            isStarted = false;
            if (OnShutdown != null)
                OnShutdown(this);

            if (session != null)
                session.OnVoiceAvailable -= OnVoiceAvailable;
        }
    }


    /// <summary>
    /// For a connected non-host with a local player, it first sends the leave command and flushes,
    /// then waits a frame before stopping. With a custom transport the connection is detached
    /// before StopClient.
    /// </summary>
    public System.Collections.IEnumerator DoStopClient()
    {
        if (localPlayer != null && !IsHost && IsClientConnected())
        {
            localPlayer.CallCmdLeave();
            client.connection.SetMaxDelay(-1);
            client.connection.FlushChannels();
            yield return new WaitForEndOfFrame();
        }
        if (session != null && session.HasCustomTransport)
        {
            client.connection.hostId = -1;
        }
        StopClient();
    }

    /// <summary>
    /// Stopping the client always runs _Shutdown, which is how isStarted returns to false.
    /// </summary>
    public override void OnStopClient()
    {
        Debug.Log("OnStopClient");
        base.OnStopClient();
        _Shutdown();
    }

    /// <summary>
    /// Client mirror of StartGame: switches to Gameplay and forwards the message to OnStartGame.
    /// </summary>
    void OnClientStartGame(NetworkMessage netMsg)
    {
        Debug.Log("OnClientStartGame");

        sessionState = Lorrevia.Game.Network.SessionState.Gameplay;
        sessionStateTime = Time.realtimeSinceStartup;
        if (OnStartGame != null)
            OnStartGame(netMsg);
    }

    /// <summary>
    /// Client mirror of EndGame: switches to Lobby, clears every ready flag, then raises OnEndGame.
    /// </summary>
    void OnClientEndGame(NetworkMessage netMsg)
    {
        Debug.Log("OnClientEndGame");

        sessionState = Lorrevia.Game.Network.SessionState.Lobby;
        sessionStateTime = Time.realtimeSinceStartup;

        readyToBegin = false;
        foreach (MilkNetworkPlayerBehaviour slot in slots)
        {
            if (slot == null)
                continue;
            slot.readyToBegin = false;
        }
        if (OnEndGame != null)
            OnEndGame(netMsg);
    }

    /// <summary>
    /// slot is a byte, so only the upper bound matters. Example: 255 returns null.
    /// </summary>
    public MilkNetworkPlayerBehaviour GetPlayerFromSlot(byte slot)
    {
        if (slot >= 0 && slot < slots.Length)
            return slots[slot];
        return null;
    }
    /// <summary>
    /// The index is checked with GameMath.Between against 0 and Count - 1 before indexing.
    /// </summary>
    public MilkNetworkPlayerBehaviour GetPlayerFromIndex(int index)
    {
        if (!Lorrevia.Utils.GameMath.Between(0, playerList.Count - 1, index))
            return null;
        return playerList[index];
    }

    /// <summary>
    /// Each lookup scans slots linearly and returns the first match, or null.
    /// </summary>
    public MilkNetworkPlayerBehaviour GetPlayerFromControllerId(short playerControllerId)
    {
        foreach (MilkNetworkPlayerBehaviour player in slots)
        {
            if (player == null)
                continue;
            if (player.playerControllerId == playerControllerId)
                return player;
        }
        return null;
    }

    public MilkNetworkPlayerBehaviour GetPlayerFromConnection(NetworkConnection connection)
    {
        foreach (MilkNetworkPlayerBehaviour player in slots)
        {
            if (player == null)
                continue;
            if (player.connectionToClient == connection)
                return player;
        }
        return null;
    }

    public MilkNetworkPlayerBehaviour GetPlayerFromNetworkId(NetworkInstanceId id)
    {
        foreach (MilkNetworkPlayerBehaviour player in slots)
        {
            if (player == null)
                continue;
            if (player.netId == id)
                return player;
        }
        return null;
    }

    /// <summary>
    /// Overwrites sessionState only; sessionStateTime keeps its previous value.
    /// </summary>
    void OnSessionInfoReceived(NetworkMessage msg)
    {
        Debug.Log(DateTime.Now.ToString() + "MilkNetworkManager::OnSessionInfoReceived");
        SessionInfoMessage sessionInfo = msg.ReadMessage<SessionInfoMessage>();
        sessionState = sessionInfo.sessionState;
    }

    void OnDestroy()
    {
        Debug.Log(DateTime.Now.ToString() + "MilkNetworkManager::OnDestroy");

        RemoveVoiceInput();
    }

    /// <summary>
    /// Drops packets whose claimed slot does not belong to the sending connection. The rest are
    /// relayed on the voice channel to every connection, including the sender.
    /// </summary>
    void OnServerVoiceReceived(NetworkMessage msg)
    {
        msg.ReadMessage(s_receiveVoiceMessage);
        MilkNetworkPlayerBehaviour sender = GetPlayerFromSlot(s_receiveVoiceMessage.Slot);
        if (sender == null || sender.connectionToClient != msg.conn)
            return;
        NetworkServer.SendByChannelToAll(MsgVoice, s_receiveVoiceMessage, VoiceChannel);
    }

    /// <summary>
    /// Keepalive messages carry no data, and the handler does nothing with them.
    /// </summary>
    void OnKeepAliveReceived(NetworkMessage msg)
    {

    }

    /// <summary>
    /// Skips the local player's own voice, which the host's relay echoes back to everyone.
    /// </summary>
    void OnClientVoiceReceived(NetworkMessage msg)
    {
        msg.ReadMessage(s_receiveVoiceMessage);
        MilkNetworkPlayerBehaviour player = GetPlayerFromSlot(s_receiveVoiceMessage.Slot);
        if (player == null)
        {
            return;
        }
        if (player.isLocalPlayer)
            return;
        player.PlayVoice(s_receiveVoiceMessage.VoiceData, s_receiveVoiceMessage.Length);
    }

    /// <summary>
    /// Stays Disabled until OnSettingsChanged reads the configuration.
    /// </summary>
    Config.GameConfigSection.VoiceChatSettingsValues voiceSettings = Config.GameConfigSection.VoiceChatSettingsValues.Disabled;

    public Config.GameConfigSection.VoiceChatSettingsValues VoiceSettings { get => voiceSettings; }

    /// <summary>
    /// Drops any previous group, then builds one only for PushToTalk: a single boolean list at
    /// index 0 holding each input bound to VoiceInput on the main player's controller.
    /// </summary>
    void CreateVoiceInputGroup()
    {
        if (Lorrevia.Input.InputManager.Instance != null)
        {
            if (voiceInput != null)
                Lorrevia.Input.InputManager.Instance.RemoveGroup(voiceInput);
            voiceInput = null;

            if (voiceSettings != Config.GameConfigSection.VoiceChatSettingsValues.PushToTalk)
                return;
            voiceInput = Lorrevia.Input.InputManager.Instance.CreateInputGroup();
            voiceInput.CreateInputList(0, Lorrevia.Input.InputType.Boolean);
            Lorrevia.Input.Controller.GameController controller = Lorrevia.Input.Controller.GameControllerManager.Instance.GetPlayerController(Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex.Value);
            Lorrevia.Input.Controller.GameControllerBinds binds = controller.GetBinds(VoiceInput);
            List<Lorrevia.Input.IInput> inputs = binds.GetInputs();
            foreach (Lorrevia.Input.IInput input in inputs)
                voiceInput.AddInput(0, input);

            Lorrevia.Input.InputManager.Instance.AddInputGroup(voiceInput);
        }
    }

    public void RemoveVoiceInput()
    {
        if (Lorrevia.Input.InputManager.Instance != null && voiceInput != null)
            Lorrevia.Input.InputManager.Instance.RemoveGroup(voiceInput);
    }

    /// <summary>
    /// Call this after the voice configuration changes, so the push-to-talk group matches the new
    /// mode.
    /// </summary>
    public void OnSettingsChanged()
    {
        voiceSettings = Config.GameConfig.GameConfigSection.VoiceChatSettings;

        CreateVoiceInputGroup();
    }

    /// <summary>
    /// Lets callers mute push-to-talk without changing the configured voice mode.
    /// </summary>
    public bool EnablePushToTalkVoiceInput { get => enablePushToTalkVoiceInput; set => enablePushToTalkVoiceInput = value; }

    private bool enablePushToTalkVoiceInput = true;

    /// <summary>
    /// -1 keeps SendVoice false until the first press.
    /// </summary>
    private float lastVoiceInput = -1;

    /// <summary>
    /// OpenMic always sends. PushToTalk sends only while the button is held and push-to-talk is
    /// enabled. Any other mode sends nothing.
    /// </summary>
    void OnVoiceAvailable(byte[] data, uint length)
    {
        bool send = false;
        switch (voiceSettings)
        {
            case Config.GameConfigSection.VoiceChatSettingsValues.OpenMic:
                {
                    send = true;

                    break;
                }
            case Config.GameConfigSection.VoiceChatSettingsValues.PushToTalk:
                {
                    if (enablePushToTalkVoiceInput && voiceInput != null && voiceInput.GetButtonValue(0))
                        send = true;

                    break;
                }
        }
        if (!send)
            return;

        if (localPlayer != null)
            localPlayer.SetTalking();

        s_sendVoiceMessage.Slot = LocalSlot;
        s_sendVoiceMessage.VoiceData = data;
        s_sendVoiceMessage.Length = (int)length;
        // The host sends straight to ready connections. A client sends to the server, which checks
        // the slot and relays it in OnServerVoiceReceived.
        if (IsHost)
        {
            NetworkServer.SendByChannelToReady(null, MsgVoice, s_sendVoiceMessage, VoiceChannel);
        }
        else if (client != null && client.isConnected)
        {
            client.SendByChannel(MsgVoice, s_sendVoiceMessage, VoiceChannel);
        }
    }

    private static VoiceMessage s_sendVoiceMessage = new VoiceMessage();
    private static VoiceMessage s_receiveVoiceMessage = new VoiceMessage();

    /// <summary>
    /// Copies the peer list for OnServerConnect, restarts the server side through OnStartServer,
    /// and raises the ready and connected events with null. It then records the local slot as host
    /// and re-binds the local player to the local connection. serverBehaviour and localPlayer must
    /// be set. EndHostMigration is scheduled after a timeout.
    /// </summary>
    public void BecameHost(int oldConnectionId, PeerInfoMessage[] peers)
    {
        // this was an active client, and is becoming a server

        migrationPeers = new List<PeerInfoMessage>(peers);

        migratingHosts = true;

        OnStartServer();
        if (Server_OnServerReady != null)
            Server_OnServerReady(null);

        if (Client_OnConnected != null)
            Client_OnConnected(null);


        isHost = true;

        MilkNetworkPlayerBehaviour host = GetPlayerFromSlot(serverBehaviour.HostSlot);

        serverBehaviour.SetHostSlot(LocalSlot);

        MilkNetworkPlayerBehaviour p = localPlayer;
        NetworkServer.ReplacePlayerForConnection(NetworkServer.localConnections[0], p.gameObject, p.playerControllerId);

        // ConnectTimeout is in milliseconds. Example: 2000 ms gives 2 + 5 = 7 seconds.
        float timeout = connectionConfig.ConnectTimeout * 0.001f + 5;

        StartCoroutine(Lorrevia.Utils.Coroutines.DelayTask(timeout, EndHostMigration, true));

        Debug.Log("Host Migrated (We're the new host)");
        if (OnHostMigration != null)
            OnHostMigration(true);
    }

    /// <summary>
    /// After the timeout, every non-local slot whose player still has no connection (a peer that
    /// never reconnected) has its observers rebuilt and is destroyed. It returns early when there
    /// is no session.
    /// </summary>
    private void EndHostMigration()
    {
        if (session == null)
            return;

        for (int i = 0; i < slots.Length; i++)
        {
            if (i == LocalSlot)
                continue;
            if (slots[i] == null)
                continue;
            if (slots[i].connectionToClient == null)
            {
                slots[i].GetComponent<NetworkIdentity>().RebuildObservers(true);

                NetworkServer.Destroy(slots[i].gameObject);
            }
        }

        migratingHosts = false;
    }

    /// <summary>
    /// Non-host side: marks migration as started until MigratedHost clears it.
    /// </summary>
    public void BeginMigratingToNewHost()
    {
        migratingHosts = true;
    }

    public void MigratedHost()
    {
        migratingHosts = false;

        Debug.Log("Host Migrated (We're not the new host)");
        if (OnHostMigration != null)
            OnHostMigration(false);
    }

    bool isOnGameplay;
    public bool IsOnGameplay { get => isOnGameplay; set => isOnGameplay = value; }

    /// <summary>
    /// Pumps the session each frame. In PushToTalk mode with voice support, SendVoice stays true
    /// for VoiceInputTime after the last press. Example: released at 10.0 s, it stays true until
    /// 11.0 s.
    /// </summary>
    public void Update()
    {
        if (session != null)
            session.Update();
        if (voiceSettings == Config.GameConfigSection.VoiceChatSettingsValues.PushToTalk)
        {
            if (NetworkInterface.Instance.VoiceSupport == VoiceSupportMode.Supported)
            {
                if (voiceInput != null && enablePushToTalkVoiceInput && voiceInput.GetButtonValue(0))
                    lastVoiceInput = Time.realtimeSinceStartup;

                NetworkInterface.Instance.SendVoice = Time.realtimeSinceStartup - lastVoiceInput < VoiceInputTime;
            }
        }

        // The host sends the keepalive to all connections and a client sends it to the server,
        // both on the unreliable channel.
        if (Time.realtimeSinceStartup - lastKeepAlive > KEEPALIVE_INTERVAL)
        {
            if (IsHost)
            {
                NetworkServer.SendByChannelToAll(MsgKeepAlive, s_emptyMessage, UnreliableChannel);
            }
            else if (client != null && client.isConnected)
            {
                client.SendByChannel(MsgKeepAlive, s_emptyMessage, UnreliableChannel);
            }
            lastKeepAlive = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// Returns the connection's own id, or 0 for null.
    /// </summary>
    public int GetTransportConnectionId(NetworkConnection nc)
    {
        if (nc == null)
            return 0;
        int connId = nc.connectionId;
        return connId;
    }

    /// <summary>
    /// Returns the lowest free index below maxPlayers, or 255 when all are taken.
    /// </summary>
    private byte FindSlot()
    {
        for (byte i = 0; i < maxPlayers; i++)
        {
            if (slots[i] == null)
            {
                return i;
            }
        }
        return 255;
    }

    /// <summary>
    /// Custom transport connections report their own Ping as is. hostId below zero gives 0.
    /// Otherwise NetworkTransport's RTT in milliseconds is scaled to seconds. Example: 120 ms gives
    /// 0.12.
    /// </summary>
    public float GetRTT(NetworkConnection nc)
    {
        if (nc is Lorrevia.Game.Network.Transport.ICustomTransportConnection)
        {
            return ((Lorrevia.Game.Network.Transport.ICustomTransportConnection)nc).Ping;
        }
        if (nc.hostId < 0)
            return 0;
        byte err;
        var rtt = NetworkTransport.GetCurrentRTT(nc.hostId, singleton.GetTransportConnectionId(nc), out err);
        return rtt * 0.001f;
    }

    /// <summary>
    /// The host, with a custom transport, broadcasts disconnect and pumps the session once so it
    /// goes out. It then detaches custom connections before StopHost, and any exception is logged
    /// and swallowed. Clients leave through the DoStopClient coroutine instead.
    /// </summary>
    public void Stop()
    {
        if (IsHost)
        {
            try
            {
                if (session != null && session.HasCustomTransport)
                {
                    NetworkServer.SendToAll(MsgDisconnect, s_emptyMessage);
                    session.Update();
                }
                for (int i = 0; i < NetworkServer.connections.Count; i++)
                {
                    NetworkConnection c = NetworkServer.connections[i];

                    if (c is Lorrevia.Game.Network.Transport.ICustomTransportConnection)
                    {
                        c.hostId = -1;
                    }
                }
                StopHost();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return;
        }
        StartCoroutine(DoStopClient());
    }
}
