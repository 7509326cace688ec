/*
 * Drives lighting, sky, fog and effects from the farm season data held by StageScript. Each
 * LateUpdate eases Progress toward the server progress plus elapsed wall time and maps the server
 * season to Season. Refresh then picks two DaySpots and the old and new WeatherData entries and
 * blends them in LerpBetweenSpots into the sunlight, ambient settings, fog and skybox. Indoors,
 * lerpHouseSpots mutes those results, the house skybox replaces the farm one, and the reflection
 * probe films a mock room that follows the player's room materials. Particles, the night fairy and
 * the rainbow switch from the same state.
 */
using Lorrevia.Utils;
using UnityEngine;

public class WeatherScript : MonoBehaviour
{
    /// <summary>
    /// Found once in Init. Its color and intensity are rewritten every frame and muted indoors, so
    /// code that needs the outdoor color reads SunColorOutside instead.
    /// </summary>
    private Light sunlight;
    private Color sunColorOutside;
    /// <summary>
    /// Per-renderer copy of the farm skybox material, written through the cached property IDs.
    /// </summary>
    private Material skyboxMaterial;
    private ReflectionProbe reflection;

    [Header("Weather Properties")]
    public WeatherSpotDefinition[] DaySpots;

    [Range(0, 1)]
    public float Progress = 0.5f;
    /// <summary>
    /// Holds Progress from the previous frame, so LateUpdate can detect when the spot index
    /// changes.
    /// </summary>
    private float lastProgress;

    /// <summary>
    /// Index into WeatherData, overwritten every LateUpdate from the server season.
    /// </summary>
    [Range(0, 3)]
    public int Season;
    public WeatherSeasonDefinition[] WeatherData;

    /// <summary>
    /// Spots at or past this index count as night. Its ratio to DaySpots.Length marks where day
    /// ends on the 0 to 1 scale: 6 of 8 spots puts sunset at 0.75.
    /// </summary>
    public int FirstNightSpotIndex = 0;

    private bool sunlightCookie = true;

    /// <summary>
    /// Time.realtimeSinceStartup of the last probe render. Renders are spaced by
    /// probeUpdateInterval seconds unless they are forced.
    /// </summary>
    private float lastReflectionUpdate;
    private float probeUpdateInterval = 2f;

    private GameObject target;

    [Header("Weather FX")]
    public Transform WeatherFX;
    public ParticleSystem[] RainParticles;
    public ParticleSystem SnowParticles, HeatParticles;

    public ParticleSystem NightParticles;

    public GameObject FairyPrefab;

    public GameObject Rainbow;
    private Material rainbowMat;
    private float rainbowIntensity;
    private bool isRainbowSeason;

    private NightFairy fairyInstance;

    [Header("Season FX")]
    public Transform SeasonFX;
    public ParticleSystem SpringParticles, SummerParticles, FallParticles, WinterParticles;

    [Header("Skybox FX")]

    public GameObject SkyboxFarm;
    public GameObject SkyboxHouse;
    private Material skyboxHouseMaterial;
    public Color HouseSkyboxColor = new Color(.75f, .7f, .64f);
    private WeatherEffects currentWeather;
    /// <summary>
    /// HouseSkyboxColor brightened by 0.1 per channel in Awake. It is used for the equator band of
    /// the house sky.
    /// </summary>
    private Color houseSkyboxHighlight;

    public GameObject HouseReflection;
    private Renderer houseReflectionWalls, houseReflectionFloor, houseReflectionCeiling;
    private Light houseReflectionLight;

    /// <summary>
    /// Room whose OnMaterialChanged event is subscribed. It is cleared when the player leaves the
    /// house, so the next entry forces a probe render.
    /// </summary>
    private Logic.Farm.House.HouseRoom lastRoom;

    private int
        skyColorHash, cloudColorHash, equatorColorHash, starColorHash, groundColorHash, sunColorHash,
        sunSizeHash, sunGlowSizeHash, sunGlowIntensityHash, sunVisibilityHash, rotationHash,
        sunDirectionHash;
    /// <summary>
    /// Caches shader property IDs, so the per-frame SetColor and SetFloat calls skip string
    /// lookups. It runs from Init before any material is written.
    /// </summary>
    private void GetShaderIDs()
    {
        skyColorHash = Shader.PropertyToID("_SkyColor");
        cloudColorHash = Shader.PropertyToID("_CloudColor");
        equatorColorHash = Shader.PropertyToID("_EquatorColor");
        starColorHash = Shader.PropertyToID("_StarColor");
        groundColorHash = Shader.PropertyToID("_GroundColor");
        sunColorHash = Shader.PropertyToID("_SunColor");
        sunSizeHash = Shader.PropertyToID("_SunSize");
        sunGlowSizeHash = Shader.PropertyToID("_SunGlowSize");
        sunGlowIntensityHash = Shader.PropertyToID("_SunGlowIntensity");
        sunVisibilityHash = Shader.PropertyToID("_SunVisibility");
        sunDirectionHash = Shader.PropertyToID("_SunDirection");

        rotationHash = Shader.PropertyToID("_Rotation");
    }

    #region INSTANCE
    private static WeatherScript instance;
    public static WeatherScript Instance
    {
        get { return instance; }
    }
    #endregion

    void Awake()
    {
        // The last instance to wake becomes Instance. OnDestroy clears it only if it still points
        // here.
        instance = this;

        reflection = GetComponentInChildren<ReflectionProbe>(true);

        houseSkyboxHighlight = HouseSkyboxColor + new Color(.1f, .1f, .1f);

        // The mock room's renderers are found by child name. They are used only while the player
        // is indoors.
        if (HouseReflection != null)
        {
            houseReflectionCeiling = SceneUtils.GetChild(HouseReflection, "Ceiling", true, false).GetComponent<Renderer>();
            houseReflectionFloor = SceneUtils.GetChild(HouseReflection, "Floor", true, false).GetComponent<Renderer>();
            houseReflectionWalls = SceneUtils.GetChild(HouseReflection, "Walls", true, false).GetComponent<Renderer>();
            houseReflectionLight = HouseReflection.GetComponentInChildren<Light>();
        }
    }

    public Light Sunlight
    {
        get
        {
            return sunlight;
        }
    }

    public Color SunColorOutside
    {
        get
        {
            return sunColorOutside;
        }
    }

    public Material SkyboxMaterial
    {
        get
        {
            return skyboxMaterial;
        }
    }

    public ReflectionProbe Reflection
    {
        get
        {
            return reflection;
        }
    }

    public bool SunlightCookie
    {
        get
        {
            return sunlightCookie;
        }

        set
        {
            sunlightCookie = value;
        }
    }

    public float DayProgress
    {
        get
        {
            // Rescales season progress so daytime spans 0 to 1. With FirstNightSpotIndex 6 of 8,
            // SeasonProgress 0.375 gives 0.5, and anything from 0.75 on clamps to 1.
            return Mathf.Clamp01( //weirdly off results if this isn't clamped
                StageScript.Instance.FarmData.SeasonProgress //get global time progress
                / 
                ((float)FirstNightSpotIndex / (float)DaySpots.Length) //percent total day is progressed
                );
        }
    }

    public float ProbeUpdateInternal
    {
        get
        {
            return probeUpdateInterval;
        }

        set
        {
            // Stored as an absolute value, so the interval can never be negative.
            probeUpdateInterval = Mathf.Abs(value);
        }
    }

    // SYSTEM
    void Start()
    {
        // Init runs first, so the sunlight, the materials and the target exist before the first
        // LateUpdate.
        Init();

        if (BaseStageScript.HasInstance)
        {
            // Seeding from the server keeps the first LateUpdate from starting at the default 0.5.
            Progress = StageScript.Instance.FarmData.SeasonProgress;
            lastProgress = Progress;

            // Both handlers are removed again in OnDestroy.
            StageScript.Instance.OnPhotoMode += OnPhotoMode;
            StageScript.Instance.FarmData.OnSeasonChange += OnSeasonChange;
        }

        RenderSettings.fog = true;

        if (Rainbow != null)
        {
            updateRainbowSeason();

            // Renderer.material returns a copy owned by this renderer. The rainbow fades through
            // this copy's alpha, and OnDestroy destroys it.
            Renderer r = Rainbow.GetComponentInChildren<Renderer>(); //get the cloned rainbow material. unity is weird
            if (r != null)
            {
                rainbowMat = r.material;
                // Starts fully transparent so that updateFX can fade it in.
                rainbowMat.color = new Color(1, 1, 1, 0);
            }
        }
    }

    private void updateRainbowSeason()
    {
        // The rainbow shows in spring while it rains, or on one fixed calendar day. The check runs
        // at Start and on every season change.
        isRainbowSeason = StageScript.Instance.FarmData.CurrentSeason == global::Season.Spring
            && StageScript.Instance.FarmData.CurrentWeather == WeatherEffects.Rain;

        #region RAINBOW ROAD
        System.DateTime now = System.DateTime.Now;
        isRainbowSeason |= (now.Month == 6 && now.Day == 28);
        #endregion

        if (Rainbow != null)
        {
            Rainbow.SetActive(isRainbowSeason);

            if(isRainbowSeason)
            {
                // Each time the rainbow is shown it gets a random yaw around the vertical axis.
                Rainbow.transform.localRotation = Quaternion.AngleAxis(UnityEngine.Random.value * 360f, Vector3.up);
            }
        }
    }

    void OnSeasonChange(Season season, WeatherEffects weather)
    {
        updateRainbowSeason();
    }

    private void OnPhotoMode(bool photoMode)
    {
        // Photo mode moves both effect roots to the camera's feet in world space. Leaving it puts
        // them back at the local origin under this object.
        if (!photoMode)
        {
            WeatherFX.localPosition = Vector3.zero;
            SeasonFX.localPosition = Vector3.zero;
        }
    }

    public void Init()
    {
        // Setup runs only while sunlight is unset. Refresh calls Init every frame, and those later
        // calls only refresh the target.
        if (sunlight == null)
        {
            sunlight = SceneUtils.GetComponentInChildrenWithSuffix<Light>(gameObject, "Sunlight", false);

            // SunlightCookie is read only here, so changing it later does not touch a light that
            // was already found.
            if (!sunlightCookie)
            {
                sunlight.cookie = null;
            }

            reflection = GetComponentInChildren<ReflectionProbe>(true);

            //get skybox material clones
            skyboxMaterial = SkyboxFarm.GetComponent<Renderer>().material;
            // Renderer.material returns per-renderer copies, so the per-frame writes leave the
            // shared skybox assets unchanged.
            skyboxHouseMaterial = SkyboxHouse.GetComponent<Renderer>().material;

            GetShaderIDs();

            // Trilight makes the ambient sky, equator and ground colors written in
            // LerpBetweenSpots the source of ambient light.
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
        }

        if (StageScript.Instance != null)
        {
            // The followed target is refreshed on every call.
            target = StageScript.Instance.Player;
        }
    }

    #region Spot Change
    public event System.Action<int> OnSpotChange;

    public int CurrentSpot
    {
        get
        {
            return ProgressToSpot(Progress);
        }
    }

    public int ProgressToSpot(float progress)
    {
        // Maps 0 to 1 progress to a DaySpots index. With 8 spots, 0.99 gives 7, and the modulo
        // folds exactly 1.0 back to spot 0.
        return Mathf.FloorToInt(progress * DaySpots.Length) % DaySpots.Length;
    }

    public bool IsNight
    {
        get
        {
            return CurrentSpot >= FirstNightSpotIndex;
        }
    }
    #endregion

    void LateUpdate()
    {
        // All progress, season and player data come from the stage, so nothing runs without it.
        if (StageScript.Instance == null)
            return;

        if (sunlight != null)
        {
            sunlight.transform.localPosition = Vector3.zero;
        }

        // Captured before Progress changes, so the spot comparison further down sees this frame's
        // step.
        lastProgress = Progress;

        // DateTime ticks are 100 ns, so 1e7*60*17 ticks, or 17 minutes since
        // FarmData.LastTickTime, add 1.0 to the stored season progress.
        float tickSeasonProgress = StageScript.Instance.FarmData.SeasonProgress +
            (((System.DateTime.Now.Ticks - StageScript.Instance.FarmData.LastTickTime) / ((float)1e7 * 60 * 17))); //progress the weather

        Season serverSeason = StageScript.Instance.FarmData.CurrentSeason;

        currentWeather = StageScript.Instance.FarmData.CurrentWeather;

        // There are three cases. A target more than 0.05 away from both Progress and Progress-1
        // snaps. A smaller gap under 0.5 eases by Time.deltaTime. Anything else means the target
        // has just wrapped. For example, Progress 0.99 and target 0.01 give gaps of 0.98 and 0.02,
        // so the value neither snaps nor takes the plain ease.
        if (Mathf.Abs(tickSeasonProgress - Progress) > 0.05f && Mathf.Abs(tickSeasonProgress - (Progress - 1f)) > 0.05f)
        {
            //if difference is > 5% (0.15 hour, probably from dev test time change) snap to server
            Progress = tickSeasonProgress;
        }
        else if (Mathf.Abs(tickSeasonProgress - Progress) < 0.5f)
        {
            //if difference is just resulting from delta, lerp
            Progress = Mathf.Lerp(Progress, tickSeasonProgress, Time.deltaTime);
        }
        else
        {
            //if using this weird different season technique, repeat the lerping since it doesn't happen in the normal way
            Progress = Mathf.Repeat(Mathf.Lerp(Progress - 1, tickSeasonProgress, Time.deltaTime), 1f);

            //it was previous season weather but new season time
            if(Progress < 1f)
            {
                serverSeason = SeasonsHelper.PrevSeason(serverSeason);
            }
        }

        // Season only indexes WeatherData. The seasonal particles in updateFX read
        // FarmData.CurrentSeason directly.
        switch (serverSeason)
        {
            case global::Season.Spring: Season = 0; break;
            case global::Season.Summer: Season = 1; break;
            case global::Season.Fall: Season = 2; break;
            case global::Season.Winter: Season = 3; break;
        }

        //Show skybox
        bool inHouse = StageScript.Instance.LocalPlayer.IsInHouse;

        if (inHouse)
        {
            // The probe moves into the mock room, placed 50 units below the house base chunk, and
            // its short clip planes keep it to that room.
            HouseReflection.transform.position = GameGlobals.House_BaseChunkPosition + new Vector3(0, -50f, 0);

            reflection.transform.position = HouseReflection.transform.position + new Vector3(0, 1.2f, 0);
            reflection.nearClipPlane = .3f;

            reflection.farClipPlane = 30f;
        }
        else
        {
            // Outdoors the probe sits 20 units above this object with a long range. The room
            // subscription is dropped, so re-entering the house forces a fresh render.
            reflection.transform.localPosition = new Vector3(0, 20, 0);
            reflection.nearClipPlane = 10f;
            reflection.farClipPlane = 500f;

            if (lastRoom != null)
            {
                lastRoom.OnMaterialChanged -= updateReflectionMaterials;
                lastRoom = null;
            }
        }

        // Refresh runs once Progress and Season are final for this frame, so the lighting and the
        // spot check below use the same values.
        Refresh();

        int currentSpot = ProgressToSpot(lastProgress);
        int newSpot = ProgressToSpot(Progress);

        // Fires with the new index when the step changes the spot. A jump over several spots still
        // raises a single event.
        if (newSpot != currentSpot)
        {
            if (OnSpotChange != null)
            {
                OnSpotChange(newSpot);
            }
        }

        //clean up fairy
        if(fairyInstance != null && inHouse)
        {
            // Entering the house destroys the fairy. A new one spawns at night once the player is
            // outside again.
            Destroy(fairyInstance.gameObject);
            fairyInstance = null;
        }
        else if (IsNight && fairyInstance == null && !inHouse)
        {
            //spawn fairy
            GameObject fairy = Instantiate(FairyPrefab, StageScript.Instance.LocalPlayer.transform.position + new Vector3(0, 30f, 0), Quaternion.identity);
            // Spawned 30 units above the local player, with that player's transform as its target.
            fairyInstance = fairy.GetComponent<NightFairy>();

            fairyInstance.Target = StageScript.Instance.LocalPlayer.transform;
        }
        else if(!IsNight && fairyInstance != null)
        {
            // At day the fairy only loses its target and this reference, so a new one can spawn
            // the next night. The object itself is not destroyed here.
            fairyInstance.Target = null;
            fairyInstance = null;
        }


        if (StageScript.Instance.PhotoMode)
        {
            // In photo mode this object is parked at the farm center, and the effect roots follow
            // the photo camera 1.5 units down.
            transform.position = GameGlobals.FarmWorldSize._X0Y() * 0.5f; //set to farm center

            Vector3 playerPos = StageScript.Instance.PhotoModeBehaviour.transform.position + new Vector3(0, -1.5f, 0); //put it at your feet
            SeasonFX.position = playerPos;
            WeatherFX.position = playerPos;
        }
        else if (target != null)
        {
            // Otherwise the whole rig follows the player object from Init, including the sunlight
            // and the probe.
            transform.position = target.transform.position;
        }

        // Effects and skybox toggles run after the weather values are current for this frame.
        updateFX();
        updateSkybox();
    }

    private void updateSkybox()
    {
        //switch skyboxes and reflection probes
        bool inHouse = StageScript.Instance.LocalPlayer.IsInHouse;
        SkyboxFarm.SetActive(!inHouse);
        SkyboxHouse.SetActive(inHouse);
        HouseReflection.SetActive(inHouse);
    }

    private void updateFX()
    {
        //RAINY PARTICLES: start/stop them at right time
        WeatherParams.Instance.RainAmount = Mathf.Lerp(WeatherParams.Instance.RainAmount,
            (currentWeather == WeatherEffects.Rain) ? 1 : 0, Time.unscaledDeltaTime * .2f);

        // A lerp only approaches 0, so an amount below 0.02 is set to 0. Rain particles play at
        // any amount above 0 and would otherwise never stop.
        if(WeatherParams.Instance.RainAmount < 0.02f && currentWeather != WeatherEffects.Rain)
        {
            WeatherParams.Instance.RainAmount = 0f;
        }

        foreach (var ps in RainParticles)
        {
            checkParticles(ps, WeatherParams.Instance.RainAmount > 0);
        }

        WeatherParams.Instance.SnowAmount = Mathf.Lerp(WeatherParams.Instance.SnowAmount,
            (currentWeather == WeatherEffects.Snow) ? 1 : 0, Time.unscaledDeltaTime * .2f);

        if (WeatherParams.Instance.SnowAmount < 0.02f && currentWeather != WeatherEffects.Snow)
        {
            WeatherParams.Instance.SnowAmount = 0f;
        }

        // Snow and heat particles need an amount above 0.3, so they start partway through a
        // fade-in and stop partway through a fade-out.
        checkParticles(SnowParticles, WeatherParams.Instance.SnowAmount > .3f);

        WeatherParams.Instance.TintAmount = Mathf.Lerp(WeatherParams.Instance.TintAmount,
            (currentWeather == WeatherEffects.Heat) ? 1 : 0, Time.unscaledDeltaTime * .2f);

        checkParticles(HeatParticles, WeatherParams.Instance.TintAmount > .3f);

        // IsNight is published to WeatherParams and also drives the night particles.
        WeatherParams.Instance.IsNight = IsNight;

        checkParticles(NightParticles, WeatherParams.Instance.IsNight);

        //start/stop seasonal particles
        Season season = StageScript.Instance.FarmData.CurrentSeason;

        checkParticles(SpringParticles, season == global::Season.Spring);
        checkParticles(SummerParticles, season == global::Season.Summer);
        checkParticles(FallParticles, season == global::Season.Fall);
        checkParticles(WinterParticles, season == global::Season.Winter);

        // The rainbow fades in while Progress is below 0.6 and fades out after that, reaching at
        // most 0.2 alpha.
        if(isRainbowSeason && rainbowMat != null)
        {
            //Rainbow road!
            rainbowIntensity = Mathf.Lerp(rainbowIntensity,
                (isRainbowSeason && Progress < .6f) ? 1 : 0, Time.deltaTime * .2f);

            rainbowMat.color = new Color(1, 1, 1, 0.2f * rainbowIntensity);
        }
    }

    void checkParticles(ParticleSystem ps, bool shouldBePlaying)
    {
        if (ps == null)
        {
            return;
        }

        // Stopping lets the live particles finish, and the object is deactivated only once none
        // remain.
        bool inHouse = StageScript.Instance.LocalPlayer.IsInHouse;

        if (!shouldBePlaying)
        {
            //kill off particles if they're still active
            if (ps.isPlaying)
            {
                ps.Stop();
            }

            //deactivate object after particles are exhausted
            if (ps.gameObject.activeSelf && ps.particleCount == 0)
            {
                ps.gameObject.SetActive(false);
            }
        }
        else
        {
            //if it should be playing, check if it should be hidden right; if it should, clear particles instantly
            if (inHouse && ps.isPlaying)
            {
                ps.Stop();
                ps.Clear();
            }

            //if it shouldn't be hidden but isn't playing, start the particle effect and activate the gameobject
            if (!inHouse && ps.isStopped)
            {
                if (!ps.gameObject.activeSelf)
                {
                    ps.gameObject.SetActive(true);
                }

                ps.Play();
            }
        }
    }

    public void Refresh()
    {
        // Init refreshes the target, and sets everything up on the first call.
        Init();
        int dayCount = DaySpots.Length;
        int firstNightIndex = Mathf.Clamp(FirstNightSpotIndex, 0, dayCount - 1);

        //determine which two spots to lerp between to blend weather (ie, spot 1, spot 2, lerp between, then lerp between 2,3 etc)
        int legacySpotA = Mathf.FloorToInt(Progress * dayCount) % dayCount;

        WeatherSeasonDefinition currentWeather = WeatherData[Season];
        WeatherSeasonDefinition oldWeather = currentWeather;

        int oldWeatherIndex = Season;
        float oldWeatherLerp = 0;

        //at the start of a season, lerp from the previous season's weather
        if (Progress < .05f)
        {
            oldWeatherIndex = (Season - 1 + 4) % 4;
            oldWeather = WeatherData[oldWeatherIndex];

            oldWeatherLerp = Progress / .05f;
        }

        // How far Progress is through the current spot, from 0 to 1.
        float betweenSpots = Mathf.InverseLerp(legacySpotA, legacySpotA + 1, Progress * dayCount);

        int spotA = legacySpotA;
        int spotB = legacySpotA;
        float spotLerp = 0f;

        // Spots blend only in the last and first 10% of a spot and hold steady in between. With 8
        // spots at Progress 0.24, the scaled value 1.92 gives spot 1 with betweenSpots 0.92, so
        // spot 2 is mixed in at 0.1. Exactly at a boundary both sides give 0.5, so the blend is
        // continuous.
        if (betweenSpots < .1f)
        {
            spotA = (legacySpotA - 1 + dayCount) % dayCount;
            spotLerp = (betweenSpots + .1f) / .2f;
        }
        else if (betweenSpots > .9f)
        {
            spotB = (legacySpotA + 1) % dayCount;
            spotLerp = (betweenSpots - .9f) / .2f;
        }

        spotA = Mathf.Clamp(spotA, 0, DaySpots.Length - 1);
        spotB = Mathf.Clamp(spotB, 0, DaySpots.Length - 1);

        LerpBetweenSpots(DaySpots[spotA], DaySpots[spotB], spotLerp, oldWeather, currentWeather, oldWeatherLerp);

        //We split Rotation and Direction to make it look nicer, so the suns not doing a full rotation path
        float nightstart = (float)FirstNightSpotIndex / dayCount;

        //rotation caps out at sunset immediately
        float sunRotationProgress = Mathf.Clamp01(Progress / nightstart);
        // Before night the skybox turns through a full 360 degrees, and from nightstart on it
        // holds at 360.
        skyboxMaterial.SetFloat(rotationHash, sunRotationProgress * 360);

        // Day example: nightstart 0.75 and Progress 0.375 give a rotation progress of 0.5, which
        // is a sun pitch of 90 degrees.
        if (legacySpotA < FirstNightSpotIndex)
        {
            //day time
            sunlight.transform.rotation = GetSunPitch(sunRotationProgress);
        }
        else
        {
            //night time: sun rises in west and sets in east
            float night = Mathf.Clamp01((Progress - nightstart) / (1f - nightstart));

            // Night sweeps the sun through 180 degrees of yaw over the remaining progress,
            // starting from the sunset pitch.
            sunlight.transform.rotation = Quaternion.AngleAxis(night * 180, Vector3.up) * GetSunPitch(1);
        }

        //pass direction in seperately - weird shader values
        Vector3 sunDir = sunlight.transform.forward;
        skyboxMaterial.SetVector(sunDirectionHash,
            new Vector4(sunDir.x, sunDir.y, sunDir.z, 0f)
            );

        // The probe render comes last, after the light and sky are written, and it is held to the
        // interval.
        renderReflection();
    }

    //allow reflection to skip cooldown on forced updates, eg, entering/exiting house
    void renderReflection(bool force = false)
    {
        //refresh reflection probe at a regular interval
        if (reflection != null && reflection.enabled && reflection.intensity > 0)
        {
            // The interval is measured in real time, so the game time scale does not affect it.
            if (force || Time.realtimeSinceStartup - lastReflectionUpdate > ProbeUpdateInternal)
            {
                lastReflectionUpdate = Time.realtimeSinceStartup;
                reflection.RenderProbe();
            }
        }
    }


    /// <summary>
    /// Applies a fixed yaw of -65 degrees, then a pitch from 20 to 160 degrees as progress goes
    /// from 0 to 1. Indoors the pitch is pinned at progress 0.4, which is 76 degrees.
    /// </summary>
    Quaternion GetSunPitch(float progress)
    {
        if (StageScript.Instance.LocalPlayer.IsInHouse)
        {
            progress = .4f;
        }

        return Quaternion.AngleAxis(-65, Vector3.up) * Quaternion.AngleAxis(Mathf.Lerp(20, 160, progress), Vector3.right);
    }

    Color getGray(Color original, float offset = 0)
    {
        // Averages r, g and b, adds the offset and clamps. For example, (0.9, 0.6, 0.3) gives gray
        // 0.6 with alpha 1.
        float grayscale = Mathf.Clamp01((original.r + original.g + original.b) / 3f + offset);
        return new Color(grayscale, grayscale, grayscale, 1);
    }

    /// <summary>
    /// Runs after LerpBetweenSpots has written the outdoor values and reworks them in place. It
    /// reads the current sunlight and ambient colors, so a second call in the same frame would mute
    /// them again.
    /// </summary>
    void lerpHouseSpots()
    {
        //matching reflection probe
        houseReflectionLight.color = sunlight.color;
        // The mock room's light copies the outdoor color, with an intensity of at least 0.6.
        houseReflectionLight.intensity = Mathf.Max(.6f, Mathf.Clamp01(sunlight.intensity));

        //make monotone
        sunlight.color = Color.Lerp(getGray(sunlight.color), sunlight.color, .3f);
        // All three ambient colors are saved before any is overwritten, because the assignments
        // below use the saved values.
        Color ambientSky = RenderSettings.ambientSkyColor;
        Color ambientGround = RenderSettings.ambientGroundColor;
        Color ambientEquator = RenderSettings.ambientEquatorColor;


        RenderSettings.ambientSkyColor = Color.Lerp(getGray(ambientGround), ambientGround, .3f);
        RenderSettings.ambientEquatorColor = Color.Lerp(getGray(RenderSettings.ambientEquatorColor), RenderSettings.ambientEquatorColor, .3f);
        RenderSettings.ambientGroundColor = Color.Lerp(getGray(ambientSky), ambientSky, .3f);

        //soften lighting
        sunlight.intensity = Mathf.Max(.3f, sunlight.intensity * .6f);

        // Each house sky color moves 75% of the way from the outdoor ambient toward the house
        // colors, with alpha set per band.
        Color skyCol = Color.Lerp(ambientSky, HouseSkyboxColor, .75f);
        skyCol.a = ambientSky.a;
        skyboxHouseMaterial.SetColor(skyColorHash, skyCol);
        skyboxHouseMaterial.SetColor(cloudColorHash, skyCol);
        skyboxHouseMaterial.SetColor(sunColorHash, skyCol);

        skyCol = Color.Lerp(ambientEquator, houseSkyboxHighlight, .75f);
        skyCol.a = .75f;
        skyboxHouseMaterial.SetColor(equatorColorHash, skyCol);

        skyCol = Color.Lerp(ambientGround, HouseSkyboxColor, .75f);
        skyCol.a = 0;
        skyboxHouseMaterial.SetColor(groundColorHash, skyCol);

        if (StageScript.Instance.LocalPlayer.CurrentHouseTile != null && HouseReflection != null)
        {
            Logic.Farm.House.HouseRoom currentRoom = StageScript.Instance.LocalPlayer.CurrentHouseTile.Room;

            //ensure that reflection probe is switching materials
            if (currentRoom != lastRoom)
            {
                updateReflectionMaterials(currentRoom, lastRoom == null);

                if (lastRoom != null)
                {
                    lastRoom.OnMaterialChanged -= updateReflectionMaterials;
                }

                lastRoom = currentRoom;

                currentRoom.OnMaterialChanged += updateReflectionMaterials;
            }
        }
    }

    void updateReflectionMaterials(Logic.Farm.House.HouseRoom currentRoom, bool forceRender)
    {
        // Looks up resources by the room's wall and floor values. The wall definition supplies
        // both the wall and the ceiling materials.
        var wallDefinition = ShopManager.GetResources<HouseRoomWallResourceDefinition>(currentRoom.Wall);
        var floorDefinition = ShopManager.GetResources<HouseRoomFloorResourceDefinition>(currentRoom.Floor);

        houseReflectionWalls.material = wallDefinition.WallMaterial;
        houseReflectionCeiling.material = wallDefinition.CeilingMaterial;
        houseReflectionFloor.material = floorDefinition.FloorMaterial;

        renderReflection(forceRender);
    }


    /// <summary>
    /// Event handler form: a material change in the current room always forces a probe render.
    /// </summary>
    void updateReflectionMaterials(Logic.Farm.House.HouseRoom currentRoom)
    {
        updateReflectionMaterials(currentRoom, true);
    }

    /// <summary>
    /// Blends every spot value by t. Most colors are also multiplied by a season tint that is
    /// blended from fromSeason to toSeason by seasonLerp, but the fog color is not tinted.
    /// </summary>
    void LerpBetweenSpots(WeatherSpotDefinition from, WeatherSpotDefinition to, float t, 
        WeatherSeasonDefinition fromSeason, WeatherSeasonDefinition toSeason, float seasonLerp)
    {
        Color seasonColor = Color.Lerp(fromSeason.Color, toSeason.Color, seasonLerp);

        //sunlight
        sunlight.intensity = Mathf.Lerp(from.LightIntensity, to.LightIntensity, t);
        // SunColorOutside keeps this value even after lerpHouseSpots mutes the light.
        sunColorOutside = Color.Lerp(from.LightColor, to.LightColor, t) * seasonColor;

        //set sunlight color && soften shadows for house
        sunlight.color = sunColorOutside;
        sunlight.shadowStrength = Mathf.Lerp(from.LightShadowStrength, to.LightShadowStrength, t);

        //ambient lighting
        RenderSettings.ambientSkyColor = Color.Lerp(from.AmbientSky, to.AmbientSky, t) * seasonColor;
        RenderSettings.ambientEquatorColor = Color.Lerp(from.AmbientEquator, to.AmbientEquator, t) * seasonColor;
        RenderSettings.ambientGroundColor = Color.Lerp(from.AmbientGround, to.AmbientGround, t) * seasonColor;

        //fog
        RenderSettings.fogColor = Color.Lerp(from.FogColor, to.FogColor, t);
        RenderSettings.fogStartDistance = Mathf.Lerp(from.FogStart, to.FogStart, t);
        RenderSettings.fogEndDistance = Mathf.Lerp(from.FogEnd, to.FogEnd, t);

        // Indoors the farm skybox material is left unchanged, and the house values are derived
        // from the ones just written.
        if (StageScript.Instance.LocalPlayer.IsInHouse)
        {
            //match sunlight, soften sky
            lerpHouseSpots();
        }
        else
        {
            //skybox
            skyboxMaterial.SetColor(skyColorHash, Color.Lerp(from.SkyColor, to.SkyColor, t) * seasonColor);
            skyboxMaterial.SetColor(cloudColorHash, Color.Lerp(from.CloudColor, to.CloudColor, t) * seasonColor);
            skyboxMaterial.SetColor(equatorColorHash, Color.Lerp(from.EquatorColor, to.EquatorColor, t) * seasonColor);
            skyboxMaterial.SetColor(starColorHash, Color.Lerp(from.StarColor, to.StarColor, t) * seasonColor);
            skyboxMaterial.SetColor(sunColorHash, Color.Lerp(from.SunColor, to.SunColor, t) * seasonColor);
            skyboxMaterial.SetColor(groundColorHash, Color.Lerp(from.GroundColor, to.GroundColor, t) * seasonColor);

            skyboxMaterial.SetFloat(sunSizeHash, Mathf.Lerp(from.SunSize, to.SunSize, t));
            skyboxMaterial.SetFloat(sunGlowSizeHash, Mathf.Lerp(from.SunGlowSize, to.SunGlowSize, t));
            skyboxMaterial.SetFloat(sunGlowIntensityHash, Mathf.Lerp(from.SunGlowIntensity, to.SunGlowIntensity, t));
        }
    }

    void OnDestroy()
    {
        // Clears Instance only if no newer instance has replaced it.
        if (instance == this) instance = null;

        if(BaseStageScript.HasInstance)
        {
            StageScript.Instance.OnPhotoMode -= OnPhotoMode;
            StageScript.Instance.FarmData.OnSeasonChange -= OnSeasonChange;
        }

        // The rainbow material copy taken in Start is owned here and is destroyed with this
        // object.
        if (rainbowMat != null)
        {
            Destroy(rainbowMat);
        }
    }
}
