/*
 * Singleton music player that crossfades between two AudioSource channels created as children in
 * Awake. Play moves the current clip to the alternate channel, starts the new clip at zero volume
 * and resets fadeStart. LateUpdate then ramps the main channel up and the alternate down over
 * FadeTime in real time, stopping the alternate once it is silent. Static helpers convert between
 * linear volume and decibels and set exposed parameters on MainMixer. The object also follows the
 * main camera's AudioListener so its partly spatialized channels stay with the listener.
 */
using UnityEngine;
using UnityEngine.Audio;
using Lorrevia.Utils;

public class JukeboxScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the most recently awoken jukebox, and cleared only by that same instance in
    /// OnDestroy.
    /// </summary>
    private static JukeboxScript instance = null;

    public AudioClip StartingSong = null;

    public AudioMixerGroup MixerGroup = null;

    public AudioMixerSnapshot Snapshot = null;

    [Range(0.1f, 10)]
    public float FadeTime = 2;

    /// <summary>
    /// The real-time moment the current crossfade began; LateUpdate derives both channel volumes
    /// from it.
    /// </summary>
    private float fadeStart = 0;

    private AudioSource[] channels;

    public static JukeboxScript Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Prefers the mixer of the jukebox's own group, then the stage's mixer, and otherwise returns
    /// null. The static setters below use it directly, so one of these sources must exist when they
    /// are called.
    /// </summary>
    public static AudioMixer MainMixer
    {
        get
        {
            if (instance != null && instance.MixerGroup != null)
            {
                return instance.MixerGroup.audioMixer;
            }
            if (BaseStageScript.HasInstance && BaseStageScript.Instance.Mixer != null)
            {
                return BaseStageScript.Instance.Mixer;
            }
            return null;
        }
    }

    private AudioListener listener;

    /// <summary>
    /// Holds the current clip. AltChannel holds the clip fading out; with two channels these are
    /// indices 0 and 1.
    /// </summary>
    private AudioSource MainChannel
    {
        get { return channels[0]; }
    }

    private AudioSource AltChannel
    {
        get { return channels[channels.Length - 1]; }
    }

    public void SetMixerGroup(AudioMixerGroup group)
    {
        foreach (var channel in channels)
        {
            channel.outputAudioMixerGroup = group;
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Example: -6 dB gives 10^-0.3 ≈ 0.5, and 0 dB gives 1.
    /// </summary>
    public static float dBToVolume(float dB)
    {
        return Mathf.Pow(10.0f, 0.05f * dB);
    }

    /// <summary>
    /// Inverse of dBToVolume: 0.5 gives about -6 dB. A volume of 0 would give negative infinity,
    /// which SetParamVolume avoids.
    /// </summary>
    public static float VolumeTodB(float volume)
    {
        return 20.0f * Mathf.Log10(volume);
    }

    public bool IsPlaying
    {
        get { return MainChannel.isPlaying; }
    }

    public static void SetParamValue(string paramName, float value)
    {
        if (!MainMixer.SetFloat(paramName, value))
        {
            Debug.LogWarning("JukeboxScript - AudioMixer parameter not found: " + paramName);
        }
    }

    public static void SetParamVolume(string paramName, float volume)
    {
        volume = Mathf.Clamp01(volume);
        // Zero volume is sent as -80 dB, the mixer's lowest level, instead of the log of 0.
        if (volume <= 0)
        {
            if (!MainMixer.SetFloat(paramName, -80))
            {
                Debug.LogWarning("JukeboxScript - AudioMixer parameter not found: " + paramName);
            }
        }
        else
        {
            if (!MainMixer.SetFloat(paramName, VolumeTodB(volume)))
            {
                Debug.LogWarning("JukeboxScript - AudioMixer parameter not found: " + paramName);
            }
        }
    }

    public static void SetChatVolume(float volume)
    {
        SetParamVolume("ChatVolume", volume);
    }

    public static void SetMusicVolume(float volume)
    {
        SetParamVolume("MusicVolume", volume);
    }

    public static void SetSoundVolume(float volume)
    {
        SetParamVolume("SoundVolume", volume);
    }

    public static void SetMenuVolume(float volume)
    {
        SetParamVolume("MenuVolume", volume);
    }

    public static AudioMixerGroup GetMixerGroup(string groupName)
    {
        var groups = MainMixer.FindMatchingGroups(groupName);
        if (groups != null && groups.Length > 0)
        {
            return groups[0];
        }
        return null;
    }

    /// <summary>
    /// Settings shared with SpatializeStereo: a looping, highest-priority source that bypasses
    /// effects and ignores listener volume and pause. It is 45% 3D, with linear falloff between 50
    /// and 100 units.
    /// </summary>
    public static void ApplyAudioSettings(AudioSource audio)
    {
        audio.bypassEffects = true;
        audio.bypassListenerEffects = true;
        audio.bypassReverbZones = true;
        audio.ignoreListenerPause = true;
        audio.ignoreListenerVolume = true;
        audio.minDistance = 50;
        audio.maxDistance = 100;
        audio.dopplerLevel = 0;
        audio.rolloffMode = AudioRolloffMode.Linear;
        audio.spread = 200; // Use stereo
        audio.spatialBlend = 0.45f;
        audio.loop = true;
        audio.priority = 0;
        audio.playOnAwake = false;
    }

    void Awake()
    {
        // Two channels hold the current track and the track fading out. Each copies this object's
        // tag and layer and is parented here so it moves with the jukebox.
        channels = new AudioSource[2];
        for (var i = 0; i < channels.Length; ++i)
        {
            var obj = new GameObject("Channel" + i);
            obj.tag = gameObject.tag;
            obj.layer = gameObject.layer;
            obj.transform.parent = transform;
            obj.transform.Reset();
            obj.transform.localPosition = new Vector3(0, 0, 0.5f); // Make sure sounds aren't clipped by the camera
            var audio = obj.AddComponent<AudioSource>();
            audio.outputAudioMixerGroup = MixerGroup;
            ApplyAudioSettings(audio);
            channels[i] = audio;
        }

        // Assigned after the channels exist, so callers reaching the jukebox through Instance find
        // them ready.
        instance = this; // enable a singleton
    }

    void Start()
    {
        // Skips the starting song when a clip was already set before Start.
        if (StartingSong != null && MainChannel.clip == null)
        {
            Play(StartingSong);
        }
    }

    public void ForcePlay(string resource)
    {
        // Plays at once at full volume with no crossfade. Missing clips and mono clips (one
        // channel) are ignored.
        var clip = Resources.Load<AudioClip>(resource);
        if (clip != null && clip.channels > 1)
        {
            ForceStop();
            MainChannel.clip = clip;
            MainChannel.volume = 1;
            // Backdating fadeStart by FadeTime makes LateUpdate compute t = 1 immediately, so the
            // main channel stays at full volume.
            fadeStart = Time.realtimeSinceStartup - FadeTime;
            MainChannel.Play();
        }
    }

    private void swapChannels()
    {
        var channel = channels[1];
        channels[1] = channels[0];
        channels[0] = channel;
    }

    [ContextMenu("Play")]
    public void Play()
    {
        Play(StartingSong);
    }

    public void Play(AudioClip clip)
    {
        // Asking for the clip already on the main channel does nothing.
        if (MainChannel.clip == clip) return;
        if (Snapshot != null)
        {
            Snapshot.TransitionTo(FadeTime);
        }
        var timeSamples = -1; // Used when the two clips are similar
        // Carrying the playback position over keeps the new clip in step with the old one.
        if (MainChannel.clip != null && MainChannel.isPlaying)
        {
            timeSamples = MainChannel.timeSamples;
        }
        // Only swaps when the main channel holds a clip, so the first Play uses channel 0 and the
        // old clip becomes the one fading out.
        if (MainChannel.clip != null)
        {
            swapChannels();
        }
        MainChannel.clip = clip;
        if (timeSamples > 0 && MainChannel.clip != null)
        {
            // The modulo wraps the position when the new clip is shorter. For example, position
            // 50000 on a 44100-sample clip starts at 5900.
            MainChannel.timeSamples = timeSamples % MainChannel.clip.samples;
        }
        // Starts silent; LateUpdate raises the volume over FadeTime.
        MainChannel.volume = 0;
        if (clip != null)
        {
            fadeStart = Time.realtimeSinceStartup;
            MainChannel.Play();
        }
    }

    public void Play(string resource)
    {
        var clip = Resources.Load<AudioClip>(resource);
        if (clip != null)
        {
            Play(clip);
        }
    }

    public void ForceStop()
    {
        for (var i = 0; i < channels.Length; ++i)
        {
            channels[i].Stop();
        }
    }

    [ContextMenu("Stop")]
    public void Stop()
    {
        AltChannel.Stop();
        AltChannel.clip = null;
        swapChannels();
        fadeStart = Time.realtimeSinceStartup;
    }
    
    public void Resume()
    {
        // Calls Play on whichever channels still hold a clip.
        if (MainChannel.clip != null)
        {
            MainChannel.Play();
        }
        if (AltChannel.clip != null)
        {
            AltChannel.Play();
        }
    }
    
    void LateUpdate()
    {
        var sourceA = AltChannel;
        // Stops the fading channel once an earlier frame brought its volume to zero, so it no
        // longer plays silently.
        if (sourceA.clip != null && sourceA.volume <= 0 && sourceA.isPlaying)
        {
            sourceA.Stop();
        }
        
        // Example: with FadeTime 2 and 0.5 s since fadeStart, t = 0.25, so main is at 0.25 and the
        // alternate at 0.75. After 2 s, t clamps to 1.
        var t = Mathf.Clamp01((Time.realtimeSinceStartup - fadeStart) / FadeTime);
        MainChannel.volume = t;
        sourceA.volume = 1 - t;// Fade out the previous clip

        // The listener is found lazily and cached. Until one is cached, this needs a camera tagged
        // MainCamera.
        if (listener == null) listener = Camera.main.GetComponentInChildren<AudioListener>();
        if (listener != null)
        {
            transform.position = listener.transform.position;
            transform.rotation = listener.transform.rotation;//for SpatializeStereo
        }

    }
}
