/*
 * Base for furniture placed in a house. It stores the definition, the top-left tile, the rotation
 * and the id, and derives a world position from them. Reposition updates placement and raises
 * OnMoved, and Removed raises OnRemoved. Saving writes JSON or binary with the category first. The
 * static FromJson and FromBinary read that category, create the matching subclass through its load
 * constructor and let the instance read the rest, returning null when the category or definition
 * cannot be resolved.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Lorrevia.Utils;
using Logic.Farm.House.Contents;

namespace Logic.Farm.House.Furniture
{
    public abstract partial class BaseFurniture
    {
        /// <summary>
        /// Cached result of UpdateCenter. It must be recomputed whenever the tile, rotation or
        /// definition changes.
        /// </summary>
        private UnityEngine.Vector3 worldPosition;
        protected HouseFurnitureDefinition definition;
        protected Int2 topLeftTile;

        protected int rotation;

        protected uint id;

        protected HouseData houseData;

        public abstract HouseTileContents CreateTile(HouseTile tile);

        /// <summary>
        /// Definition, rotation and tile are assigned before UpdateCenter because it reads all
        /// three.
        /// </summary>
        public BaseFurniture(HouseData houseData, HouseFurnitureDefinition definition, Int2 topLeftTile, int rotation, uint id)
        {
            this.houseData = houseData;
            this.definition = definition;
            this.rotation = rotation;
            this.topLeftTile = topLeftTile;

            this.UpdateCenter();

            this.id = id;
        }

        /// <summary>
        /// Load constructor: definition stays null and the world position stays zero until FromJson
        /// or FromBinary fills them in.
        /// </summary>
        public BaseFurniture(HouseData houseData)
        {
            this.houseData = houseData;
        }

        public HouseFurnitureDefinition Definition { get { return definition; } }
        public Int2 TopLeftTile { get { return topLeftTile; } }
        /// <summary>
        /// Resolves the room through the tile definition at the top-left tile; if no tile
        /// definition exists there, the result is null.
        /// </summary>
        public HouseRoom Room
        {
            get
            {
                HouseTileDefinition tileDefinition = houseData.ChunkDefinition.GetTileDefinition(topLeftTile);
                if (tileDefinition == null) return null;

                return houseData.GetRoom(tileDefinition.RoomIndex);
            }
        }
        public int Rotation { get { return rotation; } }
        public UnityEngine.Vector3 WorldPosition { get { return worldPosition; } }

        public uint Id { get { return id; } }

        public event Action<BaseFurniture> OnMoved;

        public event Action<BaseFurniture> OnRemoved;

        public HouseData HouseData { get { return houseData; } }

        /// <summary>
        /// Tests whether a tile falls within the rotated footprint that GetFurnitureBounds gives
        /// for this definition, rotation and top-left tile.
        /// </summary>
        public bool InsideArea(Int2 tile)
        {
            Int2 startTile, endTile;
            HouseData.GetFurnitureBounds(definition, topLeftTile, rotation, out startTile, out endTile);

            return GameMath.Between(startTile.x, endTile.x, tile.x) &&
                GameMath.Between(startTile.y, endTile.y, tile.y);
        }

        /// <summary>
        /// Does nothing here; subclasses may override it to react to elapsed ticks.
        /// </summary>
        public virtual void Tick(uint ticksPassed)
        {
        }

        /// <summary>
        /// Moves an already spawned tile
        /// </summary>
        public void Reposition(HouseTile topLeftTile, int rotation)
        {
            // Rotation and tile are set before UpdateCenter because it reads both. OnMoved fires
            // last so listeners see the new position.
            this.rotation = rotation;
            this.topLeftTile = topLeftTile.Tile;
            this.UpdateCenter();

            if (OnMoved != null) OnMoved(this);
        }
        private void UpdateCenter()
        {
            // Odd rotations swap the definition's size, so a 2x3 item at rotation 1 gives width 3
            // and height 2.
            int width = rotation % 2 == 0 ? definition.Size.x : definition.Size.y;
            int height = rotation % 2 == 0 ? definition.Size.y : definition.Size.x;

            int usedWidth = width, usedHeight = height;
            // For rotations 1 and 2 the width becomes 2 minus itself, and for 2 and 3 the height
            // does. Example with a 2x3 item at rotation 1 on tile (4,6): width 3 becomes usedWidth
            // -1 and usedHeight stays 2. The centre is then ((4 - 0.5) * TileSize, (6 + 1) *
            // TileSize).
            if (rotation == 1 || rotation == 2) usedWidth = 1 - (usedWidth - 1);
            if (rotation == 2 || rotation == 3) usedHeight = 1 - (usedHeight - 1);

            //Get the center of the tile that will touch the wall
            UnityEngine.Vector2 tileCenterPos = new UnityEngine.Vector2((topLeftTile.x + usedWidth * 0.5f) * GameGlobals.House_TileSize, (topLeftTile.y + usedHeight * 0.5f) * GameGlobals.House_TileSize);

            // The 2D tile centre is mapped to world X and Z at zero height, offset from the house
            // chunk's base position.
            this.worldPosition = GameGlobals.House_BaseChunkPosition + new UnityEngine.Vector3(tileCenterPos.x, 0, tileCenterPos.y);
        }

        #region Save

        /// <summary>
        /// "category" lets the static FromJson choose the subclass. "id" holds the definition's
        /// full id, used to look the definition up again on load, while "building_id" holds this
        /// instance's id.
        /// </summary>
        public virtual JObject ToJson()
        {
            JObject obj = new JObject();
            obj.Add("category", (int)definition.Category);
            obj.Add("building_id", (int)id);
            obj.SetInt2Attribute("tile", topLeftTile);
            obj.Add("rotation", rotation);

            obj.Add("id", definition.FullId);

            return obj;
        }
        /// <summary>
        /// The write order must match the static FromBinary and the instance FromBinary: category
        /// byte (read by the static method to pick the subclass), then id, tile in byte mode,
        /// rotation as a byte and the definition hash.
        /// </summary>
        public virtual void ToBinary(BinaryWriter writer)
        {
            writer.Write((byte)definition.Category);
            writer.Write(id);
            writer.WriteInt2(topLeftTile, BinaryHelper.Int2WriteMode.Byte);
            writer.Write((byte)rotation);

            writer.Write(definition.FullIdHash);
        }

        /// <summary>
        /// Missing attributes fall back to 0. If the definition id does not resolve, the error is
        /// logged, false is returned and the world position is not computed.
        /// </summary>
        public virtual bool FromJson(JObject json)
        {
            id = json.ParseUIntAttribute("building_id", 0);
            topLeftTile = json.ParseInt2Attribute("tile");
            rotation = json.ParseIntAttribute("rotation", 0);

            string fullId = json.GetAttribute("id", string.Empty);
            definition = ShopManager.GetHouseItem<HouseFurnitureDefinition>(fullId);
            if (definition == null)
            {
                UnityEngine.Debug.LogError("Building definition not found! " + fullId);
                return false;
            }

            UpdateCenter();

            return true;
        }
        public void Removed()
        {
            if (OnRemoved != null) OnRemoved(this);
        }
        /// <summary>
        /// Reads the fields in the same order as ToBinary, starting after the category byte that
        /// the static FromBinary has already consumed.
        /// </summary>
        public virtual void FromBinary(BinaryReader reader)
        {
            id = reader.ReadUInt32();
            topLeftTile = reader.ReadInt2(BinaryHelper.Int2WriteMode.Byte);
            rotation = reader.ReadByte();

            int hash = reader.ReadInt32();
            definition = ShopManager.GetHouseItemByHash<HouseFurnitureDefinition>(hash);
            if (definition == null)
            {
                UnityEngine.Debug.LogError("Building definition not found! " + hash);
                // Unlike FromJson there is no failure result, so the static FromBinary checks the
                // definition afterwards and returns null.
                return;
            }

            UpdateCenter();
        }

        #region Statics
        /// <summary>
        /// Chooses the subclass from the "category" attribute. An unrecognised category or a failed
        /// instance load returns null, so callers must handle null.
        /// </summary>
        public static BaseFurniture FromJson(HouseData data, JObject json)
        {
            HouseItemType category = (HouseItemType)json.ParseIntAttribute("category", 0);
            BaseFurniture baseFurniture = null;

            switch(category)
            {
                case HouseItemType.Decoration:
                    baseFurniture = new HouseDecoration(data);
                    break;
                case HouseItemType.InternalBuilding:
                    baseFurniture = new HouseInternalBuilding(data);
                    break;
                case HouseItemType.Tools:
                    baseFurniture = new HouseTool(data);
                    break;
            }

            if (baseFurniture == null) return null;
            if (!baseFurniture.FromJson(json)) return null;

            return baseFurniture;
        }
        /// <summary>
        /// The category byte must be read here, before the instance FromBinary, to mirror
        /// ToBinary's order. An unknown category returns null without reading further from the
        /// stream.
        /// </summary>
        public static BaseFurniture FromBinary(HouseData data, BinaryReader reader)
        {
            HouseItemType category = (HouseItemType)reader.ReadByte();
            BaseFurniture baseFurniture = null;

            switch (category)
            {
                case HouseItemType.Decoration:
                    baseFurniture = new HouseDecoration(data);
                    break;
                case HouseItemType.InternalBuilding:
                    baseFurniture = new HouseInternalBuilding(data);
                    break;
                case HouseItemType.Tools:
                    baseFurniture = new HouseTool(data);
                    break;
            }

            if (baseFurniture == null) return null;

            baseFurniture.FromBinary(reader);
            if (baseFurniture.definition == null) return null;

            return baseFurniture;
        }
        #endregion

        #endregion
    }
}
