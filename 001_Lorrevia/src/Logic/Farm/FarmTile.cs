using System;
using System.IO;
using System.Linq;
using Logic.Farm.Contents;
using Logic.Mode;
using Lorrevia.Utils;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace Logic.Farm {
    /// <summary>
    /// One ground tile of a chunk: its floor state, optional contents and irrigation flag, with
    /// events for its own changes and for neighbour state changes.
    /// </summary>
    public class FarmTile {

        public event Action<FarmTile, FarmTileContents> OnChangeContents = null;
        public event Action<FarmTile> OnChangeState = null;

        public event Action<FarmTile> OnNeighbourChangedState = null;

        /// <summary>
        /// Which coordinates does this tile have in the chunk?
        /// Used for code that works with chunks and tiles individually (e.g. placing buildings)
        /// </summary>
        Int2 tile;

        /// <summary>
        /// ID of the tile - Unique across the farm.
        /// </summary>
        FarmTileId farmTileId;
        
        /// <summary>
        /// Shortcut to access the FarmData - Required for later steps
        /// </summary>
        FarmData farmData;

        /// <summary>
        /// State of the land on this tile
        /// </summary>
        FarmTileState tileState;

        /// <summary>
        /// Contents that are placed on this tile (Crop/Tree/Flower/Animal/BuildingPart/Decoration)
        /// </summary>
        FarmTileContents contents;

        /// <summary>
        /// Is this tile irrigated or not?
        /// </summary>
        private bool irrigated;

        FarmChunk chunk;

        /// <summary>
        /// Shortcut to access the chunk
        /// </summary>
        public FarmChunk Chunk { get { return chunk; } }

        /// <summary>
        /// Returns internal coordinates in the chunk
        /// </summary>
        public Int2 ChunkTile { get { return tile; } }

        /// <summary>
        /// Creates a new tile with a position (which coordinates) and a height (derived from TileDefinition)
        /// </summary>
        /// <param name="tile">Tile position</param>
        /// <param name="height">Tile height</param>
        public FarmTile(FarmChunk chunk, Int2 tile, float height) {
            this.chunk = chunk;
            this.tile = tile;
            this.farmData = chunk.FarmData;

            this.farmTileId = new FarmTileId(chunk.ChunkPosition, tile);

            // Tiles are two world units wide and the position is the tile centre: tile (3,1) in a
            // chunk based at (10,20) lands at (17,23).
            Vector2 farmCoordinate = chunk.BaseChunkPosition + tile * 2f + new Vector2(0.5f, 0.5f) * 2f;

            // Calculate 3D coordinates in the world based on tile coordinates
            this.worldPosition = new Vector3(farmCoordinate.x, height, farmCoordinate.y);
        }

        public static bool IsAdjacent(FarmTile tile1, FarmTile tile2)
        {
            // Adjacent means one step in x or y only; diagonal tiles have a sum of 2 and are not
            // adjacent.
            return (tile1.TileId - tile2.TileId).SumAbsCoords == 1;
        }

        public FarmTileId TileId { get { return farmTileId; } }

        public FarmData FarmData { get { return farmData; } }

        Vector3 worldPosition;

        /// <summary>
        /// Returns the world position of this tile
        /// </summary>
        public Vector3 WorldPosition { get { return worldPosition; } }

        /// <summary>
        /// Shortcut to tile height.
        /// </summary>
        public float FloorHeight { get { return worldPosition.y; } }

        /// <summary>
        /// Floor state of the tile
        /// </summary>
        public FarmTileState Floor { get { return tileState; } }

        /// <summary>
        /// Farm object on the tile (Crop, Tree, Animal, Flower, etc.)
        /// </summary>
        public FarmTileContents Contents { get { return contents; } }

        /// <summary>
        /// Is the tile irrigated?
        /// </summary>
        public bool Irrigated { get { return irrigated; } }

        /// <summary>
        /// Does this tile have no content?
        /// </summary>
        public bool IsEmpty { get { return contents == null; } }

        /// <summary>
        /// Is the tile a grass tile?
        /// </summary>
        public bool IsGrass { get { return tileState == FarmTileState.Grass; } }

        /// <summary>
        /// Check if the tile is empty and set the error 
        /// </summary>
        /// <param name="failReason">Reason. Only valid if the function returns false.</param>
        /// <returns></returns>
        public bool CheckEmpty(out FailedActionReason failReason) {
            failReason = FailedActionReason.None;
            // A tile counts as empty only when it has no contents and is still grass; plowed or
            // gravel ground fails with LandNotEmpty.
            if (IsEmpty && tileState == FarmTileState.Grass) {
                return true;
            } else {
                failReason = FailedActionReason.LandNotEmpty;
                return false;
            }
        }
        /// <summary>
        /// Sets tile contents (e.g. Crop, Tree, Animal ..) and updates graphics and tileState if applicable
        /// </summary>
        /// <param name="content"></param>
        public void SetContent(FarmTileContents content) {
            if(contents != null) {
                Debug.LogError("Setting content to a not empty tile!");
            }
            contents = content;

            if (OnChangeContents != null)
                OnChangeContents(this, contents);

            // Placing contents also sets the floor state from its category, so a crop turns the
            // tile to plowed soil; clearing contents through null leaves the state unchanged.
            if (contents != null) {
                switch (contents.Category) {
                    case FarmTileContentsType.Crop:
                        tileState = FarmTileState.Plow;
                        break;
                    case FarmTileContentsType.Animal:
                        tileState = FarmTileState.Animal;
                        break;
                    case FarmTileContentsType.Pond:
                        tileState = FarmTileState.Pond;
                        break;
                    case FarmTileContentsType.Flower:
                        tileState = FarmTileState.Flower;
                        break;
                    default:
                        tileState = FarmTileState.Building;
                        break;
                }
            }

            // Called even when the state did not change, so listeners and neighbours are always
            // notified after new contents.
            StateChanged();
        }

        void InvokeNeighbourChangedState(FarmTile neighbour) {
            if (OnNeighbourChangedState != null)
                OnNeighbourChangedState(neighbour);
        }

        /// <summary>
        /// Clear tile contents. Carfully use his!
        /// If you need to move contents, use the Moved function instead!
        /// </summary>
        public void ClearContents() {
            // Only fires OnChangeContents; the floor state and neighbours are not updated, so
            // callers must set the state themselves.
            if (contents != null) {
                contents = null;
                if (OnChangeContents != null)
                    OnChangeContents(this, null);
            }
        }

        public void SetGravel() {
            this.tileState = FarmTileState.Gravel;
            StateChanged();
        }

        public void SetState(FarmTileState state) {
            // No events are raised when the state is unchanged.
            if (this.tileState != state) {
                this.tileState = state;
                StateChanged();
            }
        }

        public void CheckIrrigation() {
            irrigated = chunk.FarmData.CheckTileIrrigation(farmTileId);
        }

        public void SetIrrigated() {
            irrigated = true;
        }

        /// <summary>
        /// Convert the tile to grass
        /// </summary>
        public void SetGrass() {
            this.tileState = FarmTileState.Grass;
            StateChanged();
        }

        /// <summary>
        /// Convert the tile to plowed soil and clear its contents if there are any
        /// </summary>
        public void Plow() {
            ClearContents();
            tileState = FarmTileState.Plow;
            StateChanged();
        }

        /// <summary>
        /// Notifies this tile's listeners first, then all eight surrounding tiles, including
        /// diagonals; tiles outside the farm come back null and are skipped.
        /// </summary>
        public void StateChanged() {

            if (OnChangeState != null) {
                OnChangeState(this);
            }

            var farmData = chunk.FarmData;
            for (int x = -1; x <= 1; x++) {
                for (int y = -1; y <= 1; y++) {
                    if (x == 0 && y == 0) {
                        continue;
                    }

                    FarmTile t = farmData.GetTile(TileId + new Int2(x, y));
                    if (t != null) {
                        t.InvokeNeighbourChangedState(this);
                    }
                }
            }
        }

        /// <summary>
        /// Is the tile grass or gravel and can be plowed?
        /// </summary>
        /// <returns></returns>
        public bool CanPlow () {
            switch (tileState) {
                case FarmTileState.Gravel:
                case FarmTileState.Grass:
                    return true;
                default:
                    return false;
            }
        }

        public void Recycle(PlayerScript player) {

            // Tiles with contents cannot be recycled; only plowed soil pays RecyclePlowedMoney
            // before returning to grass.
            if (this.Contents != null)
                return;

            if(tileState == FarmTileState.Plow) {
                chunk.FarmData.EarnMoney(GameGlobals.RecyclePlowedMoney, player);
                chunk.FarmData.ActionPerformed(this.WorldPosition, 0, GameGlobals.RecyclePlowedMoney, null);
            }

            tileState = FarmTileState.Grass;
            StateChanged();
        }

        public bool CanRecycle() {

            if (this.Contents != null)
                return false;

            // Any state other than grass, including building or animal floors with no contents,
            // can be recycled.
            switch (tileState) {
                case FarmTileState.Plow:
                case FarmTileState.Gravel:
                    return true;
                case FarmTileState.Grass:
                    return false;
                default:
                    return true;
            }
        }

        public bool CanPlaceBuilding {
            get {
                if (contents!= null) return false;
                if (this.tileState != FarmTileState.Grass) return false;
                return true;
            }
        }

        /// <summary>
        /// A tile accepts a moved building when it is empty grass or already holds part of that
        /// same building; other contents reject it.
        /// </summary>
        public bool CanMoveBuilding(Buildings.BaseBuilding building) {

            if (contents != null) {
                if (contents is BaseBuildingTileContents) {
                    if (((BaseBuildingTileContents)contents).BaseBuilding == building) {
                        return true;
                    }
                    return false;
                }
            } else {
                if (this.tileState != FarmTileState.Grass) return false;
                return true;
            }

            return false;
        }

        public bool CanPlant (out FailedActionReason failReason) {

            if (contents != null) {
                failReason = FailedActionReason.LandNotEmpty;
                return false;
            }
            // failReason is set before the check and is only meaningful when the method returns
            // false.
            failReason = FailedActionReason.LandNotPlowed;
            return (tileState == FarmTileState.Plow);
        }

        public bool IsVehicleCompatible(FarmTile otherTile, bool forRecycle) {

            if (otherTile == null)
                return false;

            // Both tiles must be empty or both occupied; empty tiles match on floor state,
            // occupied ones defer to their contents.
            if ((contents == null) != (otherTile.contents == null))
                return false;

            if(contents == null) {
                if(tileState == otherTile.tileState) {
                    return true;
                }
                return false;
            } else {
                return contents.IsVehicleCompatible(otherTile.contents, forRecycle);
            }
        }


        /// <summary>
        /// Update the tile ticks
        /// </summary>
        /// <param name="ticksPassed">Seconds passed since last time</param>
        public void Tick (uint ticksPassed) {
            if (contents != null) {
                contents.Tick(ticksPassed);
            }
        }

        public JObject ToJson() {
            JObject obj = new JObject();

            obj.SetInt2Attribute("tile", tile);
            obj.Add("state", (int)tileState);

            if (contents != null) {
                obj.Add("contents", contents.ToJson());
            }

            return obj;
        }

        public void ToBinary(BinaryWriter writer) {

            // Binary layout per tile: position as bytes, state byte, contents flag, then contents;
            // FromBinary must read in this same order.
            writer.WriteInt2(tile, BinaryHelper.Int2WriteMode.Byte);
            writer.Write((byte)(tileState));
            writer.Write((contents != null));
            if(contents != null) {
                contents.ToBinary(writer);
            }
        }

        public static FarmTile FromJson (FarmChunk chunk, JObject json) {
            
            var tilePos = json.ParseInt2Attribute("tile");
            TileDefinition tileDefinition;
            // The chunk definition supplies the tile height; unlike FromBinary, a missing
            // definition is not checked here.
            chunk.Definition.HasTile(tilePos, out tileDefinition);

            var newTile = new FarmTile(chunk, tilePos, tileDefinition.Height);
            newTile.tileState = (FarmTileState)json.ParseIntAttribute("state", 0);

            var contentElem = json.Property("contents"); 
            if (contentElem != null) {
                var jsonContents = contentElem.Value as JObject;
                FarmTileContents content = FarmTileContents.FromJson(newTile, jsonContents);
                if (content != null) {
                    newTile.contents = content;
                } else {
                    // Something failed while creating this object
                    newTile.tileState = FarmTileState.Grass;
                    newTile.contents = null;
                }
            }

            return newTile;
        }

        public static FarmTile FromBinary (FarmChunk chunk, BinaryReader reader) {
            if (chunk == null) {
                throw new Exception("FarmTile.FromBinary: Chunk is null!");
            }

            if(chunk.Definition == null) {
                throw new Exception("FarmTile.FromBinary: Chunk Definition is null!");
            }

            var tilePos = reader.ReadInt2(BinaryHelper.Int2WriteMode.Byte);
            TileDefinition tileDefinition;
            chunk.Definition.HasTile(tilePos, out tileDefinition);

            if(tileDefinition == null) {
                throw new Exception("FarmTile.FromBinary: Tile Definition is null!");
            }   

            var newTile = new FarmTile(chunk, tilePos, tileDefinition.Height);
            newTile.tileState = (FarmTileState)reader.ReadByte();

            bool hasContents = reader.ReadBoolean();
            if (hasContents) {
                FarmTileContents content = FarmTileContents.FromBinary(newTile, reader);
                if (content != null) {
                    newTile.contents = content;
                } else {
                    // Something failed while creating this object
                    newTile.tileState = FarmTileState.Grass;
                    newTile.contents = null;
                }
            }

            return newTile;
        }
    }
}
