/*
 * Abstract base for what occupies one layer of a house tile; it records a content category, the
 * furniture it refers to and the owning tile. Work is a single virtual entry point that either
 * checks or performs an action. CanWork calls it with performWork false, and the base version logs
 * a warning and refuses. Saving writes the category and the furniture id. Loading goes through
 * static factories that read the category, build the matching subclass for the tile, and let its
 * virtual loader resolve the id against the tile's HouseData.
 */
using Logic.Farm.House;
using Logic.Farm.House.Contents;
using Logic.Farm.House.Furniture;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System.IO;

namespace Logic.Farm.House {
    public abstract class HouseTileContents {
    
        private HouseTileContentsType category;
        /// <summary>
        /// Null between the loading constructor and a successful FromJson or FromBinary; Definition
        /// and the save methods dereference it.
        /// </summary>
        protected BaseFurniture baseFurniture;
        protected HouseTile houseTile;

        protected HouseTileContents(HouseTileContentsType category, BaseFurniture baseFurniture, HouseTile farmTile) {
            this.category = category;
            this.baseFurniture = baseFurniture;
            this.houseTile = farmTile;
        }

        /// <summary>
        /// Used by the static factories; the furniture is filled in later by the virtual loader.
        /// </summary>
        public HouseTileContents(HouseTileContentsType type, HouseTile houseTile) {
            this.category = type;
            this.baseFurniture = null;
            this.houseTile = houseTile;
        }

        public HouseTileContentsType Category => category;
        public HouseFurnitureDefinition Definition => baseFurniture.Definition;
        public BaseFurniture BaseFurniture => baseFurniture;
        public HouseTile Tile => houseTile;

        /// <summary>
        /// Matches by furniture reference, so two contents objects pointing at one furniture count
        /// as the same item. A null item is never the same.
        /// </summary>
        public virtual bool IsSameItem(HouseTileContents item) {
            return item != null && item.baseFurniture == baseFurniture;
        }

        public virtual bool CanBeMoved => true;
        public virtual bool CanBeRecycled => true;

        #region Work interface
        public bool CanWork(PlayerScript player, WorkType workType, out FailedActionReason failReason) {
            return this.Work(player, false, workType, out failReason);
        }

        /// <summary>
        /// Try to Work an object (using the specified worktype and tool) as PlayerScript woud. If performWork is set to false, 
        /// it will perform a check, but will not do the work on the object (CanWork func exists as a convinience).
        /// </summary>
        /// <param name="player"></param>
        /// <param name="performWork"></param>
        /// <param name="workType"></param>
        /// <param name="failReason"></param>
        /// <returns></returns>
        public virtual bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason) {
            // Subclasses that support work override this; the base returns false with reason None
            // for both check and perform.
            Debug.LogWarning("Work not defined for this object");
            failReason = FailedActionReason.None;
            return false;
        }
        #endregion

        #region Save Game methods (Serialization)
        /// <summary>
        /// SAVE GAME METHODS
        /// </summary>

        public virtual JObject ToJson() {
            JObject json = new JObject();

            // The category is stored as an int; the static FromJson reads type to pick the
            // subclass, and the virtual FromJson reads furniture_id.
            json.Add("type", (int)category);
            json.Add("furniture_id", this.baseFurniture.Id);

            return json;

        }

        /// <summary>
        /// Returns false when the id resolves to no furniture, which makes the static factory
        /// discard these contents.
        /// </summary>
        protected virtual bool FromJson(JObject json) {
            uint furnitureId = json.ParseUIntAttribute("furniture_id");
            this.baseFurniture = this.houseTile.HouseData.GetFurniture(furnitureId);

            if (this.baseFurniture == null) {
                Debug.LogError("Building not found!");
                return false;
            }
            return true;
        }

        public virtual void ToBinary(BinaryWriter writer) {
            // One byte of category, then the uint furniture id. The static FromBinary reads the
            // byte and the virtual one reads the id, so the order must match.
            writer.Write((byte)category);
            writer.Write(this.baseFurniture.Id);
        }

        /// <summary>
        /// Unlike FromJson, there is no lookup check here, so these contents can come back with
        /// null furniture.
        /// </summary>
        protected virtual void FromBinary(BinaryReader reader) {
            uint furnitureId = reader.ReadUInt32();
            this.baseFurniture = this.houseTile.HouseData.GetFurniture(furnitureId);
        }

        /// <summary>
        /// An unknown type gives null, and so does any exception, which is logged.
        /// HouseTile.FromJson then leaves that layer empty.
        /// </summary>
        public static HouseTileContents FromJson(HouseTile tile, JObject json) {
            HouseTileContents contents = null;

            try {
                HouseTileContentsType tileType = (HouseTileContentsType)json.ParseIntAttribute("type");


                switch (tileType) {
                    case HouseTileContentsType.Decoration: {
                        contents = new HouseDecorationTileContents(tile);
                        break;
                    }
                    case HouseTileContentsType.InternalBuilding: {
                        contents = new HouseInternalBuildingTileContents(tile);
                        break;
                    }
                    case HouseTileContentsType.Tool: {
                        contents = new HouseToolTileContents(tile);
                        break;
                    }
                }
                if (contents != null) {
                    if (!contents.FromJson(json)) {
                        contents = null;
                    }
                }
            }
            catch (System.Exception e) {
                Debug.LogException(e);
                contents = null;
            }

            return contents;
        }

        /// <summary>
        /// Same dispatch as FromJson, but the result is kept even when the furniture id did not
        /// resolve.
        /// </summary>
        public static HouseTileContents FromBinary(HouseTile tile, BinaryReader reader) {
            HouseTileContents contents = null;

            try {
                HouseTileContentsType tileType = (HouseTileContentsType)reader.ReadByte();

                switch (tileType) {
                    case HouseTileContentsType.Decoration: {
                        contents = new HouseDecorationTileContents(tile);
                        break;
                    }
                    case HouseTileContentsType.InternalBuilding: {
                        contents = new HouseInternalBuildingTileContents(tile);
                        break;
                    }
                    case HouseTileContentsType.Tool: {
                        contents = new HouseToolTileContents(tile);
                        break;
                    }
                }
                if (contents != null) {
                    contents.FromBinary(reader);
                }
            }
            catch (System.Exception e) {
                Debug.LogException(e);
                contents = null;
            }

            return contents;
        }
        #endregion


    }
}
