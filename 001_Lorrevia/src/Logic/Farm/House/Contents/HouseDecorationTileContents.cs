/*
 * Holds a HouseDecoration placed on a house tile and passes Work calls to it. It keeps a typed
 * reference next to the base class's baseFurniture. With the save constructor that reference stays
 * null until FromJson or FromBinary restores it from the loaded base furniture.
 */
using Newtonsoft.Json.Linq;
using Logic.Farm.House.Furniture;
using System.IO;

namespace Logic.Farm.House.Contents
{
    class HouseDecorationTileContents : HouseTileContents
    {
        private HouseDecoration decoration;

        public HouseDecorationTileContents(HouseDecoration decoration, HouseTile farmTile)
            : base(HouseTileContentsType.Decoration, decoration, farmTile)
        {
            this.decoration = decoration;
        }
        /// <summary>
        /// This constructor is for loading the item from save
        /// </summary>
        /// <param name="farmTile"></param>
        public HouseDecorationTileContents(HouseTile farmTile)
            : base(HouseTileContentsType.Decoration, farmTile)
        {
        }

        public HouseDecoration Decoration { get { return decoration; } }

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
        /// The cast runs only after the base has loaded baseFurniture; if that object is not a
        /// HouseDecoration, the as-cast leaves decoration null.
        /// </summary>
        protected override bool FromJson(JObject json)
        {
            if (!base.FromJson(json)) return false;

            decoration = baseFurniture as HouseDecoration;

            return true;
        }
        protected override void FromBinary(BinaryReader reader)
        {
            base.FromBinary(reader);

            decoration = baseFurniture as HouseDecoration;
        }

        #endregion
    }
}
