using UnityEngine;

/// <summary>
///     Defines character work FX
/// </summary>
[CreateAssetMenu( fileName = "WorkFX", menuName = "Definitions/FX/Work" )]
public class WorkEffectDefinition : PlayerEffectDefinition {
    /// <summary>
    ///     Particle object to play
    /// </summary>
    [Header( "Tile Properties" )] public GameObject TileFxPrefab;

    /// <summary>
    ///     If prefab should be played once opposed to over damage
    /// </summary>
    public bool TilePlayOnTrigger;

    /// <summary>
    ///     Controller vibration/rumble means of vibrating
    /// </summary>
    [Header( "Rumble Properties" )] public CharacterAnimatorFX.VibrationEffectDefinition Vibration;

    /// <summary>
    ///     True if any PlayOnTrigger is enabled, false otherwise
    /// </summary>
    public bool AnyPlayOnTrigger { get { return TilePlayOnTrigger || PlayOnTrigger; } }
}
