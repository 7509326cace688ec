// Stand-in for Unity audio: sources, clips, the listener and mixers keep the settings the code sets and
// reads back; nothing is heard. A source plays for its clip's length (a placeholder clip lasts 0 s) unless it loops.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public sealed class AudioClip : Object
    {
        private float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        internal int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[Math.Max(0, lengthSamples * channels)] };

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            int n = Math.Min(data.Length, this.data.Length - start);
            if (start < 0 || n <= 0) return false;
            Array.Copy(data, 0, this.data, start, n);
            return true;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public sealed class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;
        private float startedAt;
        private float pausedAt;

        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public float spread { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get; set; }

        private float Now => Time.unscaledTime;

        // playback position in seconds
        public float time
        {
            get
            {
                if (!playing || clip == null) return 0f;
                float t = ((paused ? pausedAt : Now) - startedAt) * Math.Abs(pitch);
                float len = clip.length;
                return loop && len > 0f ? t % len : Math.Min(t, len);
            }
            set
            {
                float p = Math.Abs(pitch) > 0f ? value / Math.Abs(pitch) : 0f;
                startedAt = (paused ? pausedAt : Now) - p;
            }
        }

        public int timeSamples
        {
            get => clip == null ? 0 : (int)(time * clip.frequency);
            set { if (clip != null && clip.frequency > 0) time = (float)value / clip.frequency; }
        }

        public bool isPlaying
        {
            get
            {
                if (!playing || paused || clip == null) return false;
                return loop || ((Now - startedAt) * Math.Abs(pitch) < clip.length);
            }
        }

        public void Play()
        {
            playing = clip != null;
            paused = false;
            startedAt = Now;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }

        public void Pause()
        {
            if (!playing || paused) return;
            paused = true;
            pausedAt = Now;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            startedAt += Now - pausedAt;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}

namespace UnityEngine.Audio
{
    // a mixer asset is a blank placeholder: it keeps the parameters set on it, and has no groups or snapshots of its own
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        private AudioMixerGroup master;

        // Every mixer has its "Master" group; the groups under it are the game's (not known here).
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (subPath != "Master") return new AudioMixerGroup[0];
            if (master == null) master = new AudioMixerGroup { name = "Master", audioMixer = this };
            return new[] { master };
        }

        public AudioMixerSnapshot FindSnapshot(string name) => null;
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach) { }
    }
}
