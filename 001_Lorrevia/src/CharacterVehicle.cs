using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Audio;
using Lorrevia.Utils;

/// <summary>
///     Animator for character vehicles
/// </summary>
public partial class CharacterVehicle : MonoBehaviour {
    private VehicleWheel[] vehicleWheels;
    /// <summary>
    ///     Animator for vehicle's animations
    /// </summary>
    private Animator anim;

    /// <summary>
    ///     Animator for vehicle's animations
    /// </summary>
    public Animator Animator { get { return anim; } }

    /// <summary>
    ///     <see cref="Character" /> droids vehicle driver socket
    /// </summary>
    public GameObject DriverSocket;

    /// <summary>
    ///     <see cref="Character" /> whos wearing a helmet vehicle driver socket
    /// </summary>
    public GameObject AntennaSocket;


    /// <summary>
    ///     Layer to pull vehicle to floor
    /// </summary>
    public LayerMask FloorMask;

    /// <summary>
    ///     Wheel radi
    /// </summary>
    public float FrontWheelRadius = 1f;

    /// <summary>
    ///     If turning should steer front wheels
    /// </summary>
    public bool RotateFrontWheels = true;

    /// <summary>
    ///     Wheel radi
    /// </summary>
    public float RearWheelRadius = 1f;

    /// <summary>
    ///     Fake wheels front
    /// </summary>
    [Header("Front Wheel Properties")] public GameObject[] FrontWheels;

    /// <summary>
    ///     Fake wheels back
    /// </summary>
    [Header("Rear Wheel Properties")] public GameObject[] RearWheels;

    /// <summary>
    ///     If turning should steer rear wheels
    /// </summary>
    public bool RotateRearWheels = false;

    /// <summary>
    ///     Steering wheel
    /// </summary>
    [Header("Other Wheel Properties")] public GameObject SteeringWheel;

    /// <summary>
    ///     Mixer sound group for engine loop
    /// </summary>
    [Header("Sound Properties")] public AudioMixerGroup MixerGroup;

    /// <summary>
    ///     Engine idle loop
    /// </summary>
    public AudioClip IdleLoop;

    /// <summary>
    ///     Engine driving loop
    /// </summary>
    public AudioClip DrivingLoop;

    /// <summary>
    ///     Child object containing idle loop
    /// </summary>
    private AudioSource idleSource;

    /// <summary>
    ///     Child object containing driving loop
    /// </summary>
    private AudioSource drivingSource;

    /// <summary>
    ///     Smoothing velocity for driving loop volume
    /// </summary>
    private float drivingVolumeVel;

    /// <summary>
    ///     Driving loop's volume amount <see cref="idleSource" /> have <c>1-drivingVolume</c>
    /// </summary>
    private float drivingVolume = 1;

    /// <summary>
    ///     Global volume for character
    /// </summary>
    private float globalVolume;

    /// <summary>
    ///     Target global volume
    /// </summary>
    private float targetGlobalVolume;

    /// <summary>
    ///     Vehicle material
    /// </summary>
    private Material vehicleMaterial;

    /// <summary>
    ///     Material for vehicle
    /// </summary>
    public Material Material { get { return vehicleMaterial; } }

    /// <summary>
    ///     Target emission color
    /// </summary>
    [Header( "FX Properties" ), ColorUsage( false, true )]
    public Color NightLightColor = new Color( 1.6f, 1.36f, 0.865f );

    /// <summary>
    ///     Light child object
    /// </summary>
    private Light light;

    /// <summary>
    ///     If vehicle can show backpack
    /// </summary>
    public bool AllowBackpack = true;

    /// <summary>
    ///     Emission hash for faster light targetting
    /// </summary>
    private static int emissionHash;

    /// <summary>
    ///     Initialize values
    /// </summary>
    private void Awake() {
        // Find all mesh renderers
        var meshRenderers = GetComponentsInChildren<MeshRenderer>();
        // Every renderer shares one material instance, so SetLight changes emission on the whole
        // vehicle with a single call. The first renderer's material is the one all others use.
        foreach ( MeshRenderer mesh in meshRenderers ) {
            // Set first texture as vehicle material
            if ( vehicleMaterial == null ) {
                vehicleMaterial = mesh.material;
            }
            else // In all other instances set texture
            {
                mesh.material = vehicleMaterial;
            }
        }

        // The light is optional. SetLight and Update both check it for null.
        light = GetComponentInChildren<Light>();

        // Only initialize hashes once
        if ( !initialized ) {
            initialized = true;
            emissionHash = Shader.PropertyToID( "_EmissionColor" );
        }

        // This requires at least one MeshRenderer child. Otherwise vehicleMaterial is null and
        // SetLight throws.
        SetLight( Color.black );

        anim = GetComponentInChildren<Animator>();

        Assert.IsNotNull( IdleLoop );

        // Idle audio is created even outside gameplay, so the preview does not miss it. Driving
        // audio and wheels are set up only when a stage exists.
        idleSource = initializeAudioSource( IdleLoop );

        // If we're not playing, deactivate script
        if ( !BaseStageScript.HasInstance ) {
            // With the script disabled, Update never runs. vehicleWheels and drivingSource stay
            // unset in this mode.
            enabled = false;
            return;
        }

        Assert.IsNotNull( DrivingLoop );

        drivingSource = initializeAudioSource( DrivingLoop );

        // There is one slot per front wheel, then per rear wheel, then one final slot for the
        // steering wheel. Update relies on this same order. For example, 2 front + 2 rear gives
        // slots 0-1 front, 2-3 rear and 4 steering.
        vehicleWheels = new VehicleWheel[FrontWheels.Length + RearWheels.Length + 1];

        for ( int i = 0; i < vehicleWheels.Length; i++ ) {
            if ( i < FrontWheels.Length ) {
                vehicleWheels[i] = new VehicleWheel( FrontWheels[i], FrontWheelRadius, 45 );
            }
            else if ( i < FrontWheels.Length + RearWheels.Length ) {
                vehicleWheels[i] = new VehicleWheel( RearWheels[i - FrontWheels.Length], RearWheelRadius, 45 );
            }
            else {
                // The steering wheel gets a small radius and a 90 degree limit. In Update it turns
                // with steering but never spins with speed.
                vehicleWheels[i] = new VehicleWheel( SteeringWheel, 0.2f, 90 );
            }
        }
    }

    /// <summary>
    ///     Set volume to zero each time vehicle gets enabled
    /// </summary>
    private void OnEnable() {
        // Volume starts silent and fades toward Volume each frame, so re-enabling never pops at
        // full loudness.
        targetGlobalVolume = 0;
        globalVolume = 0;

        if ( idleSource != null ) {
            idleSource.volume = 0;
            idleSource.Play();
        }

        if ( drivingSource != null ) {
            drivingSource.volume = 0;
            drivingSource.Play();
        }
    }

    /// <summary>
    ///     Initializes audio source with loop
    /// </summary>
    /// <param name="loop"> Audio look </param>
    /// <returns> Initializes audio source </returns>
    private AudioSource initializeAudioSource( AudioClip loop ) {
        AudioSource source = null;

        // The first call creates the positioned "EngineSound" child. The second call adds another
        // source to that same object, so both loops share one position.
        if ( idleSource == null ) {
            var engineSound = new GameObject( "EngineSound" );
            engineSound.transform.parent = transform;
            engineSound.transform.localPosition = new Vector3( 0, 0.4f, 0.8f );
            source = engineSound.AddComponent<AudioSource>();
        }
        else {
            source = idleSource.gameObject.AddComponent<AudioSource>();
        }

        source.outputAudioMixerGroup = MixerGroup;
        // These settings make a fully 3D source with linear fade from 2 to 30 units and no
        // Doppler. Volume starts at 0 until Update mixes it.
        source.spatialBlend = 1;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.loop = true;
        source.minDistance = 2;
        source.maxDistance = 30;
        source.playOnAwake = false;
        source.clip = loop;
        source.dopplerLevel = 0;
        source.volume = 0;

        return source;
    }

    /// <summary>
    ///     Sets the emission and light color
    /// </summary>
    /// <param name="color"> Vehicle emission color </param>
    public void SetLight( Color color ) {
        // The emission gets the unscaled HDR color. Only the light color is normalised below.
        vehicleMaterial.SetColor( emissionHash, color );

        // The largest channel becomes the light intensity, and the color is divided so its largest
        // channel is 1. For example, (1.6, 1.36, 0.865) becomes intensity 1.6 and color (1, 0.85,
        // 0.54).
        float intensity = color.maxColorComponent;
        if ( intensity > 1 ) {
            color.r /= intensity;
            color.g /= intensity;
            color.b /= intensity;
        }

        if ( light != null ) {
            light.color = color;
            light.intensity = intensity;
            // Black or near-black colors switch the light off rather than leave it on at zero
            // intensity.
            light.enabled = intensity > 0.01f;
        }
    }

    /// <summary>
    ///     Turn amount
    /// </summary>
    public float Turn { get { return turn; } }

    /// <summary>
    ///     Position on previous frame
    /// </summary>
    private Vector2 lastPosition;

    /// <summary>
    ///     Turn amount between -1 and 1
    /// </summary>
    private float turn = 0;

    /// <summary>
    ///     If hashes have been generated
    /// </summary>
    private static bool initialized = false;

    /// <summary>
    ///     Update wheels, audio and postion
    /// </summary>
    private void Update() {
        // Update movement speed and turn
        Vector2 pos = transform.position._XZ();
        // speed is distance in the XZ plane per frame, not per second. It is divided by deltaTime
        // only for audio.
        Vector2 dif = pos - lastPosition;
        float speed = dif.magnitude;
        lastPosition = transform.position._XZ();

        turn = 0;

        // Below a tiny movement the direction is noise, so turn stays 0. Otherwise turn is the
        // sideways part of motion against the parent's right, from -1 to 1.
        if ( speed > 0.001f ) {
            dif.Normalize();
            turn = Vector2.Dot( dif, transform.parent.right._XZ() );
        }

        // Update wheels
        for ( int i = 0; i < vehicleWheels.Length; i++ ) {
            if ( i < FrontWheels.Length ) {
                if ( RotateFrontWheels ) {
                    vehicleWheels[i].Update( turn, speed );
                }
                else {
                    vehicleWheels[i].Update( 0, speed );
                }
            }
            else if ( i < FrontWheels.Length + RearWheels.Length ) {
                if ( RotateRearWheels ) {
                    // Rear wheels steer opposite to the front, as in four-wheel steering.
                    vehicleWheels[i].Update( -turn, speed );
                }
                else {
                    vehicleWheels[i].Update( 0, speed );
                }
            }
            else {
                vehicleWheels[i].Update( turn, 0 );
            }
        }

        // Aligned to terrain
        RaycastHit hit;
        Quaternion up = transform.parent.rotation;
        // The ray starts 0.5 above the pivot and reaches 1 unit down, so only floor within 0.5
        // below the pivot counts.
        if ( Physics.Raycast( transform.position + Vector3.up * 0.5f, -Vector3.up, out hit, 1, FloorMask ) ) {
            float dot = Vector3.Dot( Vector3.up, hit.normal );

            // Surfaces steeper than 60 degrees (normal dot up ≤ 0.5) are ignored and the parent's
            // rotation is kept.
            if ( dot > 0.5f ) {
                Vector3 axis = Vector3.Cross( transform.parent.right, hit.normal );
                up = Quaternion.LookRotation( axis, hit.normal );
            }
        }

        transform.rotation = Quaternion.Lerp( transform.rotation, up, Time.deltaTime * 4 );

        // Update lght
        if ( light != null ) {
            // SetLight runs every frame while a light exists, which rewrites the shared material
            // even when nothing changed.
            if ( WeatherScript.Instance.IsNight ) {
                SetLight( NightLightColor );
            }
            else {
                SetLight( Color.black );
            }
        }

        // Update audio
        globalVolume = Mathf.Lerp( globalVolume, targetGlobalVolume, Time.deltaTime * 10 );

        float realSpeed = speed / Time.deltaTime;
        // Full driving volume is reached at 2 units/s. Idle gets the remainder, so the two loops
        // always sum to globalVolume.
        drivingVolume = Mathf.SmoothDamp( drivingVolume, Mathf.Clamp01( realSpeed / 2 ), ref drivingVolumeVel, 0.1f );

        if ( idleSource != null ) {
            idleSource.volume = globalVolume * ( 1 - drivingVolume );
        }

        if ( drivingSource != null ) {
            drivingSource.volume = globalVolume * drivingVolume;
        }
    }

    /// <summary>
    ///     Volume amount between 0 and 1
    /// </summary>
    public float Volume {
        get {
            return targetGlobalVolume;
        }

        // Only the target is set here. The audible volume eases toward it in Update.
        set {
            targetGlobalVolume = Mathf.Clamp01( value );
        }
    }
}
