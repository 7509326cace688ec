/*
 * Runs one stage as a static instance with an audio mixer and a state of Loading, Playing, Paused,
 * GuidePaused, Disabled or Finished. Awake registers the first instance, loads the mixer from an
 * asset bundle and picks its "Game" and "Pause" snapshots. Pause and GuidePause only act from
 * Playing: they switch instantly to the pause snapshot and stop time. Resume fades back to
 * GameSnapshot over AudioTransitionTime. Player changes and pause/resume are announced through
 * events, and subclasses extend the virtual hooks.
 */
using UnityEngine;
using UnityEngine.Audio;

public class BaseStageScript : MonoBehaviour {
    [AssetBundleId]
    public string MixerAssetBundleId;
    public string MixerId;
    private AudioMixer mixer;

    public AudioMixer Mixer {
        get { return mixer; }
    }

    protected AudioMixerSnapshot MixerGame;
    protected AudioMixerSnapshot MixerMenu;

    protected virtual AudioMixerSnapshot GameSnapshot {
        get { return MixerGame; }
    }

    public const float AudioTransitionTime = 1f;

    #region State

    /// <summary>
    /// Starts as Loading, the enum's zero value, until a subclass or Resume changes it.
    /// </summary>
    private BaseStageState baseState;

    public BaseStageState BaseState {
        get { return baseState; }
        protected set { baseState = value; }
    }

    /// <summary>
    /// GuidePaused counts as paused here too, but neither pause kind can be paused again, since
    /// Pause and GuidePause both require Playing.
    /// </summary>
    public bool IsPaused {
        get {
            return baseState == BaseStageState.Paused || baseState == BaseStageState.GuidePaused;
        }
    }

    public bool IsPlaying {
        get { return baseState == BaseStageState.Playing; }
    }

    public bool IsDisabled {
        get { return baseState == BaseStageState.Disabled; }
    }

    public enum BaseStageState {
        Loading = 0,
        Paused = 1,
        Playing = 2,
        GuidePaused = 3,
        Disabled = 4,
        Finished = 5,
    }

    #endregion

    #region Singleton

    /// <summary>
    /// Set by the first Awake and cleared only by that same object's OnDestroy; later stage objects
    /// neither replace it nor load a mixer.
    /// </summary>
    private static BaseStageScript baseInstance;

    public static BaseStageScript Instance {
        get {
            return baseInstance;
        }
    }

    public static bool HasInstance {
        get { return baseInstance != null; }
    }

    #endregion

    #region Camera

    /// <summary>
    /// Player will be created in stage and might be null.
    /// Please check before use it
    /// </summary>
    public event System.Action<GameObject> OnPlayerSet;

    protected GameObject player;

    public GameObject Player {
        get {
            return player;
        }

        protected set {
            player = value;

            if(OnPlayerSet != null) {
                OnPlayerSet(player);
            }
        }
    }

    #endregion

    protected virtual void Awake() {
        // Make sure there's only one instance of manager
        if(baseInstance == null) {
            baseInstance = this;

            mixer = AssetBundleManager.LoadAsset<AudioMixer>(MixerAssetBundleId, MixerId);
            MixerGame = mixer.FindSnapshot("Game");
            MixerMenu = mixer.FindSnapshot("Pause");
        }

        // Runs for every instance, not just the registered one, so a new stage starts unpaused
        // even if an earlier stage left time at 0.
        Time.timeScale = 1;
        Physics.autoSyncTransforms = true;
    }

    protected virtual void OnDestroy() {
        if(baseInstance == this) {
            baseInstance = null;
        }
    }

    /// <summary>
    /// Creates the UI at most once: skips if a PanelManager exists or the prefab is missing, and
    /// renames the clone to drop the "(Clone)" suffix Instantiate adds.
    /// </summary>
    protected virtual void LoadUI() {
        if(PanelManager.Instance != null) {
            return;
        }

        var updrafts = Resources.Load<GameObject>("UI/PanelManager");

        if(updrafts == null) {
            return;
        }

        panelManager = Instantiate<GameObject>(updrafts);
        panelManager.name = updrafts.name;
    }

    protected virtual void Start() {
    }

    /// <summary>
    /// Called when stage is completed or game over.
    /// Disable everything that is why it is finished.
    /// </summary>
    public virtual void Disable() {
        // State changes before deactivation, so components reacting to SetActive(false) already
        // see IsDisabled.
        baseState = BaseStageState.Disabled;

        if(gameObject != null) {
            gameObject.SetActive(false);
        }

        if(player != null) {
            player.SetActive(false);
        }

        if(panelManager != null) {
            panelManager.SetActive(false);
        }
    }

    public event System.Action OnPause;

    /// <returns><c>true</c>, if pause was enabled, <c>false</c> otherwise.</returns>
    public virtual bool Pause() {
        if(baseState != BaseStageState.Playing) {
            return false;
        }

        MixerMenu.TransitionTo(0);
        if(PauseWithTimeScale) {
            Time.timeScale = 0;
        }

        baseState = BaseStageState.Paused;

        if(OnPause != null) {
            OnPause();
        }

        return true;
    }

    /// <summary>
    /// Like Pause but marks GuidePaused, returns nothing and raises no OnPause, so a later Resume
    /// restores time without OnResume.
    /// </summary>
    public virtual void GuidePause() {
        if(baseState != BaseStageState.Playing) {
            return;
        }

        MixerMenu.TransitionTo(0);
        if(PauseWithTimeScale) {
            Time.timeScale = 0;
        }

        baseState = BaseStageState.GuidePaused;
    }

    public event System.Action OnResume;

    /// <returns><c>true</c>, if resume was enabled, <c>false</c> otherwise.</returns>
    public virtual bool Resume() {
        // Fades audio back even when already Playing, so that call still restores the game
        // snapshot while returning false.
        GameSnapshot.TransitionTo(AudioTransitionTime);

        if(baseState == BaseStageState.Playing) {
            return false;
        }

        // Only a normal pause raises OnResume; resuming from GuidePaused restores time scale
        // without it, and Loading or Finished just sets Playing and leaves time scale as it was.
        if(baseState == BaseStageState.Paused) {
            Time.timeScale = 1;
            //game already stoped, no need to call resume

            if(OnResume != null) {
                OnResume();
            }
        } else if(baseState == BaseStageState.GuidePaused) {
            Time.timeScale = 1;
        }

        baseState = BaseStageState.Playing;

        return true;
    }

    protected bool PauseWithTimeScale = true;
    /// <summary>
    /// Clone made by LoadUI, hidden by Disable; stays null if the UI already existed or the prefab
    /// failed to load.
    /// </summary>
    protected GameObject panelManager;

}
