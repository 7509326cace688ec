/*
 * Runs a one-time graphics auto-configuration. It uncaps the frame rate and puts every setting
 * group at a starting level. It then tunes the groups one after another: it applies a level,
 * measures frames per second for a quarter second, and steps the level up while the rate stays
 * above 70 or down while it stays below 62. When all groups are done it turns VSync back on,
 * clears the initial-config flag, broadcasts the change, saves the config and switches to the
 * title menu. SetQuality only writes config values, and MeasureFPS applies them before timing.
 */
using Lorrevia.Utils;
using System.Collections;
using UnityEngine;

public class AutoConfig : MilkPanel {


    public override void Start() {
        base.Start(); 
        StartCoroutine(DoAutoConfig());
    }
    public override void Update() {
        base.Update();


    }

#pragma warning disable CA1008 // Enums should have zero value

    /// <summary>
    /// Setting groups, tuned in declaration order; Count is an end marker used as the loop bound,
    /// not a group.
    /// </summary>
    enum AutoTiers {
        RenderSize,
        Quality,
        AmbientOcclusion,
        AntiAlias,
        MotionBlur,
        DepthOfField,
        Count
    }
#pragma warning restore CA1008 // Enums should have zero value

    /// <summary>
    /// Render-scale steps, where the index is the level: RS_05 is 0 and RS_10 is 5, and SetQuality
    /// maps them to a scale from 0.5 to 1.0.
    /// </summary>
    private enum TierQuality_RenderSize {
        RS_05,
        RS_06,
        RS_07,
        RS_08,
        RS_09,
        RS_10,
    }

    IEnumerator DoAutoConfig() {
        // Raised so frames are not capped below the thresholds being tested; set back to -1 once
        // tuning ends.
        Application.targetFrameRate = 1000;
        SetInitialQuality();
        for(AutoTiers tier = AutoTiers.RenderSize; tier < AutoTiers.Count; ++tier) {            
            bool firstLoop = true;
            // True means climbing to higher levels and false means lowering; the first measurement
            // of each group fixes it.
            bool direction = false;
            int tierQuality = InitialTierQuality(tier);
            while(true) {
                SetQuality(tier, tierQuality);
                Future<float> fps = new Future<float>();
                yield return MeasureFPS(fps);
                // Between 62 and 70 fps neither flag is set, so that band ends the search. For
                // RenderSize starting at 5, a reading of 55 fps steps it to 4; if 4 then measures
                // 65 fps, hasToDecrease is false and the loop breaks with 4 kept.
                bool canIncrease = fps > 70f && tierQuality < MaxTierQuality(tier);
                bool hasToDecrease = fps < 62f && tierQuality > 0;
                if (firstLoop) {
                    if(canIncrease) {
                        direction = true;
                    } else {
                        direction = false;
                    }
                } else {
                    // if we're going upwards and hit a ceiling OR
                    // we're going downwards and hit a floor
                    // it's safe to set to the previous state and continue to the next tier
                    if(direction && hasToDecrease || 
                       (!direction && canIncrease)) {
                        // Reached after a reversal. If it was climbing and then drops below 62,
                        // canIncrease is false and the level steps back down one. If it was
                        // lowering and then rises above 70, the level steps back up one.
                        SetQuality(tier, direction == canIncrease ? tierQuality : canIncrease ? ++tierQuality : --tierQuality);
                        break;
                    }
                }
                
                
                // Keeps moving only while the new measurement still allows the chosen direction;
                // otherwise the current level stays.
                if (direction) {
                    if(canIncrease) {
                        ++tierQuality;
                    } else {
                        break;
                    }
                } else {
                    if(hasToDecrease) {
                        --tierQuality;
                    } else {
                        break;
                    }
                }
                
                
            }
        }
        // set this back cause it makes sense for config reset purpose
        Config.GlobalConfig.GraphicsConfig.VSync = true;
        // Applies the final config with VSync restored, and DoInitialConfig is saved as false.
        Config.GlobalConfig.GraphicsConfig.Apply();
        Config.GlobalConfig.Instance.DoInitialConfig = false;
        SceneUtils.BroadcastAll("OnSettingsChanged");
        Config.GlobalConfig.Instance.Save();
        // -1 returns the frame rate to the platform default.
        Application.targetFrameRate = -1;
        Continue();
    }

    /// <summary>
    /// Turns VSync off and sets each group to its starting level, so each group is measured with
    /// the untuned groups still at their start values.
    /// </summary>
    void SetInitialQuality() {
        Config.GlobalConfig.GraphicsConfig.VSync = false;
        for(AutoTiers tier = AutoTiers.RenderSize; tier != AutoTiers.Count; ++tier) {
            SetQuality(tier, InitialTierQuality(tier));
        }
    }

    /// <summary>
    /// Starting level per group; AntiAlias starts at 2 and any unlisted group at 0.
    /// </summary>
    int InitialTierQuality(AutoTiers tier) {
        
        switch (tier) {
            case AutoTiers.RenderSize: return (int)TierQuality_RenderSize.RS_10;
            case AutoTiers.Quality: return (int)Config.GraphicsSetting.QualityHigh;
            case AutoTiers.AmbientOcclusion: return (int)Config.AmbientOcclusionLevel.Low;
            case AutoTiers.DepthOfField: return (int)Config.DepthOfFieldLevel.Off;
            case AutoTiers.MotionBlur: return (int)Config.MotionBlurQuality.Off;
            case AutoTiers.AntiAlias: return 2;            
        }
        return 0;

    }

    /// <summary>
    /// Highest level a climb may reach. For Quality it is the last index of the engine's quality
    /// level list. RenderSize caps at RS_10 (5), which is also its start, so render size can only
    /// be lowered.
    /// </summary>
    int MaxTierQuality(AutoTiers tier) {
        switch(tier) {
            case AutoTiers.RenderSize: 
                return (int)TierQuality_RenderSize.RS_10;
            case AutoTiers.Quality: 
                return QualitySettings.names.Length - 1;
            case AutoTiers.AmbientOcclusion:                
                return 4;
            case AutoTiers.DepthOfField: 
                return (int)Config.DepthOfFieldLevel.High;
            case AutoTiers.MotionBlur: 
                return 4;
            case AutoTiers.AntiAlias: 
                return 3;
        }
        return 0;
    }

    /// <summary>
    /// Writes one group's level into the config without applying it. Levels other than RenderSize
    /// are cast straight to the config enum, so the int must match that enum's values. Example:
    /// RenderSize 2 is RS_07, which gives a render size of 0.7.
    /// </summary>
    void SetQuality(AutoTiers tier, int quality) {
        Debug.Log("Setting Tier " + tier + " quality to " + quality);
        switch (tier) {
            case AutoTiers.RenderSize:

                switch((TierQuality_RenderSize)quality) {
                    case TierQuality_RenderSize.RS_05: Config.GlobalConfig.Instance.RenderSize = 0.5f; break;
                    case TierQuality_RenderSize.RS_06: Config.GlobalConfig.Instance.RenderSize = 0.6f; break;
                    case TierQuality_RenderSize.RS_07: Config.GlobalConfig.Instance.RenderSize = 0.7f; break;
                    case TierQuality_RenderSize.RS_08: Config.GlobalConfig.Instance.RenderSize = 0.8f; break;
                    case TierQuality_RenderSize.RS_09: Config.GlobalConfig.Instance.RenderSize = 0.9f; break;
                    case TierQuality_RenderSize.RS_10: Config.GlobalConfig.Instance.RenderSize = 1f; break;
                }

                break;
            case AutoTiers.Quality:
                Config.GlobalConfig.GraphicsConfig.Quality = quality;
                break;
            case AutoTiers.AntiAlias:
                Config.GlobalConfig.Instance.Antialiasing = (Config.AntiAliasQuality)quality;
                break;
            case AutoTiers.DepthOfField:
                Config.GlobalConfig.Instance.DepthOfField = (Config.DepthOfFieldLevel)quality;
                break;
            case AutoTiers.MotionBlur:
                Config.GlobalConfig.Instance.MotionBlur = (Config.MotionBlurQuality)quality;
                break;
            case AutoTiers.AmbientOcclusion:
                Config.GlobalConfig.Instance.AmbientOcclusion = (Config.AmbientOcclusionLevel)quality;
                break;
        }

    }

    /// <summary>
    /// Applies the config, notifies scene objects and skips three frames so the switch itself is
    /// not counted. It then divides the frames counted by the real seconds elapsed over a 0.25 s
    /// wait: 30 frames in 0.25 s gives 120. The result is written into fps because a coroutine
    /// cannot return a value.
    /// </summary>
    IEnumerator MeasureFPS(Future<float> fps) {
        Config.GlobalConfig.Instance.Apply();
        SceneUtils.BroadcastAll("OnSettingsChanged");

        yield return null;
        yield return null;
        yield return null;
        float time = Time.realtimeSinceStartup;
        int frames = Time.frameCount;
        yield return new WaitForSecondsRealtime(0.25f);
        float newTime = Time.realtimeSinceStartup;
        int newFrames = Time.frameCount;
        float frameRate = (newFrames - frames) / (newTime - time);
        fps.Value =  frameRate;
        Debug.Log("Measured FPS: " + fps.Value + "(" + (newFrames - frames) + "F, " + (newTime - time) + "s)");
    }
    


    /// <summary>
    /// Opens the title menu panel once tuning has finished.
    /// </summary>
    public void Continue() {        
        PanelManager.Instance.Switch("UI/Menu/Title", true);
    }
}
