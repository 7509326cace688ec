using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
///     Defines tilemap tile collections
/// </summary>
[CreateAssetMenu( fileName = "PlayerFX", menuName = "Definitions/Tilemap" )]
public class TilemapDefinition : ScriptableObject {
    /// <summary>
    ///     Tile collection
    /// </summary>
    public Tile[] Tiles;
}
