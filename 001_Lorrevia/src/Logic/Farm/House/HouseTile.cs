using System.Security.Cryptography;
using Logic.Farm;
using Logic.Farm.House;
using Logic.Farm.House.Contents;
using Logic.Farm.House.Furniture;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System.IO;

public class HouseTileGroup : MonoBehaviour {

}

namespace Logic.Farm.House {
    public partial class HouseTile {

        public event System.Action<HouseTile, HouseTileContents> OnChangeContents;

        private Vector3 worldPosition;
        private Int2 tile;
        private HouseData houseData;

        private HouseTileContents[] contents;

        public HouseTile(HouseData houseData, Int2 tile) {
            this.houseData = houseData;
            this.tile = tile;

            this.contents = new HouseTileContents[3];
            // Tile centre in world space: with a base of (10, 0, 20) on the XZ plane, tile (2, 3)
            // maps to (12.5, 0, 23.5).
            Vector2 pos = GameMath._XZ(GameGlobals.House_BaseChunkPosition) + tile * 1f + new Vector2(0.5f, 0.5f) * 1f;
            this.worldPosition = new Vector3(pos.x, 0f, pos.y);
        }

        #region Public getters
        public Int2 Tile { get => this.tile; }
        /// <summary>
        /// True only for the four edge neighbours; diagonals sum to 2.
        /// </summary>
        public static bool IsAdjacent(HouseTile tile1, HouseTile tile2) => (tile1.Tile - tile2.Tile).SumAbsCoords == 1;
        public HouseData HouseData => this.houseData;
        public Vector3 WorldPosition => this.worldPosition;
        /// <summary>
        /// Priority is Mid, then Ceiling, then Floor, so a decoration is reported in preference to
        /// a carpet under it.
        /// </summary>
        public HouseTileContents ContentsAny {
	        get {
                if (this.contents[(int)HouseTileContentsLayers.Mid] != null)
			        return this.contents[(int)HouseTileContentsLayers.Mid];
                else if (this.contents[(int)HouseTileContentsLayers.Ceiling] != null)
			        return this.contents[(int)HouseTileContentsLayers.Ceiling];
                else if (this.contents[(int)HouseTileContentsLayers.Floor] != null)
			        return this.contents[(int)HouseTileContentsLayers.Floor];
				return null;
			}
		}
        public HouseTileContents ContentsMid => this.contents[(int)HouseTileContentsLayers.Mid];
        public HouseTileContents GetContents(HouseTileContentsLayers layer) => this.contents[(int)layer];
        #endregion

        #region Logical getters
        /// <summary>
        /// Null when the chunk has no definition for this tile position.
        /// </summary>
        public HouseRoom Room {
            get {
                HouseTileDefinition tile = this.houseData.ChunkDefinition.GetTileDefinition(this.tile);
                if (tile == null) { return null; }
                return this.houseData.GetRoom(tile.RoomIndex);
            }
        }
        public bool IsEmptyMid => this.contents[(int)HouseTileContentsLayers.Mid] == null;

        public bool IsEmptyAny {
            get {
                for (int i = 0; i < 3; i++) {
                    if (this.contents[i] != null) { return false; }
                }
                return true;
            }
        }

        public bool IsLayerEmpty(HouseTileContentsLayers layer) => this.contents[(int)layer] == null;

        /// <summary>
        /// The layer comes from the content's definition; an occupied slot is logged but still
        /// overwritten, and the listener gets the new content.
        /// </summary>
        public void SetContent(HouseTileContents content) {
            HouseTileContentsLayers layer = content.Definition.Layer;

            if (this.contents[(int)layer] != null) {
                Debug.LogError("Setting content to a not empty tile!");
            }

            this.contents[(int)layer] = content;

            if (OnChangeContents != null) { OnChangeContents(this, content); }
        }

        /// <summary>
        /// No event fires when the layer was already empty; listeners receive null as the new
        /// content.
        /// </summary>
        public void ClearContents(HouseTileContentsLayers layer) {
            if (this.contents[(int)layer] != null) {
                this.contents[(int)layer] = null;

                OnChangeContents?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Determine if this tile can accept the specified element.
        /// Check if the tile is not currently occupied for the current layer and if it can accept the building based
        /// on what is already in the tile (carpet on top of a decoration, for example)
        /// </summary>
        /// <param name="definition"></param>
        /// <returns></returns>
        public bool CanPlaceFurniture(HouseFurnitureDefinition definition) {
            // Mid content limits what may go on Floor and Ceiling, and a Mid item's own flags
            // decide whether existing Floor or Ceiling content blocks it.
            if (this.contents[(int)(definition.Layer)] != null) {
                return false;
            }

            switch (definition.Layer) {
                case HouseTileContentsLayers.Ceiling: {
                    // We are going to place a ceiling in this tile, so we need to check if the Mid layer
                    // content allows ceiling placement
                    HouseTileContents midContents = this.ContentsMid;
                    if (midContents != null && !midContents.Definition.AllowCeiling) {
                        return false;
                    }
                    break;
                }
                case HouseTileContentsLayers.Floor: {
                    // We are going to place a tile, so we need to check if the Mid layer
                    // content allows carpet placement
                    HouseTileContents midContents = this.ContentsMid;
                    if (midContents != null && !midContents.Definition.AllowCarpet) {
                        return false;
                    }
                    break;
                }
                case HouseTileContentsLayers.Mid: {
                    // We are going to place a decoration, so we need to check if the existing content of all layers
                    // allows decoration placement
                    if (!definition.AllowCarpet) {
                        HouseTileContents floorContents = this.GetContents(HouseTileContentsLayers.Floor);
                        if (floorContents != null) {
                            return false;
                        }
                    }

                    if (!definition.AllowCeiling) {
                        HouseTileContents ceilingContents = this.GetContents(HouseTileContentsLayers.Ceiling);
                        if (ceilingContents != null) {
                            return false;
                        }
                    }
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Determine if this building can be moved to this tile.
        /// Check if its current tile is not the same as it is going to move and if it can accept the building
        /// based on what is already in the tile (carpet on top of a decoration, for example)
        /// </summary>
        /// <param name="building"></param>
        /// <returns></returns>
        public bool CanMoveFurniture(BaseFurniture building) {
            HouseTileContentsLayers layer = building.Definition.Layer;
            if (this.contents[(int)(layer)] != null) {
                if (this.contents[(int)(layer)].BaseFurniture == building) {
                    return true;
                }

                return false;
            }

            switch (building.Definition.Layer) {
                case HouseTileContentsLayers.Ceiling: {
                    // We are going to place a ceiling in this tile, so we need to check if the Mid layer
                    // content allows ceiling placement
                    HouseTileContents midContents = this.ContentsMid;
                    if (midContents != null && !midContents.Definition.AllowCeiling) {
                        return false;
                    }
                    break;
                }
                case HouseTileContentsLayers.Floor: {
                    // We are going to place a carpet, so we need to check if the Mid layer
                    // content allows carpet placement
                    HouseTileContents midContents = this.ContentsMid;
                    if (midContents != null && !midContents.Definition.AllowCarpet) {
                        return false;
                    }
                    break;
                }
                case HouseTileContentsLayers.Mid: {
                    // We are going to place a decoration, so we need to check if the existing content of all layers
                    // allows decoration placement
                    if (!building.Definition.AllowCarpet) {
                        HouseTileContents floorContents = this.GetContents(HouseTileContentsLayers.Floor);
                        if (floorContents != null) {
                            return false;
                        }
                    }

                    if (!building.Definition.AllowCeiling) {
                        HouseTileContents ceilingContents = this.GetContents(HouseTileContentsLayers.Ceiling);
                        if (ceilingContents != null) {
                            return false;
                        }
                    }
                    break;
                }
            }
            return true;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// SAVE GAME METHODS
        /// </summary>

        public JObject ToJson() {
            JObject json = new JObject();

            json.SetInt2Attribute("tile", this.tile);

            if (this.contents[(int)(HouseTileContentsLayers.Mid)] != null) {
                json.Add("contents", this.contents[(int)(HouseTileContentsLayers.Mid)].ToJson());
            }

            if (this.contents[(int)(HouseTileContentsLayers.Floor)] != null) {
                json.Add("floor", this.contents[(int)(HouseTileContentsLayers.Floor)].ToJson());
            }

            if (this.contents[(int)(HouseTileContentsLayers.Ceiling)] != null) {
                json.Add("ceiling", this.contents[(int)(HouseTileContentsLayers.Ceiling)].ToJson());
            }

            return json;

        }

        public void ToBinary(BinaryWriter writer) {
            // Byte mode limits each tile coordinate to what one byte holds.
            writer.WriteInt2(this.tile, BinaryHelper.Int2WriteMode.Byte);

            // Writes one presence flag per layer in array order; FromBinary reads them in the same
            // order.
            for (int i = 0; i < 3; i++) {
                if (this.contents[i] != null) {
                    writer.Write(true);
                    this.contents[i].ToBinary(writer);
                } else {
                    writer.Write(false);
                }
            }
        }

        public static HouseTile FromJson(HouseData houseData, JObject json) {
            Int2 tilePos = json.ParseInt2Attribute("tile");

            // The result is discarded, so a position missing from the chunk still loads.
            houseData.ChunkDefinition.HasTile(tilePos, out _);

            // Created before its contents, which need the tile to resolve their furniture through
            // HouseData.
            HouseTile tile = new HouseTile(houseData, tilePos);

            JToken definitionsContents = json.GetValue("contents");
            // Contents that fail to load are dropped, leaving the layer empty rather than aborting
            // the tile.
            if (definitionsContents != null) {
                HouseTileContents contents = HouseTileContents.FromJson(tile, definitionsContents as JObject);
                if (contents != null) {
                    tile.contents[(int)(HouseTileContentsLayers.Mid)] = contents;
                }
            }

            JToken floorContents = json.GetValue("floor");
            if (floorContents != null) {
                HouseTileContents contents = HouseTileContents.FromJson(tile, floorContents as JObject);
                if (contents != null) {
                    tile.contents[(int)(HouseTileContentsLayers.Floor)] = contents;
                }
            }

            JToken ceilingContents = json.GetValue("ceiling");
            if (ceilingContents != null) {
                HouseTileContents contents = HouseTileContents.FromJson(tile, ceilingContents as JObject);
                if (contents != null) {
                    tile.contents[(int)(HouseTileContentsLayers.Ceiling)] = contents;
                }
            }

            return tile;
        }

        public static HouseTile FromBinary(HouseData houseData, BinaryReader reader) {
            Int2 tilePos = reader.ReadInt2(BinaryHelper.Int2WriteMode.Byte);

            HouseTile tile = new HouseTile(houseData, tilePos);

            for (int i = 0; i < 3; i++) {
                bool hasContents = reader.ReadBoolean();
                if (hasContents) {
                    // A null result leaves the layer empty, but the stream position after a failed
                    // read depends on how far the read got before the error.
                    HouseTileContents contents = HouseTileContents.FromBinary(tile, reader);
                    if (contents != null) {
                        tile.contents[i] = contents;
                    }
                }
            }

            return tile;
        }
        #endregion
    }
}
