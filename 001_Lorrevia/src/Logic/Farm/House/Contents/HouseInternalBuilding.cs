/*
 * Holds a HouseInternalBuilding placed on a house tile, reports it as neither movable nor
 * recyclable, and passes Work calls to it. The typed reference is set by the first constructor, or
 * restored from the base class's baseFurniture after a JSON or binary load. Until then the save
 * constructor leaves it null.
 */
using Newtonsoft.Json.Linq;
using Logic.Farm.House.Furniture;
using System.IO;

namespace Logic.Farm.House.Contents
{
    class HouseInternalBuildingTileContents : HouseTileContents
    {
        private HouseInternalBuilding decoration;

        public HouseInternalBuildingTileContents(HouseInternalBuilding decoration, HouseTile farmTile)
            : base(HouseTileContentsType.InternalBuilding, decoration, farmTile)
        {
            this.decoration = decoration;
        }
        /// <summary>
        /// This constructor is for loading the item from save
        /// </summary>
        /// <param name="farmTile"></param>
        public HouseInternalBuildingTileContents(HouseTile farmTile)
            : base(HouseTileContentsType.InternalBuilding, farmTile)
        {
        }

        public HouseInternalBuilding Decoration { get { return decoration; } }

        /// <summary>
        /// Fixed to false for every internal building, so it stays on its tile.
        /// </summary>
        public override bool CanBeMoved
        {
            get
            {
                return false;
            }
        }

        public override bool CanBeRecycled
        {
            get
            {
                return false;
            }
        }
        #region Overrides
        
        /// <summary>
        /// Relies on decoration having been set by the first constructor or by a load.
        /// </summary>
        public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason)
        {
            return this.decoration.Work(player, performWork, workType, out failReason);
        }
        #endregion

        #region Save

        /// <summary>
        /// Runs after the base load; if baseFurniture is not a HouseInternalBuilding, the as-cast
        /// leaves decoration null.
        /// </summary>
        protected override bool FromJson(JObject json)
        {
            if (!base.FromJson(json)) return false;

            decoration = baseFurniture as HouseInternalBuilding;

            return true;
        }
        protected override void FromBinary(BinaryReader reader)
        {
            base.FromBinary(reader);

            decoration = baseFurniture as HouseInternalBuilding;
        }

        #endregion
    }
}
