using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Audio;

/// <summary>
///     Defines effects to play when using items
/// </summary>
[CreateAssetMenu( fileName = "PlayerFX", menuName = "Definitions/FX/Player" )]
public class PlayerEffectDefinition : ScriptableObject {
    /// <summary>
    ///     Particle object to play
    /// </summary>
    [Header( "Player Properties" )] public GameObject FxPrefab;

    /// <summary>
    ///     Where the particle object is placed, relative to the character
    /// </summary>
    public Vector3 Offset;

    /// <summary>
    ///     If prefab should be played once opposed to over damage
    /// </summary>
    public bool PlayOnTrigger;

    /// <summary>
    ///     Sound to play
    /// </summary>
    public ClipGroup Sound;

    /// <summary>
    ///     Custom mixer group for prefab
    /// </summary>
    public AudioMixerGroup OverrideMixerGroup;

    /// <summary>
    ///     Use players scale
    /// </summary>
    public bool UsePlayerScale = true;
}
