/*
 * Tile contents for a house building: Work is passed straight to the house, the tile cannot be
 * recycled, and ticks do nothing. After the base class loads the building from JSON or binary, the
 * house field is refreshed from it so both refer to the loaded building.
 */
using System.IO;
using UnityEngine;
using Lorrevia.Utils;
using Logic.Farm.Bubbles;
using Newtonsoft.Json.Linq;
using Logic.Farm.Expansions;

namespace Logic.Farm.Contents
{
    internal class HouseBuildingTileContents : BaseBuildingTileContents
    {
        private Buildings.HouseBuilding house;


        public HouseBuildingTileContents(Buildings.HouseBuilding decoration, FarmTile farmTile) : base(FarmTileContentsType.House, decoration, farmTile)
        {
            house = decoration;
        }

        public HouseBuildingTileContents(FarmTile farmTile) : base(FarmTileContentsType.House, farmTile)
        {
        }

        public Buildings.HouseBuilding House
        { get { return house; } }

        public override bool CanBeRecycled { get { return false; } }

        public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1)
        {
            // The optional rotation argument is not passed on to the house.
            return house.Work(player, performWork, workType, out failReason);
        }

        public override void Tick(uint ticksPassed)
        {
        }

        protected override bool FromJson(JObject json)
        {
            if (!base.FromJson(json))
                return false;

            // The as cast gives null when the loaded building is not a HouseBuilding.
            house = baseBuilding as Buildings.HouseBuilding;
            return true;
        }

        protected override void FromBinary(BinaryReader reader)
        {
            base.FromBinary(reader);

            house = baseBuilding as Buildings.HouseBuilding;
        }
    }
}
