/*
 * Sets up the menu scene when it loads. Awake confines and shows the cursor, turns off gamepad
 * lights, restores normal time scale and disables any running stage. It then picks the first panel
 * from the static StartPanel request. Start applies the volume settings and reports menu presence
 * for the main player.
 */
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using System.Collections;
using UnityEngine;

internal class MenuScreenScript : MonoBehaviour
{
    public enum MainMenuStartPanels
    {
        Default,
        MainMenu,
        JoinInvited,
        JoinPartyGame,
        JoinParty,
        Disconnected,
        SaveError,
        LoadError,
        Dedicated,
        Intro
    }

    /// <summary>
    /// Static, so a value set before the menu scene loads is still there when Awake reads it; Awake
    /// reads it once and then resets it.
    /// </summary>
    public static MenuScreenScript.MainMenuStartPanels StartPanel;

    public static MenuScreenScript.MainMenuStartPanels PreviousStartPanel = MenuScreenScript.MainMenuStartPanels.Default;

    private void Awake()
    {
        PanelManager panelManager = GetComponent<PanelManager>();
        GameInit.Instance.CursorLockMode = CursorLockMode.Confined;
        GameInit.Instance.ShowCursor = true;
        Gamepad.TurnOffLight(InputManager.PlayerIndices);
        Time.timeScale = 1.0f;
        if (StageScript.Instance != null) StageScript.Instance.Disable();
        switch (MenuScreenScript.StartPanel)
        {
            case MenuScreenScript.MainMenuStartPanels.Default:
                // Auto-config opens only when the global config exists, has loaded and asks for
                // initial setup; in every other case the title panel opens.
                if (Config.GlobalConfig.Instance != null && Config.GlobalConfig.Instance.ConfigLoaded &&
                    Config.GlobalConfig.Instance.DoInitialConfig)
                {
                    panelManager.StartPanel = "UI/Menu/AutoConfig";
                }
                else
                {
                    panelManager.StartPanel = "UI/Menu/Title";
                }
                break;
            // Every value without its own case lands here: MainMenu, Intro and the three error
            // values. The game manager is cleared and the main menu opens, and Disconnected,
            // LoadError and SaveError each also queue their localized message box.
            default:
                GameManager.Clear();
                panelManager.StartPanel = "UI/Menu/MainMenu";
                if (StartPanel == MenuScreenScript.MainMenuStartPanels.Disconnected)
                {
                    StartCoroutine(ShowMessageBox(Localization.Get("DisconnectedTitle", true), Localization.Get("DisconnectedText", true)));
                }
                else if (StartPanel == MenuScreenScript.MainMenuStartPanels.LoadError)
                {
                    StartCoroutine(ShowMessageBox(Localization.Get("FarmLoadErrorTitle", true), Localization.Get("FarmLoadErrorText", true)));
                }
                else if (StartPanel == MenuScreenScript.MainMenuStartPanels.SaveError)
                {
                    StartCoroutine(ShowMessageBox(Localization.Get("FarmSaveErrorTitle", true), Localization.Get("FarmSaveErrorText", true)));
                }
                break;
            case MenuScreenScript.MainMenuStartPanels.JoinParty:
            case MenuScreenScript.MainMenuStartPanels.JoinInvited:
            case MenuScreenScript.MainMenuStartPanels.JoinPartyGame:
                panelManager.StartPanel = "UI/Menu/NetworkStatus";
                break;
            case MenuScreenScript.MainMenuStartPanels.Dedicated:
                panelManager.StartPanel = "UI/Menu/DedicatedServer";
                break;
        }
        // The request is kept as PreviousStartPanel and cleared. A later menu load without a new
        // request then takes the Default path.
        MenuScreenScript.PreviousStartPanel = MenuScreenScript.StartPanel;
        MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.Default;
    }

    private IEnumerator ShowMessageBox(string title, string text)
    {
        // Waiting for the end of the frame means the box is requested only after the rest of this
        // frame's startup has run.
        yield return new WaitForEndOfFrame();
        GetComponent<PanelManager>().ShowMessageBox(title, text);
        yield break;
    }

    private void Start()
    {
        // Once the per-game config is initialized its values are used, otherwise the global ones.
        float volume = Config.GameConfig.Initialized ? Config.GameConfig.MusicVolume : Config.GlobalConfig.MusicVolume;
        float volume2 = Config.GameConfig.Initialized ? Config.GameConfig.SoundVolume : Config.GlobalConfig.SoundVolume;
        float volume3 = Config.GameConfig.Initialized ? Config.GameConfig.MenuVolume : Config.GlobalConfig.MenuVolume;
        JukeboxScript.SetMusicVolume(volume);
        JukeboxScript.SetSoundVolume(volume2);
        JukeboxScript.SetMenuVolume(volume3);
        // Presence is reported only when a main player index is set.
        if (GameManager.MainPlayerIndex != null)
        {
            PlatformInterface.Instance.SetPresence(GameManager.MainPlayerIndex.Value, "Menu");
        }
    }
}
