/*
 * Models a flower planted on a farm tile that grows with world time, tracks how much of that
 * growth had water, and can be refilled, harvested or recycled. Tick walks the farm's season
 * spans. For each span it turns weather, irrigation and stored water into water points and growth,
 * until the definition's MaxGrowth is reached and the state becomes ReadyToHarvest. Harvest work
 * pays XP, money and resources through the tile's FarmData, resets growth and returns the flower
 * to Growing. The definition, state and three counters are saved to JSON or binary and read back
 * in the same order.
 */
using Logic.Farm;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Logic.Farm.Contents
{
    internal class FarmFlower : FarmTileContents
    {
        /// <summary>
        /// Shared by every flower and cleared at the start of each harvest, so its contents only
        /// hold the latest harvest's resources.
        /// </summary>
        private static List<FarmResource> harvestedResources = new List<FarmResource>(2);

        /// <summary>
        /// Defaults to Growing, the first member, so a flower grows even when its constructor
        /// leaves this unset.
        /// </summary>
        private FlowerState state;
        private FlowerDefinition definition;
        public enum FlowerState { Growing, ReadyToHarvest };
        /// <summary>
        /// Growth points earned while the flower had water; each Tick span adds no more of these
        /// than growth points, and they drive harvest XP and money.
        /// </summary>
        private uint wateredPoints;
        private uint growthPoints;
        /// <summary>
        /// Stored water, from 0 to the definition's MaxWaterLevel; irrigation and Refill set it to
        /// the maximum, rain adds to it, heat uses three per tick and other weather one per tick.
        /// </summary>
        private uint waterLevel;

        public FlowerState State
        {
            get { return state; }
        }


        public event Action<bool> OnHarvest;

        public FarmFlower(FlowerDefinition definition, FarmTile farmTile) : base(FarmTileContentsType.Flower, farmTile, definition)
        {
            this.definition = definition;

            // Irrigated tiles start with full water; other tiles start with none.
            if(farmTile.Irrigated)
            {
                waterLevel = definition.MaxWaterLevel;
                state = FlowerState.Growing;
            }
        }


        /// <summary>
        /// Leaves the definition null; FromJson or FromBinary set it along with the counters.
        /// </summary>
        public FarmFlower(FarmTile farmTile) : base(FarmTileContentsType.Flower, farmTile, null)
        {
        }

        public override bool CanBeMoved { get { return true; } }

        public FlowerDefinition Definition
        { get { return definition; } }

        public uint WateredPoints
        { get { return wateredPoints; } }

        public uint GrowthPoints
        { get { return growthPoints; } }

        /// <summary>
        /// Fraction grown, for example 30 growth points of a MaxGrowth of 120 gives 0.25.
        /// </summary>
        public float GrowthProgress
        { get { return (float)growthPoints / (float)definition.MaxGrowth; } }

        /// <summary>
        /// Watered share of full growth; 60 watered points of a MaxGrowth of 120 gives 0.5 even
        /// when growth is complete.
        /// </summary>
        public float QualityProgress
        { get { return (float)wateredPoints / (float)definition.MaxGrowth; } }

        /// <summary>
        /// Ticks of growth left while Growing, and 0 once ready.
        /// </summary>
        public uint RemainingTime
        { get { return state == FlowerState.Growing ? definition.MaxGrowth - growthPoints : 0; } }

        public uint WaterLevel
        { get { return waterLevel; } }
        public float WaterProgress
        { get { return (float)waterLevel / (float)definition.MaxWaterLevel; } }

        public bool Watered
        { get { return waterLevel != 0; } }

        /// <summary>
        /// Recomputed on each read from the watered points and the farm's current level for this
        /// definition.
        /// </summary>
        public FarmMoney HarvestMoney
        { get { return definition.GetHarvestMoney(wateredPoints, farmTile.FarmData.GetItemLevel(definition)); } }

        public uint Level { get { return farmTile.FarmData.GetItemLevel(definition); } }
        public float LevelProgress { get { return farmTile.FarmData.GetItemLevelProgress(definition); } }


        /// <summary>
        /// Points this flower at the destination, hands the source tile's contents to it, then
        /// clears the source and turns it back to grass; growth and water carry over unchanged.
        /// </summary>
        public override void Moved(FarmTile from, FarmTile to)
        {
            farmTile = to;
            to.SetContent(from.Contents);
            from.ClearContents();
            from.SetGrass();
        }

        /// <summary>
        /// Zeroes water, growth and watered points without changing the state.
        /// </summary>
        public void Randomize()
        {
            waterLevel = 0;
            growthPoints = 0;
            wateredPoints = 0;
        }

        /// <summary>
        /// With performWork false this only reports whether the action applies: Refill and Recycle
        /// always do, Harvest only when ReadyToHarvest, and other work types never. failReason is
        /// None in every case.
        /// </summary>
        public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1)
        {
            failReason = FailedActionReason.None;

            switch (workType)
            {
                case WorkType.Refill:
                    {
                        if (performWork)
                        {
                            waterLevel = definition.MaxWaterLevel;
                        }
                        return true;
                    }
                case WorkType.Harvest:
                    {
                        if (state == FlowerState.ReadyToHarvest)
                        {
                            if (performWork)
                            {
                                // XP depends on watered points, so it is read before they are
                                // reset further down.
                                uint xpReceived = definition.GetHarvestXp(wateredPoints);

                                // Money is taken before XP and the harvest are recorded, so it
                                // uses the item level as it stood before this harvest.
                                FarmMoney money = HarvestMoney;

                                xpReceived = farmTile.FarmData.EarnXp(xpReceived, player, true);
                                farmTile.FarmData.ItemHarvested(definition, player);

                                // The player may be null; effort is only credited when one is
                                // given.
                                if (player != null)
                                    player.EarnEffort(1);

                                farmTile.FarmData.EarnMoney(money, player);
                                harvestedResources.Clear(); harvestedResources.Add(definition.Resource);

                                // The chance comes from the level read at this point, after the
                                // harvest was recorded; a success appends the extra resource to
                                // the shared list.
                                bool superHarvested = farmTile.FarmData.FarmRandom.RollDice(GameGlobals.FlowerSuperHarvestChance(Level));
                                if (superHarvested)
                                    FarmResource.AddToList(harvestedResources, GameGlobals.SuperHarvestResource);

                                farmTile.FarmData.EarnResources(harvestedResources);
                                farmTile.FarmData.CheckQuestProgress(player, definition, 1);
                                farmTile.FarmData.ActionPerformed(farmTile.WorldPosition, xpReceived, HarvestMoney, harvestedResources);

                                // Only growth and watered points restart from zero; the water
                                // level is kept.
                                growthPoints = 0;
                                wateredPoints = 0;

                                // Listeners get whether a super harvest happened; the state is
                                // still ReadyToHarvest during this call and becomes Growing right
                                // after it.
                                if (OnHarvest != null)
                                    OnHarvest.Invoke(superHarvested);

                                state = FlowerState.Growing;
                            }

                            return true;
                        }

                        return false;
                    }
                case WorkType.Recycle:
                    {
                        if (performWork)
                        {
                            // Pays back the definition's recycle money, reports the action with no
                            // XP, and replaces the tile with grass.
                            FarmMoney recycleMoney = farmTile.FarmData.GetRecycleMoney(definition);
                            farmTile.FarmData.EarnMoney(recycleMoney, player);
                            farmTile.FarmData.ActionPerformed(farmTile.WorldPosition, 0, recycleMoney, null);

                            farmTile.ClearContents(); farmTile.SetGrass();
                        }
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }

        }

        /// <summary>
        /// Flowers only pair with flowers; for recycling any flower fits, otherwise both must be in
        /// the same state.
        /// </summary>
        public override bool IsVehicleCompatible(FarmTileContents otherTile, bool forRecycle)
        {
            if (otherTile.Category != FarmTileContentsType.Flower)
                return false;

            if (forRecycle) return true; // we don't check for age if it's just for recycling

            FarmFlower other = otherTile as FarmFlower;

            if (other.state == this.state)
                return true;

            return false;
        }

        /// <summary>
        /// ticksPassed is not used; elapsed time comes from the farm's TickSeasons list, whose
        /// entries give a start time and weather.
        /// </summary>
        public override void Tick(uint ticksPassed)
        {
            // Always 0, so every call walks the list from its first entry.
            int startingUpdatableSeason = 0;

            switch (state)
            {
                case FlowerState.Growing:
                    {
                        FarmData farmData = farmTile.FarmData;
                        int ticks = farmData.TickSeasons.Count;

                        bool fullyGrown = false;

                        for (int i = startingUpdatableSeason; i < ticks; i++)
                        {
                            var season = farmData.TickSeasons[i];
                            var weather = season.Weather;

                            uint totalTicksToProcess;

                            // The last span runs up to the current WorldTicks and the others up to
                            // the next entry's StartTime; starts at 100 and 160 with WorldTicks
                            // 200 give spans of 60 and 40.
                            if (i == farmData.TickSeasons.Count - 1)
                                totalTicksToProcess = farmData.WorldTicks - season.StartTime;
                            else
                                totalTicksToProcess = farmData.TickSeasons[i + 1].StartTime - season.StartTime;

                            uint waterPoints;

                            switch (weather)
                            {
                                // Snow gives no water points and leaves the water level unchanged,
                                // so growth during snow is never counted as watered.
                                case WeatherEffects.Snow:
                                    waterPoints = 0;
                                    break;
                                default:
                                    // Irrigation wins over any weather but snow: every tick counts
                                    // as watered and the level stays full.
                                    if (farmTile.Irrigated)
                                    {
                                        waterPoints = totalTicksToProcess;
                                        waterLevel = definition.MaxWaterLevel; // if we don't update it, the water level may end up 0 if we didn't have enough points before
                                    }
                                    else if (weather == WeatherEffects.Rain)
                                    {
                                        waterPoints = totalTicksToProcess;
                                        waterLevel = Math.Min(definition.MaxWaterLevel, waterLevel + totalTicksToProcess);
                                    }
                                    else if (weather == WeatherEffects.Heat)
                                    {
                                        // Min between the ticks or how much water it has / water consume in heat - rounded up
                                        waterPoints = Math.Min(totalTicksToProcess, (waterLevel + 3u - 1u) / 3u);

                                        uint totalReduction = waterPoints * 3u;

                                        if (waterLevel < totalReduction)
                                            waterLevel = 0;
                                        else
                                            waterLevel -= totalReduction;
                                    }
                                    else
                                    {
                                        // One unit per watered tick, so a level of 3 over 5 ticks
                                        // gives 3 watered points and an empty level.
                                        waterPoints = Math.Min(totalTicksToProcess, waterLevel);

                                        if (waterLevel < waterPoints)
                                            waterLevel = 0;
                                        else
                                            waterLevel -= waterPoints;
                                    }
                                    break;
                            }

                            // Checked after the water update, so a flower already at full growth
                            // still has its water level changed for this span before the loop
                            // stops.
                            if (growthPoints >= definition.MaxGrowth)
                            {
                                growthPoints = definition.MaxGrowth;
                                fullyGrown = true;
                                break;
                            }

                            // Both additions are capped by the missing points; MaxGrowth 100,
                            // growth 90 and a 20-tick span with 5 water points give growth 100 and
                            // 5 more watered points.
                            uint missingPoints = definition.MaxGrowth - growthPoints;

                            growthPoints += Math.Min(totalTicksToProcess, missingPoints);

                            wateredPoints += Math.Min(waterPoints, missingPoints);

                            if (growthPoints >= definition.MaxGrowth)
                            {
                                growthPoints = definition.MaxGrowth;
                                fullyGrown = true;
                                break;
                            }
                        }

                        // The state only changes on reaching MaxGrowth; otherwise the flower stays
                        // Growing with the updated counters.
                        if (fullyGrown)
                            state = FlowerState.ReadyToHarvest;
                    }
                    break;
                // Ready flowers stay ready and their counters do not change.
                case FlowerState.ReadyToHarvest:
                    // Nothing to do now flowers do not get to spoil
                    break;
            }
        }

        /// <summary>
        /// Writes the definition's full id under "id", the state as its integer value, and the
        /// three counters.
        /// </summary>
        public override JObject ToJson()
        {
            JObject json = base.ToJson();
            json.Add("id",definition.FullId);
            json.Add("state", (int)state);

            json.Add("growthPoints", growthPoints);
            json.Add("wateredPoints", wateredPoints);
            json.Add("waterLevel", waterLevel);

            return json;
        }

        protected override bool FromJson(JObject json)
        {
            if (!base.FromJson(json))
                return false;

            // An unknown or missing id makes loading fail after logging.
            string definitionId = JsonHelper.GetAttribute(json, "id", string.Empty);

            shopItemDefinition = this.definition = ShopManager.GetFarmItem<FlowerDefinition>(definitionId);

            if (definition == null)
            {
                Debug.LogError("Flower definition not found! " + definitionId);
                return false;
            }

            // Missing keys default to 0, which for state means Growing.
            state = (FlowerState)JsonHelper.ParseIntAttribute(json, "state", 0);

            growthPoints = JsonHelper.ParseUIntAttribute(json, "growthPoints", 0);
            waterLevel = JsonHelper.ParseUIntAttribute(json, "waterLevel", 0);
            wateredPoints = JsonHelper.ParseUIntAttribute(json, "wateredPoints", 0);

            // Saves older than version 37 have no watered points, so all growth counts as watered
            // and the flower goes back to Growing; Tick sets ReadyToHarvest again once growth
            // reaches MaxGrowth.
            if (Tile.FarmData.VersionBeingLoaded < 37) // Watered points were added
            {
                wateredPoints = growthPoints;
                // didn't complete updating, resetting
                state = FlowerState.Growing;
            }

            return true;
        }

        /// <summary>
        /// Binary layout after the base data is the definition hash, state as one byte, then
        /// growth, watered points and water level as UInt32; FromBinary reads them in exactly this
        /// order.
        /// </summary>
        public override void ToBinary(BinaryWriter writer)
        {
            base.ToBinary(writer);
            writer.Write(definition.FullIdHash);

            writer.Write((byte)state);

            writer.Write(growthPoints);
            writer.Write(wateredPoints);
            writer.Write(waterLevel);
        }

        protected override void FromBinary(BinaryReader reader)
        {
            base.FromBinary(reader);

            int definitionId = reader.ReadInt32();

            shopItemDefinition = definition = ShopManager.GetFarmItemByHash<FlowerDefinition>(definitionId);

            // Unlike FromJson, a missing definition is only logged and reading goes on, so the
            // remaining fields are still consumed from the stream.
            if (definition == null)
            {
                Debug.LogError("Flower definition not found! " + definitionId);
            }

            state = (FlowerState)reader.ReadByte();

            growthPoints = reader.ReadUInt32();
            wateredPoints = reader.ReadUInt32();
            waterLevel = reader.ReadUInt32();
        }
    }
}
