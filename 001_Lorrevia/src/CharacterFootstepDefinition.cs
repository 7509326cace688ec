using UnityEngine;
using System;
using System.Collections.Generic;
using Lorrevia.Input;
using UnityEngine.Audio;

/// <summary>
/// Associates a set of effect prefabs and sounds with a physic material.
/// </summary>
[Serializable]
public class FootstepData {
    [SerializeField]
    private string id;
    public string Id { get { return id; } }

    /// <summary>
    /// Prefab will be instantiate as child of the character.
    /// The prefab SHOULD have a particle script attach to the root node.
    /// When a footstep is created the particle will be play(). 
    /// </summary>
    public List<GameObject> EffectPrefabs;
    /// <summary>
    /// EffectPrefabs must not be null. An out-of-range index falls back to the first prefab, and
    /// the result is null only when the list is empty.
    /// </summary>
    public GameObject GetEffectPrefab(int index) {
        if (index >= 0 && index < EffectPrefabs.Count)
            return EffectPrefabs [index];
        if (EffectPrefabs.Count > 0)
            return EffectPrefabs [0];
        return null;
    }

    /// <summary>
    /// This physic material and CharacterFootStepDefinition below it in the order 
    /// will be use to pick the right effects and sounds. 
    /// First one has most importance.
    /// </summary>    
    public PhysicMaterial Material { get { return material; } }
    [SerializeField]
    private PhysicMaterial material;

    /// <summary>
    /// Sound group, a random sound will be picked from this group.
    /// All footsteps share the same audio source.
    /// </summary>
    public ClipGroup Sounds;

}

[Serializable]
public class FootstepOverrideMaterial {
    [SerializeField]
    private PhysicMaterial original;
    [SerializeField]
    private PhysicMaterial overriden;

    public PhysicMaterial Original { get { return original; } }
    public PhysicMaterial Overriden { get { return overriden; } }
    
}
[Serializable]
public class FootstepOverrideData {
    [SerializeField]
    private string id;
    public string ID { get { return id; } }
    
    [SerializeField]
    private FootstepOverrideMaterial[] materialOverrides;
    public FootstepOverrideMaterial[] MaterialOverrides { get { return materialOverrides; } }
    
    /// <summary>
    /// Returns the first matching override, or the material unchanged when none matches.
    /// materialOverrides must not be null.
    /// </summary>
    public PhysicMaterial GetOverride(PhysicMaterial original) {
        foreach (var overrideMat in materialOverrides) {
            if (overrideMat.Original == original) {
                return overrideMat.Overriden;
            }
        }
        return original;
    }
}

/// <summary>
/// DEfine a set of prefabs and sounds for footsteps.
/// </summary>
[CreateAssetMenu(fileName  = "CharacterFootstep", menuName = "Definitions/Lorrevia/Footstep")]
public class CharacterFootstepDefinition : ScriptableObject {
 
    [SerializeField]
    [Header("AudioSource Properties")]
    private AudioMixerGroup mixerGroup;
    public AudioMixerGroup MixerGroup { get { return mixerGroup; } }
    
    [SerializeField]
    [Header("Footstep Properties")]
    private FootstepData[] footstepList;
    public FootstepData[] FootstepList { get { return footstepList; } }

    [SerializeField]
    private FootstepOverrideData[] overrideList;
    public FootstepOverrideData[] OverrideList { get { return overrideList; } }

    private Dictionary<PhysicMaterial, FootstepData> dictionary;
    /// <summary>
    /// Builds the material lookup each time the asset is enabled.
    /// </summary>
    private void OnEnable() {
        dictionary = new Dictionary<PhysicMaterial, FootstepData>();
        for (int i = 0; i < footstepList.Length; i++) {
            // Dictionary.Add throws on a duplicate or null key, so every entry needs its own
            // non-null material.
            dictionary.Add(footstepList[i].Material, footstepList[i]);
        }
    }
    
    public FootstepData GetFootstep(PhysicMaterial mat) {
        // A null material, such as a collider with no sharedMaterial, maps to the first entry. A
        // material that isn't listed returns null.
        if (mat == null)
            return footstepList[0];

        FootstepData fs = null;
        if (dictionary.TryGetValue(mat, out fs))
            return fs;
        return null;
    }

    /// <summary>
    /// Returns the footstep data associated to a physic material.
    /// </summary>
    public FootstepData this[PhysicMaterial mat] {
        get {
            return GetFootstep(mat);
        }
    }
    
    /// <summary>
    /// Vibration properties.
    /// </summary>
    [Header("Vibration Properties")]
    [Range(0f,1f)]
    public float RunLeftVibration, RunRightVibration;
    public float RunVibrationLength;
    [Range(0f,1f)]
    public float WalkLeftVibration, WalkRightVibration;
    public float WalkVibrationLength;

    /// <summary>
    /// Audiosource properties.
    /// </summary>
    public float MinDistance = 1f;
    /// <summary>
    /// MinDistance and MaxDistance are copied onto the footstep AudioSource, which rolls off
    /// linearly. Steps farther than MaxDistance from the main camera are skipped.
    /// </summary>
    public float MaxDistance = 15f;
    [Range(0f,1f)]
    public float Volume = 1f;
}
