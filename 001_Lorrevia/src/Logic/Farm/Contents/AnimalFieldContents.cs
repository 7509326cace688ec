/*
 * Holds one animal on a farm tile as a member of an AnimalField, tracking food eaten toward the
 * definition's HarvestInterval. Tick does nothing, so growth advances only when ConsumeFood is
 * called, and reaching the interval switches the state to ReadyToHarvest. Work refills through the
 * field, pays out a harvest and resets the cycle, or recycles the animal out of its field. Level,
 * harvest money and the super-harvest chance come from the farm data, keyed by the definition.
 * Saves hold the field id, definition, state and food, and loading registers the tile with its
 * field again.
 */
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Logic.Farm.Contents {
    public class AnimalFieldContents : FarmTileContents {
        public enum AnimalState {
            Growing,
            ReadyToHarvest
        }

        public event Action<AnimalState> OnStateChange;
        public event Action<AnimalField, AnimalField> OnFieldChanged;
        /// <summary>
        /// The parameter indicates whether we did a regular harvest or a super harvest
        /// </summary>
        public event Action<bool> OnHarvest;

        private AnimalState state;
        public AnimalState State {
            get {
                return state;
            }
            // Assigning the current state again raises nothing; only a real change reaches
            // OnStateChange.
            protected set {
                AnimalState oldState = state;
                state = value;

                if (oldState != state) {
                    OnStateChange?.Invoke(state);
                }
            }
        }

        public event System.Action<bool> OnMainTileChanged;

        /// <summary>
        /// Only relays the flag to subscribers; no state is kept here.
        /// </summary>
        public void MainTileChanged(bool isMainTile) {
            OnMainTileChanged?.Invoke(isMainTile);
        }

        public int FieldTileIndex {
            get {
                return this.field.GetTileIndex(this);
            }
        }

        private uint foodConsumed = 0;
        public uint FoodConsumed {
            get {
                return foodConsumed;
            }
        }

        /// <summary>
        /// Fraction of the interval already eaten, e.g. 25 of 100 gives 0.25.
        /// </summary>
        public float FoodProgress {
            get {
                return foodConsumed / (float)HarvestInterval;
            }
        }

        /// <summary>
        /// Unsigned subtraction, e.g. 100 − 90 = 10; ConsumeFood stops at the interval and loading
        /// clamps to it when the definition is known.
        /// </summary>
        public uint RemainingTime {
            get {
                return HarvestInterval - foodConsumed;
            }
        }

        public bool IsMainTile {
            get {
                // The field names a single main tile by id, and this tile is main when its own id
                // matches.
                return this.field.MainTile == farmTile.TileId;
            }
        }

        public uint HarvestInterval {
            get {
                return Definition.HarvestInterval;
            }
        }

        public FarmMoney HarvestMoney {
            get {
                return Definition.GetHarvestMoney(Level);
            }
        }

        protected AnimalField field;
        public AnimalField Field {
            get {
                return this.field;
            }
        }

        public uint Level {
            get {
                // Looked up in the farm data by definition rather than stored per tile, so every
                // animal of the same definition reports the same level.
                return Tile.FarmData.GetItemLevel(Definition);
            }
        }

        public float LevelProgress {
            get {
                return Tile.FarmData.GetItemLevelProgress(Definition);
            }
        }

        /// <summary>
        /// A vehicle may act on another tile only if it holds an animal in this same field; outside
        /// recycling, both animals must also be ReadyToHarvest.
        /// </summary>
        public override bool IsVehicleCompatible(FarmTileContents otherTile, bool forRecycle) {
            if (otherTile.Category != FarmTileContentsType.Animal) {
                return false;
            }

            AnimalFieldContents animalContents = otherTile as AnimalFieldContents;

            if (!forRecycle) {
                if (state != AnimalState.ReadyToHarvest || state != animalContents.state) {
                    return false;
                }
            }

            if (animalContents.Field != field) {
                return false;
            }

            return true;
        }

        public override bool CanBeMoved {
            get {
                return true;
            }
        }

        public AnimalDefinition Definition {
            get {
                return shopItemDefinition as AnimalDefinition;
            }
        }

        public AnimalFieldContents(AnimalField field, AnimalDefinition definition, FarmTile farmTile) : base(FarmTileContentsType.Animal, farmTile, definition) {
            this.field = field;
        }

        public AnimalFieldContents(FarmTile farmTile) : base(FarmTileContentsType.Animal, farmTile, null) {

        }

        /// <summary>
        /// OnFieldChanged receives the old and the new field, and is raised even when they are the
        /// same.
        /// </summary>
        public void SetField(AnimalField field) {
            AnimalField oldField = this.field;
            this.field = field;

            if (OnFieldChanged != null) {
                OnFieldChanged(oldField, field);
            }
        }

        /// <summary>
        /// Intentionally empty: food and readiness change only through ConsumeFood.
        /// </summary>
        public override void Tick(uint ticksPassed) {

        }

        /// <summary>
        /// Shared by every animal and cleared at each harvest, so its contents hold only until the
        /// next harvest.
        /// </summary>
        private static List<FarmResource> harvestedResources = new List<FarmResource>(2);

        public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1) {
            failReason = FailedActionReason.None;

            switch (workType) {
                // The field decides the refill; effort is earned only when it succeeds and a
                // player is given.
                case WorkType.Refill:
                    bool result = field.Refill(this, player, performWork, out failReason);

                    if (result && player != null) {
                        player.EarnEffort(FarmActionEffortThresholds.AnimalRefill);
                    }

                    return result;
                case WorkType.Harvest:
                    // With performWork false this only reports whether the animal is ready.
                    if (State == AnimalState.ReadyToHarvest) {
                        if (performWork) {
                            uint xpEarned = field.Data.EarnXp(Definition.HarvestXp, player);
                            field.Data.ItemHarvested(Definition, player, 1);

                            if (player != null) {
                                player.EarnEffort(FarmActionEffortThresholds.AnimalHarvest);
                            }

                            farmTile.FarmData.EarnMoney(HarvestMoney, player);

                            harvestedResources.Clear();
                            harvestedResources.Add(Definition.Resource);

                            // The roll uses the farm's own random source with a chance that
                            // depends on the level; a hit adds the super-harvest resource to the
                            // list.
                            bool superHarvest = farmTile.FarmData.FarmRandom.RollDice(GameGlobals.AnimalSuperHarvestChance(Level));
                            if (superHarvest) {
                                FarmResource.AddToList(harvestedResources, GameGlobals.SuperHarvestResource);
                            }

                            farmTile.FarmData.EarnResources(harvestedResources);
                            // Food is reset before State changes, so OnStateChange listeners
                            // already see the new cycle's empty food count.
                            foodConsumed = 0;
                            State = AnimalState.Growing;
                            farmTile.FarmData.CheckQuestProgress(player, Definition, 1);

                            // Reports the harvest with the same shared resource list that was just
                            // earned.
                            field.Data.ActionPerformed(farmTile.WorldPosition, xpEarned, HarvestMoney, harvestedResources);

                            OnHarvest?.Invoke(superHarvest);
                        }

                        return true;
                    } else {
                        failReason = FailedActionReason.AnimalNotReady;
                        return false;
                    }
                case WorkType.Recycle:
                    // Recycling does not fail: the money is paid first, then the tile is emptied,
                    // the animal leaves its field and the tile turns back to grass.
                    if (performWork) {
                        FarmMoney recycleMoney = farmTile.FarmData.GetRecycleMoney(Definition);
                        farmTile.FarmData.EarnMoney(recycleMoney, player);
                        farmTile.ClearContents();
                        field.RemoveTile(this);
                        farmTile.SetGrass();
                        farmTile.FarmData.ActionPerformed(farmTile.WorldPosition, 0, recycleMoney, null);
                    }

                    return true;
            }

            return false;
        }

        /// <summary>
        /// This object is not carried over: it leaves its field and tile, and PlaceAnimal builds
        /// fresh contents on the target tile, which then take this animal's state and food.
        /// </summary>
        public override void Moved(FarmTile from, FarmTile to) {
            field.RemoveTile(this);

            // The field is reported as updated only while it still has more than one tile after
            // the removal.
            if(field.Tiles.Count > 1) {
                field.Data.AnimalFieldUpdated(field);
            }

            from.ClearContents();
            from.SetGrass();

            if (farmTile.FarmData.PlaceAnimal(Definition, to.TileId, out FailedActionReason reason)) {
                AnimalFieldContents animalContents = to.Contents as AnimalFieldContents;
                // The fields are written directly, so the new contents raise no OnStateChange for
                // the copied state.
                animalContents.state = State;
                animalContents.foodConsumed = foodConsumed;
            }
        }

        /// <summary>
        /// Eats at most ticksPassed units, limited by what the interval still needs and by
        /// availableFood, and returns the amount eaten so the caller can deduct it. For example,
        /// with an interval of 100, 90 eaten, 30 ticks and 5 food, the limit is min(30, 10) = 10
        /// and the amount eaten is min(10, 5) = 5, leaving 95. A ready animal eats nothing.
        /// </summary>
        public uint ConsumeFood(uint ticksPassed, uint availableFood) {
            switch (state) {
                case AnimalState.Growing:
                    uint maxConsumedTicks = Math.Min(ticksPassed, HarvestInterval - foodConsumed);
                    uint toConsume = Math.Min(maxConsumedTicks, availableFood);
                    foodConsumed += toConsume;

                    // The limits above never let foodConsumed pass the interval, so an exact match
                    // is the only way into ReadyToHarvest.
                    if (foodConsumed == HarvestInterval) {
                        State = AnimalState.ReadyToHarvest;
                    }

                    return toConsume;
                case AnimalState.ReadyToHarvest:
                    return 0;
                default:
                    return 0;
            }
        }

        #region serialization

        /// <summary>
        /// These keys must match the ones FromJson reads.
        /// </summary>
        public override JObject ToJson() {
            JObject json = base.ToJson();

            json.Add("building_id", field.Id);
            json.Add("state", (int)state);
            json.Add("food", foodConsumed);
            json.Add("id", shopItemDefinition.FullId);

            return json;
        }

        protected override bool FromJson(JObject json) {
            if (!base.FromJson(json)) {
                return false;
            }

            // Unlike binary loading, JSON loading fails when the field cannot be found.
            uint fieldId = json.ParseUIntAttribute("building_id");
            field = farmTile.FarmData.GetAnimalField(fieldId);
            
            if(field == null) {
                Debug.LogError("Field not found! ");
                return false;
            }
            
            // For versions up to 16 the "id" key is not read; the definition comes from the
            // field's first race instead.
            if (farmTile.FarmData.VersionBeingLoaded <= 16) {
                if (!UpgradeFromVersion16(json)) {
                    return false;
                }
            } else {
                string id = json.GetAttribute("id", string.Empty);

                shopItemDefinition = ShopManager.GetFarmItem<AnimalDefinition>(id);
                if (shopItemDefinition == null) {
                    Debug.LogError("Animal definition not found!");
                    return false;
                }
            }

            // The tile joins its field before the saved state is applied. The state then goes
            // through the property, so a saved ReadyToHarvest raises OnStateChange.
            field.AddTile(this);

            State = (AnimalState)(json.ParseIntAttribute("state"));
            // Clamped so RemainingTime cannot wrap around when the interval is shorter than the
            // saved food.
            foodConsumed = Math.Min(json.ParseUIntAttribute("food"), HarvestInterval);

            return true;
        }

        private bool UpgradeFromVersion16(JObject json) {
            shopItemDefinition = field.Races[0].Definition;
            return true;
        }

        /// <summary>
        /// Binary layout: field id, definition hash, state as one byte, then food. FromBinary reads
        /// them back in this same order.
        /// </summary>
        public override void ToBinary(BinaryWriter writer) {
            base.ToBinary(writer);

            writer.Write(field.Id);
            writer.Write(shopItemDefinition.FullIdHash);
            writer.Write((byte)state);
            writer.Write(foodConsumed);
        }

        protected override void FromBinary(BinaryReader reader) {
            base.FromBinary(reader);

            uint fieldId = reader.ReadUInt32();
            field = farmTile.FarmData.GetAnimalField(fieldId);

            int definitionId = reader.ReadInt32();
            shopItemDefinition = ShopManager.GetFarmItemByHash<AnimalDefinition>(definitionId);

            // A missing field is tolerated here, unlike in JSON loading, and the tile is then left
            // without a field; so is an unknown animal, whose race the field left out.
            if (field != null && Definition != null) {
                field.AddTile(this);
            }

            State = (AnimalState)reader.ReadByte();
            foodConsumed = reader.ReadUInt32();
            // Clamping needs HarvestInterval, which is only available once a definition has been
            // found.
            if (Definition != null) {
                foodConsumed = Math.Min(foodConsumed, HarvestInterval);
            }
        }
        #endregion
    }
}
