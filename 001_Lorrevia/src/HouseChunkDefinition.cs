/*
 * Describes one house chunk asset: a tile grid with its own Size, the rooms in it and where the
 * player starts. Tiles are stored row by row, and each lookup checks the coordinate against Size
 * before indexing, returning false or null outside the grid. ResourcePath and AssetPath turn the
 * Id or the asset name into a resources path or an editor asset path.
 */
using UnityEngine;
using Lorrevia.Utils;

[CreateAssetMenu(fileName = "HouseChunkDefinition", menuName = "Definitions/Farm/House Chunk")]
public class HouseChunkDefinition : ScriptableObject
{
    public const string HOUSE_CHUNK_PATH = "HouseChunks/";

    public string Id;
    public Int2 Size;
    /// <summary>
    /// Row-major over Size: tile (x, y) is entry x + y * Size.x, so a 5-wide chunk stores (2, 3) at
    /// 17. Indexing every in-grid tile needs Size.x * Size.y entries.
    /// </summary>
    public HouseTileDefinition[] Tiles;
    public HouseRoomDefinition[] Rooms;
    public Vector3 PlayerStartPosition;
    public float PlayerStartRotation;

    [AssetBundleId]
    public string AssetBundleId;

    public bool Enabled = true;

    public bool HasTile(Int2 tile)
    {
        if (!GameMath.Between(0, Size.x - 1, tile.x))
        {
            return false;
        }

        if (!GameMath.Between(0, Size.y - 1, tile.y))
        {
            return false;
        }

        // An in-grid tile whose definition isn't valid still reports no tile.
        return Tiles[tile.x + tile.y * Size.x].IsValid;
    }

    public bool HasTile(Int2 tile, out HouseTileDefinition def)
    {
        def = null;
        if (!GameMath.Between(0, Size.x - 1, tile.x))
        {
            return false;
        }

        if (!GameMath.Between(0, Size.y - 1, tile.y))
        {
            return false;
        }

        def = Tiles[tile.x + tile.y * Size.x];

        return def.IsValid;
    }

    /// <summary>
    /// Returns the definition even when it isn't valid. Only coordinates outside the grid give
    /// null.
    /// </summary>
    public HouseTileDefinition GetTileDefinition(Int2 tile)
    {
        if (!GameMath.Between(0, Size.x - 1, tile.x))
        {
            return null;
        }

        if (!GameMath.Between(0, Size.y - 1, tile.y))
        {
            return null;
        }

        var def = Tiles[tile.x + tile.y * Size.x];
        return def;
    }

    public string ResourcePath
    { get { return HOUSE_CHUNK_PATH + Id; } }

    public string AssetPath
    {
        get { return GetAssetPath(name); }
    }

    /// <summary>
    /// Keyed by the Unity asset name, not by Id.
    /// </summary>
    public static string GetAssetPath(string name)
    {
        return "Assets/Resources/Shop/HouseChunk/" + name + ".asset";
    }
}
