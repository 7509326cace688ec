/*
 * Describes one farm chunk asset: a flat array of tile definitions laid out row by row over the
 * fixed GameGlobals.ChunkSize grid, plus flags and an asset bundle id. Each tile query checks the
 * coordinate against that grid before indexing and returns false, 0 or null for tiles outside it.
 * GetFenceHeight builds on HasTile to choose a reference tile. The path properties turn the Id or
 * the asset name into a resources path or an editor asset path.
 */
using UnityEngine;
using Lorrevia.Utils;

[CreateAssetMenu(fileName = "ChunkDefinition", menuName = "Definitions/Farm/Chunk")]
public class ChunkDefinition : ScriptableObject
{
    public const string CHUNK_PATH = "Chunks/";

    public string Id;
    public bool IsInitialChunk;
    /// <summary>
    /// Row-major over ChunkSize: tile (x, y) sits at x + y * ChunkSize.x. With a width of 8, tile
    /// (3, 2) is entry 19. Indexing every in-grid tile needs ChunkSize.x * ChunkSize.y entries.
    /// </summary>
    public TileDefinition[] Tiles;

    [AssetBundleId]
    public string AssetBundleId;

    public bool Enabled = true;

    /// <summary>
    /// A tile inside the grid still counts as absent when its definition's IsValid is false.
    /// </summary>
    public bool HasTile(Int2 tile)
    {
        if (!GameMath.Between(0, GameGlobals.ChunkSize.x - 1, tile.x))
        {
            return false;
        }

        if (!GameMath.Between(0, GameGlobals.ChunkSize.y - 1, tile.y))
        {
            return false;
        }

        return Tiles[tile.x + tile.y * GameGlobals.ChunkSize.x].IsValid;
    }

    public bool HasTile(Int2 tile, out TileDefinition def)
    {
        def = null;
        if (!GameMath.Between(0, GameGlobals.ChunkSize.x - 1, tile.x))
        {
            return false;
        }

        if (!GameMath.Between(0, GameGlobals.ChunkSize.y - 1, tile.y))
        {
            return false;
        }

        def = Tiles[tile.x + tile.y * GameGlobals.ChunkSize.x];

        return def.IsValid;
    }

    /// <summary>
    /// Coordinates outside the grid give a height of 0. An in-grid tile's Height is returned even
    /// when that tile is not valid.
    /// </summary>
    public float GetTileHeight(Int2 tile)
    {
        if (!GameMath.Between(0, GameGlobals.ChunkSize.x - 1, tile.x))
        {
            return 0;
        }

        if (!GameMath.Between(0, GameGlobals.ChunkSize.y - 1, tile.y))
        {
            return 0;
        }

        var def = Tiles[tile.x + tile.y * GameGlobals.ChunkSize.x];
        return def.Height;
    }

    public TileDefinition GetTileDefinition(Int2 tile)
    {
        if (!GameMath.Between(0, GameGlobals.ChunkSize.x - 1, tile.x))
        {
            return null;
        }

        if (!GameMath.Between(0, GameGlobals.ChunkSize.y - 1, tile.y))
        {
            return null;
        }

        var def = Tiles[tile.x + tile.y * GameGlobals.ChunkSize.x];
        return def;
    }

    public float GetFenceHeight(Int2 tile, FenceOrientation orientation)
    {
        //fences horizontal aligned to top and vertical to left
        //vertical fences need to check the tile to their left as reference
        //horizontal fences need to check the tile below them as reference

        TileDefinition td;
        // The tile's own height wins whenever the tile exists. The neighbour check is only a
        // fallback for fence positions with no valid tile.
        if (HasTile(tile, out td))
        {
            return td.Height;
        }

        switch (orientation)
        {
            case FenceOrientation.Horizontal:
            // Any orientation other than Vertical is handled as Horizontal.
            default:
                if (HasTile(tile + Int2.Down, out td))
                {
                    return td.Height;
                }
                else
                {
                    return 0;
                }

            case FenceOrientation.Vertical:
                if (HasTile(tile + Int2.Left, out td))
                {
                    return td.Height;
                }
                else
                {
                    return 0;
                }
        }
    }

    public string ResourcePath
    {
        // Built from Id, so an Id of "A1" gives "Chunks/A1".
        get { return CHUNK_PATH + Id; }
    }

    public string AssetPath
    {
        // Uses the Unity object name, not Id, so this path differs from ResourcePath whenever the
        // two don't match.
        get { return GetAssetPath(name); }
    }

    public static string GetAssetPath(string name)
    {
        return "Assets/Resources/Shop/Chunk/" + name + ".asset";
    }
}
