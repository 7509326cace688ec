/*
 * Models a road on a farm tile: it has no time-based behaviour, can be moved, and supports only
 * recycling through Work. Its only saved state beyond the base data is the road definition,
 * written as its full id in JSON and as its id hash in binary.
 */
using System.IO;
using UnityEngine;
using Lorrevia.Utils;
using Logic.Farm.Bubbles;
using Newtonsoft.Json.Linq;


namespace Logic.Farm.Contents
{
    internal class FarmRoad : FarmTileContents
    {
        private RoadDefinition definition;

        public FarmRoad(FarmTile farmTile) : base(FarmTileContentsType.Road, farmTile, null)
        {
        }

        public FarmRoad(RoadDefinition definition, FarmTile farmTile) : base(FarmTileContentsType.Road, farmTile, definition)
        {
            this.definition = definition;
        }

        public RoadDefinition Definition
        { get { return definition; } }

        public override bool CanBeMoved { get { return true; } }

        public override void Tick(uint ticksPassed) { }

        /// <summary>
        /// Every work type but Recycle is refused, and failReason stays None in all cases.
        /// </summary>
        public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1)
        {

            failReason = FailedActionReason.None;
            
            switch (workType)
            {
                case WorkType.Recycle:
                    {
                        // The tile is cleared before payment, but the definition field stays set,
                        // so the recycle money still comes from it.
                        if (performWork)
                        {
                            farmTile.ClearContents();
                            farmTile.SetGrass();

                            FarmMoney recycleMoney = farmTile.FarmData.GetRecycleMoney(definition);
                            farmTile.FarmData.EarnMoney(recycleMoney, player);

                            farmTile.FarmData.ActionPerformed(farmTile.WorldPosition, 0, recycleMoney, null);
                        }
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        public override JObject ToJson()
        {
            JObject json = base.ToJson();
            json.Add("id",definition.FullId);

            return json;
        }

        protected override bool FromJson(JObject json)
        {
            if (!base.FromJson(json))
                return false;

            string definitionId = JsonHelper.GetAttribute(json, "id", string.Empty);

            // The loaded definition is stored both here and in the base class's
            // shopItemDefinition.
            shopItemDefinition = this.definition = ShopManager.GetFarmItem<RoadDefinition>(definitionId);

            if (definition == null)
            {
                Debug.LogError("Road definition not found! " + definitionId);
                return false;
            }

            return true;
        }

        /// <summary>
        /// After the base data the only binary field is the definition hash, which FromBinary reads
        /// back as an Int32.
        /// </summary>
        public override void ToBinary(BinaryWriter writer)
        {
            base.ToBinary(writer);
            writer.Write(definition.FullIdHash);
        }

        protected override void FromBinary(BinaryReader reader)
        {
            base.FromBinary(reader);

            int definitionId = reader.ReadInt32();

            shopItemDefinition = definition = ShopManager.GetFarmItemByHash<RoadDefinition>(definitionId);

            // A missing definition is only logged here, while FromJson fails the load in the same
            // case.
            if (definition == null)
            {
                Debug.LogError("Road definition not found! " + definitionId);
            }
        }
    }
}
