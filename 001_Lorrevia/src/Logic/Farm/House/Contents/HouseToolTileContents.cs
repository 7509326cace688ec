/*
 * Holds a HouseTool placed on a house tile and passes Work calls to it. The typed tool reference
 * is set by the first constructor, or restored from the base class's baseFurniture after FromJson
 * or FromBinary. The save constructor leaves it null until a load completes.
 */
using Newtonsoft.Json.Linq;
using Logic.Farm.House.Furniture;
using System.IO;

namespace Logic.Farm.House.Contents
{
    class HouseToolTileContents : HouseTileContents
    {
        private HouseTool tool;

        public HouseToolTileContents(HouseTool tool, HouseTile farmTile)
            : base(HouseTileContentsType.Tool, tool, farmTile)
        {
            this.tool = tool;
        }
        /// <summary>
        /// This constructor is for loading the item from save
        /// </summary>
        /// <param name="farmTile"></param>
        public HouseToolTileContents(HouseTile farmTile)
            : base(HouseTileContentsType.Tool, farmTile)
        {
        }

        public HouseTool Tool { get { return tool; } }

        #region Overrides

        /// <summary>
        /// Relies on tool having been set by the first constructor or by a load.
        /// </summary>
        public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason)
        {
            return this.tool.Work(player, performWork, workType, out failReason);
        }

        #endregion

        #region Save

        protected override bool FromJson(JObject json)
        {
            if (!base.FromJson(json)) return false;

            tool = baseFurniture as HouseTool;

            return true;
        }
        /// <summary>
        /// The base must read the furniture first; if it is not a HouseTool, the as-cast leaves
        /// tool null.
        /// </summary>
        protected override void FromBinary(BinaryReader reader)
        {
            base.FromBinary(reader);

            tool = baseFurniture as HouseTool;
        }

        #endregion
    }
}
