/*
 * Tile contents for a Building. All work, rotation included, is passed to the building, and
 * ticking does nothing. After the base class resolves the building by id, loading narrows it to
 * Building. JSON loading fails if that cast fails; binary loading does not check.
 */
using Logic.Farm.Buildings;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using System.IO;
using UnityEngine;

namespace Logic.Farm.Contents {
    class BuildingTileContents : BaseBuildingTileContents {
        private Building building;
        public Building Building {
            get {
                return building;
            }
        }

        public BuildingTileContents(Building building, FarmTile farmTile) : base(FarmTileContentsType.Building, building, farmTile) {
            this.building = building;
        }

        public BuildingTileContents(FarmTile farmTile) : base(FarmTileContentsType.Building, farmTile) {

        }

        public override void Tick(uint ticksPassed) {
            
        }

        public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1) {
            // Delegates entirely, passing the rotation argument on to the building.
            return building.Work(player, performWork, workType, out failReason, rotation);
        }

        protected override bool FromJson(JObject json) {
            if (!base.FromJson(json)) {
                return false;
            }

            // Narrowed with as, so a building of another type yields null and the load is rejected
            // just below.
            building = baseBuilding as Building;

            if (building == null) {
                Debug.LogError("Building not found!");
                return false;
            }

            return true;
        }

        protected override void FromBinary(BinaryReader reader) {
            base.FromBinary(reader);

            building = baseBuilding as Building;
        }
    }
}
