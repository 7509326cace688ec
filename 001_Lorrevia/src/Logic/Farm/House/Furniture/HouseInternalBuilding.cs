/*
 * Models furniture that exists as a part of another piece and adds no state to the base furniture.
 * It saves nothing of its own, treats recycling as a no-op success, and places its own kind of
 * tile contents.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lorrevia.Utils;
using UnityEngine;

namespace Logic.Farm.House.Furniture
{
    /// <summary>
    /// Furniture internal part (like shower curtain, toilet lid)
    /// </summary>
    class HouseInternalBuilding : BaseFurniture
    {
        #region constructor

        public HouseInternalBuilding(HouseData data, HouseInternalBuildingDefinition definition, Int2 topLeftTile, int rotation, uint id)
            : base(data, definition, topLeftTile, rotation, id)
        {
        }

        public HouseInternalBuilding(HouseData farmData)
            : base(farmData)
        {

        }

        /// <summary>
        /// Type casted defitition object
        /// </summary>
        public HouseInternalBuildingDefinition Definition
        {
            get { return definition as HouseInternalBuildingDefinition; }
        }

        #endregion

        #region expose

        public bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason)
        {
            switch (workType)
            {
                // Recycle reports success without refunding or removing anything. All other work
                // types return false with no fail reason.
                case WorkType.Recycle:
                {
                    failReason = FailedActionReason.None;
                    return true;
                }
            }

            failReason = FailedActionReason.None;
            return false;
        }

        public override JObject ToJson()
        {
            // Both save paths and both load paths only pass through to the base class, so the
            // stored form is the same as plain furniture.
            var json = base.ToJson();

            return json;
        }

        public override void ToBinary(System.IO.BinaryWriter writer)
        {
            base.ToBinary(writer);
        }

        public override bool FromJson(JObject json)
        {
            if(!base.FromJson(json)) return false;
            
            
            return true;
        }

        public override void FromBinary(System.IO.BinaryReader reader)
        {
            base.FromBinary(reader);
        }

        public override HouseTileContents CreateTile(HouseTile tile)
        {
            return new Contents.HouseInternalBuildingTileContents(this, tile);
        }

        #endregion
    }
}
