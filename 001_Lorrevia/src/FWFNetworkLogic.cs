/*
 * Connects a multiplayer network manager to the farm game: it handles chat with rate limiting,
 * sends the host's farm to joining clients, and spawns and announces new players. The constructor
 * subscribes to the manager's events and registers the spawnable prefabs. Server message handlers
 * are registered on server-ready and client handlers on client start. When a gamer's info arrives,
 * the host sends that client the farm bytes in chunks, then player data. The client rebuilds both
 * into remoteFarmHeader, and once that reports success it sends NewPlayerDataMsg back. The server
 * checks the slot, spawns the player and relays the message to the other clients, which add the
 * player or queue the call until GameLoaded.
 */
using Lorrevia.Core.Languages;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using Logic;
using Logic.Mode;
using Logic.Network;
using Logic.Character;
using Logic.Farm;

public class FWFNetworkLogic
{
    /// <summary>
    /// Source of connection events and spawn or destroy calls; several methods also go through
    /// MilkNetworkManager.singleton directly.
    /// </summary>
    private MilkNetworkManager networkManager;
    /// <summary>
    /// These resource paths are used both to register prefabs in the constructor and to load them
    /// when spawning, so the two uses must agree.
    /// </summary>
    public readonly static string NETWORK_PLAYER_TRANSFORM_PREFAB = "Network/NetworkPlayerTransform";
    public readonly static string NETWORK_PET_TRANSFORM_PREFAB = "Network/NetworkPetTransform";
    public readonly static string NETWORK_FARM_TRANSFORM_PREFAB = "Network/FarmNetworkTransform";
    public readonly static string NETWORK_FARMHAND_TRANSFORM_PREFAB = "Network/NetworkFarmhandTransform";
    /// <summary>
    /// Upper bound on chatEntries; older entries are dropped from the front.
    /// </summary>
    public const int ChatEntryCount = 10;
    /// <summary>
    /// Rate limit: at most ChatLimitCount local sends within any ChatLimitPeriodLength-second
    /// window.
    /// </summary>
    private const int ChatLimitCount = 4;
    private const float ChatLimitPeriodLength = 8;

    private List<ChatEntry> chatEntries = new List<ChatEntry>(ChatEntryCount);
    /// <summary>
    /// realtimeSinceStartup timestamps of local sends still inside the rate-limit window.
    /// </summary>
    private List<float> recentChats = new List<float>();

    /// <summary>
    /// Handlers hook up here, but the message handlers are only registered later from the
    /// server-ready and client-start callbacks. Registering the prefabs with ClientScene lets
    /// clients instantiate objects the server spawns from them.
    /// </summary>
    public FWFNetworkLogic(MilkNetworkManager manager)
    {
        networkManager = manager;
        networkManager.OnPlayerConnected += OnPlayerConnected;
        networkManager.OnPlayerDisconnected += OnPlayerDisconnected;
        networkManager.OnPlayerGamerInfoReceived += OnPlayerGamerInfoReceived;

        networkManager.Client_OnStartClient += Client_OnStartClient;
        networkManager.Server_OnServerReady += Server_OnServerReady;
        networkManager.OnEndGame += networkManager_OnEndGame;

        ClientScene.RegisterPrefab(Resources.Load<GameObject>(NETWORK_PLAYER_TRANSFORM_PREFAB));
        ClientScene.RegisterPrefab(Resources.Load<GameObject>(NETWORK_FARM_TRANSFORM_PREFAB));
        ClientScene.RegisterPrefab(Resources.Load<GameObject>(NETWORK_PET_TRANSFORM_PREFAB));
        ClientScene.RegisterPrefab(Resources.Load<GameObject>(NETWORK_FARMHAND_TRANSFORM_PREFAB));
    }

    public bool IsHost => networkManager.IsHost;

    /// <summary>
    /// Every player gets a Connected chat line. Only the host sends farm data, and only to remote
    /// players, because the host's own player already has the farm.
    /// </summary>
    private void OnPlayerGamerInfoReceived(MilkNetworkPlayerBehaviour player, IGamer arg2)
    {
        AddChatEntry(ChatMsgTypes.Connected, player);

        if (MilkNetworkManager.singleton.IsHost && !player.isLocalPlayer)
        {
            SendFarmData(player);
        }
    }

    private void Server_OnServerReady(NetworkConnection obj)
    {
        NetworkServer.RegisterHandler(ChatNetworkMsg.MessageID, ServerChatReceived);
        NetworkServer.RegisterHandler(QuickChatNetworkMessage.MessageID, ServerQuickChatReceived);
        NetworkServer.RegisterHandler(NewPlayerDataMsg.MessageID, ServerNewPlayerDataReceived);
    }

    /// <summary>
    /// On a host this client runs alongside the server, so handlers such as
    /// ClientNewPlayerDataReceived must tolerate running on the host.
    /// </summary>
    private void Client_OnStartClient(NetworkClient client)
    {
        client.RegisterHandler(ChatNetworkMsg.MessageID, ClientChatReceived);
        client.RegisterHandler(QuickChatNetworkMessage.MessageID, ClientQuickChatReceived);
        client.RegisterHandler(FarmDataMsg.MessageID, FarmDataReceived);
        client.RegisterHandler(FarmPlayerDataMsg.MessageID, FarmPlayerDataReceived);
        client.RegisterHandler(NewPlayerDataMsg.MessageID, ClientNewPlayerDataReceived);
    }

    public List<ChatEntry> ChatEntries => chatEntries;
    public event Action<ChatEntry> OnChatEntryAdded;

    /// <summary>
    /// Appends, then trims from index 0 so the list keeps the newest ChatEntryCount entries. With
    /// 11 entries, RemoveRange(0, 1) drops the oldest. The event is raised with the new entry after
    /// trimming.
    /// </summary>
    public void AddChatEntry(ChatMsgTypes msgType, string gamertag, bool isLocalPlayer, string text = "")
    {
        var entry = new ChatEntry(msgType, gamertag, isLocalPlayer, text);
        chatEntries.Add(entry);
        if (chatEntries.Count > ChatEntryCount)
        {
            chatEntries.RemoveRange(0, chatEntries.Count - ChatEntryCount);
        }
        OnChatEntryAdded?.Invoke(entry);
    }

    /// <summary>
    /// Silently ignores a null player or a player without a Gamer. Mute levels are compared by enum
    /// order: QuickText is hidden at MuteEverything or above, Text at MuteTextAndVoice or above,
    /// and other message types are never muted.
    /// </summary>
    public void AddChatEntry(ChatMsgTypes msgType, MilkNetworkPlayerBehaviour player, string text = "")
    {
        if (player != null && player.Gamer != null)
        {
            if (msgType == ChatMsgTypes.QuickText && player.Muted >= MilkNetworkPlayerBehaviour.MuteLevels.MuteEverything)
                return;
            if (msgType == ChatMsgTypes.Text && player.Muted >= MilkNetworkPlayerBehaviour.MuteLevels.MuteTextAndVoice)
                return;
            AddChatEntry(msgType, player.Gamer.Gamertag, player.isLocalPlayer, text);
        }
    }

    /// <summary>
    /// Sliding window: expired stamps are removed and the oldest remaining one is tracked. Example:
    /// stamps 0, 2, 3, 5 and now = 6 expire nothing, so the count is 4 and the send is rejected
    /// with secondsLeft = ceil(8 - (6 - 0)) = 2. On success, now is recorded.
    /// </summary>
    private bool UpdateRecentChats(out int secondsLeft)
    {
        float now = Time.realtimeSinceStartup;
        // Sentinel value; whenever the reject branch runs there are ChatLimitCount kept stamps, so
        // this has been replaced by a real time.
        float oldest = 1e05f;
        for (int i = 0; i < recentChats.Count; i++)
        {
            if (now - recentChats[i] > ChatLimitPeriodLength)
            {
                // Decrementing i after RemoveAt makes the loop revisit the element that shifted
                // into this index.
                recentChats.RemoveAt(i--);
            }
            else
            {
                oldest = Math.Min(oldest, recentChats[i]);
            }
        }
        if (recentChats.Count < ChatLimitCount)
        {
            recentChats.Add(now);
            secondsLeft = 0;
            return true;
        }
        secondsLeft = Mathf.CeilToInt(ChatLimitPeriodLength - (now - oldest));
        return false;
    }

    /// <summary>
    /// The message goes only to the server. The local player sees their own quick chat once the
    /// server broadcasts it back. If the send is refused, a local warning entry is added instead.
    /// </summary>
    public void SendQuickChat(int category, int index)
    {
        if (UpdateRecentChats(out int secondsLeft))
        {
            MilkNetworkManager.singleton.client.Send(QuickChatNetworkMessage.MessageID, new QuickChatNetworkMessage(category, index));
        }
        else
        {
            // For ChatLimitWarning the gamertag argument carries the seconds remaining as text.
            AddChatEntry(ChatMsgTypes.ChatLimitWarning, GameMath.IntToString(secondsLeft), true);
        }
    }
    public void SendChat(string message)
    {
        if (UpdateRecentChats(out int secondsLeft))
        {
            MilkNetworkManager.singleton.client.Send(ChatNetworkMsg.MessageID, new ChatNetworkMsg(message));
        }
        else
        {
            AddChatEntry(ChatMsgTypes.ChatLimitWarning, GameMath.IntToString(secondsLeft), true);
        }
    }

    /// <summary>
    /// The slot index is bounds-checked before indexing Slots. A null player in that slot is then
    /// dropped by AddChatEntry.
    /// </summary>
    private void ClientChatReceived(NetworkMessage msg)
    {
        var chatMsg = msg.ReadMessage<ChatNetworkMsg>();
        if (GameMath.Between(0, networkManager.Slots.Length - 1, chatMsg.slot))
        {
            AddChatEntry(ChatMsgTypes.Text, networkManager.Slots[chatMsg.slot], chatMsg.text);
        }
    }

    private void ClientQuickChatReceived(NetworkMessage msg)
    {
        var chatMsg = msg.ReadMessage<QuickChatNetworkMessage>();
        if (networkManager != null && GameMath.Between(0, networkManager.Slots.Length - 1, chatMsg.slot))
        {
            AddChatEntry(ChatMsgTypes.QuickText, networkManager.Slots[chatMsg.slot], GetQuickChatText(chatMsg.category, chatMsg.chat));
        }
        // The stage is notified whether or not the slot passed the range check above.
        if (BaseStageScript.HasInstance)
        {
            StageScript.Instance.QuickChatReceived(chatMsg.slot, chatMsg.category, chatMsg.chat);
        }
    }

    /// <summary>
    /// Builds the localization key from both numbers; for example, category 2 and index 5 give
    /// "Emote_2_5".
    /// </summary>
    public static string GetQuickChatText(int category, int index)
    {
        return Localization.Get($"Emote_{category}_{index}", true);
    }

    /// <summary>
    /// The server relays a message only when the slot it claims matches the sender's own slot.
    /// SendToAll includes the sender, which is how the sender's own chat reaches their log.
    /// </summary>
    private void ServerChatReceived(NetworkMessage msg)
    {
        ChatNetworkMsg chatMsg = msg.ReadMessage<ChatNetworkMsg>();
        var sender = GetPlayerFromConnection(msg.conn);
        if (sender == null || sender.slot != chatMsg.slot)
            return;
        NetworkServer.SendToAll(ChatNetworkMsg.MessageID, chatMsg);
    }
    private void ServerQuickChatReceived(NetworkMessage msg)
    {
        QuickChatNetworkMessage chatMsg = msg.ReadMessage<QuickChatNetworkMessage>();
        var sender = GetPlayerFromConnection(msg.conn);
        if (sender == null || sender.slot != chatMsg.slot)
            return;
        NetworkServer.SendToAll(QuickChatNetworkMessage.MessageID, chatMsg);
    }

    /// <summary>
    /// Linear search of the player list by connection; returns null when no player owns the
    /// connection.
    /// </summary>
    private MilkNetworkPlayerBehaviour GetPlayerFromConnection(NetworkConnection conn)
    {
        foreach (var p in MilkNetworkManager.singleton.PlayerList)
        {
            if (p != null && p.connectionToClient == conn)
                return p;
        }
        return null;
    }

    /// <summary>
    /// Actions deferred until the stage exists; they run in insertion order in GameLoaded and are
    /// then cleared.
    /// </summary>
    List<Action> pendingRpcCalls = new List<Action>();
    public void AddPendingRPCCall(Action a)
    {
        pendingRpcCalls.Add(a);
    }
    void PerformPendingRpcCalls()
    {
        if (pendingRpcCalls.Count > 0)
            Debug.Log("Performing " + pendingRpcCalls.Count + " pending RPC calls");

        foreach (var call in pendingRpcCalls)
            call.Invoke();
        
        pendingRpcCalls.Clear();
    }

    public FWFNetworkLogicBehaviour ServerNetworkLogicBehaviour { get; private set; }


    /// <summary>
    /// Must run once StageScript.Instance is available, because the host reads its local player's
    /// pet selection. A non-dedicated host spawns its own player transform, plus a pet transform
    /// when it has a pet. Queued calls run last.
    /// </summary>
    public void GameLoaded()
    {
        if(IsHost && !GameInit.Instance.DedicatedServer)
        { 
            networkManager.ServerSpawnWithClientAuthority(Resources.Load<GameObject>(NETWORK_PLAYER_TRANSFORM_PREFAB), MilkNetworkManager.singleton.LocalSlot, true);
            if (StageScript.Instance.LocalPlayer.Avatar.PetSelection.IsValid)
            {
                networkManager.ServerSpawnWithClientAuthority(Resources.Load<GameObject>(NETWORK_PET_TRANSFORM_PREFAB), MilkNetworkManager.singleton.LocalSlot, true);
            }
        }

        PerformPendingRpcCalls();
    }

    /// <summary>
    /// Server side of a join. The slot claimed in the message must match the sending connection.
    /// Permissions always come from the host's FarmData, replacing whatever the client sent. The
    /// server then spawns the player and optional pet transforms under that slot's authority, adds
    /// the player to the stage, and relays the message to every other client.
    /// </summary>
    private void ServerNewPlayerDataReceived(NetworkMessage msg)
    {
        var newPlayerData = msg.ReadMessage<NewPlayerDataMsg>();
        var sender = GetPlayerFromConnection(msg.conn);
        if (sender == null || sender.slot != newPlayerData.SpawnData.Slot)
        {
            Debug.LogError("Player data slot does not match the sending connection!");
            return;
        }
        var player = MilkNetworkManager.singleton.GetPlayerFromSlot(newPlayerData.SpawnData.Slot);
        if(player == null || player.Gamer == null)
        {
            Debug.LogError("Player is null!");
            return;
        }
        newPlayerData.SpawnData.Permissions = StageScript.Instance.FarmData.GetPermissionsForPlayer(player.Gamer);

        networkManager.ServerSpawnWithClientAuthority(Resources.Load<GameObject>(NETWORK_PLAYER_TRANSFORM_PREFAB), newPlayerData.SpawnData.Slot, true);
        if(newPlayerData.SpawnData.Avatar.PetSelection.IsValid)
        {
            networkManager.ServerSpawnWithClientAuthority(Resources.Load<GameObject>(NETWORK_PET_TRANSFORM_PREFAB), newPlayerData.SpawnData.Slot, true);
        }
        StageScript.Instance.AddPlayer(newPlayerData.SpawnData.CreateSelection());

        // Broadcast to all other clients
        foreach (var p in MilkNetworkManager.singleton.PlayerList)
        {
            if (p == null)
                continue;
            if (p.slot == newPlayerData.SpawnData.Slot)
                continue;
            NetworkServer.SendToClient(p.connectionToClient.connectionId, NewPlayerDataMsg.MessageID, newPlayerData);
        }
    }
    
    /// <summary>
    /// The host has already added the player in ServerNewPlayerDataReceived, so it returns before
    /// reading the message to avoid adding the player twice.
    /// </summary>
    private void ClientNewPlayerDataReceived(NetworkMessage msg)
    {
        if (IsHost)
        {
            return;
        }

        NewPlayerDataMsg playerData = msg.ReadMessage<NewPlayerDataMsg>();
        if (!BaseStageScript.HasInstance)
        {
            // If this arrives before the stage loads, the lambda captures playerData, and
            // AddPlayer runs when GameLoaded flushes the queue.
            AddPendingRPCCall(() => {
                StageScript.Instance.AddPlayer(playerData.SpawnData.CreateSelection());
            });
            Debug.Log("StageScript has no instance, ClientNewPlayerDataReceived enqueued!");
            return;
        }
        StageScript.Instance.AddPlayer(playerData.SpawnData.CreateSelection());
    }

    /// <summary>
    /// The serialized farm is split by ceiling division, so a partial last chunk still counts. For
    /// example, 2500 bytes with a 1000-byte chunk size give (2500 + 999) / 1000 = 3 messages.
    /// FarmPlayerDataMsg follows the chunks.
    /// </summary>
    public void SendFarmData(MilkNetworkPlayerBehaviour player)
    {

        byte[] data = StageScript.Instance.FarmData.ToBinary();

        ushort count = (ushort)((data.Length + FarmDataMsg.MaxDataBufferSize - 1) / FarmDataMsg.MaxDataBufferSize);
        for (ushort i = 0; i < count; i++)
        {
            NetworkServer.SendToClient(
                player.connectionToClient.connectionId,
                FarmDataMsg.MessageID,
                new FarmDataMsg(StageScript.Instance, data, i, count));
        }
        NetworkServer.SendToClient(
            player.connectionToClient.connectionId,
            FarmPlayerDataMsg.MessageID,
            new FarmPlayerDataMsg(StageScript.Instance, player));
    }

    /// <summary>
    /// Reassembly buffer, sized from the first chunk's FarmDataSize.
    /// </summary>
    private byte[] farmDataBuffer;
    private RemoteFarmHeader remoteFarmHeader = new RemoteFarmHeader();

    public RemoteFarmHeader RemoteFarmHeader => remoteFarmHeader;
    /// <summary>
    /// The buffer is created only on the first message, so later chunks depend on that one arriving
    /// first. Each chunk is copied to its own offset, and the last one triggers parsing. A null
    /// parse result marks the header as failed instead of setting the farm.
    /// </summary>
    private void FarmDataReceived(NetworkMessage msg)
    {
        var farmDataMsg = msg.ReadMessage<FarmDataMsg>();
        if(farmDataMsg.IsFirstMessage)
        {
            farmDataBuffer = new byte[farmDataMsg.FarmDataSize];
        }
        Debug.Log($"Farm Data received ({1 + farmDataMsg.MessageIndex}/{farmDataMsg.MessageCount} - {farmDataMsg.DataBufferOffset + farmDataMsg.DataRead}/{farmDataBuffer.Length})");

        Array.Copy(farmDataMsg.DataBuffer, 0, farmDataBuffer, farmDataMsg.DataBufferOffset, farmDataMsg.DataRead);

        if (farmDataMsg.IsLastMessage)
        {
            Debug.Log("Farm Data download complete");
            var data = FarmData.FromBinary(new System.IO.MemoryStream(farmDataBuffer));
            if (data != null)
            {
                remoteFarmHeader.SetFarm(data);
                CheckDataReceived();
            }
            else
            {
                Debug.LogError("Error processing remote farm data");
                remoteFarmHeader.SetError();
            }
        }
    }
    /// <summary>
    /// Player data can arrive independently of the farm chunks, so both handlers call
    /// CheckDataReceived.
    /// </summary>
    private void FarmPlayerDataReceived(NetworkMessage msg)
    {
        var playerDataMsg = msg.ReadMessage<FarmPlayerDataMsg>();

        Debug.Log("Farm Player Data received");

        remoteFarmHeader.SetPlayers(playerDataMsg.Permissions, playerDataMsg.SpawnData, playerDataMsg.FarmhandSelection);

        CheckDataReceived();
    }

    /// <summary>
    /// Does nothing until remoteFarmHeader reports Success. It then stores the remote farm in the
    /// game data with the local avatar and sends this client's avatar, slot, experience, effort and
    /// spawn info to the server, which starts ServerNewPlayerDataReceived.
    /// </summary>
    private void CheckDataReceived()
    {
        if (remoteFarmHeader.Success)
        {
            FarmWithFriendsGameData gameData = GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.SetFarm(remoteFarmHeader, FarmManager.Instance.Avatar);

            networkManager.client.Send(NewPlayerDataMsg.MessageID, new NewPlayerDataMsg(FarmManager.Instance.Avatar, MilkNetworkManager.singleton.LocalSlot, FarmManager.Instance.PlayerExperience, FarmManager.Instance.PlayerEffort, remoteFarmHeader.GetLocalPlayerSpawnInfo()));
        }
    }


    private void OnPlayerConnected(MilkNetworkPlayerBehaviour player)
    {

    }

    /// <summary>
    /// Adds the Disconnected chat line before the player is removed. If a stage exists, losing the
    /// local player exits the game, and any other player is removed by slot.
    /// </summary>
    private void OnPlayerDisconnected(MilkNetworkPlayerBehaviour player)
    {
        AddChatEntry(ChatMsgTypes.Disconnected, player);

        if(BaseStageScript.HasInstance)
        {
            if (player.isLocalPlayer)
            {
                StageScript.Instance.ExitGame(true);
            }
            else
            {
                StageScript.Instance.RemovePlayer(player.slot);
            }
        }
    }



    /// <summary>
    /// Host-only; clients get null. The building id is set on the instance before it is spawned
    /// with the local slot's authority.
    /// </summary>
    public GameObject SpawnNetworkView(FarmNetworkView networkView)
    {
        if (networkManager.IsHost)
        {
            GameObject prefab = Resources.Load<GameObject>(NETWORK_FARM_TRANSFORM_PREFAB);
            var go = GameObject.Instantiate(prefab);
            go.GetComponent<FarmNetworkedTransform>().OnSetBuildingId(networkView.BuildingId);

            networkManager.ServerSpawnWithClientAuthority(go, MilkNetworkManager.singleton.LocalSlot, false);
            return go;
        }
        return null;
    }
    /// <summary>
    /// Host-only; on clients nothing is destroyed.
    /// </summary>
    public void DestroyNetworkView(GameObject networkViewGameObject)
    {
        if (networkManager.IsHost)
        {
            networkManager.DestroySpawned(networkViewGameObject);
        }
    }

    /// <summary>
    /// Same pattern as SpawnNetworkView, but the instance is keyed by the farmhand's building id.
    /// </summary>
    public GameObject SpawnFarmhandNetworkView(FarmhandScript farmhand)
    {
        if (networkManager.IsHost)
        {
            GameObject prefab = Resources.Load<GameObject>(NETWORK_FARMHAND_TRANSFORM_PREFAB);
            var go = GameObject.Instantiate(prefab);
            go.GetComponent<NetworkFarmhandTransform>().OnSetBuildingId(farmhand.Building.Id);
            networkManager.ServerSpawnWithClientAuthority(go, MilkNetworkManager.singleton.LocalSlot, false);
            return go;
        }
        return null;
    }

    private void networkManager_OnEndGame(NetworkMessage nm)
    {
    }


    /// <summary>
    /// Stored by value in chatEntries. For ChatLimitWarning entries, Gamertag holds the seconds
    /// remaining, not a name.
    /// </summary>
    public struct ChatEntry
    {
        public ChatMsgTypes msgType;
        public string Gamertag;
        public bool isLocal;
        public string Text;

        public ChatEntry(ChatMsgTypes msgType, string gamertag, bool isLocal, string text = "")
        {
            this.msgType = msgType;
            this.Gamertag = gamertag;
            this.Text = text;
            this.isLocal = isLocal;
        }
    }

    /// <summary>
    /// Chat filtering in AddChatEntry depends on these values: muting checks only Text and
    /// QuickText.
    /// </summary>
    public enum ChatMsgTypes
    {
        Text = 0,
        QuickText,
        Connected,
        Disconnected,
        ChatLimitWarning
    }
}
