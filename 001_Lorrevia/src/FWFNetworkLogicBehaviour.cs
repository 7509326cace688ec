/*
 * Keeps every machine in a UNet farm session in step by relaying player and farmhand actions as
 * plain ids. A public Send method turns references into values the network can carry: a player
 * slot byte, building or decoration uint ids, int definition hashes and tile ids. For most player
 * actions a [Command] then runs on the server, applies the action to the server's own state
 * through a shared _Rpc handler, and broadcasts a [ClientRpc] so each non-host client runs the
 * same handler. Handlers look the stage, player and target up again from the ids, and many defer
 * through the game data's NetworkLogic pending queue when the stage or player is not ready yet.
 * The deferred call goes to a __ variant, which repeats the checks but only logs and drops on
 * failure. Two scratch lists shared by all handlers hold rebuilt tile lists.
 */
using System.Collections.Generic;
using Logic;
using Logic.Farm.Buildings;
using Logic.Farm.House;
using Logic.Farm.House.Furniture;
using Logic.Mode;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// As UNet requires, the [Command] methods only reach the server when called from a client that has
/// authority over this object, and the [ClientRpc] methods only broadcast when called on the
/// server. Player actions are addressed by slot byte, so every machine must map the same slot to
/// the same player for the receivers to resolve the right PlayerScript.
/// </summary>
public class FWFNetworkLogicBehaviour : NetworkBehaviour
{
    #region Server and client stuff

    void Start()
    {
    }

    /// <summary>
    /// Every client receives this, the host included. The host returns at once because SendTick has
    /// already run _RpcTick locally on the server side; without this check a host would process
    /// each tick twice.
    /// </summary>
    [ClientRpc]
    void RpcTick(uint ticks)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        _RpcTick(ticks);
    }

    /// <summary>
    /// There is no Command in front of this, so it must be called on the server, where ClientRpcs
    /// can be sent. It runs the handler locally first and then broadcasts. With the stage loaded,
    /// _RpcTick ignores a host, so in that case the tick reaches FarmScript only on the connected
    /// clients.
    /// </summary>
    public void SendTick(uint ticks)
    {
        _RpcTick(ticks);
        RpcTick(ticks);
    }

    /// <summary>
    /// The tick needs both the stage singleton and its FarmScript. If either is missing, typically
    /// while a client is still loading, the tick is queued instead of lost. When no game data or
    /// NetworkLogic exists, nothing can hold the call and the tick is dropped without a log.
    /// </summary>
    private void _RpcTick(uint ticks)
    {
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            if (gameData == null)
                return;

            if (gameData.NetworkLogic == null)
                return;

            // The lambda captures this call's own ticks value, so each queued entry replays with
            // the count it arrived with. For example, ticks 41 and 42 that both arrive before the
            // stage loads become two entries carrying 41 and 42.
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcTick(ticks));
            Debug.Log("StageScript has no instance, Tick enqueued!");
            return;
        }

        // don't send it, if we're the host
        if (StageScript.Instance.IsHost)
            return;

        // send tick to gamescript
        StageScript.Instance.FarmScript.Tick(ticks);
    }

    /// <summary>
    /// This is the replay target for ticks queued by _RpcTick. It repeats the readiness check but
    /// never queues again, so a tick replayed while the stage or FarmScript is still absent is
    /// logged as an error and lost. It forwards to FarmScript.Tick with no host test.
    /// </summary>
    void __RpcTick(uint ticks)
    {
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
        {
            Debug.LogError("StageScript has no instance, _RpcTick ignored!");
            return;
        }

        // send tick to gamescript
        StageScript.Instance.FarmScript.Tick(ticks);
    }

    /// <summary>
    /// Only the slot byte and quest length travel. SendAbandonQuest does not touch the local player
    /// itself, so the sending client sees the change only when the server's RPC comes back; on a
    /// host, the Command's direct call applies it.
    /// </summary>
    public void SendAbandonQuest(PlayerScript player, QuestLengths questLength)
    {
        CmdAbandonQuest(player.PlayerSlot, questLength);
    }

    /// <summary>
    /// This runs on the server. It applies the change to the server's copy first, then broadcasts
    /// to clients; RpcAbandonQuest's host check keeps the host from applying it a second time.
    /// </summary>
    [Command]
    void CmdAbandonQuest(byte playerSlot, QuestLengths questLength)
    {
        _RpcAbandonQuest(playerSlot, questLength);
        // send to server and clients
        RpcAbandonQuest(playerSlot, questLength);
    }

    [ClientRpc]
    void RpcAbandonQuest(byte playerSlot, QuestLengths questLength)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        _RpcAbandonQuest(playerSlot, questLength);
    }

    /// <summary>
    /// This handler has no IsRemote filter, so the change applies to whatever player sits in the
    /// slot, including the local player. That is how the sender gets its own quest abandoned. An
    /// empty slot ends the call silently, while a missing stage or FarmScript defers it.
    /// </summary>
    void _RpcAbandonQuest(byte playerSlot, QuestLengths questLength)
    {
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            // The closure holds the slot and quest length, not a PlayerScript, so the player is
            // resolved again from the slot when the queue is replayed.
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcAbandonQuest(playerSlot, questLength));

            Debug.Log("StageScript has no instance, RpcAbandonQuest enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
            return;

        player.AbandonQuest(questLength);
    }

    /// <summary>
    /// This is the replay target for queued abandons. It resolves the slot as a RemotePlayerScript,
    /// so on replay a slot whose player is not of that type yields null and nothing is done.
    /// </summary>
    private void __RpcAbandonQuest(byte playerSlot, QuestLengths questLength)
    {
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
        {
            Debug.LogError("StageScript has no instance, _RpcAbandonQuest ignored!");
            return;
        }

        RemotePlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot) as RemotePlayerScript;
        if (player == null)
            return;

        player.AbandonQuest(questLength);
    }

    /// <summary>
    /// Pinning follows the same round trip as abandoning: slot and quest length go to the server,
    /// which applies them and rebroadcasts.
    /// </summary>
    public void SendPinQuest(PlayerScript player, QuestLengths questLength)
    {
        CmdPinQuest(player.PlayerSlot, questLength);
    }

    [Command]
    void CmdPinQuest(byte playerSlot, QuestLengths questLength)
    {
        // The server-side apply comes before the broadcast. Clients then run the same _RpcPinQuest
        // through RpcPinQuest, while the host skips that RPC.
        _RpcPinQuest(playerSlot, questLength);
        // send to server and clients
        RpcPinQuest(playerSlot, questLength);
    }

    [ClientRpc]
    void RpcPinQuest(byte playerSlot, QuestLengths questLength)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        _RpcPinQuest(playerSlot, questLength);
    }

    /// <summary>
    /// This pins on the player in the slot without filtering by IsRemote, so the local player is
    /// updated by this message as well. When the stage is missing, the request waits in the pending
    /// queue.
    /// </summary>
    void _RpcPinQuest(byte playerSlot, QuestLengths questLength)
    {
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcPinQuest(playerSlot, questLength));

            Debug.Log("StageScript has no instance, RpcPinQuest enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
            return;

        player.PinQuest(questLength);
    }

    /// <summary>
    /// This replays a queued pin. It acts only when the slot holds a RemotePlayerScript, and only
    /// logs if the stage is still not ready.
    /// </summary>
    private void __RpcPinQuest(byte playerSlot, QuestLengths questLength)
    {
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
        {
            Debug.LogError("StageScript has no instance, _RpcPinQuest ignored!");
            return;
        }

        RemotePlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot) as RemotePlayerScript;
        if (player == null)
            return;

        player.PinQuest(questLength);
    }

    /// <summary>
    /// Unpinning needs no quest length, so only the slot byte is sent.
    /// </summary>
    public void SendUnpinQuest(PlayerScript player)
    {
        CmdUnpinQuest(player.PlayerSlot);
    }

    [Command]
    void CmdUnpinQuest(byte playerSlot)
    {
        _RpcUnpinQuest(playerSlot);
        // send to server and clients
        RpcUnpinQuest(playerSlot);
    }

    [ClientRpc]
    void RpcUnpinQuest(byte playerSlot)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        _RpcUnpinQuest(playerSlot);
    }

    /// <summary>
    /// This is the same shape as the abandon and pin handlers. The player in the slot, local or
    /// remote, gets UnpinQuest, or the call is queued while the stage is absent.
    /// </summary>
    void _RpcUnpinQuest(byte playerSlot)
    {
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcUnpinQuest(playerSlot));

            Debug.Log("StageScript has no instance, RpcUnpinQuest enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
            return;

        player.UnpinQuest();
    }

    /// <summary>
    /// This replays a queued unpin for a RemotePlayerScript slot. A replay that runs before the
    /// stage is ready is logged and discarded.
    /// </summary>
    private void __RpcUnpinQuest(byte playerSlot)
    {
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmScript == null)
        {
            Debug.LogError("StageScript has no instance, _RpcUnpinQuest ignored!");
            return;
        }

        RemotePlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot) as RemotePlayerScript;
        if (player == null)
            return;

        player.UnpinQuest();
    }

    /// <summary>
    /// Clients other than the host apply the permissions here. The host already did so inside
    /// SetPermissions before broadcasting.
    /// </summary>
    [ClientRpc]
    void RpcSetPermissions(byte slot, PlayerPermissions permissions)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        _RpcSetPermissions(slot, permissions);
    }

    /// <summary>
    /// Only the host can start a permission change: any other caller returns before anything is
    /// applied or sent. Because it already runs on the host, it applies locally and broadcasts
    /// directly, with no Command step.
    /// </summary>
    public void SetPermissions(byte slot, PlayerPermissions permissions)
    {
        if (!MilkNetworkManager.singleton.IsHost)
            return;
        _RpcSetPermissions(slot, permissions);
        RpcSetPermissions(slot, permissions);
    }

    private void _RpcSetPermissions(byte slot, PlayerPermissions permissions)
    {
        if (!BaseStageScript.HasInstance)
        {
            // do nothing as this is called always after scene load, which would override the defaults
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(slot);

        player.SetPermissions(permissions);
    }

    /// <summary>
    /// FarmTile objects are replaced by their TileId values so the list can be serialized as an
    /// array, keeping the sender's order. A null definition is sent as hash 0, and rotation is
    /// narrowed to short, e.g. 90 or 270 pass through unchanged.
    /// </summary>
    public void SendStartWork(PlayerScript player, WorkType workType, int rotation, FarmItemDefinition definition, List<Logic.Farm.FarmTile> workTiles)
    {
        FarmTileId[] tiles = new FarmTileId[workTiles.Count];
        for (int i = 0; i < workTiles.Count; i++)
        {
            tiles[i] = workTiles[i].TileId;
        }

        // Hash 0 stands for "no item". Receivers map it back to a null definition instead of
        // looking it up.
        CmdStartWork(player.PlayerSlot, workType, definition != null ? definition.FullIdHash : 0, (short) rotation, tiles);
    }

    // This is called when a client calls a function on the server. Note that this is run on the server!
    [Command]
    void CmdStartWork(byte playerSlot, WorkType workType, int itemHash, short rotation, FarmTileId[] tiles)
    {
        // The server applies the start to its own copy of the remote player before telling the
        // clients. The host, whose RpcStartWork returns early, therefore sees it exactly once.
        _RpcStartWork(playerSlot, workType, itemHash, rotation, tiles);
        // send to server and clients
        RpcStartWork(playerSlot, workType, itemHash, rotation, tiles);
    }

    [ClientRpc]
    void RpcStartWork(byte playerSlot, WorkType workType, int itemHash, short rotation, FarmTileId[] tiles)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcStartWork(playerSlot, workType, itemHash, rotation, tiles);
    }

    private void _RpcStartWork(byte playerSlot, WorkType workType, int itemHash, short rotation, FarmTileId[] tiles)
    {
        if (!BaseStageScript.HasInstance)
            return;

        RemotePlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot) as RemotePlayerScript;
        if (player == null)
            return;

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        // tempTileList is shared by every farm-tile handler, so it must be cleared before it is
        // filled again. The same list instance is handed to StartWork, and anything that keeps it
        // will see its contents replaced by the next farm-tile message.
        tempTileList.Clear();
        for (int i = 0; i < tiles.Length; i++)
        {
            // Each id is resolved through FarmData.GetTile in array order, so the rebuilt list
            // matches the order the sender's workTiles had.
            tempTileList.Add(StageScript.Instance.FarmData.GetTile(tiles[i]));
        }

        FarmItemDefinition definition = null;
        if (itemHash != 0)
        {
            definition = ShopManager.GetFarmItemByHash(itemHash);
        }

        player.StartWork(workType, definition, rotation, tempTileList);
    }

    /// <summary>
    /// A HouseTile reference cannot cross the network, so each tile becomes a HouseTileData holding
    /// its house's building id and x,y. For example, tile (2,4) in house 7 is sent as {7, 2, 4}.
    /// </summary>
    public void SendStartWorkHouse(PlayerScript player, WorkType workType, int rotation, HouseItemDefinition definition, List<HouseTile> workTiles)
    {
        HouseTileData[] tiles = new HouseTileData[workTiles.Count];
        for (int i = 0; i < workTiles.Count; i++)
        {
            tiles[i] = new HouseTileData(workTiles[i]);
        }

        CmdStartWorkHouse(player.PlayerSlot, workType, definition != null ? definition.FullIdHash : 0, (short)rotation, tiles);
    }

    // This is called when a client calls a function on the server. Note that this is run on the server!
    [Command]
    void CmdStartWorkHouse(byte playerSlot, WorkType workType, int itemHash, short rotation, HouseTileData[] tiles)
    {
        // The server handles a house start the way it handles a farm start. It applies the start
        // locally, then relays the HouseTileData array unchanged to the clients.
        _RpcStartWorkHouse(playerSlot, workType, itemHash, rotation, tiles);

        // send to server and clients
        RpcStartWorkHouse(playerSlot, workType, itemHash, rotation, tiles);
    }

    [ClientRpc]
    void RpcStartWorkHouse(byte playerSlot, WorkType workType, int itemHash, short rotation, HouseTileData[] tiles)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcStartWorkHouse(playerSlot, workType, itemHash, rotation, tiles);
    }

    /// <summary>
    /// Like _RpcStartWork, this drops the message when the stage is missing and only drives
    /// RemotePlayerScript slots. The tiles are rebuilt into tempHouseTileList from their house ids
    /// and coordinates.
    /// </summary>
    private void _RpcStartWorkHouse(byte playerSlot, WorkType workType, int itemHash, short rotation, HouseTileData[] tiles)
    {
        if (!BaseStageScript.HasInstance)
            return;

        RemotePlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot) as RemotePlayerScript;
        if (player == null)
            return;

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        tempHouseTileList.Clear();
        for (int i = 0; i < tiles.Length; i++)
        {
            // Each tile carries its own house id, so every entry is resolved separately. If any id
            // does not resolve to a HouseBuilding, the whole start is abandoned after the error.
            // The list is then left partly filled until the next Clear.
            HouseBuilding building = StageScript.Instance.FarmData.GetBuilding(tiles[i].BuildingId) as HouseBuilding;
            if (building == null)
            {
                Debug.LogError("House not found!");
                return;
            }

            // Value rebuilds the coordinate from valueX and valueY, so {7, 2, 4} becomes house 7's
            // tile at Int2(2,4).
            tempHouseTileList.Add(building.HouseData.GetTile(tiles[i].Value));
        }

        HouseItemDefinition definition = null;
        if (itemHash != 0)
        {
            definition = ShopManager.GetHouseItemByHash(itemHash);
        }

        player.StartWorkHouse(workType, definition, rotation, tempHouseTileList);
    }

    /// <summary>
    /// This is the counterpart to SendStartWork for the moment work completes. Rotation stays an
    /// int here, not a short, and the usingVehicle flag travels along with it.
    /// </summary>
    public void SendPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition definition, List<Logic.Farm.FarmTile> workTiles, int rotation,
        bool usingVehicle)
    {
        FarmTileId[] tiles = new FarmTileId[workTiles.Count];
        for (int i = 0; i < workTiles.Count; i++)
        {
            tiles[i] = workTiles[i].TileId;
        }

        CmdPerformWork(player.PlayerSlot, workType, definition != null ? definition.FullIdHash : 0, tiles, rotation, usingVehicle);
    }

    // This is called when a client calls a function on the server. Note that this is run on the server!
    [Command]
    void CmdPerformWork(byte playerSlot, WorkType workType, int itemHash, FarmTileId[] tiles, int rotation, bool usingVehicle)
    {
        // The server applies the finished work to its own state before broadcasting. Clients then
        // replay it through RpcPerformWork.
        _RpcPerformWork(playerSlot, workType, itemHash, tiles, rotation, usingVehicle);
        RpcPerformWork(playerSlot, workType, itemHash, tiles, rotation, usingVehicle);
    }

    [ClientRpc]
    void RpcPerformWork(byte playerSlot, WorkType workType, int itemHash, FarmTileId[] tiles, int rotation, bool usingVehicle)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcPerformWork(playerSlot, workType, itemHash, tiles, rotation, usingVehicle);
    }

    /// <summary>
    /// Completed work is kept rather than dropped: both a missing stage and a missing player push a
    /// replay onto the pending queue. With no IsRemote filter, DidPerformWork runs for every
    /// player, the local one included.
    /// </summary>
    private void _RpcPerformWork(byte playerSlot, WorkType workType, int itemHash, FarmTileId[] tiles, int rotation, bool usingVehicle)
    {
        if (!BaseStageScript.HasInstance)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            if (gameData == null)
                return;

            if (gameData.NetworkLogic == null)
                return;

            // The closure keeps the raw tile-id array, not resolved tiles, so GetTile runs against
            // whatever farm data exists when the replay happens.
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcPerformWork(playerSlot, workType, itemHash, tiles, rotation, usingVehicle));
            Debug.Log("StageScript has no instance, RpcPerformWork enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            // A slot that has no player yet is treated like a missing stage, and the whole call is
            // queued for later.
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcPerformWork(playerSlot, workType, itemHash, tiles, rotation, usingVehicle));
            Debug.Log("No player found, RpcPerformWork enqueued!");
            return;
        }

        tempTileList.Clear();
        for (int i = 0; i < tiles.Length; i++)
        {
            tempTileList.Add(StageScript.Instance.FarmData.GetTile(tiles[i]));
        }

        FarmItemDefinition definition = null;
        if (itemHash != 0)
        {
            definition = ShopManager.GetFarmItemByHash(itemHash);
        }

        player.DidPerformWork(workType, definition, tempTileList, rotation, usingVehicle);
    }

    /// <summary>
    /// This is the replay target for _RpcPerformWork, and it repeats that method's
    /// resolve-and-apply steps. When it finds the stage or player still missing it logs an error
    /// instead of queueing, so each queued entry gets exactly one more attempt.
    /// </summary>
    private void __RpcPerformWork(byte playerSlot, WorkType workType, int itemHash, FarmTileId[] tiles, int rotation, bool usingVehicle)
    {
        if (!BaseStageScript.HasInstance)
        {
            Debug.LogError("StageScript has no instance, _RpcPerformWork ignored!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            Debug.LogError("No player found, _RpcPerformWork ignored!");
            return;
        }

        tempTileList.Clear();
        for (int i = 0; i < tiles.Length; i++)
        {
            tempTileList.Add(StageScript.Instance.FarmData.GetTile(tiles[i]));
        }

        FarmItemDefinition definition = null;
        if (itemHash != 0)
        {
            definition = ShopManager.GetFarmItemByHash(itemHash);
        }

        player.DidPerformWork(workType, definition, tempTileList, rotation, usingVehicle);
    }

    /// <summary>
    /// This flattens HouseTiles into HouseTileData the same way SendStartWorkHouse does, and sends
    /// the completed house work with its rotation.
    /// </summary>
    public void SendPerformWorkHouse(PlayerScript player, WorkType workType, HouseItemDefinition definition, List<HouseTile> workTiles, int rotation)
    {
        HouseTileData[] tiles = new HouseTileData[workTiles.Count];
        for (int i = 0; i < workTiles.Count; i++)
        {
            tiles[i] = new HouseTileData(workTiles[i]);
        }

        CmdPerformWorkHouse(player.PlayerSlot, workType, definition != null ? definition.FullIdHash : 0, tiles, rotation);
    }

    // This is called when a client calls a function on the server. Note that this is run on the server!
    [Command]
    void CmdPerformWorkHouse(byte playerSlot, WorkType workType, int itemHash, HouseTileData[] tiles, int rotation)
    {
        // The server applies the result, then relays it; the order matches the other work
        // Commands.
        _RpcPerformWorkHouse(playerSlot, workType, itemHash, tiles, rotation);
        RpcPerformWorkHouse(playerSlot, workType, itemHash, tiles, rotation);
    }

    [ClientRpc]
    void RpcPerformWorkHouse(byte playerSlot, WorkType workType, int itemHash, HouseTileData[] tiles, int rotation)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcPerformWorkHouse(playerSlot, workType, itemHash, tiles, rotation);
    }

    /// <summary>
    /// The readiness checks queue the call on a missing stage or player. Otherwise the work goes
    /// straight to __RpcPerformWorkHouse, so live and replayed calls share one resolve-and-apply
    /// path.
    /// </summary>
    private void _RpcPerformWorkHouse(byte playerSlot, WorkType workType, int itemHash, HouseTileData[] tiles, int rotation)
    {
        if (!BaseStageScript.HasInstance)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            if (gameData == null)
                return;

            if (gameData.NetworkLogic == null)
                return;

            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcPerformWorkHouse(playerSlot, workType, itemHash, tiles, rotation));
            Debug.Log("StageScript has no instance, RpcPerformWorkHouse enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcPerformWorkHouse(playerSlot, workType, itemHash, tiles, rotation));
            Debug.Log("No player found, RpcPerformWorkHouse enqueued!");
            return;
        }

        __RpcPerformWorkHouse(playerSlot, workType, itemHash, tiles, rotation);
    }

    /// <summary>
    /// This checks again for the stage and player; they are present on the live path but may be
    /// missing on replay, when it logs and stops. It then rebuilds the house tile list and applies
    /// DidPerformWorkHouse to any player type, with no IsRemote filter.
    /// </summary>
    private void __RpcPerformWorkHouse(byte playerSlot, WorkType workType, int itemHash, HouseTileData[] tiles, int rotation)
    {
        if (!BaseStageScript.HasInstance)
        {
            Debug.LogError("StageScript has no instance, _RpcPerformWork ignored!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            Debug.LogError("No player found, _RpcPerformWork ignored!");
            return;
        }

        tempHouseTileList.Clear();
        for (int i = 0; i < tiles.Length; i++)
        {
            // An unresolvable house id aborts the whole result after the error. The player's
            // DidPerformWorkHouse is never called with a partial list.
            HouseBuilding building = StageScript.Instance.FarmData.GetBuilding(tiles[i].BuildingId) as HouseBuilding;
            if (building == null)
            {
                Debug.LogError("House not found!");
                return;
            }

            tempHouseTileList.Add(building.HouseData.GetTile(tiles[i].Value));
        }

        HouseItemDefinition definition = null;
        if (itemHash != 0)
        {
            definition = ShopManager.GetHouseItemByHash(itemHash);
        }

        player.DidPerformWorkHouse(workType, definition, tempHouseTileList, rotation);
    }

    /// <summary>
    /// Ending work needs only the slot, because the receiver's player already knows what it was
    /// doing.
    /// </summary>
    public void SendEndWork(PlayerScript player)
    {
        CmdEndWork(player.PlayerSlot);
    }

    [Command]
    void CmdEndWork(byte playerSlot)
    {
        _RpcEndWork(playerSlot);
        RpcEndWork(playerSlot);
    }

    [ClientRpc]
    void RpcEndWork(byte playerSlot)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcEndWork(playerSlot);
    }

    /// <summary>
    /// End messages are dropped when the stage or player is missing; nothing is queued. Only remote
    /// players are told to end, since the sender's own client handled its player.
    /// </summary>
    private void _RpcEndWork(byte playerSlot)
    {
        if (!BaseStageScript.HasInstance)
        {
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
            return;

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        player.DidEndWork();
    }

    /// <summary>
    /// A fence is addressed by the tile id it sits on plus its orientation, the pair
    /// FarmData.GetFence needs. The jump direction is sent as a Border value.
    /// </summary>
    public void SendJumpFence(PlayerScript player, Logic.Farm.FarmFence fence, Border direction)
    {
        CmdJumpFence(player.PlayerSlot, fence.TileId, fence.Orientation, direction);
    }

    [Command]
    void CmdJumpFence(byte playerSlot, FarmTileId tileId, FenceOrientation orientation, Border direction)
    {
        // The broadcast is issued here before the server's own apply, the reverse of most Commands
        // in this class. The host's RpcJumpFence still returns early either way.
        RpcJumpFence(playerSlot, tileId, orientation, direction);
        _RpcJumpFence(playerSlot, tileId, orientation, direction);
    }

    [ClientRpc]
    void RpcJumpFence(byte playerSlot, FarmTileId tileId, FenceOrientation orientation, Border direction)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcJumpFence(playerSlot, tileId, orientation, direction);
    }

    private void _RpcJumpFence(byte playerSlot, FarmTileId tileId, FenceOrientation orientation, Border direction)
    {
        if (!BaseStageScript.HasInstance)
        {
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
            return;

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        // If the tile has no fence in that orientation on this machine, the jump is silently
        // skipped.
        Logic.Farm.FarmFence fence = StageScript.Instance.FarmData.GetFence(tileId, orientation);
        if (fence == null)
            return;

        player.StartJumpFence(fence, direction);
    }

    /// <summary>
    /// Plain gestures carry only the GestureIndex; they are not tied to a place on the farm.
    /// </summary>
    public void SendStartGesture(PlayerScript player, GestureIndex index)
    {
        CmdStartGesture(player.PlayerSlot, index);
    }

    [Command]
    void CmdStartGesture(byte playerSlot, GestureIndex index)
    {
        _RpcStartGesture(playerSlot, index);
        RpcStartGesture(playerSlot, index);
    }

    [ClientRpc]
    void RpcStartGesture(byte playerSlot, GestureIndex index)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcStartGesture(playerSlot, index);
    }

    /// <summary>
    /// Gesture starts are not queued. A missing stage or player drops the message, and only remote
    /// players play the gesture.
    /// </summary>
    private void _RpcStartGesture(byte playerSlot, GestureIndex index)
    {
        if (!BaseStageScript.HasInstance)
        {
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
            return;

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        player.StartGesture(index);
    }

    /// <summary>
    /// The gesture location goes out only as its uint Id, together with the gesture slot index
    /// within that location and the isWork flag.
    /// </summary>
    public void SendStartLocationGesture(PlayerScript player, Logic.Farm.IGestureLocation decoration, int gestureSlot, bool isWork)
    {
        CmdStartDecorationGesture(player.PlayerSlot, decoration.Id, gestureSlot, isWork);
    }

    [Command]
    void CmdStartDecorationGesture(byte playerSlot, uint decorationId, int gestureSlot, bool isWork)
    {
        _RpcStartDecorationGesture(playerSlot, decorationId, gestureSlot, isWork);
        RpcStartDecorationGesture(playerSlot, decorationId, gestureSlot , isWork);
    }

    [ClientRpc]
    void RpcStartDecorationGesture(byte playerSlot, uint decorationId, int gestureSlot, bool isWork)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcStartDecorationGesture(playerSlot, decorationId, gestureSlot, isWork);
    }

    /// <summary>
    /// A missing stage or player defers the call. Otherwise the id is resolved through
    /// FarmData.GetGestureLocation, and a location that is not found ends the call.
    /// </summary>
    private void _RpcStartDecorationGesture(byte playerSlot, uint decorationId, int gestureSlot, bool isWork)
    {
        if (!BaseStageScript.HasInstance)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcStartDecorationGesture(playerSlot, decorationId, gestureSlot, isWork));

            Debug.Log("StageScript not found, RpcStartDecorationGesture enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcStartDecorationGesture(playerSlot, decorationId, gestureSlot, isWork));

            Debug.Log("Player not found, RpcStartDecorationGesture enqueued!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        Logic.Farm.IGestureLocation decoration = StageScript.Instance.FarmData.GetGestureLocation(decorationId);
        if (decoration == null)
            return;

        player.StartLocationGesture(decoration, gestureSlot, isWork);
    }

    /// <summary>
    /// This is the replay target queued by _RpcStartDecorationGesture. It logs and drops if the
    /// stage or player is still missing when the queue runs.
    /// </summary>
    private void __RpcStartDecorationGesture(byte playerSlot, uint decorationId, int decorationSlot, bool isWork)
    {
        if (!BaseStageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcStartDecorationGesture ignored!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            Debug.LogError("Player not found, _RpcStartDecorationGesture ignored!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        Decoration decoration = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;
        if (decoration == null)
            return;

        player.StartLocationGesture(decoration, decorationSlot, isWork);
    }

    /// <summary>
    /// Ending a gesture needs only the slot.
    /// </summary>
    public void SendEndGesture(PlayerScript player)
    {
        CmdEndGesture(player.PlayerSlot);
    }

    [Command]
    void CmdEndGesture(byte playerSlot)
    {
        _RpcEndGesture(playerSlot);
        RpcEndGesture(playerSlot);
    }

    [ClientRpc]
    void RpcEndGesture(byte playerSlot)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcEndGesture(playerSlot);
    }

    /// <summary>
    /// Unlike the gesture start in _RpcStartGesture, ending a gesture is queued when the stage or
    /// player is missing. A player who receives a queued start-location gesture can therefore also
    /// receive its end.
    /// </summary>
    private void _RpcEndGesture(byte playerSlot)
    {
        if (!BaseStageScript.HasInstance)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcEndGesture(playerSlot));

            Debug.Log("StageScript not found, RpcEndGesture enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcEndGesture(playerSlot));

            Debug.Log("Player not found, RpcEndGesture enqueued!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        player.EndGesture();
    }

    /// <summary>
    /// This replays a queued gesture end. It never queues again, so a second failure only logs an
    /// error.
    /// </summary>
    private void __RpcEndGesture(byte playerSlot)
    {
        if (!BaseStageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcEndGesture ignored!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            Debug.LogError("Player not found, _RpcEndGesture ignored!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        player.EndGesture();
    }

    /// <summary>
    /// The house is sent as its building Id. On the receiver, an Id that resolves to anything other
    /// than a HouseBuilding is ignored.
    /// </summary>
    public void SendEnterHouse(PlayerScript player, HouseBuilding house)
    {
        CmdSendEnterHouse(player.PlayerSlot, house.Id);
    }

    [Command]
    void CmdSendEnterHouse(byte playerSlot, uint decorationId)
    {
        _RpcSendEnterHouse(playerSlot, decorationId);
        RpcSendEnterHouse(playerSlot, decorationId);
    }

    [ClientRpc]
    void RpcSendEnterHouse(byte playerSlot, uint decorationId)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSendEnterHouse(playerSlot, decorationId);
    }

    /// <summary>
    /// Entering a house is queued when the stage or player is missing, so a remote player can still
    /// be put inside the right house once loading finishes.
    /// </summary>
    private void _RpcSendEnterHouse(byte playerSlot, uint decorationId)
    {
        if (!BaseStageScript.HasInstance)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcSendEnterHouse(playerSlot, decorationId));

            Debug.Log("StageScript not found, RpcSendEnterHouse enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcSendEnterHouse(playerSlot, decorationId));

            Debug.Log("Player not found, RpcSendEnterHouse enqueued!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        HouseBuilding house = StageScript.Instance.FarmData.GetBuilding(decorationId) as HouseBuilding;
        if (house == null)
            return;

        player.EnterHouse(house);
    }

    /// <summary>
    /// This replays a queued house entry once the pending queue runs. A stage or player that is
    /// still missing is logged and the entry is discarded.
    /// </summary>
    private void __RpcSendEnterHouse(byte playerSlot, uint decorationId)
    {
        if (!BaseStageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcSendEnterHouse ignored!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            Debug.LogError("Player not found, _RpcSendEnterHouse ignored!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        HouseBuilding house = StageScript.Instance.FarmData.GetBuilding(decorationId) as HouseBuilding;
        if (house == null)
            return;

        player.EnterHouse(house);
    }

    /// <summary>
    /// Only the slot is sent; which house is left is up to the player's ExitHouse on each machine.
    /// </summary>
    public void SendExitHouse(PlayerScript player)
    {
        CmdSendExitHouse(player.PlayerSlot);
    }

    [Command]
    void CmdSendExitHouse(byte playerSlot)
    {
        _RpcSendExitHouse(playerSlot);
        RpcSendExitHouse(playerSlot);
    }

    [ClientRpc]
    void RpcSendExitHouse(byte playerSlot)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSendExitHouse(playerSlot);
    }

    /// <summary>
    /// This mirrors _RpcSendEnterHouse: a missing stage or player queues the exit; otherwise only
    /// remote players leave their house.
    /// </summary>
    private void _RpcSendExitHouse(byte playerSlot)
    {
        if (!BaseStageScript.HasInstance)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcSendExitHouse(playerSlot));

            Debug.Log("StageScript not found, RpcSendExitHouse enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcSendExitHouse(playerSlot));

            Debug.Log("Player not found, RpcSendExitHouse enqueued!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        player.ExitHouse();
    }

    /// <summary>
    /// This replays a queued exit, with the same remote-only rule and a logged drop on failure.
    /// </summary>
    private void __RpcSendExitHouse(byte playerSlot)
    {
        if (!BaseStageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcSendExitHouse ignored!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            Debug.LogError("Player not found, _RpcSendExitHouse ignored!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        player.ExitHouse();
    }

    /// <summary>
    /// The material definition must be non-null, since its FullIdHash is read directly. Unlike item
    /// hashes elsewhere, no 0 for "none" is sent.
    /// </summary>
    public void SendSetRoomMaterial(PlayerScript player, HouseBuilding house, int roomIndex, HouseRoomMaterialDefinition definition)
    {
        CmdSetRoomMaterial(player.PlayerSlot, house.Id, roomIndex, definition.FullIdHash);
    }

    [Command]
    void CmdSetRoomMaterial(byte playerSlot, uint houseId, int roomIndex, int definitionHash)
    {
        _RpcSetRoomMaterial(playerSlot, houseId, roomIndex, definitionHash);
        RpcSetRoomMaterial(playerSlot, houseId, roomIndex, definitionHash);
    }

    [ClientRpc]
    void RpcSetRoomMaterial(byte playerSlot, uint houseId, int roomIndex, int definitionHash)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSetRoomMaterial(playerSlot, houseId, roomIndex, definitionHash);
    }

    /// <summary>
    /// The house is resolved by id and the material by hash, and roomIndex is passed through
    /// unchanged. The out failure reason from SetHouseRoomMaterial is not read, so a change
    /// rejected on a receiver produces no message.
    /// </summary>
    private void _RpcSetRoomMaterial(byte playerSlot, uint houseId, int roomIndex, int definitionHash)
    {
        if (!BaseStageScript.HasInstance)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => _RpcSetRoomMaterial(playerSlot, houseId, roomIndex, definitionHash));

            Debug.Log("StageScript not found, RpcSetRoomMaterial enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => _RpcSetRoomMaterial(playerSlot, houseId, roomIndex, definitionHash));

            Debug.Log("Player not found, RpcSetRoomMaterial enqueued!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        HouseBuilding house = StageScript.Instance.FarmData.GetBuilding(houseId) as HouseBuilding;
        HouseRoomMaterialDefinition definition = ShopManager.GetHouseMaterialByHash(definitionHash);

        FailedActionReason failureReason;
        player.SetHouseRoomMaterial(house, roomIndex, definition, out failureReason);
    }

    private void __RpcSetRoomMaterial(byte playerSlot, uint houseId, int roomIndex, int definitionHash)
    {
        if (!BaseStageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcSetRoomMaterial ignored!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            Debug.LogError("Player not found, _RpcSetRoomMaterial ignored!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        HouseBuilding house = StageScript.Instance.FarmData.GetBuilding(houseId) as HouseBuilding;
        HouseRoomMaterialDefinition definition = ShopManager.GetHouseMaterialByHash(definitionHash);

        FailedActionReason failureReason;
        player.SetHouseRoomMaterial(house, roomIndex, definition, out failureReason);
    }

    /// <summary>
    /// Any BaseBuilding can be a teleport target; only its Id is sent.
    /// </summary>
    public void SendTeleport(PlayerScript player, BaseBuilding building)
    {
        CmdTeleport(player.PlayerSlot, building.Id);
    }

    [Command]
    void CmdTeleport(byte playerSlot, uint buildingId)
    {
        _RpcTeleport(playerSlot, buildingId);
        RpcTeleport(playerSlot, buildingId);
    }

    [ClientRpc]
    void RpcTeleport(byte playerSlot, uint buildingId)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcTeleport(playerSlot, buildingId);
    }

    /// <summary>
    /// Teleports are not queued: they are dropped when the stage or player is missing, and also
    /// when the building Id no longer resolves on this machine.
    /// </summary>
    private void _RpcTeleport(byte playerSlot, uint buildingId)
    {
        if (!BaseStageScript.HasInstance)
        {
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
            return;

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        BaseBuilding building = StageScript.Instance.FarmData.GetBuilding(buildingId);
        if (building == null)
            return;
        player.TeleportTo(building);
    }

    /// <summary>
    /// shopItem must be non-null here, since its hash is read directly. The receiver still maps
    /// hash 0 to a null definition.
    /// </summary>
    public void SendSetSignData(PlayerScript player, Decoration decoration, FarmItemDefinition shopItem)
    {
        CmdSetSignData(player.PlayerSlot, decoration.Id, shopItem.FullIdHash);
    }

    [Command]
    void CmdSetSignData(byte playerSlot, uint decorationId, int itemHash)
    {
        _RpcSetSignData(playerSlot, decorationId, itemHash);
        RpcSetSignData(playerSlot, decorationId, itemHash);
    }

    [ClientRpc]
    void RpcSetSignData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSetSignData(playerSlot, decorationId, itemHash);
    }

    /// <summary>
    /// The sign update is queued on a missing stage or player. Otherwise the id must resolve to a
    /// Decoration, and SetSignData receives the player so it knows who made the change.
    /// </summary>
    private void _RpcSetSignData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (!BaseStageScript.HasInstance)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcSetSignData(playerSlot, decorationId, itemHash));

            Debug.Log("StageScript not found, RpcSetSignData enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcSetSignData(playerSlot, decorationId, itemHash));

            Debug.Log("Player not found, RpcSetSignData enqueued!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        Decoration decoration = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;
        if (decoration == null)
            return;

        FarmItemDefinition definition = null;
        if (itemHash != 0)
        {
            definition = ShopManager.GetFarmItemByHash(itemHash);
        }

        decoration.SetSignData(player, definition);
    }

    /// <summary>
    /// This replays a queued sign update with the same lookups as the live path, but logs and drops
    /// rather than queueing again.
    /// </summary>
    private void __RpcSetSignData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (!BaseStageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcSetSignData ignored!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            Debug.LogError("Player not found, _RpcSetSignData ignored!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        Decoration decoration = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;
        if (decoration == null)
            return;

        FarmItemDefinition definition = null;
        if (itemHash != 0)
        {
            definition = ShopManager.GetFarmItemByHash(itemHash);
        }

        decoration.SetSignData(player, definition);
    }

    /// <summary>
    /// The flag is sent as its FullIdHash and must be non-null on the sending side.
    /// </summary>
    public void SendSetFlagData(PlayerScript player, Decoration decoration, FlagDefinition flag)
    {
        CmdSetFlagData(player.PlayerSlot, decoration.Id, flag.FullIdHash);
    }

    [Command]
    void CmdSetFlagData(byte playerSlot, uint decorationId, int itemHash)
    {
        RpcSetFlagData(playerSlot, decorationId, itemHash);
        _RpcSetFlagData(playerSlot, decorationId, itemHash);
    }

    [ClientRpc]
    void RpcSetFlagData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSetFlagData(playerSlot, decorationId, itemHash);
    }

    /// <summary>
    /// This has the same shape as _RpcSetSignData, but the hash is resolved through
    /// ShopManager.GetFlagByHash and the result goes to SetFlagData.
    /// </summary>
    private void _RpcSetFlagData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (!BaseStageScript.HasInstance)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcSetFlagData(playerSlot, decorationId, itemHash));

            Debug.Log("StageScript not found, RpcSetFlagData enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcSetFlagData(playerSlot, decorationId, itemHash));

            Debug.Log("Player not found, RpcSetFlagData enqueued!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        Decoration decoration = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;
        if (decoration == null)
            return;

        FlagDefinition definition = null;
        if (itemHash != 0)
        {
            definition = ShopManager.GetFlagByHash(itemHash);
        }

        decoration.SetFlagData(player, definition);
    }

    /// <summary>
    /// This replays a queued flag change. It skips the call if the decoration id no longer resolves
    /// to a Decoration.
    /// </summary>
    private void __RpcSetFlagData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (!BaseStageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcSetFlagData ignored!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            Debug.LogError("Player not found, _RpcSetFlagData ignored!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        Decoration decoration = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;
        if (decoration == null)
            return;

        FlagDefinition definition = null;
        if (itemHash != 0)
        {
            definition = ShopManager.GetFlagByHash(itemHash);
        }

        decoration.SetFlagData(player, definition);
    }

    /// <summary>
    /// A cooking tool is addressed at two levels: the id of the house building that contains it,
    /// and the tool's furniture id within that house.
    /// </summary>
    public void SendStartRecipe(PlayerScript player, HouseTool tool, RecipeDefinition recipe)
    {
        CmdStartRecipe(player.PlayerSlot, tool.HouseData.Building.Id, tool.Id, recipe.FullIdHash);
    }

    [Command]
    void CmdStartRecipe(byte playerSlot, uint houseId, uint toolId, int itemHash)
    {
        RpcStartRecipe(playerSlot, houseId, toolId, itemHash);
        _RpcStartRecipe(playerSlot, houseId, toolId, itemHash);
    }

    [ClientRpc]
    void RpcStartRecipe(byte playerSlot, uint houseId, uint toolId, int itemHash)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcStartRecipe(playerSlot, houseId, toolId, itemHash);
    }

    /// <summary>
    /// The house is resolved first, then the tool inside that house's HouseData; failure at either
    /// step ends the call. Hash 0 starts the recipe with a null definition.
    /// </summary>
    private void _RpcStartRecipe(byte playerSlot, uint houseId, uint toolId, int itemHash)
    {
        if (!BaseStageScript.HasInstance)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcStartRecipe(playerSlot, houseId, toolId, itemHash));

            Debug.Log("StageScript not found, RpcSetFlagData enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcStartRecipe(playerSlot, houseId, toolId, itemHash));

            Debug.Log("Player not found, RpcSetFlagData enqueued!");
            return;
        }
        
        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        HouseBuilding house = StageScript.Instance.FarmData.GetBuilding(houseId) as HouseBuilding;
        if (house == null)
            return;

        // The tool id is looked up only within the resolved house, and anything that is not a
        // HouseTool is ignored.
        HouseTool tool = house.HouseData.GetFurniture(toolId) as HouseTool;
        if (tool == null)
            return;

        RecipeDefinition definition = null;
        if (itemHash != 0)
        {
            definition = ShopManager.GetRecipeByHash(itemHash);
        }

        player.StartRecipe(tool, definition);
    }

    /// <summary>
    /// This replays a queued recipe start with the same house-then-tool lookup.
    /// </summary>
    private void __RpcStartRecipe(byte playerSlot, uint houseId, uint toolId, int itemHash)
    {
        if (!BaseStageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcSetFlagData ignored!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            Debug.LogError("Player not found, _RpcSetFlagData ignored!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        HouseBuilding house = StageScript.Instance.FarmData.GetBuilding(houseId) as HouseBuilding;
        if (house == null)
            return;

        HouseTool tool = house.HouseData.GetFurniture(toolId) as HouseTool;
        if (tool == null)
            return;

        RecipeDefinition definition = null;
        if (itemHash != 0)
        {
            definition = ShopManager.GetRecipeByHash(itemHash);
        }

        player.StartRecipe(tool, definition);
    }

    /// <summary>
    /// shopItem is read for its hash and so must be non-null when sending.
    /// </summary>
    public void SendSetPlanterData(PlayerScript player, Decoration decoration, FarmItemDefinition shopItem)
    {
        CmdSetPlanterData(player.PlayerSlot, decoration.Id, shopItem.FullIdHash);
    }

    [Command]
    void CmdSetPlanterData(byte playerSlot, uint decorationId, int itemHash)
    {
        _RpcSetPlanterData(playerSlot, decorationId, itemHash);
        RpcSetPlanterData(playerSlot, decorationId, itemHash);
    }

    [ClientRpc]
    void RpcSetPlanterData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSetPlanterData(playerSlot, decorationId, itemHash);
    }

    /// <summary>
    /// A missing stage or player queues the planter change; otherwise the planter choice is applied
    /// to the Decoration with the acting player.
    /// </summary>
    private void _RpcSetPlanterData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (!BaseStageScript.HasInstance)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcSetPlanterData(playerSlot, decorationId, itemHash));

            Debug.Log("StageScript not found, RpcSetPlanterData enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcSetPlanterData(playerSlot, decorationId, itemHash));

            Debug.Log("Player not found, RpcSetPlanterData enqueued!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        Decoration decoration = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;
        if (decoration == null)
            return;

        FarmItemDefinition definition = null;
        if (itemHash != 0)
        {
            definition = ShopManager.GetFarmItemByHash(itemHash);
        }

        decoration.SetPlanterData(player, definition);
    }

    /// <summary>
    /// This replays a queued planter change, logging and dropping it if the stage or player is
    /// still missing.
    /// </summary>
    private void __RpcSetPlanterData(byte playerSlot, uint decorationId, int itemHash)
    {
        if (!BaseStageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcSetPlanterData ignored!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            Debug.LogError("Player not found, _RpcSetPlanterData ignored!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        Decoration decoration = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;
        if (decoration == null)
            return;

        FarmItemDefinition definition = null;
        if (itemHash != 0)
        {
            definition = ShopManager.GetFarmItemByHash(itemHash);
        }

        decoration.SetPlanterData(player, definition);
    }

    /// <summary>
    /// Only an int textId travels, not the text itself. Every machine must interpret the same id
    /// the same way.
    /// </summary>
    public void SendSignGuestBook(PlayerScript player, Decoration decoration, int textId)
    {
        CmdSendSignGuestBook(player.PlayerSlot, decoration.Id, textId);
    }

    [Command]
    void CmdSendSignGuestBook(byte playerSlot, uint decorationId, int textId)
    {
        _RpcSendSignGuestBook(playerSlot, decorationId, textId);
        RpcSendSignGuestBook(playerSlot, decorationId, textId);
    }

    [ClientRpc]
    void RpcSendSignGuestBook(byte playerSlot, uint decorationId, int textId)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcSendSignGuestBook(playerSlot, decorationId, textId);
    }

    /// <summary>
    /// The guestbook signature is queued on a missing stage or player. Otherwise it is added to the
    /// Decoration through SignGuestbook together with the signing player.
    /// </summary>
    private void _RpcSendSignGuestBook(byte playerSlot, uint decorationId, int textId)
    {
        if (!BaseStageScript.HasInstance)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcSendSignGuestBook(playerSlot, decorationId, textId));

            Debug.Log("StageScript not found, RpcSetPlanterData enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcSendSignGuestBook(playerSlot, decorationId, textId));

            Debug.Log("Player not found, RpcSetPlanterData enqueued!");
            return;
        }
        
        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        Decoration decoration = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;
        if (decoration == null)
            return;

        decoration.SignGuestbook(player, textId);
    }

    /// <summary>
    /// This replays a queued guestbook signature using the same decoration lookup as the live path.
    /// </summary>
    private void __RpcSendSignGuestBook(byte playerSlot, uint decorationId, int textId)
    {
        if (!BaseStageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcSetPlanterData ignored!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            Debug.LogError("Player not found, _RpcSetPlanterData ignored!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        Decoration decoration = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;
        if (decoration == null)
            return;

        decoration.SignGuestbook(player, textId);
    }

    /// <summary>
    /// Only the requesting player's slot is sent. The emptying itself is recomputed from each
    /// machine's own FarmData.
    /// </summary>
    public void SendEmptyFarm(PlayerScript player)
    {
        CmdEmptyFarm(player.PlayerSlot);
    }

    [Command]
    void CmdEmptyFarm(byte playerSlot)
    {
        _RpcEmptyFarm(playerSlot);
        RpcEmptyFarm(playerSlot);
    }

    [ClientRpc]
    void RpcEmptyFarm(byte playerSlot)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcEmptyFarm(playerSlot);
    }

    /// <summary>
    /// After the usual queueing and remote-only checks, this empties this machine's copy of the
    /// farm for that player. The FarmMoney and failure reason it returns are not used.
    /// </summary>
    private void _RpcEmptyFarm(byte playerSlot)
    {
        if (!BaseStageScript.HasInstance)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcEmptyFarm(playerSlot));

            Debug.Log("StageScript not found, RpcEmptyFarm enqueued!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => __RpcEmptyFarm(playerSlot));

            Debug.Log("Player not found, RpcEmptyFarm enqueued!");
            return;
        }
        
        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        FarmMoney farmMoney;
        FailedActionReason reason;
        StageScript.Instance.FarmData.EmptyFarm(player, true, out farmMoney, out reason);
    }

    /// <summary>
    /// This replays a queued farm-emptying request with the same remote-only rule.
    /// </summary>
    private void __RpcEmptyFarm(byte playerSlot)
    {
        if (!BaseStageScript.HasInstance)
        {
            Debug.LogError("StageScript not found, _RpcEmptyFarm ignored!");
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
        {
            Debug.LogError("Player not found, _RpcEmptyFarm ignored!");
            return;
        }

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        FarmMoney farmMoney;
        FailedActionReason reason;
        StageScript.Instance.FarmData.EmptyFarm(player, true, out farmMoney, out reason);
    }

    /// <summary>
    /// The ball is identified through its Decoration's Id.
    /// </summary>
    public void SendResetBall(PlayerScript player, Decoration decoration)
    {
        CmdResetBall(player.PlayerSlot, decoration.Id);
    }

    [Command]
    void CmdResetBall(byte playerSlot, uint decorationId)
    {
        RpcResetBall(playerSlot, decorationId);
        _RpcResetBall(playerSlot, decorationId);
    }

    [ClientRpc]
    void RpcResetBall(byte playerSlot, uint decorationId)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;

        _RpcResetBall(playerSlot, decorationId);
    }

    /// <summary>
    /// Ball resets are dropped, not queued, when the stage or player is missing, and also when the
    /// id does not resolve to a Decoration.
    /// </summary>
    private void _RpcResetBall(byte playerSlot, uint decorationId)
    {
        if (!BaseStageScript.HasInstance)
        {
            return;
        }

        PlayerScript player = StageScript.Instance.GetPlayerFromSlot(playerSlot);
        if (player == null)
            return;

        // don't execute work command for the player on our client
        // Client is always doing the work and we shouldn't override it
        if (!player.IsRemote)
            return;

        Decoration decoration = StageScript.Instance.FarmData.GetBuilding(decorationId) as Decoration;
        if (decoration == null)
            return;

        decoration.ResetBall(player);
    }

    #endregion

    /// <summary>
    /// Farmhand Commands only relay. The server does not apply them itself, and every RpcFarmhand
    /// handler returns on the host, so only non-host clients move their copies of the farmhand.
    /// </summary>
    [Command]
    void CmdFarmhandStartWork(uint buildingId, FarmTileId tile)
    {
        RpcFarmhandStartWork(buildingId, tile);
    }

    /// <summary>
    /// A farmhand is reached through the building that owns it. The call is dropped when FarmData
    /// is missing, when the id is not a Building, or when its Farmhand is not a
    /// RemoteFarmhandScript.
    /// </summary>
    [ClientRpc]
    void RpcFarmhandStartWork(uint buildingId, FarmTileId tile)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmData == null)
            return;

        BaseBuilding buildingBase = StageScript.Instance.FarmData.GetBuilding(buildingId);
        Building building = buildingBase as Building;
        if (building == null)
            return;

        RemoteFarmhandScript farmhand = building.Farmhand as RemoteFarmhandScript;
        if (farmhand == null)
            return;

        farmhand.StartWorking(tile);
    }

    [Command]
    void CmdFarmhandIdle(uint buildingId)
    {
        RpcFarmhandIdle(buildingId);
    }

    /// <summary>
    /// Idle has no tile, so only the building id is needed. The lookup chain and the silent drops
    /// match RpcFarmhandStartWork.
    /// </summary>
    [ClientRpc]
    void RpcFarmhandIdle(uint buildingId)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmData == null)
            return;

        BaseBuilding buildingBase = StageScript.Instance.FarmData.GetBuilding(buildingId);
        Building building = buildingBase as Building;
        if (building == null)
            return;

        RemoteFarmhandScript farmhand = building.Farmhand as RemoteFarmhandScript;
        if (farmhand == null)
            return;

        farmhand.SetIdle();
    }

    [Command]
    void CmdFarmhandPerformWork(uint buildingId, FarmTileId farmTile)
    {
        RpcFarmhandPerformWork(buildingId, farmTile);
    }

    /// <summary>
    /// This is the only farmhand message that is queued instead of dropped while the stage or its
    /// FarmData is missing. The queue holds the building id and tile, and calls
    /// _RpcFarmhandPerformWork directly on replay.
    /// </summary>
    [ClientRpc]
    void RpcFarmhandPerformWork(uint buildingId, FarmTileId farmTile)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        if (!BaseStageScript.HasInstance)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => _RpcFarmhandPerformWork(buildingId, farmTile));

            Debug.Log("StageScript not found, RpcFarmhandPerformWork enqueued!");
            return;
        }

        if (StageScript.Instance.FarmData == null)
        {
            FarmWithFriendsGameData gameData = Lorrevia.GameUtils.Mode.GameManager.GetGameData<FarmWithFriendsGameData>();
            gameData.NetworkLogic.AddPendingRPCCall(() => _RpcFarmhandPerformWork(buildingId, farmTile));

            Debug.Log("FarmData not found, RpcFarmhandPerformWork enqueued!");
            return;
        }

        // otherwise execute command
        _RpcFarmhandPerformWork(buildingId, farmTile);
    }

    /// <summary>
    /// The building-to-farmhand lookup and the PerformWork call are shared here by the live RPC and
    /// the queued replay. A building that no longer holds a RemoteFarmhandScript ends the call
    /// quietly.
    /// </summary>
    private void _RpcFarmhandPerformWork(uint buildingId, FarmTileId farmTile)
    {
        BaseBuilding buildingBase = StageScript.Instance.FarmData.GetBuilding(buildingId);
        Building building = buildingBase as Building;
        if (building == null)
            return;

        RemoteFarmhandScript farmhand = building.Farmhand as RemoteFarmhandScript;
        if (farmhand == null)
            return;

        farmhand.PerformWork(farmTile);
    }

    [Command]
    void CmdFarmhandGoToTile(uint buildingId, FarmTileId farmTile)
    {
        RpcFarmhandGoToTile(buildingId, farmTile);
    }

    /// <summary>
    /// This asks the client's farmhand copy to walk to the given tile. When FarmData is missing,
    /// the request is dropped.
    /// </summary>
    [ClientRpc]
    void RpcFarmhandGoToTile(uint buildingId, FarmTileId farmTile)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmData == null)
            return;

        BaseBuilding buildingBase = StageScript.Instance.FarmData.GetBuilding(buildingId);
        Building building = buildingBase as Building;
        if (building == null)
            return;

        RemoteFarmhandScript farmhand = building.Farmhand as RemoteFarmhandScript;
        if (farmhand == null)
            return;

        farmhand.GoToTile(farmTile);
    }

    [Command]
    void CmdFarmhandTeleport(uint buildingId, FarmTileId farmTile)
    {
        RpcFarmhandTeleport(buildingId, farmTile);
    }

    /// <summary>
    /// Teleport places the farmhand at the tile; StartTeleport below takes no tile. Both follow the
    /// drop-on-missing rules of the other farmhand RPCs.
    /// </summary>
    [ClientRpc]
    void RpcFarmhandTeleport(uint buildingId, FarmTileId farmTile)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmData == null)
            return;

        BaseBuilding buildingBase = StageScript.Instance.FarmData.GetBuilding(buildingId);
        Building building = buildingBase as Building;
        if (building == null)
            return;

        RemoteFarmhandScript farmhand = building.Farmhand as RemoteFarmhandScript;
        if (farmhand == null)
            return;

        farmhand.Teleport(farmTile);
    }

    [Command]
    void CmdFarmhandStartTeleport(uint buildingId)
    {
        RpcFarmhandStartTeleport(buildingId);
    }

    [ClientRpc]
    void RpcFarmhandStartTeleport(uint buildingId)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmData == null)
            return;

        BaseBuilding buildingBase = StageScript.Instance.FarmData.GetBuilding(buildingId);
        Building building = buildingBase as Building;
        if (building == null)
            return;

        RemoteFarmhandScript farmhand = building.Farmhand as RemoteFarmhandScript;
        if (farmhand == null)
            return;

        farmhand.StartTeleport();
    }

    [Command]
    void CmdFarmhandJumpFence(uint buildingId)
    {
        RpcFarmhandJumpFence(buildingId);
    }

    /// <summary>
    /// The fence jump carries no fence or direction, only the building id. Each client's
    /// RemoteFarmhandScript decides the jump from its own state.
    /// </summary>
    [ClientRpc]
    void RpcFarmhandJumpFence(uint buildingId)
    {
        if (MilkNetworkManager.singleton.IsHost)
            return;
        if (!BaseStageScript.HasInstance || StageScript.Instance.FarmData == null)
            return;

        BaseBuilding buildingBase = StageScript.Instance.FarmData.GetBuilding(buildingId);
        Building building = buildingBase as Building;
        if (building == null)
            return;

        RemoteFarmhandScript farmhand = building.Farmhand as RemoteFarmhandScript;
        if (farmhand == null)
            return;

        farmhand.StartJumpFence();
    }

    /// <summary>
    /// Farmhands are addressed by their Building's Id, because receivers read building.Farmhand.
    /// Each Send method in this group wraps exactly one Command.
    /// </summary>
    public void SendFarmhandStartWork(FarmhandScript farmhand, FarmTileId tile)
    {
        CmdFarmhandStartWork(farmhand.Building.Id, tile);
    }

    public void SendFarmhandIdle(FarmhandScript farmhand)
    {
        CmdFarmhandIdle(farmhand.Building.Id);
    }

    public void SendFarmhandPerformWork(FarmhandScript farmhand, FarmTileId farmTile)
    {
        CmdFarmhandPerformWork(farmhand.Building.Id, farmTile);
    }

    public void SendFarmhandGoToTile(FarmhandScript farmhand, FarmTileId farmTile)
    {
        CmdFarmhandGoToTile(farmhand.Building.Id, farmTile);
    }

    public void SendFarmhandTeleport(FarmhandScript farmhand, FarmTileId farmTile)
    {
        CmdFarmhandTeleport(farmhand.Building.Id, farmTile);
    }

    public void SendFarmhandStartTeleport(FarmhandScript farmhand)
    {
        CmdFarmhandStartTeleport(farmhand.Building.Id);
    }

    public void SendFarmhandJumpFence(FarmhandScript farmhand)
    {
        CmdFarmhandJumpFence(farmhand.Building.Id);
    }

    /// <summary>
    /// This is the scratch list shared by the farm-tile handlers. It is cleared and refilled on
    /// every message and passed by reference to the player methods.
    /// </summary>
    List<Logic.Farm.FarmTile> tempTileList = new List<Logic.Farm.FarmTile>();
    /// <summary>
    /// This is the house-tile counterpart of tempTileList, with the same clear-then-fill use in the
    /// house work handlers.
    /// </summary>
    List<HouseTile> tempHouseTileList = new List<HouseTile>();

    /// <summary>
    /// This is the flat, serializable form of a HouseTile: the owning house's building id plus
    /// integer x and y. Receivers turn it back into a tile with FarmData.GetBuilding and
    /// HouseData.GetTile.
    /// </summary>
    [System.Serializable]
    public struct HouseTileData
    {
        public uint houseId;
        public int valueX;
        public int valueY;

        public HouseTileData(Logic.Farm.House.HouseTile houseTile)
        {
            this.houseId = houseTile.HouseData.Building.Id;
            this.valueX = houseTile.Tile.x;
            this.valueY = houseTile.Tile.y;
        }

        /// <summary>
        /// Exposes houseId under the name the handlers pass to FarmData.GetBuilding.
        /// </summary>
        public uint BuildingId
        {
            get { return houseId; }
        }

        /// <summary>
        /// Rebuilds the tile coordinate on every access from the two ints the network carried. For
        /// example, valueX 3 and valueY 5 give Int2(3,5).
        /// </summary>
        public Lorrevia.Utils.Int2 Value
        {
            get { return new Lorrevia.Utils.Int2(valueX, valueY); }
        }
    }
}
