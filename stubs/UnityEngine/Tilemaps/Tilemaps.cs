// Stand-in for UnityEngine.Tilemaps: a tilemap that keeps the tiles and matrices set per cell (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public class Tile : ScriptableObject
    {
    }

    public class Tilemap : GridLayout
    {
        private readonly Dictionary<Vector3Int, Tile> tiles = new Dictionary<Vector3Int, Tile>();
        private readonly Dictionary<Vector3Int, Matrix4x4> matrices = new Dictionary<Vector3Int, Matrix4x4>();

        public void SetTile(Vector3Int position, Tile tile)
        {
            if (tile == null) tiles.Remove(position); else tiles[position] = tile;
        }

        public void SetTransformMatrix(Vector3Int position, Matrix4x4 transform) { matrices[position] = transform; }

        public void RefreshAllTiles() { }
    }

    public class TilemapRenderer : Renderer
    {
    }
}
