/*
 * Simulates one crop on a tile. Growth points rise toward the definition's GrowTime, and each
 * watered tick counts double, until the crop becomes ReadyToHarvest. Tick walks the farm data's
 * list of weather seasons covering the elapsed time and applies each season's rules for water use
 * and growth. RemainingTime gives an estimate under the current weather. Work refills water,
 * harvests rewards and leaves gravel, or recycles the crop. Growth and water are saved only while
 * the crop is still growing.
 */
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Logic.Farm.Contents {
    class FarmCrop : FarmTileContents { 

        public enum PlantState {
            Growing,
            ReadyToHarvest
        }

        public event Action<bool> OnHarvest;

        private PlantState state;

        public PlantState State {
            get {
                return state;
            }
        }

        /// <summary>
        /// Kept beside the base shopItemDefinition; loading always sets both together.
        /// </summary>
        private CropDefinition definition;
        public override bool CanBeMoved {
            get {
                return true;
            }
        }

        public CropDefinition Definition {
            get {
                return definition;
            }
        }

        private uint growthPoints;
        public uint GrowthPoints {
            get {
                return growthPoints;
            }
        }

        public float GrowthProgress {
            get {
                // A ready crop reports full progress without dividing by GrowTime.
                return state != PlantState.Growing ? 1 : growthPoints / (float)definition.GrowTime;
            }
        }

        public uint RemainingTime {
            get {
                if(state != PlantState.Growing) {
                    return 0;
                }

                // Estimates the ticks left assuming the current weather holds. A watered tick
                // earns two growth points, so water can save at most half of the remaining ticks.
                uint remainingTicks = definition.GrowTime - growthPoints;
                // Ticks left until the season changes.
                uint currentSeasonTicks = (farmTile.FarmData.NextSeasonChange - farmTile.FarmData.WorldTicks);
                uint currentWaterLevel = waterLevel;

                // Snow ticks count as one growth point each until the season ends; only the time
                // after that is shortened by water.
                if(farmTile.FarmData.CurrentWeather == WeatherEffects.Snow) {
                    currentWaterLevel = Math.Min(definition.MaxWaterLevel, currentWaterLevel + currentSeasonTicks);
                    // A crop that finishes within the snowy season gets no water bonus.
                    if(remainingTicks <= currentSeasonTicks) {
                        return remainingTicks;
                    }

                    remainingTicks -= currentSeasonTicks;
                    if (farmTile.Irrigated) {
                        currentWaterLevel = uint.MaxValue;
                    }

                    // E.g. 60 ticks left after the snow with 10 water: 60 − min(10, 30) = 50.
                    remainingTicks -= Math.Min(currentWaterLevel, remainingTicks / 2);

                    return currentSeasonTicks + remainingTicks;
                }

                // Irrigation counts as unlimited water; rain adds one unit per season tick; heat
                // removes up to a third of the current water, capped at the season length.
                if(farmTile.Irrigated) {
                    currentWaterLevel = uint.MaxValue;
                }else if(farmTile.FarmData.CurrentWeather == WeatherEffects.Rain) {
                    currentWaterLevel += currentSeasonTicks;
                }else if(farmTile.FarmData.CurrentWeather == WeatherEffects.Heat) {
                    currentWaterLevel -= Math.Min(currentSeasonTicks, waterLevel / 3);
                }

                // E.g. 20 ticks left with 30 water: 20 − min(30, 10) = 10.
                remainingTicks -= Math.Min(currentWaterLevel, remainingTicks / 2);

                return remainingTicks;
            }
        }

        private uint waterLevel;
        public uint WaterLevel {
            get {
                return waterLevel;
            }
        }

        public float WaterProgress {
            get {
                return state != PlantState.Growing ? 1 : waterLevel / (float)definition.MaxWaterLevel;
            }
        }

        public bool Watered {
            get {
                // Any water above zero counts as watered.
                return waterLevel != 0;
            }
        }

        public FarmMoney HarvestMoney {
            get {
                return definition.GetHarvestMoney(farmTile.FarmData.GetItemLevel(definition));
            }
        }

        public uint Level {
            get {
                return farmTile.FarmData.GetItemLevel(definition);
            }
        }

        public float LevelProgress {
            get {
                return farmTile.FarmData.GetItemLevelProgress(definition);
            }
        }

        public FarmCrop(CropDefinition definition, FarmTile farmTile) : base(FarmTileContentsType.Crop, farmTile, definition) {
            this.definition = definition;
            // A crop planted on an irrigated tile starts with full water.
            if (farmTile.Irrigated) {
                waterLevel = definition.MaxWaterLevel;
            }
        }

        public FarmCrop(FarmTile farmTile) : base(FarmTileContentsType.Crop, farmTile, null) {

        }

        /// <summary>
        /// Unlike animals, the same object moves. Its tile reference is updated, the target is
        /// plowed before it receives these contents, and the source is cleared to gravel.
        /// </summary>
        public override void Moved(FarmTile from, FarmTile to) {
            farmTile = to;
            to.Plow();
            to.SetContent(from.Contents);
            from.ClearContents();
            from.SetGravel();
        }

        /// <summary>
        /// Gives a growing crop a random head start. Water is drawn between a third and a half of
        /// the maximum, and growth between two thirds and four fifths of GrowTime. The state is
        /// left as it is.
        /// </summary>
        public void Randomize() {
            waterLevel = (uint)GameMath.Random.Next((int)(definition.MaxWaterLevel / 3), (int)((definition.MaxWaterLevel / 2)));
            growthPoints = (uint)GameMath.Random.Next((int)definition.GrowTime * 2 / 3, (int)(definition.GrowTime * 4) / 5);
        }

        /// <summary>
        /// Shared by every crop and cleared at each harvest, so its contents hold only until the
        /// next harvest.
        /// </summary>
        private static List<FarmResource> harvestedResources = new List<FarmResource>(2);

        public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1) {
            failReason = FailedActionReason.None;

            switch (workType) {
                case WorkType.Refill:
                    if (performWork) {
                        // Refilling does not fail and tops water up to the maximum.
                        waterLevel = definition.MaxWaterLevel;
                    }

                    return true;
                case WorkType.Harvest:
                    // A crop that is not ready returns false with FailedActionReason.None.
                    if (state == PlantState.ReadyToHarvest) {
                        if (performWork) {
                            uint xpEarned = farmTile.FarmData.EarnXp(definition.HarvestXp, player);
                            farmTile.FarmData.ItemHarvested(Definition, player, 1);

                            if (player != null) {
                                player.EarnEffort(1u);
                            }

                            farmTile.FarmData.EarnMoney(HarvestMoney, player);

                            harvestedResources.Clear();
                            harvestedResources.Add(definition.Resource);
                            // Uses the crop-specific super-harvest chance for the current level.
                            bool superHarvest = farmTile.FarmData.FarmRandom.RollDice(GameGlobals.CropSuperHarvestChance(Level));
                            if (superHarvest) {
                                FarmResource.AddToList(harvestedResources, GameGlobals.SuperHarvestResource);
                            }

                            farmTile.FarmData.EarnResources(harvestedResources);
                            farmTile.FarmData.CheckQuestProgress(player, Definition, 1);
                            farmTile.FarmData.ActionPerformed(farmTile.WorldPosition, xpEarned, HarvestMoney, harvestedResources);

                            OnHarvest?.Invoke(superHarvest);

                            // The tile is cleared only after OnHarvest listeners have run, and it
                            // is left as gravel.
                            farmTile.ClearContents();
                            farmTile.SetGravel();
                        }

                        return true;
                    }

                    return false;
                case WorkType.Recycle:
                    if (performWork) {
                        // Recycling a ready crop harvests it instead, so the player gets the
                        // harvest rewards rather than recycle money.
                        if(state == PlantState.ReadyToHarvest) {
                            Work(player, true, WorkType.Harvest, out failReason);
                        }else {
                            // A growing crop pays recycle money and leaves gravel.
                            FarmMoney cost = farmTile.FarmData.GetRecycleMoney(definition);
                            farmTile.FarmData.EarnMoney(cost, player);
                            farmTile.FarmData.ActionPerformed(farmTile.WorldPosition, 0, cost, null);
                            farmTile.ClearContents();
                            farmTile.SetGravel();
                        }

                    }
                    return true;
            }

            return false;
        }

        public override bool IsVehicleCompatible(FarmTileContents otherTile, bool forRecycle) {
            if (otherTile.Category != FarmTileContentsType.Crop) {
                return false;
            }

            // For recycling any crop qualifies; otherwise both crops must be in the same state.
            if (forRecycle) {
                return true;
            }

            FarmCrop otherCrop = otherTile as FarmCrop;

            switch (otherCrop.state) {
                case PlantState.Growing:
                    return state == PlantState.Growing;
                case PlantState.ReadyToHarvest:
                    return state == PlantState.ReadyToHarvest;
            }

            return false;
        }

        /// <summary>
        /// Elapsed time comes from the farm data's TickSeasons. Each entry lasts until the next one
        /// starts, and the last lasts up to WorldTicks. A ready crop is skipped entirely.
        /// </summary>
        public override void Tick(uint ticksPassed) {
            switch (state) {
                case PlantState.Growing:
                    FarmData data = farmTile.FarmData;
                    bool irrigated = farmTile.Irrigated;

                    int seasonCount = data.TickSeasons.Count;
                    for(var tickSeasonTick = 0; tickSeasonTick < seasonCount; tickSeasonTick++) {

                        FarmData.TickSeason tickSeason = data.TickSeasons[tickSeasonTick];

                        uint ticksInSeason;
                        if (tickSeasonTick == data.TickSeasons.Count - 1) {
                            ticksInSeason = data.WorldTicks - tickSeason.StartTime;
                        } else {
                            ticksInSeason = data.TickSeasons[tickSeasonTick + 1].StartTime - tickSeason.StartTime;
                        }

                        // "dried" counts ticks that earn two growth points; "grown" counts ticks
                        // that earn one.
                        uint remainingGrowthPoints = definition.GrowTime - growthPoints;
                        uint dried;
                        uint grown;

                        // Snow gives no doubled ticks. Water drains one unit per tick unless the
                        // tile is irrigated, which keeps it full.
                        if (tickSeason.Weather == WeatherEffects.Snow) {
                            dried = 0;
                            if (irrigated) {
                                waterLevel = definition.MaxWaterLevel;
                            }else if(waterLevel < ticksInSeason) {
                                waterLevel = 0;
                            }else {
                                waterLevel -= ticksInSeason;
                            }

                            grown = ticksInSeason;
                        }
                        else if(irrigated) {
                            // Irrigated tiles can double every tick without spending water.
                            dried = Math.Min(ticksInSeason, remainingGrowthPoints);
                            waterLevel = definition.MaxWaterLevel;
                            grown = 0;
                        } else if(tickSeason.Weather == WeatherEffects.Rain) {
                            // Rain refills water and doubles growth without spending any.
                            // (remaining + 1) / 2 is the number of doubled ticks needed to finish,
                            // rounded up.
                            dried = Math.Min(ticksInSeason, (remainingGrowthPoints + 1) / 2);
                            waterLevel = Math.Min(definition.MaxWaterLevel, waterLevel + ticksInSeason);
                            grown = 0;
                        } else if(tickSeason.Weather == WeatherEffects.Heat) {
                            // Heat costs three water per doubled tick, and (water + 2) / 3 rounds
                            // up. For example, 10 water allows 4 doubled ticks, which would cost
                            // 12, so water stops at zero.
                            uint maxConsumption = (waterLevel + 3 - 1) / 3;
                            dried = Math.Min(ticksInSeason, maxConsumption);
                            dried = Math.Min(dried, (remainingGrowthPoints + 1) / 2);

                            uint consumed = dried * 3;

                            if (waterLevel < consumed) {
                                waterLevel = 0;
                            }else {
                                waterLevel -= consumed;
                            }

                            grown = ticksInSeason - dried;
                        } else {
                            // In other weather each doubled tick costs one water, limited by the
                            // water left and by the doubled ticks still needed.
                            dried = Math.Min(ticksInSeason, waterLevel);
                            dried = Math.Min(dried, (remainingGrowthPoints + 1) / 2);

                            if (waterLevel < dried) {
                                waterLevel = 0;
                            }else {
                                waterLevel -= dried;
                            }

                            grown = ticksInSeason - dried;
                        }

                        // E.g. GrowTime 100, growth 40, water 10 and 50 ticks of plain weather:
                        // dried = 10, water drops to 0 and grown = 40. Remaining becomes 60 − 20 =
                        // 40, grown is capped at 40, so growth reaches 100 and the crop is ready.
                        remainingGrowthPoints -= dried * 2;
                        grown = Math.Min(grown, remainingGrowthPoints);
                        growthPoints += dried * 2 + grown;

                        // Reaching or passing GrowTime marks the crop ready.
                        if(growthPoints >= definition.GrowTime) {
                            state = PlantState.ReadyToHarvest;
                        }
                    }

                    break;
            }
        }

        public override JObject ToJson() {
            JObject json = base.ToJson();

            json.Add("id", definition.FullId);
            json.Add("state", (int)state);

            // A ready crop needs neither growth nor water, so they are only written while it is
            // growing.
            if(state == PlantState.Growing) {
                json.Add("growthPoints", growthPoints);
                json.Add("waterLevel", waterLevel);
            }

            return json;
        }

        protected override bool FromJson(JObject json) {
            if (!base.FromJson(json)) {
                return false;
            }

            string id = json.GetAttribute("id", string.Empty);
            shopItemDefinition = definition = ShopManager.GetFarmItem<CropDefinition>(id);

            // An unknown id falls back to the default crop; loading fails only if that is missing
            // too.
            if (definition == null) {
                Debug.LogError("Crop definition not found! " + id);
                shopItemDefinition = definition = ShopManager.GetDefaultCrop();
            }

            if (definition == null) {
                return false;
            }

            state = (PlantState)json.ParseIntAttribute("state");

            // Saves from version 48 or earlier may hold state value 2, which is read as
            // ReadyToHarvest.
            if(farmTile.FarmData.VersionBeingLoaded <= 48 && state == (PlantState)2) {
                state = PlantState.ReadyToHarvest;
            }

            // Growth and water are only present for growing crops and otherwise stay at zero.
            if (state == PlantState.Growing) {
                growthPoints = json.ParseUIntAttribute("growthPoints");
                waterLevel = json.ParseUIntAttribute("waterLevel");
            }

            return true;
        }

        public override void ToBinary(BinaryWriter writer) {
            base.ToBinary(writer);

            // Binary layout: definition hash, state as one byte, then growth and water only for
            // growing crops. FromBinary reads them in this same order.
            writer.Write(definition.FullIdHash);
            writer.Write((byte)state);
            if (state == PlantState.Growing) {
                writer.Write(growthPoints);
                writer.Write(waterLevel);
            }
        }

        protected override void FromBinary(BinaryReader reader) {
            base.FromBinary(reader);

            int definitionId = reader.ReadInt32();
            shopItemDefinition = definition = ShopManager.GetFarmItemByHash<CropDefinition>(definitionId);

            // As with JSON, an unknown hash falls back to the default crop, and the tile is still
            // loaded.
            if (definition == null) {
                Debug.LogError("Crop definition not found! " + definitionId);
                shopItemDefinition = definition = ShopManager.GetDefaultCrop();
            }

            state = (PlantState)reader.ReadByte();
            // The state byte decides whether the two growth fields follow, matching ToBinary.
            if(state == PlantState.Growing) {
                growthPoints = reader.ReadUInt32();
                waterLevel = reader.ReadUInt32();
            }
        }
    }
}
