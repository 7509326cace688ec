using UnityEngine;

/// <summary>
///     Defines weather color tints per season
/// </summary>
[CreateAssetMenu( fileName = "WeatherSeason", menuName = "Definitions/Weather Season" )]
public class WeatherSeasonDefinition : ScriptableObject {
    /// <summary>
    ///     Overlay color for sprites
    /// </summary>
    public Color Color;

    /// <summary>
    ///     How strong the color tints the sprite
    /// </summary>
    public float TintStrength = 1;
}
