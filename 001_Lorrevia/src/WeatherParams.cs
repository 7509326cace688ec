/*
 * Drives global shader values for snow, rain, tint, a night water tint and a fade target near the
 * local player. Awake makes the newest instance the singleton and disables the previous one.
 * OnEnable caches property IDs, Start sets the tint colors and finds the camera script, and Update
 * pushes every value each frame. ResetParams sends the values by name and parks the fade target
 * far away with a zero radius.
 */
using UnityEngine;

public class WeatherParams : MonoBehaviour
{
    private const string SnowAmountName = "_SnowAmount";
    private const string RainAmountName = "_RainAmount";
    private const string TintAmountName = "_GlobalTintAmount";
    private const string FadeTargetName = "_FadeTarget";

    /// <summary>
    /// Base radius for the fade target's w component. It is scaled by 0.7 without the camera
    /// script, by 0 in photo or shop view, and by 1 to 1.3 with camera distance.
    /// </summary>
    private const float FDIST = 0.6f;

    [Range(0f, 1f)]
    public float SnowAmount;

    [Range(0f, 1f)]
    public float RainAmount;

    [Range(0f, 1f)]
    public float TintAmount;

    /// <summary>
    /// For Lanterns to glow
    /// </summary>
    public bool IsNight;

    /// <summary>
    /// Exposed in the inspector's context menu, so it can be run without entering play mode.
    /// </summary>
    [ContextMenu("Reset Params")]
    public void ResetParams()
    {
        Shader.SetGlobalFloat(SnowAmountName, SnowAmount);
        Shader.SetGlobalFloat(RainAmountName, RainAmount);
        Shader.SetGlobalFloat(TintAmountName, TintAmount);
        Shader.SetGlobalVector(FadeTargetName, new Vector4(1000f, 1000f, 1000f, 0f));
    }

    private int snowHash;
    private int rainHash;
    private int tintHash;

    /// <summary>
    /// Reflection material uses this to alternate its gradient
    /// </summary>
    private int waterTintHash;

    private int fadeTargetHash;
    private Vector4 fadeTarget;

    private static WeatherParams instance;

    public static WeatherParams Instance
    {
        get { return instance; }
    }

    private Color waterTint;
    private Color nightWaterTint;
    private Color dayWaterTint;
    private MilkThirdPersonCamera tpCam;

    void Start()
    {
        // The tint starts transparent black. Night is opaque white and day is white with zero
        // alpha, so blending between them mostly moves alpha.
        waterTint = new Color(0f, 0f, 0f, 0f);
        nightWaterTint = Color.white;
        dayWaterTint = nightWaterTint;
        dayWaterTint.a = 0f;

        Camera cam = Camera.main;
        if (cam != null)
        {
            tpCam = cam.GetComponent<MilkThirdPersonCamera>();
        }
    }

    void Awake()
    {
        if (instance != this && instance != null)
        {
            instance.enabled = false;
        }
        instance = this;
    }

    void OnEnable()
    {
        snowHash = Shader.PropertyToID(SnowAmountName);
        rainHash = Shader.PropertyToID(RainAmountName);
        tintHash = Shader.PropertyToID(TintAmountName);
        waterTintHash = Shader.PropertyToID("_WaterColorOverride");
        fadeTargetHash = Shader.PropertyToID(FadeTargetName);
    }

    void Update()
    {
        Shader.SetGlobalFloat(snowHash, this.SnowAmount);
        Shader.SetGlobalFloat(rainHash, this.RainAmount);
        Shader.SetGlobalFloat(tintHash, this.TintAmount);

        var night = this.IsNight;

        //disabling the reflection should force IsNight to false
        //only matters in the main menu, since the stage doesn't disable it
        if (WeatherScript.Instance != null && !WeatherScript.Instance.Reflection.enabled ||
            StageScript.Instance == null || !StageScript.Instance.HasLocalPlayer || StageScript.Instance.LocalPlayer.IsInHouse)
        {
            night = false;
        }

        //interpolate water color depending if its night
        waterTint = Color.Lerp(waterTint, night ? nightWaterTint : dayWaterTint, Time.deltaTime);
        // waterTint was eased toward its target by a Time.deltaTime fraction of the remaining gap,
        // about 1/60 per frame at 60 fps, so it approaches the target gradually instead of
        // switching.
        Shader.SetGlobalColor(waterTintHash, waterTint);


        if (BaseStageScript.HasInstance)
        {
            if (StageScript.Instance.LocalPlayer != null)
            {
                // The target sits 0.6 units above the player's pivot, with w = 0.6 × 0.7 = 0.42
                // unless the camera branch below replaces it.
                Vector3 target = StageScript.Instance.LocalPlayer.transform.position + new Vector3(0f, 0.6f, 0f);
                fadeTarget = target;
                fadeTarget.w = FDIST * 0.7f;

                if (tpCam != null)
                {
                    // In photo mode, or while shopping outdoors, the target moves 1000 units above
                    // a point just in front of the camera and the radius becomes 0.
                    if (StageScript.Instance.PhotoMode ||
                        (StageScript.Instance.LocalPlayer.IsBusy &&
                        (!StageScript.Instance.LocalPlayer.IsInHouse) &&
                         StageScript.Instance.LocalPlayer.BusyState == LocalPlayerScript.BusyStates.Shop))
                    {
                        Vector3 behindCamPos = tpCam.transform.position + tpCam.transform.forward * 0.001f; 
                        fadeTarget.x = behindCamPos.x;
                        fadeTarget.y = behindCamPos.y + 1000f;
                        fadeTarget.z = behindCamPos.z;
                        fadeTarget.w = FDIST * .0f;
                    }
                    else
                    {
                        // fOffset is 0 at third-person distance and 1 at isometric distance.
                        // Halfway gives 0.5, so w = 0.6 × 1.15 = 0.69.
                        var fOffset = Mathf.Clamp01(Mathf.InverseLerp(tpCam.ThirdPersonDistance, tpCam.IsoDistance, tpCam.CurrentDistance));
                        fadeTarget.w = FDIST * Mathf.Lerp(1f, 1.3f, fOffset);
                    }
                }


                // Only sent while a local player exists; otherwise the shader keeps the last fade
                // target.
                Shader.SetGlobalVector(fadeTargetHash, fadeTarget);

            }
        }
    }
}
