/*
 * Models a house that is built in timed steps and, once complete, ticks its own HouseData. While
 * Waiting, Tick advances a timer. When the timer reaches ConstructionStepInterval, the step count
 * rises and the state becomes ReadyToUpgrade, or Complete after the last step, and OnStepComplete
 * is raised. A Harvest call to Work checks permissions and price, charges the next step, grants XP
 * and returns to Waiting, raising OnPayNextStep. The state, step count, elapsed time (only while
 * Waiting) and house data are saved in JSON or binary form.
 */
using Logic.Farm.Buildings;
using Logic.Farm.Contents;
using Logic.Farm.House;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using System.IO;
using UnityEngine;

namespace Logic.Farm.Buildings {
    public class HouseBuilding : BaseBuilding {
        /// <summary>
        /// The cycle is Waiting, then ReadyToUpgrade through Tick, then Waiting again through a
        /// paid Work call. This repeats until Tick reaches ConstructionSteps and sets Complete. The
        /// first step completes without any payment.
        /// </summary>
        public enum HouseConstructionState {
            Waiting,
            ReadyToUpgrade,
            Complete
        }

        public HouseBuilding(FarmData data, HouseDefinition definition, FarmTileId topLeftTile, float floorHeight, int rotation, uint id)
            : base(data, definition, topLeftTile, floorHeight, rotation, id) {

            // Only this constructor creates houseData. The farmData constructor leaves it null
            // until FromJson or FromBinary loads it, and ToJson and ToBinary dereference it.
            houseData = new HouseData(this);
        }

        public HouseBuilding(FarmData farmData) : base(farmData) {

        }

        public HouseDefinition Definition {
            get { return definition as HouseDefinition; }
        }

        public event System.Action<HouseBuilding, uint> OnPayNextStep;
        public event System.Action<HouseBuilding, uint> OnStepComplete;

        private HouseData houseData;
        public HouseData HouseData { get { return houseData; } }

        private HouseConstructionState state = HouseConstructionState.Waiting;
        public HouseConstructionState State { get { return state; } }
        public bool IsComplete { get { return state == HouseConstructionState.Complete; } }

        /// <summary>
        /// The price and XP of the next step are indexed by the number of steps already completed.
        /// </summary>
        public FarmMoney ConstructionStepPrice {
            get {
                return Definition.ConstructionStepPrice(completedConstructionSteps);
            }
        }

        public uint ConstructionStepXp {
            get {
                return Definition.ConstructionStepXp(completedConstructionSteps);
            }
        }

        private uint completedConstructionSteps = 0;
        public uint CompletedConstructionSteps { get { return completedConstructionSteps; } }
        private uint constructionTimeElapsed = 0;

        /// <summary>
        /// Example: with an interval of 100, 4 steps, 1 step completed and 50 elapsed, progress is
        /// (100 + 50) / 400 = 0.375.
        /// </summary>
        public float WaitProgress {
            get {
                if (state == HouseConstructionState.Complete) return 1;
                return (completedConstructionSteps * Definition.ConstructionStepInterval + constructionTimeElapsed) / (float)(Definition.ConstructionStepInterval * Definition.ConstructionSteps);
            }
        }

        /// <summary>
        /// Tick resets the timer whenever it reaches the interval, so while Waiting this stays
        /// between 1 and the interval.
        /// </summary>
        public uint RemainingTime {
            get {
                return Definition.ConstructionStepInterval - constructionTimeElapsed;
            }
        }

        /// <summary>
        /// A dry run of the Harvest work path; it reports why paying for the next step is not
        /// possible.
        /// </summary>
        public bool CanInteract(PlayerScript player, out FailedActionReason failReason) {
            return Work(player, false, WorkType.Harvest, out failReason);
        }

        /// <summary>
        /// The doubled exit offset is rotated by Rotation quarter turns and added to WorldPosition.
        /// ExitRotation below uses the undoubled offset turned one quarter turn less, and negates
        /// the angle in degrees.
        /// </summary>
        public Vector3 ExitPosition {
            get {
                return WorldPosition + GameMath._X0Y(GameMath.RotateVector(Definition.ExitOffset * 2f, 90 * Rotation * Mathf.Deg2Rad));
            }
        }

        public float ExitRotation {
            get {
                return -GameMath.VectorAngle(GameMath.RotateVector(Definition.ExitOffset, Mathf.PI / 2 * (Rotation - 1))) * Mathf.Rad2Deg;
            }
        }

        /// <summary>
        /// Only Harvest is handled, meaning paying for the next construction step; other work types
        /// return false with reason None. The checks run in order: ready state, full permissions,
        /// then affordability.
        /// </summary>
        public bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason) {
            switch (workType) {
                case WorkType.Harvest:
                    if (state != HouseConstructionState.ReadyToUpgrade) {
                        failReason = FailedActionReason.BuildingNotReady;
                        return false;
                    }

                    if (!farmData.CheckPermissions(player, PlayerPermissions.Full, out failReason)) {
                        return false;
                    }

                    if (!farmData.CanPay(ConstructionStepPrice, out failReason)) {
                        return false;
                    }

                    if (performWork) {
                        // Paying does not change completedConstructionSteps, so the price charged
                        // equals the one just checked by CanPay. The step count only rises in
                        // Tick.
                        farmData.TryBuy(ConstructionStepPrice, player);
                        uint xpBonus = farmData.EarnXp(ConstructionStepXp, player);
                        farmData.ActionPerformed(WorldPosition, xpBonus, -ConstructionStepPrice, null);

                        state = HouseConstructionState.Waiting;

                        constructionTimeElapsed = 0;
                        OnPayNextStep?.Invoke(this, completedConstructionSteps);
                    }

                    failReason = FailedActionReason.None;
                    return true;
            }
            failReason = FailedActionReason.None;
            return false;
        }

        /// <summary>
        /// ReadyToUpgrade ignores ticks until the step is paid for. Ticks beyond the interval are
        /// dropped, so at most one step completes per call: with an interval of 100, elapsed time
        /// of 90 and 30 ticks passed, one step completes and the elapsed time becomes 0, not 20.
        /// </summary>
        public override void Tick(uint ticksPassed) {
            switch (state) {
                case HouseConstructionState.Waiting:
                    constructionTimeElapsed += ticksPassed;
                    if (constructionTimeElapsed >= Definition.ConstructionStepInterval) {
                        constructionTimeElapsed = 0;
                        completedConstructionSteps++;
                        if (completedConstructionSteps >= Definition.ConstructionSteps) {
                            state = HouseConstructionState.Complete;
                        }
                        else {
                            state = HouseConstructionState.ReadyToUpgrade;
                        }

                        OnStepComplete?.Invoke(this, completedConstructionSteps);
                    }
                    break;

                case HouseConstructionState.Complete:
                    if (houseData != null) {
                        houseData.Tick(ticksPassed);
                    }
                    break;
            }
        }

        public override BaseBuildingTileContents CreateTile(FarmTile tile) {
            return new HouseBuildingTileContents(this, tile);
        }

        const string JSON_STATE = "HouseState";
        const string JSON_TIMEELAPSED = "HouseWaitTime";
        const string JSON_COMPLETESTEPS = "HouseCompleteSteps";

        /// <summary>
        /// The elapsed time is written only while Waiting; in the other states Tick has already
        /// reset it to 0.
        /// </summary>
        public override JObject ToJson() {
            var result = base.ToJson();

            var jHouseData = houseData.ToJson();

            result.Add("House", jHouseData);
            result.Add(JSON_STATE, (int)state);
            result.Add(JSON_COMPLETESTEPS, completedConstructionSteps);
            if (state == HouseConstructionState.Waiting) {
                result.Add(JSON_TIMEELAPSED, constructionTimeElapsed);
            }

            return result;
        }

        /// <summary>
        /// A missing state defaults to 0, which is Waiting. A missing "House" object logs an error
        /// and returns false, after state and steps have already been assigned.
        /// </summary>
        public override bool FromJson(JObject json) {
            if (base.FromJson(json)) {
                state = (HouseConstructionState)JsonHelper.ParseIntAttribute(json, JSON_STATE, 0);
                completedConstructionSteps = JsonHelper.ParseUIntAttribute(json, JSON_COMPLETESTEPS, 0);
                if (state == HouseConstructionState.Waiting) {
                    constructionTimeElapsed = JsonHelper.ParseUIntAttribute(json, JSON_TIMEELAPSED, 0);
                }

                var jHouseData = json.GetValue("House") as JObject;
                if (jHouseData != null) {
                    houseData = HouseData.FromJson(this, jHouseData);
                }
                else {
                    UnityEngine.Debug.LogError("House data not found!");
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// This mirrors ToBinary field for field. State and step count are single bytes, so only
        /// step counts of 0 to 255 round-trip.
        /// </summary>
        public override void FromBinary(BinaryReader reader) {
            base.FromBinary(reader);
            state = (HouseConstructionState)reader.ReadByte();
            completedConstructionSteps = reader.ReadByte();
            if (state == HouseConstructionState.Waiting) {
                constructionTimeElapsed = reader.ReadUInt32();
            }
            houseData = HouseData.FromBinary(this, reader);
        }

        public override void ToBinary(BinaryWriter writer) {
            base.ToBinary(writer);
            writer.Write((byte)state);
            writer.Write((byte)completedConstructionSteps);
            if (state == HouseConstructionState.Waiting) {
                writer.Write(constructionTimeElapsed);
            }
            houseData.ToBinary(writer);
        }
    }
}
