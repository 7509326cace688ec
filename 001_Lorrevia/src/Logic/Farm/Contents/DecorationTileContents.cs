/*
 * Tile contents for a Decoration. Work is passed to the decoration without the rotation argument,
 * and ticking does nothing. Loading resolves the building through the base class and narrows it to
 * Decoration. Unlike building tiles, the JSON load still succeeds when that cast gives null.
 */
using Logic.Farm.Buildings;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using System.IO;
using UnityEngine;

namespace Logic.Farm.Contents {
    class DecorationTileContents : BaseBuildingTileContents {
        private Decoration decoration;
        public Decoration Decoration {
            get {
                return decoration;
            }
        }

        public DecorationTileContents(Decoration decoration, FarmTile farmTile) : base(FarmTileContentsType.Decoration, decoration, farmTile) {
            this.decoration = decoration;
        }

        public DecorationTileContents(FarmTile farmTile) : base(FarmTileContentsType.Decoration, farmTile) {

        }

        public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1) {
            // The rotation parameter is accepted for the override but not passed to the
            // decoration.
            return decoration.Work(player, performWork, workType, out failReason);
        }

        public override void Tick(uint ticksPassed) {
            
        }

        protected override bool FromJson(JObject json) {
            if (!base.FromJson(json)) {
                return false;
            }

            decoration = baseBuilding as Decoration;

            return true;
        }

        protected override void FromBinary(BinaryReader reader) {
            base.FromBinary(reader);

            decoration = baseBuilding as Decoration;
        }
    }
}
