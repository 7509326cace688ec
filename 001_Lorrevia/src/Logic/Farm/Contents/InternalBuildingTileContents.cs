/*
 * Tile contents for an internal building, passing every Work call to the building held by the base
 * class. It cannot be recycled, has no time-based behaviour, and can be moved only when the
 * building's type is SpawnPoint.
 */
using UnityEngine;
using Lorrevia.Utils;
using Logic.Farm.Bubbles;
using Newtonsoft.Json.Linq;
using Logic.Farm.Expansions;
using Logic.Farm.Buildings;

namespace Logic.Farm.Contents
{
    internal class InternalBuildingTileContents : BaseBuildingTileContents
    {


        public InternalBuildingTileContents(Buildings.InternalBuilding decoration, FarmTile farmTile) : base(FarmTileContentsType.InternalBuilding, decoration, farmTile)
        {
        }

        public InternalBuildingTileContents(FarmTile farmTile) : base(FarmTileContentsType.InternalBuilding, farmTile)
        {
        }

        /// <summary>
        /// Casts the base class's building on each access, so it is null for a building of another
        /// type.
        /// </summary>
        public Buildings.InternalBuilding Building
        { get { return baseBuilding as Buildings.InternalBuilding; } }

        public override bool CanBeMoved { get { return Building.InternalType == InternalBuildingTypes.SpawnPoint; } }
        public override bool CanBeRecycled { get { return false; } }


        public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1)
        {
            return Building.Work(player, performWork, workType, out failReason);
        }

        public override void Tick(uint ticksPassed)
        {
        }
    }
}
