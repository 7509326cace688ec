using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
///     Definition of weather spots which can be flipped back and forth to change weather behaviour like lights, sky color
///     and fog
/// </summary>
[CreateAssetMenu( fileName = "WeatherSpot", menuName = "Definitions/Weather Spot" )]
public class WeatherSpotDefinition : ScriptableObject {
    /// <summary>
    ///     Light color used by level lightning
    /// </summary>
    public Color LightColor;

    /// <summary>
    ///     Sky ambient color
    /// </summary>
    
    [Header( "Ambient Settings" )] public Color AmbientSky;
    
    /// <summary>
    ///     Equator ambient color
    /// </summary>
    public Color AmbientEquator;
    
    /// <summary>
    ///     Ground ambient color
    /// </summary>
    public Color AmbientGround;
    

    /// <summary>
    ///     Fog color
    /// </summary>
    public Color FogColor;

    /// <summary>
    ///     Skybox sunshaft color, very subtle
    /// </summary>
    [Header( "Sky Settings" )] public Color SkyColor;

    /// <summary>
    ///     Skybox cloud color
    /// </summary>
    public Color CloudColor;

    /// <summary>
    ///     Equator color at horizon of sky
    /// </summary>
    public Color EquatorColor;

    /// <summary>
    ///     Star color
    /// </summary>
    public Color StarColor;

    /// <summary>
    ///     Ground horizon color
    /// </summary>
    public Color GroundColor;

    /// <summary>
    ///     HDR color of the sun
    /// </summary>
    [Header( "Sun Settings" ), ColorUsage( hdr: true, showAlpha: false,
         minBrightness: 0f, maxBrightness: 8,
         minExposureValue: 0.125f, maxExposureValue: 3f )]
    public Color SunColor;

    /// <summary>
    ///     Size of the sun
    /// </summary>
    public float SunSize;

    /// <summary>
    ///     Size of the sun glow
    /// </summary>
    public float SunGlowSize;

    /// <summary>
    ///     Intensity of the sun glow
    /// </summary>
    public float SunGlowIntensity;

    /// <summary>
    ///     Light intensity
    /// </summary>
    [Header( "Light Settings" )] public float LightIntensity = 1;

    /// <summary>
    ///     Shadow strength
    /// </summary>
    [Range( 0.0f, 1.0f )]
    public float LightShadowStrength = 0.75f;

    /// <summary>
    ///     Start of fog
    /// </summary>
    public float FogStart = 50;

    /// <summary>
    ///     End of fog, when all objects are blended away
    /// </summary>
    public float FogEnd = 400;

    /// <summary>
    ///     Saves skybox and ambient settings in inspector
    /// </summary>
    public void SaveSettingsFromScene() {
        // These methods need a WeatherScript in the open scene. Init runs first so Sunlight and
        // SkyboxMaterial are assigned before they are read.
        var weatherScript = FindObjectOfType( typeof( WeatherScript ) ) as WeatherScript;
        weatherScript.Init();

        LightIntensity = weatherScript.Sunlight.intensity;
        LightColor = weatherScript.Sunlight.color;
        LightShadowStrength = weatherScript.Sunlight.shadowStrength;

        // Ambient colors are read as trilight sky, equator and ground. The mode is not changed
        // here.
        AmbientSky = RenderSettings.ambientSkyColor;
        AmbientEquator = RenderSettings.ambientEquatorColor;
        AmbientGround = RenderSettings.ambientGroundColor;

        FogColor = RenderSettings.fogColor;

        FogStart = RenderSettings.fogStartDistance;
        FogEnd = RenderSettings.fogEndDistance;

        var skyboxMaterial = weatherScript.SkyboxMaterial;

        // The property names must match the skybox shader. A missing property makes
        // GetColor/GetFloat return defaults that would be saved here.
        SkyColor = skyboxMaterial.GetColor( "_SkyColor" );
        CloudColor = skyboxMaterial.GetColor( "_CloudColor" );
        EquatorColor = skyboxMaterial.GetColor( "_EquatorColor" );
        StarColor = skyboxMaterial.GetColor( "_StarColor" );
        GroundColor = skyboxMaterial.GetColor( "_GroundColor" );
        SunColor = skyboxMaterial.GetColor( "_SunColor" );

        SunSize = skyboxMaterial.GetFloat( "_SunSize" );
        SunGlowSize = skyboxMaterial.GetFloat( "_SunGlowSize" );
        SunGlowIntensity = skyboxMaterial.GetFloat( "_SunGlowIntensity" );
    }

    /// <summary>
    ///     Loads skybox and ambient settings in play mode
    /// </summary>
    public void LoadSettingsToScene() {
        var weatherScript = FindObjectOfType( typeof( WeatherScript ) ) as WeatherScript;
        weatherScript.Init();

        weatherScript.Sunlight.intensity = LightIntensity;
        weatherScript.Sunlight.color = LightColor;
        weatherScript.Sunlight.shadowStrength = LightShadowStrength;

        RenderSettings.ambientSkyColor = AmbientSky;
        RenderSettings.ambientEquatorColor = AmbientEquator;
        RenderSettings.ambientGroundColor = AmbientGround;
        RenderSettings.fogColor = FogColor;

        RenderSettings.fogStartDistance = FogStart;
        RenderSettings.fogEndDistance = FogEnd;

        var skyboxMaterial = weatherScript.SkyboxMaterial;

        // This writes to the shared skybox material asset. In the editor those changes persist.
        skyboxMaterial.SetColor( "_SkyColor", SkyColor );
        skyboxMaterial.SetColor( "_CloudColor", CloudColor );
        skyboxMaterial.SetColor( "_EquatorColor", EquatorColor );
        skyboxMaterial.SetColor( "_StarColor", StarColor );
        skyboxMaterial.SetColor( "_SunColor", SunColor );
        skyboxMaterial.SetColor( "_GroundColor", GroundColor );
        skyboxMaterial.SetFloat( "_SunSize", SunSize );
        skyboxMaterial.SetFloat( "_SunGlowSize", SunGlowSize );
        skyboxMaterial.SetFloat( "_SunGlowIntensity", SunGlowIntensity );
    }
}
