/*
 * Abstract base for anything placed on a farm tile, holding its category, its owning tile and an
 * optional item definition. Subclasses supply ticking and move rules and may override work,
 * vehicle compatibility and serialization. The static FromJson and FromBinary factories read the
 * category first, build the matching subclass bound to the tile, then let it read its own fields;
 * an exception or a failed read yields null, which FarmTile turns into an empty grass tile.
 */
using Farm;
using Logic.Farm.Contents;
using Logic.Mode;
using Logic.Player;
using LogicNetwork.Commands;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Logic.Farm {
    public abstract class FarmTileContents {

        /// <summary>
        /// Fixed at construction; it picks the floor state in FarmTile.SetContent and is the type
        /// tag written first by ToJson and ToBinary.
        /// </summary>
        FarmTileContentsType category;
        protected FarmItemDefinition shopItemDefinition;

        /// <summary>
        /// Reference back to the tile which has these contents
        /// </summary>
        protected FarmTile farmTile;

        /// <summary>
        /// The definition defaults to null; subclasses may override ShopItemDefinition instead of
        /// passing it here.
        /// </summary>
        protected FarmTileContents(FarmTileContentsType category, FarmTile farmTile, FarmItemDefinition shopItemDefinition = null) {
            this.category = category;
            this.farmTile = farmTile;
            this.shopItemDefinition = shopItemDefinition;
        }

        public FarmTileContentsType Category { get { return category; } }

        /// <summary>
        /// Link to the definition of this FarmObject (e.g. Apple Seed, Corn, Wool)
        /// </summary>
        public virtual FarmItemDefinition ShopItemDefinition { get { return shopItemDefinition; } }

        /// <summary>
        /// Short cut to reference the containing tile
        /// </summary>
        public FarmTile Tile { get { return farmTile; } }

        /// <summary>
        /// Defaults to true; subclasses override it to forbid recycling.
        /// </summary>
        public virtual bool CanBeRecycled { get { return true; } }

        public abstract bool CanBeMoved { get; }

        public abstract void Tick(uint ticksPassed);

        /// <summary>
        /// Repoints the contents at the destination, places them there, then empties the source and
        /// turns it to grass. SetContent must run before ClearContents because it reads
        /// from.Contents, and the destination's floor state follows from the category.
        /// </summary>
        public virtual void Moved(FarmTile from, FarmTile to)
        {
            farmTile = to;
            to.SetContent(from.Contents);
            from.ClearContents();
            from.SetGrass();
        }

        /// <summary>
        /// Derived from the category through ShopItemTypeHelper.
        /// </summary>
        public bool IsBaseBuilding { get { return ShopItemTypeHelper.IsBuilding(category); } }

        /// <summary>
        /// Defaults to false, so contents are only vehicle-compatible where a subclass overrides
        /// this.
        /// </summary>
        public virtual bool IsVehicleCompatible(FarmTileContents otherTile, bool forRecycle) {
            return false;
        }

        /// <summary>
        /// Calls Work with performWork set to false, asking whether the work would succeed without
        /// performing it.
        /// </summary>
        public bool CanWork (PlayerScript player, WorkType workType, out FailedActionReason failReason, int rotation = -1) {
            return Work(player, false, workType, out failReason, rotation);
        }

        /// <summary>
        /// The base version logs a warning and returns false with reason None, so callers get no
        /// specific failure reason.
        /// </summary>
        public virtual bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1) {
            Debug.LogWarning("Work not defined for this object");
            failReason = FailedActionReason.None;
            return false;
        }

        /// <summary>
        /// Writes only the type tag the static FromJson switches on; subclasses add their own
        /// fields.
        /// </summary>
        public virtual JObject ToJson() {
            JObject obj = new JObject();
            obj.Add("type", (int)category);

            return obj;
        }

        /// <summary>
        /// The category goes first as one byte, which the static FromBinary reads before choosing a
        /// subclass.
        /// </summary>
        public virtual void ToBinary(BinaryWriter writer) {
            writer.Write((byte)category);
        }

        /// <summary>
        /// Returning false makes the static FromJson discard the new object and return null.
        /// </summary>
        protected virtual bool FromJson(JObject json) { 

            return true;
        }

        protected virtual void FromBinary(BinaryReader reader) {
        }

        /// <summary>
        /// A missing type falls back to Count, which logs and returns null; any other value without
        /// a case also yields null, without a log.
        /// </summary>
        public static FarmTileContents FromJson(FarmTile tile, JObject json) {
            FarmTileContents newContents = null;
            try {
                FarmTileContentsType contentsType = (FarmTileContentsType)json.ParseIntAttribute("type", (int)FarmTileContentsType.Count);
                switch (contentsType) {
                    case FarmTileContentsType.Crop: {
                            newContents = new FarmCrop(tile);
                        }
                        break;
                    case FarmTileContentsType.Building: {
                            newContents = new BuildingTileContents(tile);
                        }
                        break;
                    case FarmTileContentsType.Decoration: {
                            newContents = new DecorationTileContents(tile);
                        }
                        break;
                    case FarmTileContentsType.InternalBuilding: {
                            newContents = new InternalBuildingTileContents(tile);
                        }
                        break;
                    case FarmTileContentsType.Tree: {
                            newContents = new FarmTree(tile);
                        }
                        break;
                    case FarmTileContentsType.Animal: {
                            newContents = new AnimalFieldContents(tile);
                        }
                        break;
                    case FarmTileContentsType.Pond: {
                            newContents = new PondContents(tile);
                        }
                        break;
                    case FarmTileContentsType.Road: {
                            newContents = new FarmRoad(tile);
                        }
                        break;
                    case FarmTileContentsType.Flower: {
                            newContents = new FarmFlower(tile);
                        }
                        break;
                    case FarmTileContentsType.House: {
                            newContents = new HouseBuildingTileContents(tile);
                        }
                        break;
                    case FarmTileContentsType.Count:
                        Debug.LogError("FarmTileContents.FromJson - type not found!");
                        return null;
                }

                // The subclass reads its own fields only after construction, so it can already
                // reach its tile.
                if (newContents != null && !newContents.FromJson(json)) {
                    newContents = null;
                }
            } catch (Exception ex) {
                Debug.LogException(ex);
                newContents = null;
            }
            return newContents;
        }

        /// <summary>
        /// There is no Count case here: an unknown byte leaves the result null and the subclass
        /// read is skipped. An exception, such as reading past the stream end, is logged and yields
        /// null.
        /// </summary>
        public static FarmTileContents FromBinary(FarmTile tile, BinaryReader reader) {
            FarmTileContents newContents = null;
            try {
                FarmTileContentsType contentsType = (FarmTileContentsType)reader.ReadByte();
                switch (contentsType) {
                    case FarmTileContentsType.Crop: {
                            newContents = new FarmCrop(tile);
                        }
                        break;
                    case FarmTileContentsType.Building: {
                            newContents = new BuildingTileContents(tile);
                        }
                        break;
                    case FarmTileContentsType.Decoration: {
                            newContents = new DecorationTileContents(tile);
                        }
                        break;
                    case FarmTileContentsType.InternalBuilding: {
                            newContents = new InternalBuildingTileContents(tile);
                        }
                        break;
                    case FarmTileContentsType.Tree: {
                            newContents = new FarmTree(tile);
                        }
                        break;
                    case FarmTileContentsType.Animal: {
                            newContents = new AnimalFieldContents(tile);
                        }
                        break;
                    case FarmTileContentsType.Pond: {
                            newContents = new PondContents(tile);
                        }
                        break;
                    case FarmTileContentsType.Road: {
                            newContents = new FarmRoad(tile);
                        }
                        break;
                    case FarmTileContentsType.Flower: {
                            newContents = new FarmFlower(tile);
                        }
                        break;
                    case FarmTileContentsType.House: {
                            newContents = new HouseBuildingTileContents(tile);
                        }
                        break;
                }
                // Subclass FromBinary returns nothing, so only an exception can reject binary
                // data.
                if (newContents != null) {
                    newContents.FromBinary(reader);
                }
            } catch (Exception ex) {
                Debug.LogException(ex);
                newContents = null;
            }
            return newContents;
        }
    }
}
