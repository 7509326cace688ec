using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class CharacterAnimatorEventData
{
    [SerializeField]
    private string id;
    public string Id {
        get { return id; }
    }

    public ClipGroup Sounds;
    [Range(0f, 1f)]
    public float Volume = 1f;
    public GameObject Prefab;
}

[CreateAssetMenu(fileName = "CharacterEventsDefinition", menuName = "Definitions/Lorrevia/Character Animator Events")]
public class CharacterAnimatorEventsDefinition : ScriptableObject
{
    [SerializeField]
    [Header("AudioSource Properties")]
    private AudioMixerGroup mixerGroup;
    public AudioMixerGroup MixerGroup {
        get { return mixerGroup; }
    }

    [Header("Event Properties")]
    public List<CharacterAnimatorEventData> EventList;
    
    /// <summary>
    /// Used as the AudioSource min and max distance for linear rolloff.
    /// </summary>
    public float MinDistance = 1f;
    public float MaxDistance = 15f;
}
