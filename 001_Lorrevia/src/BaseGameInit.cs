/*
 * Boots the game once per process and then does its per-frame housekeeping. Awake keeps a single
 * static instance and logs machine details. It then brings up Steam, networking, gamepads, config
 * and invite handlers in a fixed order. If any of that throws, it records the exception, sets
 * InitializationError and disables the component. Update pumps the platform and input, switches
 * button glyphs between keyboard and gamepad sets through UpdateFonts, applies cursor lock and
 * auto-hide, and pushes a panel when the main player's gamepad drops. Invite callbacks store their
 * arguments for later readers, and a main-player sign-out clears the game and returns to the menu.
 */
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.Game.Network.Session;
using Lorrevia.Game.Steam;
using Lorrevia.Game.Steam.Network;
using Lorrevia.Game.Storage;
using Lorrevia.Game.Tasks;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using Lorrevia.Input.SDL2;
using System;
using System.Collections;
using System.Linq;

using Config;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Profiling;

public abstract partial class BaseGameInit : MonoBehaviour
{
    /// <summary>
    /// Mouse position seen on the previous CheckHideMouse call; a change refreshes lastMouseMove.
    /// </summary>
    private Vector3 lastMousePosition;
    [Header("UI Panels")]
    public string GamepadDisconnectedPanel = "UI/Menu/GamepadDisconnected";
    public string DataCorruptedPanel = "UI/Menu/DataCorrupted";

    /// <summary>
    /// Real time of the last mouse movement or left/right button press; the cursor hides once 1.5
    /// seconds pass without one.
    /// </summary>
    private float lastMouseMove = 0;
    /// <summary>
    /// Mode that CheckHideMouse applies to Cursor.lockState, which differs from requestedLockMode
    /// when a Confined request is turned into None because LockCursor is off.
    /// </summary>
    private CursorLockMode lockMode;
    /// <summary>
    /// Last value given to the CursorLockMode setter, kept so OnSettingsChanged can re-evaluate it
    /// after LockCursor changes.
    /// </summary>
    private CursorLockMode requestedLockMode;
    private bool showCursor = true;
    /// <summary>
    /// Copy of GlobalConfig LockCursor, refreshed on config load and settings change; false turns
    /// Confined requests into None.
    /// </summary>
    private bool lockCursor = true;

    /// <summary>
    /// True while the gamepad glyph set is shown; a gamepad button in Update sets it, and any
    /// keyboard event in CheckAnyKeyPressed clears it.
    /// </summary>
    private bool gamepadInput = false;
    private GamepadTypes gamepadType;
    /// <summary>
    /// Reused for every Event.PopEvent call in CheckAnyKeyPressed.
    /// </summary>
    Event anyKeyEvent = new Event();
    /// <summary>
    /// Real time of the last switch to gamepad glyphs; Update waits 0.5 seconds after it before
    /// switching again.
    /// </summary>
    private float lastControllerFontUpdate;

    /// <summary>
    /// Invite arguments stored by the accept handlers, kept until the matching Clear method sets
    /// them to null.
    /// </summary>
    private InviteAcceptedArgs inviteAccepted;
    private InviteAcceptedArgs invitePartyAccepted;
    private PartyJoinGameArgs partyJoinGameArgs;

    public abstract string GameName { get; }
    /// <summary>
    /// Cast to uint and passed to SteamPlatformInterface.Init.
    /// </summary>
    public abstract int SteamAppId { get; }

    protected bool initializationError;
    protected Exception initializationException;

    /// <summary>
    /// Set by the first Awake; any later copy destroys its own GameObject.
    /// </summary>
    protected static BaseGameInit instance;

    public virtual bool EnableGoogleAnalytics { get { return false; } }

    protected virtual void Preload()
    {
    }

    protected virtual void OnInitializePlayerData()
    {
    }

    /// <summary>
    /// Only the main player's sign-out matters; with no main player set, nothing happens.
    /// </summary>
    void OnSignedOut(PlayerIndex playerIndex, ISignedInGamer gamer)
    {
        if (GameManager.MainPlayerIndex.HasValue)
        {
            if (playerIndex == GameManager.MainPlayerIndex.Value)
            {
                StartCoroutine(BackToPlayerSelect());
            }
        }
    }

    protected virtual void OnSignOut()
    {
        Application.LoadLevel("MainMenu");
    }

    /// <summary>
    /// Resets the session one frame later. It sets the time scale back to 1 so a paused game does
    /// not stay frozen, clears game, player and input index state, then calls OnSignOut, which
    /// loads the menu by default. The message box waits a further frame so it is shown after that
    /// call.
    /// </summary>
    private IEnumerator BackToPlayerSelect(bool showSignedOutMessage=true)
    {
        Debug.Log("Signing out Main player");
        yield return new WaitForEndOfFrame();

        Debug.Log("Clearing game");
        Time.timeScale = 1;

        GameManager.Clear();
        GameManager.ClearMainPlayer();
        InputManager.ClearIndices();

        OnSignOut();

        if(showSignedOutMessage)
        {
            yield return new WaitForEndOfFrame();
            PanelManager.Instance.ShowMessageBox(Localization.Get("SignedOutTitle").ToUpper(), Localization.Get("SignedOutText"));
        }
    }

    public bool ShowCursor
    {
        get { return showCursor; }
        set { showCursor = value; }
    }

    public CursorLockMode CursorLockMode
    {
        get { return lockMode; }
        // A Confined request becomes None when lockCursor is false, and Locked and None pass
        // through unchanged; the request itself is always remembered.
        set {
            requestedLockMode = value;
            if (value == CursorLockMode.Confined)
            {
                lockMode = lockCursor ? CursorLockMode.Confined : CursorLockMode.None;
            }
            else
            {
                lockMode = value;
            }
        }
    }

    public bool GamepadInput
    {
        get
        {
            return gamepadInput;
        }
    }

    public GamepadTypes GamepadType
    {
        get
        {
            return gamepadType;
        }
    }

    /// <summary>
    /// Runs every frame. It acts only when the main player's gamer has a defined main gamepad that
    /// reports disconnected, and the current panel is absent or has ExitOnGamepadDisconnect set.
    /// </summary>
    private void CheckGamepadDisconnect()
    {
        if (GameManager.MainPlayerIndex.HasValue && PanelManager.Instance != null)
        {
            var gamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
            if (gamer == null)
                return;

            if (gamer.MainGamepad.HasValue)
            {
                if (gamer.MainGamepad.Value != GamepadIndex.Undefined)
                {
                    if (!Gamepad.Instance(gamer.MainGamepad.Value).Connected)
                    {
                        if (PanelManager.Instance.CurrentPanel == null || PanelManager.Instance.CurrentPanel.ExitOnGamepadDisconnect)
                        {
                            Debug.Log("Loading Gamepad disconnected panel - Previous panel: " + (PanelManager.Instance.CurrentPanel != null ? PanelManager.Instance.CurrentPanel.name : string.Empty));

                            // While the stage is loading, no panel is pushed. While playing, the
                            // stage is paused here and WasPaused=false tells the panel the stage
                            // was running. With no stage or any other state, WasPaused stays true.
                            bool mustLoadPanel = true;
                            bool wasPaused = true;
                            if (BaseStageScript.HasInstance)
                            {
                                switch (BaseStageScript.Instance.BaseState)
                                {
                                    case BaseStageScript.BaseStageState.Loading:
                                        mustLoadPanel = false;
                                        break;

                                    case BaseStageScript.BaseStageState.Playing:
                                        wasPaused = false;
                                        StageScript.Instance.Pause();
                                        break;
                                }
                            }

                            if (mustLoadPanel)
                            {
                                GameObject obj = PanelManager.Instance.Push(GamepadDisconnectedPanel);
                                GamepadDisconnectedScript panelScript = obj.GetComponent<GamepadDisconnectedScript>();
                                panelScript.WasPaused = wasPaused;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Skipped entirely when Unity runs with a Null graphics device.
    /// </summary>
    private void CheckHideMouse()
    {
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
        {
            return;
        }

        var oldLockMode = Cursor.lockState;

        // A direct switch between Confined and Locked goes through None for one frame; on the next
        // call None is the old state, so lockMode is applied.
        if (oldLockMode == CursorLockMode.Confined && lockMode == CursorLockMode.Locked)
        {

            Cursor.lockState = CursorLockMode.None;
        }
        else if (oldLockMode == CursorLockMode.Locked && lockMode == CursorLockMode.Confined)
        {

            Cursor.lockState = CursorLockMode.None;
        }
        else
        {
            Cursor.lockState = lockMode;
        }

        // A Locked cursor or ShowCursor false hides the cursor outright, skipping the idle timer.
        if (lockMode == CursorLockMode.Locked || !ShowCursor)
        {
            Cursor.visible = false;
            return;
        }

        var currentMousePosition = Input.mousePosition;

        if (currentMousePosition != lastMousePosition)
        {
            lastMousePosition = currentMousePosition;
            lastMouseMove = Time.realtimeSinceStartup;
        }

        if (Input.GetMouseButton(0) || Input.GetMouseButton(1)) //left or right
        {
            lastMouseMove = Time.realtimeSinceStartup;
        }

        // Just after leaving Locked, the idle timer is reset to 0 and visibility stays as the
        // Locked branch left it (hidden). From the next call, the 1.5 s check keeps the cursor
        // hidden until the mouse moves or a button is held.
        if (oldLockMode != lockMode && oldLockMode == CursorLockMode.Locked)
        {
            lastMouseMove = 0;
            return;
        }

        // Example: last movement at 10.0 s real time, now 11.6 s, so 1.6 >= 1.5 and the cursor is
        // hidden.
        if ((Time.realtimeSinceStartup - lastMouseMove) >= 1.5f)
        {
            Cursor.visible = false;
        }
        else
        {
            Cursor.visible = true;
        }
    }

    /// <summary>
    /// Maps text placeholders to sprite names for the current input. Any gamepad type other than
    /// PS4, including XBox360, uses the XboxOne_ prefix. The first group follows gamepadInput and
    /// falls back to keys or mouse buttons, while the {Gamepad_...} group always uses the gamepad
    /// prefix.
    /// </summary>
    protected virtual void UpdateFonts()
    {
        Debug.Log("Updating font (Gamepad " + (gamepadInput ? "ON" : "OFF") + ")");

        Localization.SetSpriteAlias("{Escape}", "Key_Escape");
        string prefix;
        switch (gamepadType)
        {
            case GamepadTypes.XBox360:
            case GamepadTypes.XBoxOne:
            default:
                prefix = "XboxOne_";
                break;
            case GamepadTypes.PS4:
                prefix = "PS4_";
                break;
        }

        Localization.SetSpriteAlias("{Interact}", gamepadInput ? prefix + "Gamepad_A" : "Key_Enter");
        Localization.SetSpriteAlias("{Secondary}", gamepadInput ? prefix + "Gamepad_X" : "Key_Control");
        Localization.SetSpriteAlias("{Terciary}", gamepadInput ? prefix + "Gamepad_Y" : "Key_Alt");

        Localization.SetSpriteAlias("{Cancel}", gamepadInput ? prefix + "Gamepad_B" : "Key_Escape");
        Localization.SetSpriteAlias("{NextPage}", gamepadInput ? prefix + "Gamepad_RightShoulder" : "Key_PgDown");
        Localization.SetSpriteAlias("{PrevPage}", gamepadInput ? prefix + "Gamepad_LeftShoulder" : "Key_PgUp");

        Localization.SetSpriteAlias("{Mouse_Terciary}", gamepadInput ? prefix + "Gamepad_Y" : "Mouse_Button2");
        Localization.SetSpriteAlias("{Mouse_Fourth}", gamepadInput ? prefix + "Gamepad_LeftStick" : "Mouse_Button2");

        Localization.SetSpriteAlias("{Gamepad_ButtonA}", prefix + "Gamepad_A");
        Localization.SetSpriteAlias("{Gamepad_ButtonX}", prefix + "Gamepad_X");
        Localization.SetSpriteAlias("{Gamepad_ButtonY}", prefix + "Gamepad_Y");
        Localization.SetSpriteAlias("{Gamepad_Start}", prefix + "Gamepad_Start");
        Localization.SetSpriteAlias("{Gamepad_ButtonB}", prefix + "Gamepad_B");
        Localization.SetSpriteAlias("{Gamepad_LStick}", prefix + "Gamepad_LStick");
        Localization.SetSpriteAlias("{Gamepad_RStick}", prefix + "Gamepad_RStick");
        Localization.SetSpriteAlias("{Gamepad_LeftShoulder}", prefix + "Gamepad_LeftShoulder");
        Localization.SetSpriteAlias("{Gamepad_RightShoulder}", prefix + "Gamepad_RightShoulder");
        Localization.SetSpriteAlias("{Gamepad_LT}", prefix + "Gamepad_LT");
        Localization.SetSpriteAlias("{Gamepad_RT}", prefix + "Gamepad_RT");
    }

    /// <summary>
    /// Callback handed to GlobalConfig.LoadConfig in Awake; applies the saved volumes, cursor
    /// locking, frame rate and glyphs.
    /// </summary>
    private void OnConfigLoaded()
    {
        JukeboxScript.SetSoundVolume(GlobalConfig.SoundVolume);
        JukeboxScript.SetMusicVolume(GlobalConfig.MusicVolume);
        JukeboxScript.SetMenuVolume(GlobalConfig.MenuVolume);

        lockCursor = GlobalConfig.Instance.LockCursor;

        UpdateFramerate();
        UpdateFonts();
    }

    private void OnSettingsChanged()
    {
        lockCursor = GlobalConfig.Instance.LockCursor;
        // Re-applies the requested mode so a changed LockCursor setting takes effect; a Locked
        // cursor is left alone.
        if (lockMode != CursorLockMode.Locked)
            CursorLockMode = requestedLockMode;

        UpdateFramerate();
        UpdateFonts();
    }

    /// <summary>
    /// Uses TargetFramerate while focused and BGFramerate otherwise; OnApplicationFocus calls it on
    /// each focus change.
    /// </summary>
    protected void UpdateFramerate()
    {
        if(Application.isFocused)
            Application.targetFrameRate = GlobalConfig.Instance.TargetFramerate;
        else
            Application.targetFrameRate = GlobalConfig.Instance.BGFramerate;
    }

    /// <summary>
    /// Drains Unity's event queue and stops at the first key event, switching back to keyboard
    /// glyphs. Non-key events popped before it are discarded, and events after it stay queued.
    /// </summary>
    private void CheckAnyKeyPressed()
    {
        while (Event.GetEventCount() > 0)
        {
            if (Event.PopEvent(anyKeyEvent) && anyKeyEvent.isKey)
            {
                gamepadInput = false;
                UpdateFonts();
                return;
            }
        }
    }

    void OnApplicationFocus(bool isFocused)
    {
        if (PlatformInterface.Instance != null && GamepadManager.Instance != null)
        {
            if(isFocused)
                Debug.Log("Won focus");
            else
                Debug.Log("Lost focus");

            // Input stays off while the window is unfocused or while the platform guide is
            // visible.
            InputManager.Instance.Enabled = isFocused && !PlatformInterface.Instance.IsGuideVisible;
            UpdateFramerate();
            // A locked cursor is relaxed to Confined on regaining focus; CheckHideMouse later
            // steps it back to lockMode.
            if (isFocused && Cursor.lockState==CursorLockMode.Locked)
                Cursor.lockState = CursorLockMode.Confined;
        }
    }

    void UpdatePlatform()
    {
        if(PlatformInterface.Instance!=null)
            PlatformInterface.Instance.Update();
    }

    protected virtual void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit");

        // Tasks are ended first, with UpdatePlatform handed to EndAllTasks, before the gamepad,
        // storage and platform objects are disposed; in the editor the platform interface is not
        // disposed.
        TaskManager.Instance.EndAllTasks(UpdatePlatform);

        if (GamepadManager.Instance != null)
            GamepadManager.Instance.Dispose();

        if (StorageManager.Instance != null)
            StorageManager.Instance.Dispose();

        if (!Application.isEditor && PlatformInterface.Instance != null)
            PlatformInterface.Instance.Dispose();
    }

    /// <summary>
    /// Any exception thrown here propagates to Awake's catch and marks initialization as failed.
    /// </summary>
    void InitializePlatform()
    {
        SteamPlatformInterface.InitResult initResult = SteamPlatformInterface.Init(this, (uint)SteamAppId);
        if (initResult == SteamPlatformInterface.InitResult.ErrorInitializing)
            throw new Exception("Error initializing Steam. Start steam before running the game.");

        else if (initResult == SteamPlatformInterface.InitResult.CloseProcess)
        {
            // On CloseProcess a quit is requested, and the thrown exception still stops the rest
            // of Awake's setup.
            Debug.Log("Steam asked the game to close, closing!");
            Application.Quit();
            throw new Exception("Please start the game from the Steam interface.");
        }

        Debug.Log(Time.realtimeSinceStartup + " - Steam API initialized");

        SteamNetworkInterface.Init();

        // -disableController swaps the SDL2 gamepad manager for the dummy one.
        bool useSDL2Gamepad = true;

        string[] arguments = System.Environment.GetCommandLineArgs();
        if (arguments.Contains("-disableController"))
        {
            useSDL2Gamepad = false;
        }

        // -profile writes a binary profiler log named profile, and only in debug builds.
        if (Debug.isDebugBuild)
        {
            if (arguments.Contains("-profile"))
            {
                Profiler.logFile = "profile";
                Profiler.enableBinaryLog = true;
                Profiler.enabled = true;
            }
        }

        if (useSDL2Gamepad)
            SDL2GamepadManager.Init();
        else
            DummyGamepadManager.Init();

        PlatformInterface.Instance.InitStatManager();
        PlatformInterface.Instance.InitAwardManager();
        PlatformInterface.Instance.InitDLCManager();

        var mainGamer = PlatformInterface.Instance.GetGamer(PlayerIndex.One);
        // OnInitializePlayerData runs only after player one is asked for a storage device; if that
        // device is already ready, or there is no gamer, it is not called here.
        if (mainGamer != null && !StorageManager.Instance.PlayerStorageDeviceReady(mainGamer.PlayerIndex))
        {
            StorageManager.Instance.AskForStorageDevice(mainGamer.PlayerIndex, (device, who) =>
            {
                OnInitializePlayerData();
            });
        }
    }

    void SetupInvites()
    {
        if (NetworkInterface.Instance != null)
        {
            NetworkInterface.Instance.RegisterInviteAccepted(_InviteAccepted);
            NetworkInterface.Instance.RegisterPartyInviteAccepted(_PartyInviteAccepted);
        }
    }

    public InviteAcceptedArgs InviteAccepted
    {
        get
        {
            return inviteAccepted;
        }
    }

    public void ClearInviteAccepted()
    {
        inviteAccepted = null;
    }

    public InviteAcceptedArgs InvitePartyAccepted
    {
        get
        {
            return invitePartyAccepted;
        }
    }
    public void ClearInvitePartyAccepted()
    {
        invitePartyAccepted = null;
    }

    public PartyJoinGameArgs PartyJoinGameArgs
    {
        get
        {
            return partyJoinGameArgs;
        }
    }

    public void ClearPartyJoinGameArgs()
    {
        partyJoinGameArgs = null;
    }

    /// <summary>
    /// onFinished runs after the message box closes when the account is restricted and a
    /// PanelManager exists, and immediately otherwise.
    /// </summary>
    public void ShowOnlineRestrictionMessage(PlayerIndex player, Action onFinished = null)
    {
        OnlineRestrictionNotifyResult session_result = PlatformInterface.Instance.ShowOnlineRestrictionMessage(player);
        if (session_result == OnlineRestrictionNotifyResult.RestrictedFromAccount && PanelManager.Instance != null)
        {
            PanelManager.Instance.ShowMessageBox(Localization.Get("OnlineRestrictionTitle"), 
                Localization.Get("OnlineRestrictionText"), (b) =>
            {
                if (onFinished != null)
                    onFinished();
            });
        }
        else
        {
            if (onFinished != null)
                onFinished();
        }
    }

    /// <summary>
    /// Stores the invite, then joins straight away only when it is for the main player and online
    /// sessions are allowed. With no main player set, the nullable comparison is false and the main
    /// menu loads on its default panel. Exceptions are logged, not rethrown.
    /// </summary>
    private void _InviteAccepted(object sender, InviteAcceptedArgs args)
    {
        try
        {
            Debug.Log("[Network]Invite accepted! Gamer: " + args.Gamer.Gamertag);

            inviteAccepted = args;

            PlayerIndex? player = GameManager.MainPlayerIndex;
            if (player == args.Gamer.PlayerIndex)
            {
                var gamer = PlatformInterface.Instance.GetGamer(args.Gamer.PlayerIndex);
                if (gamer != null && !gamer.AllowOnlineSessions)
                {
                    ShowOnlineRestrictionMessage(args.Gamer.PlayerIndex, null);
                }
                else
                {
                    JoinInvited();
                }
            }
            else
            {
                MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.Default;
                SceneManager.LoadScene("MainMenu");
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Same flow as _InviteAccepted, but it stores invitePartyAccepted and calls JoinPartyInvited,
    /// which is empty in this class.
    /// </summary>
    private void _PartyInviteAccepted(object sender, InviteAcceptedArgs args)
    {
        try
        {
            Debug.Log("[Network]Party invite accepted! Gamer: " + args.Gamer.Gamertag);

            invitePartyAccepted = args;

            PlayerIndex? player = GameManager.MainPlayerIndex;
            if (player == args.Gamer.PlayerIndex)
            {
                var gamer = PlatformInterface.Instance.GetGamer(args.Gamer.PlayerIndex);
                if (gamer != null && !gamer.AllowOnlineSessions)
                {
                    ShowOnlineRestrictionMessage(args.Gamer.PlayerIndex, null);
                }
                else
                {
                    JoinPartyInvited();
                }
            }
            else
            {
                MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.Default;
                SceneManager.LoadScene("MainMenu");
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Needs MainPlayerIndex set; _InviteAccepted calls it only after matching the main player. Any
    /// running game data is taken offline and the game is cleared before a fresh setup is started.
    /// The main menu then opens on its JoinInvited panel.
    /// </summary>
    public virtual void JoinInvited()
    {
        {
            if (GameManager.TryGetGameData<FarmWithFriendsGameData>(out var gameData))
            {
                gameData.StopOnline();
            }
        }
        GameManager.Clear();

        FarmWithFriendsGameSetup setup = new FarmWithFriendsGameSetup(GameManager.MainPlayerIndex.Value);
        GameManager.SetSetup(setup);
        GameManager.StartGame();

        MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.JoinInvited;
        SceneManager.LoadScene("MainMenu");
    }

    public virtual void JoinPartyInvited()
    {
    }

    public virtual void JoinPartyGame(PartyJoinGameArgs inviteArgs)
    {
        
    }

    /// <summary>
    /// Platform, gamepad and input state are updated before the glyph switch below reads button
    /// presses.
    /// </summary>
    protected virtual void Update()
    {
        if (PlatformInterface.Instance != null)
            PlatformInterface.Instance.Update();

        Gamepad.UpdateStatus();
        InputManager.Instance.Update();

        float realtimeSinceStartup = Time.realtimeSinceStartup;

        GamepadIndex index = default(GamepadIndex);
        // Switches to gamepad glyphs when a button is pressed while keyboard glyphs are shown and
        // at least 0.5 s has passed since the last switch. A main player whose gamer has an
        // Undefined main gamepad keeps keyboard glyphs.
        if (Gamepad.AnyButtonPressed(out var pressed, ref index) && !gamepadInput && realtimeSinceStartup - lastControllerFontUpdate >= 0.5f)
        {
            bool assignToGamepad = true;
            if (GameManager.MainPlayerIndex.HasValue)
            {
                if (PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value).MainGamepad == GamepadIndex.Undefined)
                    assignToGamepad = false;
            }
            if (assignToGamepad)
            {
                gamepadInput = true;
                gamepadType = GamepadManager.Instance.GetGamepadType(index);
                lastControllerFontUpdate = realtimeSinceStartup;
                UpdateFonts();
            }
        }
        else if (gamepadInput)
        {
            // In gamepad mode, any keyboard event switches back to keyboard glyphs.
            CheckAnyKeyPressed();
        }

        // Turned back on in any frame where it is found off.
        if (Application.runInBackground == false)
        {
            Application.runInBackground = true;
            Debug.Log("Re-Setting Application.runInBackground to TRUE at: " + Time.realtimeSinceStartup);
        }

        CheckHideMouse();
        CheckGamepadDisconnect();

        if (MilkParty.HasParty)
        {
            MilkParty.Instance.Update();
        }
    }

    public bool InitializationError
    {
        get
        {
            return initializationError;
        }
    }

    public Exception InitializationException
    {
        get
        {
            return initializationException;
        }
    }

    public static BaseGameInit Instance
    {
        get { return instance; }
    }

    protected static bool initialized = false;

    /// <summary>
    /// Destroys duplicates immediately. The static initialized flag limits setup to one run per
    /// process. It is set only after Initialized returns without throwing, and SignedOut is
    /// subscribed last, so an earlier failure skips both.
    /// </summary>
    protected virtual void Awake()
    {
        if (instance == null)
            instance = this;
        else
        {
            DestroyImmediate(gameObject);
            return;
        }

        if (!initialized)
        {
            try
            {
                Debug.Log(Time.realtimeSinceStartup + " - Initializing platform");

                string buildInfo = "Game version: " + GameGlobals.GAME_VERSION + "\n";
                buildInfo += "Date: " + DateTime.UtcNow.ToShortDateString() + " " + DateTime.UtcNow.ToShortTimeString() + "\n";
                buildInfo += "OS: " + SystemInfo.operatingSystem + "\n";
                buildInfo += "Processor: " + SystemInfo.processorType + "\n";
                buildInfo += "System RAM:" + SystemInfo.systemMemorySize + "MB\n";
                buildInfo += "Graphics card: " + SystemInfo.graphicsDeviceName + "\n";
                buildInfo += "Platform: " + (IntPtr.Size == 8 ? "64bit" : "32bit") + "\n";
                buildInfo += "System language: " + Application.systemLanguage + "\n";
                buildInfo += "Resolution: "+Screen.currentResolution.width+"x"+Screen.currentResolution.height + "@" + Screen.currentResolution.refreshRate+" Fullscreen:" + (Screen.fullScreen?"True":"False")+"\n";

                // The same arguments are checked again below for -nostats.
                string[] arguments = System.Environment.GetCommandLineArgs();

                buildInfo += "Arguments:";
                if (arguments.Length > 0)
                {
                    foreach (string argument in arguments)
                    {
                        buildInfo += " " + argument;
                    }
                }
                else
                    buildInfo += " None";
                Debug.Log(buildInfo);

                GameGlobals.Init();

                InitializePlatform();

                GlobalConfig.LoadConfig(OnConfigLoaded);
                GameControllerManager.Init();

                Application.runInBackground = true;
                Application.backgroundLoadingPriority = ThreadPriority.High;

                // The analytics prefab is loaded from Resources only when the subclass enables it
                // and -nostats is absent.
                if (EnableGoogleAnalytics && !arguments.Contains("-nostats"))
                {
                    var gaPrefab = Resources.Load<GameObject>("GoogleAnalytics");
                    GameObject ga = Instantiate(gaPrefab);
                    ga.GetComponent<GoogleAnalyticsV4>().bundleVersion = GameGlobals.GAME_VERSION;
                    ga.SetActive(true);
                }

                Preload();

                //Setup invites
                SetupInvites();

                Initialized();
                initialized = true;

                PlatformInterface.Instance.SignedOut += OnSignedOut;
            }
            catch (Exception ex)
            {
                // The failure is kept for the InitializationError and InitializationException
                // readers, and the component is disabled so Update no longer runs.
                initializationException = ex;
                Debug.LogException(ex, this);
                initializationError = true;
                enabled = false;
            }
        }

        // Kept across scene loads whether or not setup succeeded.
        GameObject.DontDestroyOnLoad(gameObject);

        if (!initializationError)
        {
            UpdateFonts();
        }

        // The screen never sleeps, and the cursor starts Confined whenever a graphics device
        // exists.
        Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;
        if (SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.Null)
            Cursor.lockState = CursorLockMode.Confined;
        
    }

    protected virtual void Initialized()
    {
    }
}
