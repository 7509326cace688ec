/*
 * Runs one farm play session. Awake registers the static instance and starts a coroutine that
 * loads the farm data asynchronously and waits for its callback. The coroutine then builds the
 * farm, players and UI, picks the network logic component by host or client role, switches to
 * Playing and raises OnGameStart. After that the class keeps the player list in step with joins,
 * leaves and farm-data permission changes, and passes changes to the network logic when one is
 * set. Leaving through ExitGame, a save-error dialog or a load error all ends in the private
 * ExitGame overload, which stops the farm and the online session and hands over to the main menu
 * section.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Lorrevia.Game;
using Lorrevia.Utils;
using Lorrevia.GameUtils.Input;
using Logic;
using Config;
using Logic.Farm;
using Logic.Mode;
using FarmWithFriends.Characters;
using Logic.Mode.Multiplayer;
using Lorrevia.GameUtils.Mode;
using Logic.Game;
using Logic.Farm.Buildings;

public class StageScript : BaseStageScript {

    /// <summary>
    /// Set in Awake, so Instance returns the StageScript that awoke most recently.
    /// </summary>
    private static StageScript instance;

    private FarmScript farmScript;
    private LocalPlayerScript localPlayerScript;

    private FarmData farmData;
    private HouseDataView house;

    private bool isOnline;
    private FWFNetworkLogicBehaviour networkLogic;

    /// <summary>
    /// Holds local and remote players in load order. LoadPlayer appends to it and RemovePlayer
    /// takes players out.
    /// </summary>
    private List<PlayerScript> playerList = new List<PlayerScript>();
    /// <summary>
    /// Filled only on the host, for network players. Entries stay in the list after a player leaves
    /// and are marked through Leave instead of being removed.
    /// </summary>
    private List<RecentPlayer> recentPlayers = new List<RecentPlayer>();

    private GameAnalytics analytics;

    /// <summary>
    /// Set true only after the load coroutine finishes without error. It can also be written
    /// through Loaded.
    /// </summary>
    private bool loaded = false;
    private bool photoMode = false;
    private PhotoMode photoModeBehaviour = null;

    public FarmScript FarmScript { get { return farmScript; } }
    public LocalPlayerScript LocalPlayer { get { return localPlayerScript; } }
    public bool HasLocalPlayer { get { return localPlayerScript != null; } }

    public FarmData FarmData { get { return farmData; } }
    public HouseDataView CurrentHouse {  get { return house; } }

    public bool IsOnline { get { return isOnline; } }
    /// <summary>
    /// An offline session counts as host, so host-only branches such as choosing
    /// LocalFarmhandScript also run offline.
    /// </summary>
    public bool IsHost {
        get {
            return (!isOnline || MilkNetworkManager.singleton.IsHost);
        }
    }
    public FWFNetworkLogicBehaviour NetworkLogic { get { return networkLogic; } }

    public void SetNetworkLogic(FWFNetworkLogicBehaviour value) {
        networkLogic = value;
    }

    public event Action<PlayerScript, int> OnQuickChatReceived = null;

    public event Action<PlayerScript> OnPlayerAdded = null;
    public event Action<PlayerScript> OnPlayerRemoved = null;
    public event Action OnStageFinished = null;

    public event Action<bool> OnPhotoMode = null;

    public event Action OnGameStart = null;
    public event Action<StageScript> OnDestroyed = null;

    public event Action OnTutorialComplete = null;
    public event Action OnSkipTutorial = null;

    /// <summary>
    /// The instance is assigned before the coroutine starts, so code reached in the coroutine's
    /// first synchronous step can already find it through Instance.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        instance = this;
        StartCoroutine(SetGameStage());
    }

    public GameAnalytics Analytics { get { return analytics; } }
    public bool Loaded { get { return loaded; } set { loaded = value; } }

    /// <summary>
    /// Runs once per stage. It attaches to the round, starts the farm load, hooks the farm data
    /// events, and polls at end of frame until the load callback fires. It then builds the scene
    /// inside a try block, so any exception leads to FarmLoadError and the coroutine stops before
    /// the state becomes Playing.
    /// </summary>
    private IEnumerator SetGameStage() {

        FarmWithFriendsGameRound fwfGameRound;
        if (!GameManager.TryGetCurrentRound(out fwfGameRound)) {
            Debug.LogError("Game not properly set up!");
        }

        fwfGameRound.SetStage(this);
        isOnline = fwfGameRound.GameData.IsOnline;

        bool farmLoaded = false;
        bool farmError = false;

        Debug.Log(Time.realtimeSinceStartup + " - Load Farm Data - Frame: " + Time.frameCount);
        // The returned FarmData is used at once for event hooks. Completion is signalled only
        // through the callback, which sets the two flags the wait loop reads.
        farmData = fwfGameRound.StageParameters.Farm.LoadFarm((f, success) =>
        {
            farmLoaded = true;
            farmError = !success;
        });

        farmData.OnPlayerPermissionsChanged += FarmData_OnPlayerPermissionsChanged;
        farmData.OnPermissionsChanged += FarmData_OnPermissionsChanged;

        FarmData.OnSaveError += FarmData_OnSaveError;

        // At least one frame passes before the flag is first checked, and the check repeats at the
        // end of every frame. If the callback never fires, the coroutine stays in this loop.
        yield return new WaitForEndOfFrame();
        while (!farmLoaded) {
            yield return new WaitForEndOfFrame();
        }

        // A failed load exits to the main menu with the LoadError panel, and no part of the level
        // is built.
        if (farmError) {
			FarmLoadError();
            yield break;
        }

        Debug.Log(Time.realtimeSinceStartup + " - Load Level - Frame: " + Time.frameCount);
        try {
            LoadFarm();
            foreach (PlayerSelection ps in fwfGameRound.StageParameters.Players) {
                LoadPlayer(ps);
            }

            // Instantiates the PanelManager prefab that the reward and welcome dialogs shown after
            // loading go through.
            LoadOthers();

            // A client takes the network logic from its own local network player, the host from
            // the server behaviour object. Offline, networkLogic stays null, and the permission
            // handlers check for that.
            if (IsOnline) {
                if (!MilkNetworkManager.singleton.IsHost) {
                    SetNetworkLogic(MilkNetworkManager.singleton.LocalPlayer.GetComponent<FWFNetworkLogicBehaviour>());
                } else {
                    SetNetworkLogic(MilkNetworkManager.singleton.ServerBehaviour.GetComponent<FWFNetworkLogicBehaviour>());
                }
            }

        } catch (Exception e) {
            Debug.LogError(e.Message + " " + e.StackTrace);
            FarmLoadError();
            yield break;
        }

        // Playing and loaded are set only after every load step has succeeded.
        BaseState = BaseStageState.Playing;
        loaded = true;

        // Reports that loading finished through the round's game data, not through the
        // networkLogic field set above.
        if (IsOnline) {
            fwfGameRound.GameData.NetworkLogic.GameLoaded();
        }

        // A local farm may grant a daily reward, shown in a message box. Any other farm may show
        // the farm's welcome message instead. In both cases the local player is held busy in the
        // Dialog state and, once the box closes, resumed at the end of the frame if it still
        // exists.
        if (farmData.IsLocal) {
            FarmMoney rewards;
            if (farmData.CheckRewards(out rewards)) {
                localPlayerScript.Busy(LocalPlayerScript.BusyStates.Dialog);

                PanelManager.Instance.ShowMessageBox(Localization.Get("WelcomeBack"), string.Format(Localization.Get("DailyReward{0}"), rewards.ToString()), (b) =>
                {
                    StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
                    {
                        if (localPlayerScript != null) {
                            localPlayerScript.Resume();
                        }
                    }));
                });
            }
        } else if (farmData.WelcomeMessage.IsValid) {
            localPlayerScript.Busy(LocalPlayerScript.BusyStates.Dialog);
            PanelManager.Instance.ShowMessageBox("UI/Game/WelcomeMessageDialog", Localization.Get("Welcome"), farmData.WelcomeMessage.GetText(), (b) =>
            {
                StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
                {
                    if (localPlayerScript != null) {
                        localPlayerScript.Resume();
                    }
                }));
            });
        }

        // Analytics returns null until this point, so it exists only after a successful load.
        analytics = new GameAnalytics();

        Debug.Log(Time.realtimeSinceStartup + " - Load Finished - Frame: " + Time.frameCount);
        if (OnGameStart != null) OnGameStart();
        
        SetRichPresence();
    }

    /// <summary>
    /// Without a main player index, no presence is set.
    /// </summary>
    private void SetRichPresence() {
        if (!GameManager.MainPlayerIndex.HasValue) {
            return;
        }

        Lorrevia.Game.PlatformInterface.Instance.SetPresence(GameManager.MainPlayerIndex.Value, "Playing");
    }

    /// <summary>
    /// Does nothing without a PanelManager or a local player. Otherwise it blocks the local player
    /// behind a dialog. Confirming resumes play at the end of the frame. Declining leaves for the
    /// main menu without the local farm save that the public ExitGame does.
    /// </summary>
    public void ShowFarmError() {
        if (PanelManager.Instance == null) {
            return;
        }

        if (localPlayerScript == null) {
            return;
        }

        localPlayerScript.Busy(LocalPlayerScript.BusyStates.Dialog);
        PanelManager.Instance.ShowDialog(Localization.Get("FarmSaveErrorTitle"), Localization.Get("FarmSaveErrorText"), true, (b) => {
            if (b) {
                StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
                {
                    if (localPlayerScript != null) {
                        localPlayerScript.Resume();
                    }
                }));
            } else {
                ExitGame(StageLoader.Sections.MainMenu, MenuScreenScript.MainMenuStartPanels.MainMenu);
            }
        });
    }

    private void FarmData_OnSaveError(Exception obj) {
        ShowFarmError();
    }

    /// <summary>
    /// Applies the new permissions to the player in that slot and passes them on to the network
    /// logic. A slot with no loaded player is ignored.
    /// </summary>
    private void FarmData_OnPlayerPermissionsChanged(byte slot, PlayerPermissions permissions) {
        var player = GetPlayerFromSlot(slot);
        if (player != null) {
            player.SetPermissions(permissions);
            if (networkLogic != null) {
                networkLogic.SetPermissions(player.PlayerSlot, player.Permissions);
            }
        }
    }

    /// <summary>
    /// Recomputes the permissions of every loaded player from the farm data, looked up by gamer,
    /// and passes each result to the network logic when one is set.
    /// </summary>
    private void FarmData_OnPermissionsChanged() {
        foreach (var player in playerList) {
            player.SetPermissions(farmData.GetPermissionsForPlayer(player.PlayerSelection.Gamer));
            if (networkLogic != null) {
                networkLogic.SetPermissions(player.PlayerSlot, player.Permissions);
            }
        }
    }

    public List<PlayerScript> Players { get { return playerList; } }

    /// <summary>
    /// Linear search that returns the first non-null player with this slot, or null.
    /// </summary>
    public PlayerScript GetPlayerFromSlot(byte slot) {
        if (playerList == null) {
            return null;
        }
        foreach (PlayerScript player in playerList) {
            if (player != null && player.PlayerSlot == slot) {
                return player;
            }
        }
        return null;
    }

   

    /// <summary>
    /// Players without a gamer are skipped, and the first match on UniqueId is returned.
    /// </summary>
    public PlayerScript GetPlayerFromUniqueId(string uniqueId) {
        if (playerList == null) {
            return null;
        }
        foreach (PlayerScript player in playerList) {
            if (player != null && player.PlayerSelection.Gamer != null && player.PlayerSelection.Gamer.UniqueId == uniqueId) {
                return player;
            }
        }
        return null;
    }

    /// <summary>
    /// Needs farmData to be assigned already, because Initialize receives it.
    /// </summary>
    private void LoadFarm() {
        var farm = new GameObject("Farm");
        var farmScript = farm.AddComponent<FarmScript>();
        farmScript.Initialize(farmData);

        this.farmScript = farmScript;
    }

    /// <summary>
    /// Adds a player after loading, with the same checks and setup as the initial load.
    /// </summary>
    public void AddPlayer(PlayerSelection player) {
        LoadPlayer(player);
    }

    private void LoadPlayer(PlayerSelection player) {

        // A network selection whose slot the network manager does not know is skipped, so no
        // character is created for a player who is not connected.
        if (player.Type == PlayerSelection.PlayerType.Network && IsOnline &&
            MilkNetworkManager.singleton.GetPlayerFromSlot(player.Slot) == null) {
            Debug.Log("Ignoring selection for player " + player.Gamertag + " because it's not present in the NetworkManager!");
            return;
        }

        GameObject prefab = ShopManager.LoadResourceGameObject("base", "Player", "Characters/");
        PlayerScript ps = null;

        var pgo = Instantiate(prefab);
        // The script type sets the role: Local selections get LocalPlayerScript and every other
        // type gets RemotePlayerScript.
        if (player.Type == PlayerSelection.PlayerType.Local) {
            ps = pgo.AddComponent<LocalPlayerScript>();
        } else {
            ps = pgo.AddComponent<RemotePlayerScript>();
        }

        MilkThirdPersonController mtpc = pgo.GetComponent<MilkThirdPersonController>();
        // A zero start position counts as unset, so the farm's default spawn point and yaw are
        // used. Both branches convert the rotation from radians to degrees.
        if (player.SpawnInfo.StartPosition != Vector3.zero) {
            mtpc.SetPosition(player.SpawnInfo.StartPosition, false);
            mtpc.SetRotation(player.SpawnInfo.StartRotation * Mathf.Rad2Deg);
        } else {
            Vector3 startPosition;
            float startYaw;
            farmData.GetDefaultStartPosition(out startPosition, out startYaw);
            mtpc.SetPosition(startPosition, false);
            mtpc.SetRotation(startYaw * Mathf.Rad2Deg);
        }

        // A pet is created only when one is selected and its body is not the default. The pet
        // script type follows the player's role.
        if (player.Avatar.PetSelection != null && !player.Avatar.PetSelection.Body.IsDefault) {
            GameObject petPrefab = ShopManager.LoadResourceGameObject("base", "Pet", "Pets/");
            var petgo = Instantiate(petPrefab);

            PetScript petScript = null;
            if (player.Type == PlayerSelection.PlayerType.Local) {
                petScript = petgo.AddComponent<LocalPetScript>();
            } else {
                petScript = petgo.AddComponent<RemotePetScript>();
            }

            PetBody petBody = petgo.GetComponent<PetBody>();
            petBody.SetPet(player.Avatar.PetSelection, true);

            // The owner is assigned before Respawn is called and before the player receives its
            // pet.
            petScript.Player = ps;
            petScript.Respawn();

            ps.SetPet(petScript);
        }
        

        CharacterBody cb = pgo.GetComponent<CharacterBody>();
        cb.SetAvatar(player.Avatar.Selection, true);

        VehicleBody vb = pgo.GetComponent<VehicleBody>();
        vb.SetVehicle(player.Avatar.VehicleSelection);

        ps.SetSelection(player);
        // Only non-local players hold a reference to the network manager.
        ps.NetworkManager = player.Type == PlayerSelection.PlayerType.Local ? null : MilkNetworkManager.singleton;

        // The local player's GameObject becomes the base stage's Player.
        if (player.Type == PlayerSelection.PlayerType.Local) {
            Player = pgo;
            localPlayerScript = ps as LocalPlayerScript;
        }

        // Network players are recorded as recent players in FarmManager and, on the host, also in
        // this stage's recentPlayers.
        if (player.Type == PlayerSelection.PlayerType.Network && MilkNetworkManager.singleton != null) {
            var mpb = MilkNetworkManager.singleton.GetPlayerFromSlot(ps.PlayerSlot);
            if (mpb != null) {
                FarmManager.Instance.AddRecentPlayer(mpb.Gamer.UniqueId);
            }

            if (IsHost) {
                AddRecentPlayer(mpb);
            }
        }

        // The player is added last, so OnPlayerAdded handlers get a fully set-up player that is
        // already in Players.
        playerList.Add(ps);

        if (OnPlayerAdded != null) OnPlayerAdded(ps);
    }

    public List<RecentPlayer> RecentPlayers {
        get {
            return recentPlayers;
        }
    }

    private void AddRecentPlayer(MilkNetworkPlayerBehaviour mpb) {
        recentPlayers.Add(new RecentPlayer(mpb));
    }

    /// <summary>
    /// Searches from the newest entry and marks only the most recent entry for this gamer that has
    /// not yet left. Example: with entries [A (left), B, A], A leaving marks only the entry at
    /// index 2.
    /// </summary>
    private void PlayerLeft(PlayerScript playerScript) {
        for (var i = recentPlayers.Count - 1; i >= 0; i--) {
            var recentPlayer = recentPlayers[i];
            if (recentPlayer.HasLeft) {
                continue;
            }

            if (recentPlayer.Gamer != playerScript.PlayerSelection.Gamer) {
                continue;
            }

            recentPlayer.Leave();
            break;
        }
    }

    /// <summary>
    /// The PanelManager is always created and renamed to the prefab name, dropping Unity's clone
    /// suffix. On a dedicated server the stage items and the game HUD are left out.
    /// </summary>
    private void LoadOthers() {
        var pm = Resources.Load<GameObject>("UI/PanelManager");
        var pmgo = Instantiate(pm);
        pmgo.name = pm.name;

        if (!GameInit.Instance.DedicatedServer) {
            var prefab = ShopManager.LoadResourceGameObject("base", "StageItems", string.Empty);

            var sigo = Instantiate(prefab, transform);

            PanelManager.Instance.Push("UI/Game/GameHud");
        }
    }

   
    public bool PhotoMode {
        get { return photoMode; }
    }

    public PhotoMode PhotoModeBehaviour {
        get { return photoModeBehaviour; }
    }

    /// <summary>
    /// The behaviour is replaced on every call, so turning photo mode off without an argument
    /// resets it to null.
    /// </summary>
    public void SetPhotoMode(bool value, PhotoMode photoModeBehaviour = null) {
        photoMode = value;
        this.photoModeBehaviour = photoModeBehaviour;

        if (OnPhotoMode != null) {
            OnPhotoMode(value);
        }
    }

    public void TutorialComplete() {
        if (OnTutorialComplete != null) {
            OnTutorialComplete();
        }
    }

    public void SkipTutorial() {
        if (OnSkipTutorial != null) {
            OnSkipTutorial();
        }
    }

    /// <summary>
    /// The host, including offline play, gets LocalFarmhandScript and clients get
    /// RemoteFarmhandScript. Clothes come from the building's random value and the farm's farmhand
    /// selection. The farmhand starts 0.5 units from the building at a random angle. Only an online
    /// host spawns a network view for it.
    /// </summary>
    public FarmhandScript LoadFarmhand(Building building) {
        GameObject prefab = ShopManager.LoadResourceGameObject("base", "Farmhand", "Characters/");
        var clothesDefinition = Resources.Load<FarmhandClothesDefinition>("FarmhandClothes");
        var pgo = Instantiate(prefab);

        FarmhandScript fs = null;
        if (IsHost) {
            fs = pgo.AddComponent<LocalFarmhandScript>();
        } else {
            fs = pgo.AddComponent<RemoteFarmhandScript>();
        }

        CharacterBody cb = pgo.GetComponent<CharacterBody>();

        cb.SetAvatar(clothesDefinition.GetSelection(building.FarmhandRandom, farmData.FarmHeader.FarmhandSelection), true);

        fs.Building = building;
        pgo.transform.position = building.WorldPosition + GameMath.VectorFromAngle(GameMath.RandomAngle(), 0.5f).X0Y();

        if (IsOnline && IsHost) {
            GameManager.GetGameData<FarmWithFriendsGameData>().NetworkLogic.SpawnFarmhandNetworkView(fs);
        }

        return fs;
    }

    /// <summary>
    /// Merges category and message into one index with four messages per category: category 2 and
    /// msg 1 give 9. The sum is an int, so it reaches at most 1275. Messages from unknown slots, or
    /// with no listener, are dropped.
    /// </summary>
    public void QuickChatReceived(byte slot, byte category, byte msg) {
        var player = GetPlayerFromSlot(slot);
        if (player != null && OnQuickChatReceived != null) {
            OnQuickChatReceived(player, (category * 4) + (msg));
        }
    }

    /// <summary>
    /// Ignored once the stage is in the Disabled state. A local farm is saved before leaving. The
    /// disconnected flag only chooses which menu panel opens.
    /// </summary>
    public void ExitGame(bool disconnected = false) {
        if (BaseState == BaseStageState.Disabled) {
            return;
        }

        if (farmScript != null && farmScript.FarmData != null && farmScript.FarmData.IsLocal) {
            farmScript.FarmData.Save(false);
        }

        ExitGame(StageLoader.Sections.MainMenu, disconnected ? MenuScreenScript.MainMenuStartPanels.Disconnected : MenuScreenScript.MainMenuStartPanels.MainMenu);
    }

    /// <summary>
    /// Restores normal time scale, stops the farm and any online session, saves the config and
    /// raises OnStageFinished before disabling the stage. The target section and start panel are
    /// stored in static fields on StageLoader and MenuScreenScript. A new GameObject with an
    /// AudioListener is created, and the loading panel is pushed if a PanelManager exists.
    /// </summary>
    private void ExitGame(StageLoader.Sections loadSection, MenuScreenScript.MainMenuStartPanels startPanel) {
        Debug.Log(Time.realtimeSinceStartup + " - Exiting Game");
        Time.timeScale = 1f;

        if (farmScript != null) {
            farmScript.Stop();
        }

        FarmWithFriendsGameData gameData;
        if (IsOnline && GameManager.TryGetGameData(out gameData)) {
            gameData.StopOnline();
        }

        GameConfig.SaveConfig();
        if (OnStageFinished != null) OnStageFinished();

        Disable();
        StageLoader.LoadSection = loadSection;
        MenuScreenScript.StartPanel = startPanel;

        var ags = new GameObject();
        ags.AddComponent<AudioListener>();
        if (PanelManager.Instance != null) {
            PanelManager.Instance.Push("UI/Menu/Loading");
        }
    }

    public void FarmLoadError() {
		ExitGame(StageLoader.Sections.MainMenu, MenuScreenScript.MainMenuStartPanels.LoadError);
	}

    /// <summary>
    /// Unknown slots are ignored. The player leaves the list and its recent-player entry before
    /// OnPlayerRemoved fires. Its GameObject is destroyed last, so handlers still get a live
    /// object.
    /// </summary>
    public void RemovePlayer(byte slot) {
        Debug.Log("Removing player with slot: " + slot);
        var player = GetPlayerFromSlot(slot);
        if (player != null) {
            playerList.Remove(player);
            PlayerLeft(player);

            if (OnPlayerRemoved != null) OnPlayerRemoved(player);
            Destroy(player.gameObject);
        }
    }

    /// <summary>
    /// Pauses only by putting the local player into the Pause busy state, and returns false in
    /// every case.
    /// </summary>
    public override bool Pause() {
        if (LocalPlayer != null) {
            LocalPlayer.Busy(LocalPlayerScript.BusyStates.Pause);
        }
        return false;
    }

    /// <summary>
    /// Resumes only the local player, if there is one, and returns false in every case.
    /// </summary>
    public override bool Resume() {
        if (LocalPlayer != null) {
            LocalPlayer.Resume();
        }
        return false;
    }

    /// <summary>
    /// Only one house view exists at a time. A house already shown is destroyed, with a warning,
    /// before a new one is built at the fixed house chunk position.
    /// </summary>
    public void ShowHouse(HouseBuilding house) {
        if (this.house != null) {
            Debug.LogWarning("A house is already being shown!");
            Destroy(this.house.gameObject);
        }

        var go = new GameObject("House");
        go.transform.position = GameGlobals.House_BaseChunkPosition;
        this.house = go.AddComponent<HouseDataView>();
        this.house.Initialize(house.HouseData);
    }

    /// <summary>
    /// Does nothing when no house is shown. Clearing the field stops a later ShowHouse from
    /// warning.
    /// </summary>
    public void HideHouse() {
        if (house == null) {
            return;
        }
        Destroy(house.gameObject);
        house = null;
    }

    /// <summary>
    /// Listeners receive OnDestroyed before the base class cleanup runs.
    /// </summary>
    protected override void OnDestroy() {
        if (OnDestroyed != null) OnDestroyed(this);
        base.OnDestroy();
    }

    public static StageScript Instance { get { return instance; } }
}
