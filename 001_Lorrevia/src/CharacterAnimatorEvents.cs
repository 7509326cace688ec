using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class CharacterAnimatorEvents : MonoBehaviour
{
    public CharacterAnimatorEventsDefinition Definition;

    private Animator anim;
    private Dictionary<int, CharacterAnimatorEventData> events;

    protected AudioSource _audio;

    /// <summary>
    /// Pitch is kept within 0.5..2 and volume within 0..1 by the setters.
    /// </summary>
    private float pitch = 1f;
    public float Pitch {
        get { return pitch; }
        set { pitch = Mathf.Clamp(value, 0.5f, 2f); }
    }

    private float volume = 1f;
    public float Volume {
        get { return volume; }
        set { volume = Mathf.Clamp01(value); }
    }

    void Start()
    {
        anim = GetComponent<Animator>();
        events = new Dictionary<int, CharacterAnimatorEventData>();

        // Without a definition no AudioSource is created and the event table stays empty;
        // PlayEvent returns early for the same case.
        if (Definition == null) return;

        //Create AudioSource
        GameObject go = new GameObject("AnimationEvents");
        go.transform.parent = transform;
        _audio = go.AddComponent<AudioSource>();
        _audio.outputAudioMixerGroup = Definition.MixerGroup;
        // Fully 3D sound with linear falloff between the definition's min and max distance.
        _audio.spatialBlend = 1f;
        _audio.rolloffMode = AudioRolloffMode.Linear;
        _audio.minDistance = Definition.MinDistance;
        _audio.maxDistance = Definition.MaxDistance;
        _audio.priority = 150;
        _audio.playOnAwake = false;

        //Load Event animations
        foreach (CharacterAnimatorEventData evt in Definition.EventList)
        {
            // Keyed by the string hash. Two events with the same id throw on Add, so ids must be
            // unique within a definition.
            events.Add(evt.Id.GetHashCode(), evt);
        }
    }

    private void PlayEvent(string evtName)
    {
        if (Definition == null) return;

        // The indexer throws if the animation fires an event name not in the definition.
        CharacterAnimatorEventData evt = events[evtName.GetHashCode()];

        // A new sound never cuts off one still playing; the event is dropped instead.
        if (!_audio.isPlaying && evt.Sounds != null)
        {
            // Final volume is the component volume times the per-event volume, e.g. 0.8 * 0.5 =
            // 0.4.
            evt.Sounds.Play(_audio, pitch, volume * evt.Volume);
        }
    }
}
