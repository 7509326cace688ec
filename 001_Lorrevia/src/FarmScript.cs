/*
 * Drives the farm simulation from Unity's frame loop. Update branches on whether the farm data is
 * local: local farms run the private Tick, which turns elapsed real time into whole seconds,
 * advances the farm and the stage's players, and tries a periodic save with occasional backups;
 * other farms only save locally once a minute. Initialize must receive the farm data before Update
 * does any work, and Stop halts all coroutines and disables the component. A coroutine unloads
 * unused assets every fifteen minutes, and Update logs escalating warnings when ticks or saves
 * fall behind.
 */
using Farm;
using Logic.Farm;
using Logic.Farm.Commands;
using Logic.Mode;
using Logic.Player;
using Logic.Progress;
using LogicNetwork.Commands;
using LogicNetwork.IPackage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NewtonSoft = Newtonsoft;
using Lorrevia.Utils;
using Lorrevia.Game.Tasks;
using Logic.Net.Commands;

public class FarmScript : MonoBehaviour {

    FarmDataView farmDataView;
    FarmData farmData;
    /// <summary>
    /// Holds the Cleanup enumerator so OnEnable can resume the same loop after a re-enable.
    /// </summary>
    IEnumerator cleanupCoroutine = null;

    float startLastSave = 0.0f;
    /// <summary>
    /// Real time of the last successful save; both Tick and TickGuest force a save once it is more
    /// than 60 seconds old.
    /// </summary>
    float lastSave = 0.0f;
    /// <summary>
    /// Real time of the last save attempt, which limits retries to one every 5 seconds while
    /// lastSave stays stale.
    /// </summary>
    float lastSaveAttempt = 0.0f;
    /// <summary>
    /// Real time of the last save that requested a backup, so backups happen at most once every 600
    /// seconds.
    /// </summary>
    float lastBackup = 0.0f;
    /// <summary>
    /// Real time of the last performed tick; it only moves once at least a whole second has been
    /// applied.
    /// </summary>
    float lastTick = 0f;

    /// <summary>
    /// Highest save-delay warning level already logged (0 to 3), so each level logs once until the
    /// delay drops back under 120 seconds.
    /// </summary>
    int lastWarning = 0;
    /// <summary>
    /// Highest tick-delay warning level already logged (0 to 3), reset to 0 once the gap is 15
    /// seconds or less.
    /// </summary>
    int lastTickWarning = 0;

    bool stopped = true; // Starts stopped before Start() actually runs


    public FarmDataView FarmDataView { get { return farmDataView; } }
    public FarmData FarmData { get { return farmData; } }

    /// <summary>
    /// Dedicated servers get no FarmDataView, so the property stays null there and Initialize skips
    /// the view setup.
    /// </summary>
    void Awake () {
        if (!GameInit.Instance.DedicatedServer) {
            farmDataView = this.gameObject.AddMissingComponent<FarmDataView>();
        }
	}
	
	
	/// <summary>
	/// Resets lastTick so the first tick measures from now rather than from zero.
	/// </summary>
	void Start () {
        lastTick = Time.realtimeSinceStartup;
        stopped = false;

        cleanupCoroutine = Cleanup();
        StartCoroutine(cleanupCoroutine);

    }

    /// <summary>
    /// Hooks building placement before spawning farmhands for existing buildings; all save timers
    /// start now, so the first forced save comes about 60 seconds later.
    /// </summary>
    public void Initialize (FarmData farmData) {
        this.farmData = farmData;
        farmData.OnBuildingPlaced += FarmData_OnBuildingPlaced;

        SpawnFarmhands();

        if(!GameInit.Instance.DedicatedServer) {
            farmDataView.Initialize(farmData);
        }

        startLastSave = lastSave = lastBackup = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Only Building instances load a farmhand; other BaseBuilding kinds are skipped.
    /// </summary>
    public void SpawnFarmhands() {
        foreach (var building in farmData.Buildings) {
            if (building is Logic.Farm.Buildings.Building) {
                ((Logic.Farm.Buildings.Building)building).LoadFarmhand();
            }
        }
    }

    /// <summary>
    /// Subscribed only for Building objects by FarmData_OnBuildingPlaced, so the cast yields a
    /// Building there.
    /// </summary>
    private void Farmhand_OnRemoved(Logic.Farm.Buildings.BaseBuilding obj) {

        var building = obj as Logic.Farm.Buildings.Building;
        if (building.Farmhand != null) {
            Destroy(building.Farmhand.gameObject);
        }
    }

    /// <summary>
    /// Newly placed buildings load their farmhand and get a removal hook that destroys the
    /// farmhand's GameObject.
    /// </summary>
    void FarmData_OnBuildingPlaced(Logic.Farm.Buildings.BaseBuilding obj) {

        if (obj is Logic.Farm.Buildings.Building) {
            ((Logic.Farm.Buildings.Building)obj).LoadFarmhand();
            obj.OnRemoved += Farmhand_OnRemoved;
        }
    }

    /// <summary>
    /// Unity calls OnEnable before Start, so on the first enable cleanupCoroutine is still null and
    /// nothing starts here.
    /// </summary>
    void OnEnable() {
        if(cleanupCoroutine != null) {
            // This shouldn't happen!
            Debug.LogError("FarmScript.OnEnable() called, resuming Cleanup coroutine!");
            StartCoroutine(cleanupCoroutine);
        } 
    }
    /// <summary>
    /// Stop sets stopped before disabling, so only a disable that skips Stop is logged.
    /// </summary>
    void OnDisable() {
        if(!stopped) {
            Debug.LogError("FarmScript.OnDisable() called without being stopped first!");
        }
    }

    /// <summary>
    /// Unsubscribes so the farm data no longer calls into a destroyed component.
    /// </summary>
    void OnDestroy() {
        if(farmData != null) {
            farmData.OnBuildingPlaced -= FarmData_OnBuildingPlaced;
        }
    }

    /// <summary>
    /// Sets stopped so Update returns early, ends the cleanup loop and any other coroutine, then
    /// disables the component.
    /// </summary>
    public void Stop() {
        stopped = true;
        StopAllCoroutines();

        if(this.gameObject != null) {
            this.enabled = false;
        }
    }

    /// <summary>
    /// Advances the farm data and then each stage player by the same number of seconds; players
    /// tick only while StageScript has an instance.
    /// </summary>
    public void Tick(uint ticks) {
        farmData.Tick(ticks);

        if (StageScript.HasInstance) {
            // Don't use PlayerScriptList, if the host tabs out it becomes empty and won't tick.
            foreach (var player in StageScript.Instance.Players) {
                player.Tick(ticks);
            }
        }
    }

    /// <summary>
    /// Example: 2.7 seconds since lastTick gives 2 ticks; lastTick jumps to now, so the 0.7 second
    /// remainder is dropped. Under one second nothing happens and time keeps accumulating.
    /// </summary>
    void Tick() {
        var now = Time.realtimeSinceStartup;

        var deltaTime = now - lastTick;
        float ticks = deltaTime;

        // These early returns leave lastTick unchanged, so the elapsed time is applied in full on
        // the next successful call.
        if(!StageScript.HasInstance) {
            // During loading we can't tick
            Debug.LogError("StageScript has no instance!");
            return;
        }
        if(farmData == null) {
            Debug.LogError("FarmData is null!");
            return;
        }
        if (ticks >= 1f) {
            lastTick = now;

            // Ticking and saving sit in separate try blocks so a failing tick still lets the save
            // run.
            try {
                var secondsPassed = (uint)Mathf.FloorToInt(ticks);
                Tick(secondsPassed);

                // Only an online host forwards the tick count through the network logic.
                if(StageScript.Instance.IsOnline && StageScript.Instance.IsHost) {
                    StageScript.Instance.NetworkLogic.SendTick(secondsPassed);
                }

            } catch (Exception ex) {
                Debug.LogError("FarmScript.Tick() Exception:" + ex.Message + " " + ex.StackTrace);
            }

            try {
                // Force save after some time
                var stageState = StageScript.Instance.BaseState;

                if (stageState == BaseStageScript.BaseStageState.Playing) {
                    if (farmData.IsLocal) {
                        var lastSaveDiff = Time.realtimeSinceStartup - lastSave;

                        // A save starts when the last success is over 60 seconds old and the last
                        // attempt over 5 seconds old, so a pending save is retried every 5 seconds
                        // or so.
                        if (lastSaveDiff > 60f &&
                            Time.realtimeSinceStartup - lastSaveAttempt > 5) {

                            lastSaveAttempt = Time.realtimeSinceStartup;
                            bool doBackup = false;
                            // lastBackup moves at the attempt, even if this save then fails.
                            if (Time.realtimeSinceStartup - lastBackup > 600f) {
                                doBackup = true;
                                lastBackup = Time.realtimeSinceStartup;
                            }

                            var error = farmData.Save(doBackup);
                            if (error == FarmData.SaveError.None) {
                                Debug.Log("Save time: " + Time.realtimeSinceStartup);
                                lastSave = Time.realtimeSinceStartup;
                            } else if  (error == FarmData.SaveError.SavePending) {
                                // The difference is in DateTime ticks of 100 ns, so dividing by
                                // 10,000,000 gives seconds; 32,000,000 ticks becomes 3.2 and
                                // rounds to 3.
                                var timeDiff = (float)(DateTime.Now.Ticks - farmData.LastSave) / 10000000f;
                                int roundTimeDiff = Mathf.RoundToInt(timeDiff);
                                Debug.LogError("FarmData.Save() is still pending! Time spent saving: " + roundTimeDiff + "s" + " - TaskManager pending tasks:" + TaskManager.Instance.PendingTaskCount + " " + TaskManager.Instance.DebugPendingTasks());

                            } else {
                                Debug.LogError("FarmData.Save() returned an error: " + error);
                            }
                        }
                    }
                } else {
                    // Logged on every performed tick outside the Playing state; the farm has
                    // already ticked by then.
                    Debug.LogError ("Tick called while Stage.Instance.BaseState is " + StageScript.Instance.BaseState);
                }
            } catch (Exception ex) {
                Debug.LogError("FarmScript.Tick() Save Exception:" + ex.Message + " " + ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// Used for farms that are not local: it never advances the simulation, only saves through
    /// FarmManager once a minute while playing.
    /// </summary>
    void TickGuest () {

        if (StageScript.Instance.BaseState == BaseStageScript.BaseStageState.Playing) {
            var lastSaveDiff = Time.realtimeSinceStartup - lastSave;

            // Force a local save after 1 minute..
            if (lastSaveDiff > 60f) {
                FarmManager.Instance.Save();
                lastSave = Time.realtimeSinceStartup;
            }
        }
    }

    /// <summary>
    /// Real-time wait, so the 900 second interval ignores Time.timeScale.
    /// </summary>
    IEnumerator Cleanup() {
        while(true) {
            yield return new WaitForSecondsRealtime(900f);
            Resources.UnloadUnusedAssets();
        }
    }

    void Update() {
        if(stopped) {
            return;
        }

        if (farmData != null) {
            if (!farmData.IsLocal) {
                TickGuest();
            }
            else
            {
                Tick();

                // Log warnings if this is taking too long..
                float currentSaveDiff = 0.0f;
                // A LastSave of zero means no save recorded yet, so the delay stays 0 and no save
                // warning fires.
                if (farmData.LastSave != 0) {
                    currentSaveDiff = (float)(DateTime.Now.Ticks - farmData.LastSave) / 10000000f;
                }

                // lastTick only moves when Tick performs work, so this gap also grows while Tick
                // returns early, for example without a stage.
                float tickDiff = Time.realtimeSinceStartup - lastTick;

                // Example: at 70 seconds level 2 logs, at 130 seconds level 3 logs and shows the
                // farm error, then nothing more until the gap resets.
                if (tickDiff > 120f) {
                    if (lastTickWarning < 3) {
                        lastTickWarning = 3;
                        Debug.LogError("FarmScript: Tick() hasn't been called in 120 seconds! Did the coroutine stop? Stage state: " + StageScript.Instance.BaseState);
                        StageScript.Instance.ShowFarmError();
                    }
                } else if (tickDiff > 60f) {
                    if (lastTickWarning < 2) {
                        lastTickWarning = 2;
                        Debug.LogError("FarmScript: Tick() hasn't been called in 60 seconds! Did the coroutine stop? Stage state: " + StageScript.Instance.BaseState);
                    }
                } else if (tickDiff > 15f) {
                    if (lastTickWarning < 1) {
                        lastTickWarning = 1;
                        Debug.LogError("FarmScript: Tick() hasn't been called in 15 seconds! Did the coroutine stop? Stage state: " + StageScript.Instance.BaseState);
                    }
                } else {
                    lastTickWarning = 0;
                }

                // Same scheme for saves: levels at 120, 180 and 240 seconds, each logged once, the
                // last also showing the farm error.
                if (currentSaveDiff > 240f) {
                    if (lastWarning < 3) {
                        lastWarning = 3;
                        Debug.LogError("FarmScript: Game hasn't been saved in 240 seconds! Save Pending: " + farmData.SavePending + " Pending tasks:" + Math.Min(20, TaskManager.Instance.PendingTaskCount) + " Stage state: " + StageScript.Instance.BaseState + " " + TaskManager.Instance.DebugPendingTasks());
                        StageScript.Instance.ShowFarmError();
                    }
                } else if (currentSaveDiff > 180f) {
                    if (lastWarning < 2) {
                        lastWarning = 2;
                        Debug.LogError("FarmScript: Game hasn't been saved in 180 seconds! Save Pending: " + farmData.SavePending + "Pending tasks:" + Math.Min(20, TaskManager.Instance.PendingTaskCount) + " " + TaskManager.Instance.DebugPendingTasks());
                    }
                } else if (currentSaveDiff > 120f) {
                    if (lastWarning < 1) {
                        lastWarning = 1;
                        Debug.LogError("FarmScript: Game hasn't been saved in 120 seconds! Save Pending: " + farmData.SavePending + "Pending tasks:" + Math.Min(20, TaskManager.Instance.PendingTaskCount) + " " + TaskManager.Instance.DebugPendingTasks());
                    }
                } else {
                    lastWarning = 0;
                }
            }
        }
    }
}
