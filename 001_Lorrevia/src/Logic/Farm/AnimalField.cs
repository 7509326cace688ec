/*
 * Models a building made of animal tiles, grouped per animal type, whose food stocks are drawn
 * down as time passes. Each FieldRaceData holds one type's tiles and two pools: Food, sized by
 * capacity per tile, and feeder ExtraFood, capped at twice that. Tick lets each tile eat; Refill
 * buys normal food with money, while FeederRefill adds extra food and spreads loads round-robin
 * over the tiles from a saved index. AddTile, RemoveTile, Split and Merge keep the tile lists, the
 * main tile and the food shares in step, and the field saves to JSON or binary.
 */
using Logic.Farm.Contents;
using Logic.Mistery;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace Logic.Farm
{
    public class AnimalField
    {
        /// <summary>
        /// Per-type stock within one field: the tiles of that animal type and the two food pools
        /// they share.
        /// </summary>
        public class FieldRaceData
        {
            public AnimalDefinition Definition;

            /// <summary>
            /// Normal food. Refill adds only whole loads that fit below MaxFood, and RemoveTile
            /// clamps it to the smaller MaxFood.
            /// </summary>
            public uint Food;

            /// <summary>
            /// Feeder food. ConsumeFood drains it before Food, and UpdateExtraFood clamps it to
            /// twice MaxFood.
            /// </summary>
            public uint ExtraFood;

            public List<AnimalFieldContents> Tiles = new List<AnimalFieldContents>();

            public FieldRaceData(AnimalDefinition animal)
            {
                Definition = animal;
                Food = 0;
                ExtraFood = 0;
            }

            public uint MaxFood
            {
                get
                {
                    // Example: FoodCapacity 4 with 3 tiles gives 12.
                    return Definition.FoodCapacity * (uint)Tiles.Count;
                }
            }

            public uint RemainingFoodCapacity
            {
                get
                {
                    var foodCapacity = MaxFood;
                    var food = Food;
                    // Guards the unsigned subtraction, so Food above MaxFood gives 0 instead of
                    // wrapping to a huge value.
                    return food > foodCapacity ? 0 : foodCapacity - food;
                }
            }

            public float FillProgress(bool includeExtraFood)
            {
                // Food over MaxFood. With extra food the ratio can exceed 1; for example Food 12,
                // ExtraFood 24 and MaxFood 12 give 3.
                return (float)(includeExtraFood ? FoodAvailable : Food) / MaxFood;
            }

            public uint FoodAvailable
            {
                get
                {
                    return Food + ExtraFood;
                }
            }

            public uint MaxExtraFood
            {
                get
                {
                    return MaxFood * 2;
                }
            }

            /// <summary>
            /// Counts the whole feeder loads that still fit under MaxExtraFood. Example:
            /// FoodCapacity 4 and 3 tiles give MaxExtraFood 24; with ExtraFood 10, (24 - 10) / 4 =
            /// 3 loads, and integer division drops the remaining 2.
            /// </summary>
            public uint AvailableFeederLoads
            {
                get
                {
                    if(ExtraFood > MaxExtraFood)
                    {
                        return 0;
                    }
                    return (MaxExtraFood -  ExtraFood) / Definition.FoodCapacity; // 1 food load refills the animal with its full capacity once
                }
            }

            /// <summary>
            /// Draws from ExtraFood first, then from Food; demand beyond both is dropped without
            /// error. Example: ExtraFood 3, Food 5, demand 6: ExtraFood becomes 0, 3 is still owed,
            /// and Food becomes 2.
            /// </summary>
            public void ConsumeFood(uint food)
            {
                if(ExtraFood > 0)
                {
                    var delta = Math.Min(ExtraFood, food);
                    ExtraFood -= delta;
                    food -= delta;
                }

                Food -= Math.Min(Food, food);
            }

            /// <summary>
            /// Re-applies the twice-MaxFood cap, since MaxFood changes whenever the tile count
            /// does.
            /// </summary>
            public void UpdateExtraFood()
            {
                ExtraFood = Math.Min(ExtraFood, 2 * MaxFood);
            }

            /// <summary>
            /// No cap is applied here; FeederRefill passes only loads that GetFeederPrice budgeted
            /// from AvailableFeederLoads.
            /// </summary>
            public void FeederRefill(uint uses)
            {
                ExtraFood += uses * Definition.FoodCapacity;
            }

            /// <summary>
            /// The JSON form saves the type by FullId and the binary form by FullIdHash; both
            /// loaders resolve these through ShopManager.
            /// </summary>
            public JObject ToJson()
            {
                JObject json = new JObject();
                json.Add("id", Definition.FullId);
                json.Add("food", Food);
                json.Add("extraFood", ExtraFood);
                return json;
            }

            public void ToBinary(BinaryWriter writer)
            {
                writer.Write(Definition.FullIdHash);
                writer.Write(Food);
                writer.Write(ExtraFood);
            }

            public static FieldRaceData FromJson(JObject json)
            {
                var animalId = json.GetAttribute("id", string.Empty);
                var food = json.ParseUIntAttribute("food");
                var extraFood = json.ParseUIntAttribute("extraFood");
                var animal = ShopManager.GetFarmItem<AnimalDefinition>(animalId);
                if (animal == null)
                {
                    return null;
                }
                // Returns null for an unknown id; the caller skips it.
                return new FieldRaceData(animal) { Food = food, ExtraFood = extraFood }; ;
            }

            /// <summary>
            /// Unlike FromJson, an unknown hash still yields an object with a null Definition,
            /// after both food values are read so the reader stays aligned; AnimalField.FromBinary
            /// then drops it.
            /// </summary>
            public static FieldRaceData FromBinary(BinaryReader reader)
            {
                var hash = reader.ReadInt32();
                var animal = ShopManager.GetFarmItemByHash<AnimalDefinition>(hash);
                if(animal == null)
                {
                    Debug.LogError("Animal definition not found! " + hash);
                }
                var food = reader.ReadUInt32();
                var extraFood = reader.ReadUInt32();
                return new FieldRaceData(animal) { Food = food, ExtraFood = extraFood }; ;
            }
        }

        /// <summary>
        /// Per-type scratch record for one feeder pricing pass: the loads the type can still take
        /// and the loads this pass assigns. As a struct it is copied out of the dictionary, so each
        /// change must be written back.
        /// </summary>
        private struct FeederDistribution
        {
            public AnimalDefinition Definition;
            public uint AvailableFeeds;
            public uint UsedFeeds;
            public FeederDistribution(AnimalDefinition def, uint availableFeeds)
            {
                AvailableFeeds = availableFeeds;
                Definition = def;
                UsedFeeds = 0;
            }

            public uint RemainingFeeds
            {
                get
                {
                    // Guards the unsigned subtraction so that used loads above the available ones
                    // give 0.
                    if(AvailableFeeds >= UsedFeeds)
                    {
                        return AvailableFeeds - UsedFeeds;
                    }

                    return 0;
                }
            }
        }

        /// <summary>
        /// One entry per animal type present; GetRace searches it linearly and can append new
        /// entries.
        /// </summary>
        private List<FieldRaceData> races = new List<FieldRaceData>();

        /// <summary>
        /// Cached sum of the per-type tile counts, refreshed by updateTileCount after each
        /// membership change and load.
        /// </summary>
        private int tileCount = 1;

        /// <summary>
        /// Flat list of every tile in add order. The feeder walk indexes it, and tiles[0] becomes
        /// the main tile when the old one leaves.
        /// </summary>
        private List<AnimalFieldContents> tiles = new List<AnimalFieldContents>();

        /// <summary>
        /// Where the next feeder pass starts in tiles, so that successive refills rotate across the
        /// field.
        /// </summary>
        private int lastFeederTileIndex;

        /// <summary>
        /// Main tile is the position used for the action coordinates
        /// </summary>
        protected FarmTileId mainTile;

        /// <summary>
        /// Id to identify which building this animal belongs to
        /// </summary>
        protected uint id;

        protected FarmData farmData;

        /// <summary>
        /// Static scratch buffers shared by all fields and cleared at the start of each use, so
        /// their contents are valid only until the next feeder call on any field.
        /// </summary>
        private static Dictionary<AnimalDefinition, FeederDistribution> tempFeederDistributionDict = new Dictionary<AnimalDefinition, FeederDistribution>(4);

        private static List<FeederDistribution> tempFeederDistributionList = new List<FeederDistribution>(4);

        public AnimalField(FarmData farmData, AnimalDefinition definition, FarmTile farmTile, uint id)
        {
            this.farmData = farmData;
            mainTile = farmTile.TileId;
            AddTile(definition, farmTile);
            this.id = id;
        }

        public AnimalField(FarmData farmData)
        {
            this.farmData = farmData;
        }

        public List<FieldRaceData> Races
        {
            get
            {
                return races;
            }
        }

        public int TileCount
        {
            get
            {
                return tileCount;
            }
        }

        /// <summary>
        /// Sums the per-type lists rather than using tiles.Count.
        /// </summary>
        protected void updateTileCount()
        {
            tileCount = 0;
            foreach (var raceData in races)
            {
                tileCount += raceData.Tiles.Count;
            }
        }

        /// <summary>
        /// Price quote only: the distributions are not kept and the rotation index is not moved.
        /// </summary>
        public bool GetFeederRefillPrice(uint feedTiles, out FarmMoney price, out FarmResource? resourcesUsed, out uint feedXp, out FailedActionReason failReason)
        {
            int lastIndex;
            return GetFeederPrice(feedTiles, out price, out resourcesUsed, out feedXp, out lastIndex, null, out failReason);
        }

        /// <summary>
        /// Walks tiles from lastFeederTileIndex with wraparound, visits each tile at most once and
        /// stops after feedTiles tiles got food. A visited tile whose type has loads left gets up
        /// to two, lowered until farmData can pay the running money total and hold the running
        /// resource total; each funded tile adds its type's FeedXp once. The resource cost is the
        /// per-load amount times loads, halved and rounded up. Example: amount 3 with two loads
        /// gives (6 + 1) / 2 = 3, and one load gives (3 + 1) / 2 = 2.
        /// </summary>
        private bool GetFeederPrice(uint feedTiles, out FarmMoney price, out FarmResource? resourcesUsed, out uint feedXp, out int lastIndex, List<FeederDistribution> results, out FailedActionReason failReason)
        {
            price = new FarmMoney();
            feedXp = 0;
            // Feed tiles should not be more than animals
            feedTiles = System.Math.Min(feedTiles, (uint)tiles.Count);
            tempFeederDistributionDict.Clear();
            bool foodCollected = false;
            // If no tile is visited, the rotation index passed out stays as it was.
            lastIndex = lastFeederTileIndex;
            failReason = FailedActionReason.None;
            var resource = new FarmResource(FarmResourceType.Count, 0);
            // feedTiles is 0 when 0 was requested or when the field has no tiles, so the modulo by
            // tiles.Count below never divides by zero.
            if (feedTiles > 0)
            {
                int indexedAnimals = 0;
                int indexedAnimalFields = 0;
                // Default reason if no tile receives food; a money or resource shortfall below
                // overwrites it.
                failReason = FailedActionReason.AnimalHasEnoughFood;
                do
                {
                    // Example: with 5 tiles and start index 3, the tiles are visited in the order
                    // 3, 4, 0, 1, 2.
                    int index = (lastFeederTileIndex + indexedAnimalFields) % tiles.Count;
                    var animalDef = tiles[index].Definition;
                    var race = GetRace(animalDef);
                    FeederDistribution distribution;
                    // The first visit of a type records its free loads; later tiles of the same
                    // type draw from that same budget.
                    if (!tempFeederDistributionDict.TryGetValue(animalDef, out distribution))
                    {
                        distribution = new FeederDistribution(animalDef, race.AvailableFeederLoads);
                        tempFeederDistributionDict[animalDef] = distribution;
                    }

                    if (distribution.RemainingFeeds > 0)
                    {
                        feedTiles--;
                        var feedResource = animalDef.FeederResource;
                        if(resource.Type == FarmResourceType.Count)
                        {
                            resource.Type = feedResource.Type;
                        }
                        var maxFeedUpgrades = Math.Min(distribution.RemainingFeeds, 2);
                        while (maxFeedUpgrades > 0)
                        {
                            // Tests the total including earlier tiles, not just this tile's cost,
                            // so the full quote stays affordable.
                            var priceToPay = price + animalDef.FeedMoney * maxFeedUpgrades;
                            FailedActionReason testFailReason;
                            if (!farmData.CanPay(priceToPay, out testFailReason))
                            {
                                maxFeedUpgrades--;
                                failReason = FailedActionReason.NotEnoughMoney;
                                continue;
                            }
                            
                            var newResource = new FarmResource(resource.Type, resource.Amount + (feedResource.Amount * maxFeedUpgrades + 1) / 2);
                            if (!farmData.HasResources(newResource, out testFailReason))
                            {
                                maxFeedUpgrades--;
                                failReason = FailedActionReason.NotEnoughResources;
                                continue;
                            }
                            // When possible to pay money and has the resources, we can break
                            break;
                        }

                        if (maxFeedUpgrades > 0)
                        {
                            price += animalDef.FeedMoney * maxFeedUpgrades;
                            resource.Amount += (feedResource.Amount * maxFeedUpgrades + 1) / 2;
                            feedXp += animalDef.FeedXp;
                            distribution.UsedFeeds += maxFeedUpgrades;
                            tempFeederDistributionDict[animalDef] = distribution;
                            foodCollected = true;
                        }
                    }
                    indexedAnimals++;
                    indexedAnimalFields++;
                } while (feedTiles > 0 && indexedAnimals < tiles.Count);

                // The next pass starts right after the last tile visited, whether or not that tile
                // got food.
                lastIndex = (lastFeederTileIndex + indexedAnimalFields) % tiles.Count;
            }
            else
            {
                failReason = FailedActionReason.BuildingNotReady;
            }

            if(resource.Type != FarmResourceType.Count)
            {
                resourcesUsed = resource;
            }
            else
            {
                resourcesUsed = null;
            }

            if(results != null)
            {
                foreach(var kp in tempFeederDistributionDict)
                {
                    results.Add(kp.Value);
                }
            }

            // On failure, price and resourcesUsed become the cost of one load for the first tile's
            // type, so a quote still shows a price; failReason keeps the last shortfall seen.
            if (!foodCollected)
            {
                if(tiles.Count > 0)
                {
                    price = tiles[0].Definition.FeedMoney;
                    resourcesUsed = tiles[0].Definition.FeederResource;
                }
                return false;
            }

            failReason = FailedActionReason.None;
            return foodCollected;
        }


        /// <summary>
        /// Reruns the pricing pass with the real capacity. On success it moves the rotation index
        /// and adds each type's assigned loads to ExtraFood; the price, resources and XP from that
        /// pass are not used in this method.
        /// </summary>
        public bool FeederRefill(uint feederCapacity, out FailedActionReason failReason)
        {
            tempFeederDistributionList.Clear();
            FarmMoney price;
            uint feedXp;
            int lastIndex;
            FarmResource? resourceUsed;
            // Redo the calculations to see the criteria to determine which food sources to use
            if (!GetFeederPrice(feederCapacity, out price, out resourceUsed, out feedXp, out lastIndex, tempFeederDistributionList, out failReason))
            {
                return false;
            }

            lastFeederTileIndex = lastIndex;

            foreach (var busedForFeed in tempFeederDistributionList)
            {
                var race = GetRace(busedForFeed.Definition);
                if (race == null)
                {
                    continue;
                }

                race.FeederRefill(busedForFeed.UsedFeeds);
            }

            return true;
        }

        /// <summary>
        /// Linear search by definition. With createIfNotFound a missing type is appended with no
        /// tiles or food; without it, the result is null.
        /// </summary>
        private FieldRaceData GetRace(AnimalDefinition ad, bool createIfNotFound = false)
        {
            foreach(var r in races)
            {
                if(r.Definition == ad)
                {
                    return r;
                }
            }

            if (createIfNotFound)
            {
                var race = new FieldRaceData(ad);
                races.Add(race);
                return race;
            }

            return null;
        }

        /// <summary>
        /// Returns 0 for a type that is not in this field.
        /// </summary>
        public float FillProgress(AnimalDefinition definition, bool includeExtraFood = true)
        {
            var race = GetRace(definition);
            if (race == null)
            {
                return 0;
            }
            return race.FillProgress(includeExtraFood);
        }

        /// <summary>
        /// True as soon as any one type has no food left in either pool; a field with no types
        /// reports false.
        /// </summary>
        public bool FoodEmpty
        {
            get
            {
                for (int i = 0; i < races.Count; i++)
                {
                    if (races[i].FoodAvailable <= 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public FarmTileId MainTile
        {
            get
            {
                return mainTile;
            }
        }

        public List<AnimalFieldContents> Tiles
        {
            get
            {
                return tiles;
            }
        }

        public uint Id
        {
            get
            {
                return id;
            }
        }

        public FarmData Data
        {
            get
            {
                return farmData;
            }
        }

        /// <summary>
        /// Raised by Refill after a refill that performed work, even when no load was affordable.
        /// </summary>
        public event Action OnRefill;

        /// <summary>
        /// Creates the contents for a new farm tile, registers it in both lists and links it to the
        /// farm tile, then recaps extra food and recounts tiles.
        /// </summary>
        public void AddTile(AnimalDefinition definition, FarmTile ft)
        {
            var tile = new AnimalFieldContents(this, definition, ft);
            var race = GetRace(definition, true);
            race.Tiles.Add(tile);

            tiles.Add(tile);
            ft.SetContent(tile);
            UpdateExtraFood();
            updateTileCount();
        }

        private void UpdateExtraFood()
        {
            foreach (var race in races)
            {
                race.UpdateExtraFood();
            }
        }

        /// <summary>
        /// Counts the whole loads needed to bring every type up to MaxFood, then divides by 12
        /// rounding up, which is the per-Refill load limit. A partial load is not counted. Example:
        /// types needing 7 and 10 loads give 17, and (17 + 11) / 12 = 2 refills.
        /// </summary>
        public uint PendingFeeds
        {
            get
            {
                var pendingFeeds = 0u;
                for (int i = 0; i < races.Count; i++)
                {
                    var race = races[i];
                    var foodFeedCapacityNeeded = race.RemainingFoodCapacity;
                    var feedsToFill = foodFeedCapacityNeeded / race.Definition.FoodCapacity;
                    pendingFeeds += feedsToFill;
                }

                var feedCapacity = 12;
                return (pendingFeeds + (uint)feedCapacity - 1) / (uint)feedCapacity;
            }
        }

        /// <summary>
        /// Returns the index within the tile's own type list, not within the flat tiles list, or -1
        /// if the tile is absent.
        /// </summary>
        public int GetTileIndex(AnimalFieldContents afc)
        {
            var race = GetRace(afc.Definition);
            return race.Tiles.IndexOf(afc);
        }

        /// <summary>
        /// Removing the last tile hands the field to farmData.RemoveAnimal and skips the rest.
        /// Otherwise the first remaining tile becomes main if needed, an emptied type is dropped, a
        /// surviving type's Food is clamped, and the adjacency check runs.
        /// </summary>
        public void RemoveTile(AnimalFieldContents afc)
        {
            tiles.Remove(afc);
            var race = GetRace(afc.Definition);
            race.Tiles.Remove(afc);

            // Runs before an emptied type is removed; with zero tiles that type's MaxFood is 0, so
            // its ExtraFood is clamped to 0.
            UpdateExtraFood();

            if (tiles.Count == 0)
            {
                farmData.RemoveAnimal(this);
            }
            else
            {
                if (afc.Tile.TileId == mainTile)
                {
                    mainTile = tiles[0].Tile.TileId;
                    tiles[0].MainTileChanged(true);
                }

                if (race.Tiles.Count <= 0)
                {
                    // if all animals of one race is removed, remove the race data
                    races.Remove(race);
                }
                else
                {
                    // Example: FoodCapacity 4 going from 3 tiles to 2 with Food 11 gives MaxFood
                    // 8, so Food becomes 8.
                    race.Food = Math.Min(race.Food, race.MaxFood);
                }
                farmData.CheckAnimalFieldAdjacency(this);
            }
            updateTileCount();
        }

        /// <summary>
        /// Moves the given tiles into a new field with the given id, then shares each type's food
        /// in proportion to tile counts. The argument tiles shadows the field, which appears as
        /// this.tiles. The list must be non-empty, and if it holds the main tile this field must
        /// keep at least one tile, since both tiles[0] and this.tiles[0] are read.
        /// </summary>
        public AnimalField Split(List<AnimalFieldContents> tiles, uint id)
        {
            AnimalField newField = new AnimalField(farmData);
            newField.id = id;

            newField.mainTile = tiles[0].Tile.TileId;

            AnimalFieldContents oldMainTile = null;
            bool splitFromMainTile = false;
            foreach (var t in tiles)
            {
                var race = GetRace(t.Definition);
                //Needed to check before removing the tile
                if (t.Tile.TileId == mainTile)
                {
                    oldMainTile = t;
                    splitFromMainTile = true;
                }

                this.tiles.Remove(t);
                race.Tiles.Remove(t);
                // This overload updates the lists and the count only; it neither touches the farm
                // tile nor recaps extra food.
                int addedIndex = newField.AddTile(t);

                t.SetField(newField);
            }

            UpdateExtraFood();
            newField.UpdateExtraFood();

            if (splitFromMainTile)
            {
                // If the old main tile is not the first moved tile, it loses main status and the
                // first moved tile gains it in the new field.
                if (newField.mainTile != oldMainTile.Tile.TileId)
                {
                    oldMainTile.MainTileChanged(false);
                    tiles[0].MainTileChanged(true);
                }
                
                mainTile = this.tiles[0].Tile.TileId;
                this.tiles[0].MainTileChanged(true);
            } 
            else
            {
                tiles[0].MainTileChanged(true);
            }

            // Race refill calculation

            for(int i = 0; i < races.Count; i++)
            {
                FieldRaceData race = races[i];

                FieldRaceData newRace = newField.GetRace(race.Definition);

                if (newRace == null)
                {
                    continue;
                }

                // The new field's share is the total times moved tiles over all tiles, rounded
                // down, so the remainder stays here. Example: Food 10, 2 tiles stay and 1 moves:
                // 10 × 1 / 3 = 3 moves and 7 stays. A type that moved entirely sends its whole
                // amount.
                uint food = (race.Food * (uint)newRace.Tiles.Count) / (uint)(race.Tiles.Count + newRace.Tiles.Count);
                uint extraFood = (race.ExtraFood * (uint)newRace.Tiles.Count) / (uint)(race.Tiles.Count + newRace.Tiles.Count);

                newRace.Food = food;
                race.Food -= food;

                newRace.ExtraFood = extraFood;
                race.ExtraFood -= extraFood;

                if(race.Tiles.Count == 0)
                {
                    // Decrementing i keeps the loop from skipping the entry that shifts into this
                    // slot.
                    races.RemoveAt(i--);
                }
            }

            return newField;
        }

        /// <summary>
        /// Returns the tile's position in the flat list. Unlike the other AddTile, it leaves
        /// linking the farm tile and recapping extra food to callers.
        /// </summary>
        public int AddTile(AnimalFieldContents afc)
        {
            var index = tiles.Count;
            tiles.Add(afc);

            var race = GetRace(afc.Definition, true);
            race.Tiles.Add(afc);
            updateTileCount();
            return index;
        }

        /// <summary>
        /// Orders tiles with the least remaining time first.
        /// </summary>
        private static int CompareItemsByRemainingTime(AnimalFieldContents afc1, AnimalFieldContents afc2)
        {
            return afc1.RemainingTime.CompareTo(afc2.RemainingTime);
        }

        public virtual void Tick(uint ticksPassed)
        {
            for(int i = 0; i < races.Count; i++)
            {
                TickRace(races[i], ticksPassed);
            }
        }

        /// <summary>
        /// With more than one tick, demand is estimated as the sum over growing tiles of min(ticks,
        /// remaining time). Only when food falls short are tiles served soonest-finishing first,
        /// each capped at an even share of what is left; otherwise tiles eat in list order until
        /// food runs out.
        /// </summary>
        private void TickRace(FieldRaceData frd, uint ticksPassed)
        {
            // First check if we need to sort the items for this race.
            bool foodWillRunOut = false;
            // A single tick skips the estimate and the sort.
            if (ticksPassed > 1)
            {
                uint ticksToDepleteProducing = 0;
                for (int i = 0; i < frd.Tiles.Count; i++)
                {
                    if (frd.Tiles[i].State == AnimalFieldContents.AnimalState.Growing)
                    {
                        ticksToDepleteProducing += Math.Min(ticksPassed, frd.Tiles[i].RemainingTime);
                    }
                }

                if (frd.FoodAvailable < ticksToDepleteProducing)
                {
                    foodWillRunOut = true;
                }
            }

            if (foodWillRunOut)
            {
                var itemsSorted = new List<AnimalFieldContents>(frd.Tiles);
                itemsSorted.Sort(CompareItemsByRemainingTime);
                for (int i = 0; i < itemsSorted.Count; i++)
                {
                    // Example: 9 food over 3 tiles caps the first at 3; if it eats 2, the second
                    // is capped at 7 / 2 = 3, and the third may eat what remains.
                    var foodConsumeLimit = frd.FoodAvailable / (uint)(itemsSorted.Count - i);
                    frd.ConsumeFood(itemsSorted[i].ConsumeFood(ticksPassed, foodConsumeLimit));
                }
            }
            else
            {
                for (int i = 0; i < frd.Tiles.Count; i++)
                {
                    // Stops as soon as the shared pools are empty; the later tiles get nothing
                    // this tick.
                    if (frd.FoodAvailable == 0)
                    {
                        break;
                    }
                    frd.ConsumeFood(frd.Tiles[i].ConsumeFood(ticksPassed, frd.FoodAvailable));
                }
            }
        }

        /// <summary>
        /// True when some type has room for a full load and the farm can pay one load of it;
        /// failReason keeps the last reason seen. Example: FoodCapacity 4 and MaxFood 12 pass at
        /// Food 8 (8 &gt; 8 is false) and fail at Food 9.
        /// </summary>
        public bool CanBeFilled(out FailedActionReason failReason)
        {
            failReason = FailedActionReason.AnimalHasEnoughFood;
            // Find if we have enough money for any race
            for (int i = 0; i < races.Count; i++)
            {
                var race = races[i];
                if(race.Food > race.MaxFood - race.Definition.FoodCapacity)
                {
                    failReason = FailedActionReason.AnimalHasEnoughFood;
                    continue;
                }

                if (!farmData.CanPay(race.Definition.FeedMoney, out failReason))
                {
                    continue;
                }
                failReason = FailedActionReason.None;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks CanBeFilled first, and with performWork false it stops there as a dry run.
        /// Otherwise it fills the types in list order, up to 12 loads in total, each type limited
        /// by its free whole loads and by what the farm can pay. Money is charged, XP granted and
        /// Food added per type, then one combined action is reported at the contents' tile.
        /// </summary>
        public bool Refill(AnimalFieldContents contents, PlayerScript player, bool performWork, out FailedActionReason failReason)
        {
            if(!CanBeFilled(out failReason))
            {
                return false;
            }
            if(performWork)
            {
                var filledTiles = 0u;
                FarmMoney totalMoneySpent = new FarmMoney(0,0,0,0);
                var totalXpEarned = 0u;

                for (int i = 0; i < races.Count; i++)
                {
                    var race = races[i];
                    var foodFeedCapacityNeeded = race.RemainingFoodCapacity;
                    // amount of food to respect food capacity
                    var feedsToFill = Math.Min(12 - filledTiles, foodFeedCapacityNeeded / race.Definition.FoodCapacity);
                    // and also what we can afford
                    feedsToFill = Math.Min(feedsToFill, farmData.HowManyCanPay(race.Definition.FeedMoney));
                    if (feedsToFill == 0)
                    {
                        continue;
                    }
                    filledTiles += feedsToFill;

                    farmData.TryBuy(race.Definition.FeedMoney * feedsToFill, player);
                    totalXpEarned += farmData.EarnXp(race.Definition.FeedXp * feedsToFill, player, false);

                    race.Food += race.Definition.FoodCapacity * feedsToFill;

                    totalMoneySpent += race.Definition.FeedMoney * feedsToFill;
                }

                if (player != null)
                {
                    // One effort is earned per refill, however many loads were bought.
                    player.EarnEffort(1);
                }

                // The money passed is negated because it was spent.
                farmData.ActionPerformed(contents.Tile.WorldPosition, totalXpEarned, -totalMoneySpent, null, false);

                if (OnRefill != null)
                {
                    OnRefill();
                }
            }
            return true;
        }

        /// <summary>
        /// Absorbs every tile and both food pools of otherField. This field keeps its own id and
        /// main tile, and otherField's main tile is demoted. Food is summed per type, then
        /// ExtraFood is recapped against the larger MaxFood.
        /// </summary>
        public void Merge(AnimalField otherField)
        {
            tiles.AddRange(otherField.tiles);

            foreach (var t in otherField.tiles)
            {

                var race = GetRace(t.Definition, true);
                race.Tiles.Add(t);
                if (t.Tile.TileId == otherField.mainTile)
                {
                    // When merging the main tile is no longer used for coordinates
                    t.MainTileChanged(false);
                }
                t.SetField(this);
            }

            for (int i = 0; i < otherField.races.Count; i++)
            {
                FieldRaceData otherRace = otherField.races[i];
                // The tile loop above has already created an entry here for each type that has
                // tiles.
                FieldRaceData race = GetRace(otherRace.Definition);
                race.Food += otherRace.Food;
                race.ExtraFood += otherRace.ExtraFood;
            }
            UpdateExtraFood();
            updateTileCount();
        }

        /// <summary>
        /// Tiles are not saved. After loading, each race has an empty tile list and TileCount is 0
        /// until tiles are added again through AddTile.
        /// </summary>
        public JObject ToJson()
        {
            JObject json = new JObject();
            json.Add("building_id", (int)id);

            mainTile.ToJson(json, "tile");

            JArray racesList = new JArray();

            foreach(var frd in races)
            {
                racesList.Add(frd.ToJson());
            }

            json.Add("races", racesList);
            json.Add("lastfeedertileindex", lastFeederTileIndex);
            return json;
        }

        public void FromJson(JObject json)
        {

            id = json.ParseUIntAttribute("building_id");
            mainTile = FarmTileId.FromJson(json, "tile");

            // Saves at version 16 or older hold one type per field, with a flat id and a food
            // value; newer saves hold a races array.
            if (farmData.VersionBeingLoaded <= 16)
            {
                UpgradeFromVersion16(json);
            }
            else
            {
                var racesList = json["races"] as JArray;
                for (int i = 0; i < racesList.Count; i++)
                {
                    var frd = FieldRaceData.FromJson(racesList[i] as JObject);
                    if (frd != null)
                    {
                        races.Add(frd);
                    }
                }
            }

            lastFeederTileIndex = json.ParseIntAttribute("lastfeedertileindex");

            updateTileCount();
        }

        private void UpgradeFromVersion16(JObject json)
        {
            var animalDefinitionId = json.GetAttribute("id", string.Empty);
            var animalDefinition = ShopManager.GetFarmItem<AnimalDefinition>(animalDefinitionId);
            if (animalDefinition == null)
            {
                Debug.LogError("Animal definition not found! " + animalDefinitionId);
            }

            var foodCount = json.ParseUIntAttribute("food");

            FieldRaceData race = new FieldRaceData(animalDefinition);
            race.Food = foodCount;
            races.Add(race);
        }

        /// <summary>
        /// The field order must match FromBinary exactly. The race count is written as a byte and
        /// the rotation index as a ushort, which limits them to 255 and 65535.
        /// </summary>
        public void ToBinary(BinaryWriter writer)
        {
            writer.Write(id);

            writer.WriteTileId(mainTile);

            writer.Write((byte)races.Count);
            foreach (var race in races)
            {
                race.ToBinary(writer);
            }

            writer.Write((ushort)lastFeederTileIndex);
        }

        public void FromBinary(BinaryReader reader)
        {
            id = reader.ReadUInt32();

            mainTile = reader.ReadTileId();

            var racesCount = reader.ReadByte();
            for (int i = 0; i < racesCount; i++)
            {
                var frd = FieldRaceData.FromBinary(reader);
                // Races whose hash did not resolve are dropped after their bytes have been read.
                if (frd.Definition != null)
                {
                    races.Add(frd);
                }
            }

            lastFeederTileIndex = reader.ReadUInt16();

            updateTileCount();
        }

        public static AnimalField FromJson(FarmData farmData, JObject json)
        {
            // Builds an empty field bound to farmData and fills it from the saved JSON.
            AnimalField field = new AnimalField(farmData);

            field.FromJson(json);

            return field;
        }

        public static AnimalField FromBinary(FarmData farmData, BinaryReader reader)
        {
            // Builds an empty field bound to farmData and fills it from the binary stream.
            AnimalField field = new AnimalField(farmData);

            field.FromBinary(reader);

            return field;
        }
    }
}
