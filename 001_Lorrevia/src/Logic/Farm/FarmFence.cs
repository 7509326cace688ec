/*
 * Represents one fence piece on a tile edge of a farm chunk, holding its tile, orientation, flip,
 * definition and a world position taken from the chunk's base position. OtherTileId names the tile
 * on the other side of the fence, and ModelWorldPosition shifts the position by half a tile.
 * Recycling removes the fence from the farm data, pays out its recycle money and then raises
 * OnRecycle. JSON and binary save the tile, orientation, flip and definition id; height is not
 * saved but is looked up from the chunk definition when the fence is read back.
 */
using System;
using System.IO;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm
{
    public partial class FarmFence
    {
        /// <summary>
        /// Raised last in Recycle, after the fence has been removed and the money paid.
        /// </summary>
        public event Action<FarmFence> OnRecycle;

        private Vector3 worldPosition;
        private Int2 tile;
        private bool flip;
        private FenceOrientation orientation;
        private FenceDefinition definition;
        private FarmChunk chunk;
        private FarmFenceView view;

        public Int2 Tile => tile;
        public bool Flip => flip;
        public FarmTileId TileId => new FarmTileId(chunk.ChunkPosition, tile);

        /// <summary>
        /// The neighbouring tile across the fence: one step Down for a Top fence, one step Left
        /// otherwise.
        /// </summary>
        public FarmTileId OtherTileId =>
            TileId + (orientation == FenceOrientation.Top ? Int2.Down : Int2.Left);

        public FenceOrientation Orientation => orientation;

        public FenceDefinition Definition => definition;

        public Vector3 WorldPosition => worldPosition;

        /// <summary>
        /// Moves one world unit, half of a two-unit tile, along z for a Top fence and along x
        /// otherwise.
        /// </summary>
        public Vector3 ModelWorldPosition
        {
            get
            {
                Vector3 offset = default;
                if (orientation == FenceOrientation.Top)
                {
                    offset.z = -1;
                }
                else
                {
                    offset.x = -1;
                }

                return worldPosition + offset;
            }
        }

        public FarmChunk Chunk => chunk;

        public FarmFenceView View
        {
            get { return view; }
            set { view = value; }
        }

        public FarmFence(FarmChunk chunk, Int2 tile, FenceOrientation orientation, bool flipped, float height,
            FenceDefinition definition)
        {
            this.chunk = chunk;
            this.tile = tile;
            this.orientation = orientation;
            this.flip = flipped;
            this.definition = definition;
            // Tiles are two world units wide, so the tile index is doubled and (1, 1) is added to
            // reach the tile centre; tile (3, 4) in a chunk based at (0, 0) lands at (7, 9).
            Vector2 position = chunk.BaseChunkPosition + (tile * 2f) + new Vector2(0.5f, 0.5f) * 2;
            worldPosition = new Vector3(position.x, height, position.y);
        }

        /// <summary>
        /// The fence is removed from the farm data before the payout; the action report gets the
        /// fence position, 0 and the money paid.
        /// </summary>
        public void Recycle(PlayerScript player)
        {
            chunk.FarmData.RemoveFence(this);
            var money = chunk.FarmData.GetRecycleMoney(Definition);
            chunk.FarmData.EarnMoney(money, player);
            chunk.FarmData.ActionPerformed(WorldPosition, 0, money);

            OnRecycle?.Invoke(this);
        }

        #region Serialization

        public JObject ToJson()
        {
            JObject json = new JObject();
            JsonHelper.SetInt2Attribute(json, "tile", tile);
            json.Add("orientation", (int) orientation);
            JsonHelper.SetBoolAttribute(json, "flip", flip);
            json.Add("id", definition.FullId);
            return json;
        }

        /// <summary>
        /// A missing definition only logs a warning, and the fence is still built with a null
        /// definition.
        /// </summary>
        public static FarmFence FromJson(FarmChunk chunk, JObject json)
        {
            var tile = JsonHelper.ParseInt2Attribute(json, "tile");
            bool flip = JsonHelper.ParseBoolAttribute(json, "flip", false);
            FenceOrientation orientation = (FenceOrientation) JsonHelper.ParseIntAttribute(json, "orientation");
            float height = chunk.Definition.GetFenceHeight(tile, orientation);
            var definition =
                ShopManager.GetFarmItem<FenceDefinition>(JsonHelper.GetAttribute(json, "id", string.Empty));
            if (definition == null)
            {
                Debug.LogWarning($"Could not find definition for fence: {JsonHelper.GetAttribute(json, "id", string.Empty)}");
            }

            return new FarmFence(chunk, tile, orientation, flip, height, definition);
        }

        /// <summary>
        /// Writes the tile in byte mode, the orientation as a byte, then the flip and the
        /// definition hash; FromBinary reads them in the same order and reads the hash back as an
        /// Int32.
        /// </summary>
        public void ToBinary(BinaryWriter writer)
        {
            writer.WriteInt2(tile, BinaryHelper.Int2WriteMode.Byte);
            writer.Write((byte) orientation);
            writer.Write(flip);
            writer.Write(definition.FullIdHash);
        }

        public static FarmFence FromBinary(FarmChunk chunk, BinaryReader reader)
        {
            var tile = reader.ReadInt2(BinaryHelper.Int2WriteMode.Byte);
            FenceOrientation orientation = (FenceOrientation) reader.ReadByte();
            bool flip = reader.ReadBoolean();
            float height = chunk.Definition.GetFenceHeight(tile, orientation);
            int id = reader.ReadInt32();
            var definition = ShopManager.GetFarmItemByHash<FenceDefinition>(id);
            return new FarmFence(chunk, tile, orientation, flip, height, definition);
        }

        #endregion
    }
}
