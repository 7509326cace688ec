/*
 * Tile contents standing for one tile of a building. Each tile stores only the building's id, and
 * loading resolves the building from the farm data by that id. The shop definition is read through
 * the building, so the loading constructor can pass a null definition. JSON loading fails on an
 * unknown id, while binary loading leaves the building null.
 */
using Logic.Farm.Buildings;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using System.IO;
using UnityEngine;

namespace Logic.Farm.Contents {
    public abstract class BaseBuildingTileContents : FarmTileContents {
        public override bool CanBeMoved {
            get {
                return true;
            }
        }

        public override FarmItemDefinition ShopItemDefinition {
            get {
                // Follows the building, so it is null until baseBuilding has been set.
                return baseBuilding.Definition;
            }
        }

        protected BaseBuilding baseBuilding;
        public BaseBuilding BaseBuilding {
            get {
                return baseBuilding;
            }
        }

        public BaseBuildingTileContents(FarmTileContentsType type, BaseBuilding baseBuilding, FarmTile farmTile) : base(type, farmTile, baseBuilding.Definition) {
            this.baseBuilding = baseBuilding;
        }

        public BaseBuildingTileContents(FarmTileContentsType type, FarmTile farmTile) : base(type, farmTile, null) {

        }

        public override JObject ToJson() {
            JObject json = base.ToJson();

            json.Add("building_id", baseBuilding.Id);

            return json;
        }

        protected override bool FromJson(JObject json) {
            if (!base.FromJson(json)) {
                return false;
            }

            uint fieldId = json.ParseUIntAttribute("building_id");
            // The lookup only finds buildings the farm data already holds, so buildings must be
            // loaded before their tiles.
            baseBuilding = farmTile.FarmData.GetBuilding(fieldId);

            if (baseBuilding == null) {
                Debug.LogError("Building not found!");
                return false;
            }

            return true;
        }

        public override void ToBinary(BinaryWriter writer) {
            base.ToBinary(writer);

            writer.Write(baseBuilding.Id);
        }

        protected override void FromBinary(BinaryReader reader) {
            base.FromBinary(reader);

            uint fieldId = reader.ReadUInt32();
            // No check here: an unknown id leaves baseBuilding null.
            baseBuilding = farmTile.FarmData.GetBuilding(fieldId);
        }
    }
}
