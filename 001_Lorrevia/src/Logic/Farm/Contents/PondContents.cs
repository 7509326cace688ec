/*
 * Models one tile of a pond; several tiles share a Pond object that coordinates harvesting. Each
 * tile counts waited ticks up to its definition's FishInterval and, on reaching it, marks itself
 * ready and tells its pond. Harvest work is routed to the pond, which decides and pays; recycling
 * removes only this tile from the pond. On load each tile finds its pond by id and registers with
 * it through AddTile, and its state comes from the saved waited time rather than being stored.
 */
using Logic.Farm.Bubbles;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using UnityEngine;

namespace Logic.Farm.Contents
{
    public class PondContents : FarmTileContents
    {
        public enum PondContentsState { Waiting, ReadyToHarvest };

        /// <summary>
        /// Shared with the other tiles of the same pond; SetPond replaces it and raises
        /// OnPondChanged with the old and new pond.
        /// </summary>
        protected Pond pond;
        
        private uint waitedTime;

        private PondContentsState state;

        public PondContents(Pond pond, PondDefinition definition, FarmTile farmTile) : base(FarmTileContentsType.Pond, farmTile, definition)
        {
            this.pond = pond;
        }

        public PondContents(FarmTile farmTile) : base(FarmTileContentsType.Pond, farmTile, null)
        {
        }

        public Pond Pond => pond;

        public event Action<bool> OnMainTileChanged;
        public event Action<Pond, Pond> OnPondChanged;

        public void MainTileChanged(bool isMainTile)
        {
            if (OnMainTileChanged != null)
                OnMainTileChanged.Invoke(isMainTile);
        }

        public uint WaitedTime => waitedTime;

        /// <summary>
        /// Ticks still to wait, for example a FishInterval of 60 and waitedTime 45 give 15.
        /// </summary>
        public uint RemainingTime => Definition.FishInterval - waitedTime;

        public void SetWaitedTime(uint waitedTime)
        {
            this.waitedTime = waitedTime;
        }

        public float WaitProgress
         { get { return (float)waitedTime / (float)Definition.FishInterval; } }

        public FarmMoney HarvestMoney
        { get { return Definition.GetHarvestMoney(Level); } }

        public PondContentsState State
        { get { return state; } }

        public int PondTileIndex => pond.GetTileIndex(this);
        /// <summary>
        /// The definition lives only in the base class's shopItemDefinition and is cast on each
        /// read.
        /// </summary>
        public PondDefinition Definition => (shopItemDefinition as PondDefinition);
        public uint Level
        { get { return Tile.FarmData.GetItemLevel(Definition); } }

        public float LevelProgress
        { get { return Tile.FarmData.GetItemLevelProgress(Definition); } }

        /// <summary>
        /// For recycling, only tiles of this same pond fit; otherwise the base class decides.
        /// </summary>
        public override bool IsVehicleCompatible(FarmTileContents otherTile, bool forRecycle)
        {
            if (forRecycle)
            {
                // same pond
                if (otherTile.Category != FarmTileContentsType.Pond)
                    return false;

                PondContents otherContent = otherTile as PondContents;
                if (otherContent.Pond != pond)
                    return false;

                return true;
            }

            return base.IsVehicleCompatible(otherTile, forRecycle);
        }

        public override bool CanBeMoved { get { return true; } }

        public void SetPond(Pond pond)
        {
            Pond oldPond = this.pond;
            this.pond = pond;

            if (OnPondChanged != null)
                OnPondChanged.Invoke(oldPond, pond);
        }

        /// <summary>
        /// Example: FishInterval 60, waitedTime 50 and 15 ticks give min(65, 60) = 60, which sets
        /// ReadyToHarvest and notifies the pond. Ready tiles ignore further ticks until Harvested
        /// resets them.
        /// </summary>
        public override void Tick(uint ticksPassed)
        {
            if (state == PondContentsState.Waiting)
            {
                waitedTime = Math.Min(waitedTime + ticksPassed, Definition.FishInterval);

                if (waitedTime == Definition.FishInterval)
                {
                    state = PondContentsState.ReadyToHarvest;
                    pond.SetReadyToHarvest();
                }
            }
        }

        /// <summary>
        /// Restarts the wait from zero.
        /// </summary>
        public void Harvested()
        {
            waitedTime = 0;
            state = PondContentsState.Waiting;
        }

        public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1)
        {
            failReason = FailedActionReason.None;
            switch (workType)
            {
                case WorkType.Harvest:
                    {
                        // Readiness comes from the pond rather than from this tile, so any tile of
                        // a ready pond accepts the harvest.
                        if (pond.State == Pond.PondState.ReadyToHarvest)
                        {
                            if (performWork)
                            {
                                // The pond's harvest supplies failReason; the return value only
                                // reflects that the pond was ready.
                                pond.Harvest(player, out failReason);
                            }

                            return true;
                        }

                        return false;
                    }
                case WorkType.Recycle:
                    {
                        if (performWork)
                        {
                            // The tile leaves the pond before it is cleared, so the pond no longer
                            // lists it.
                            pond.RemoveTile(this);

                            FarmMoney recycleMoney = farmTile.FarmData.GetRecycleMoney(Definition);
                            farmTile.FarmData.EarnMoney(recycleMoney, player);

                            farmTile.ClearContents();
                            farmTile.SetGrass();

                            farmTile.FarmData.ActionPerformed(farmTile.WorldPosition, 0, recycleMoney, null);
                        }
                        failReason = FailedActionReason.None;
                        return true;
                    }
                default:
                    return false;
            }
        }

        public override void Moved(FarmTile from, FarmTile to)
        {
            // The tile leaves its pond first, and the pond is refreshed only if more than one
            // tile remains, before a new pond is placed at the destination.
            pond.RemoveTile(this);
            if (pond.Tiles.Count > 1)
                pond.Data.PondUpdated(pond);

            from.ClearContents(); from.SetGrass();


            // Only when placement succeeds does the new tile take over the old state and waited
            // time, after which its pond is told a tile moved in.
            if (to.FarmData.PlacePond(Definition, to.TileId, out FailedActionReason failCode))
            {
                var newContents = to.Contents as PondContents;

                newContents.state = state;
                newContents.waitedTime = waitedTime;
                newContents.Pond.MovedTileIn(newContents);
            }

        }

        /// <summary>
        /// Saves the pond id, the waited time and the definition id; the state is not saved.
        /// </summary>
        public override JObject ToJson()
        {
            JObject json = base.ToJson();

            json.Add("building_id", pond.Id);
            json.Add("time", waitedTime);
            json.Add("id",shopItemDefinition.FullId);

            return json;
        }

        protected override bool FromJson(JObject json)
        {
            if (!base.FromJson(json))
                return false;

            uint pondId = JsonHelper.ParseUIntAttribute(json, "building_id", 0);
            waitedTime = JsonHelper.ParseUIntAttribute(json, "time", 0);

            pond = farmTile.FarmData.GetPond(pondId);
            if (pond == null)
            {
                Debug.LogError("Pond not found! ");
                return false;
            }

            // Saves from version 17 or earlier store no definition id, so it is fetched from the
            // farm by pond id.
            if (farmTile.FarmData.VersionBeingLoaded <= 17)
            {
                UpgradeFromVersion17();
            }
            else
            {
                string definitionId = JsonHelper.GetAttribute(json, "id", string.Empty);
                shopItemDefinition = ShopManager.GetFarmItem<PondDefinition>(definitionId);
                if (shopItemDefinition == null)
                {
                    Debug.LogError("Pond definition not found!");
                    return false;
                }
            }


            // Example: waitedTime 60 with a FishInterval of 60 gives ReadyToHarvest, while 59
            // gives Waiting.
            state = waitedTime >= Definition.FishInterval ? PondContentsState.ReadyToHarvest : PondContentsState.Waiting;
            
            // Registers this loaded tile with its pond.
            pond.AddTile(this);

            return true;
        }

        private void UpgradeFromVersion17()
        {
            shopItemDefinition = farmTile.FarmData.Upgrade_V17_PondDefinitions_Get(pond.Id);
        }

        /// <summary>
        /// Binary layout after the base data is the pond id, definition hash and waited time, read
        /// back in this order by FromBinary.
        /// </summary>
        public override void ToBinary(BinaryWriter writer)
        {
            base.ToBinary(writer);
            writer.Write(pond.Id);
            writer.Write(shopItemDefinition.FullIdHash);
            writer.Write(waitedTime);
        }

        protected override void FromBinary(BinaryReader reader)
        {
            base.FromBinary(reader);

            uint pondId = reader.ReadUInt32();
            int definitionHash = reader.ReadInt32();
            pond = farmTile.FarmData.GetPond(pondId);
            shopItemDefinition = ShopManager.GetFarmItemByHash<PondDefinition>(definitionHash);

            waitedTime = reader.ReadUInt32();

            // When no pond is found the tile joins none and keeps the default Waiting state.
            if (pond != null)
            {
                state = waitedTime >= Definition.FishInterval ? PondContentsState.ReadyToHarvest : PondContentsState.Waiting;

                pond.AddTile(this);
            }
        }
    }
}
