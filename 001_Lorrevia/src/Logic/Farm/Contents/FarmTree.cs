/*
 * Models a fruit tree on a farm tile that switches between ready to gather and waiting for its
 * season. Tick reads the season of the farm's latest TickSeasons entry and sets the state from the
 * definition's harvest season flags. Harvest pays XP, money and resources through the tile's
 * FarmData and puts the tree back to waiting. State changes go through the State setter, which
 * raises OnStateChange only when the value actually changes. State and definition are saved to
 * JSON and binary.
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
    public class FarmTree : FarmTileContents
    {
        /// <summary>
        /// ReadyToHarvest and Grown are aliases of ReadyToGather, value 0; WaitingSeason is 1.
        /// </summary>
        public enum TreeState { ReadyToGather, WaitingSeason, ReadyToHarvest = ReadyToGather, Grown = ReadyToGather };

        /// <summary>
        /// Shared by all trees and cleared on each harvest, so it only holds the last harvest's
        /// resources.
        /// </summary>
        private static List<FarmResource> harvestedResources = new List<FarmResource>(2);

        private TreeState state = TreeState.WaitingSeason;
        private TreeDefinition definition;
        public event Action<TreeState> OnStateChange;
        public event Action<bool> OnHarvest;

        public FarmTree(FarmTile farmTile) : base(FarmTileContentsType.Tree, farmTile, null)
        {
        }

        public FarmTree(TreeDefinition definition, FarmTile farmTile) : base(FarmTileContentsType.Tree, farmTile, definition)
        {
            this.definition = definition;

            // The field already starts as WaitingSeason, so this assignment raises no
            // OnStateChange.
            State = TreeState.WaitingSeason;
        }

        public TreeState State
        {
            get { return state; }
            // Compares with the old value, so assigning the same state again raises nothing.
            protected set { TreeState oldState = state; state = value; if (state != oldState && OnStateChange != null) OnStateChange.Invoke(state); }
        }

        public TreeDefinition Definition
        { get { return definition; } }

        public FarmMoney HarvestMoney
        { get { return definition.GetHarvestMoney(farmTile.FarmData.GetItemLevel(definition)); } }
        public uint Level 
        {  get { return farmTile.FarmData.GetItemLevel(definition);}}
        public float LevelProgress { get { return farmTile.FarmData.GetItemLevelProgress(definition); } }


        public override bool CanBeMoved { get { return true; } }

        /// <summary>
        /// Ticks until the next season change, plus 1020 for each later season without the harvest
        /// flag. If the next season lacks the flag but the one after has it, 1020 is added once. If
        /// no other season has it, the loop stops on coming back around to the current season.
        /// </summary>
        public uint TimeUntilNextFruit
        {
            get
            {
                FarmData farmData = farmTile.FarmData;
                uint secondsUntilNextFruit = farmData.NextSeasonChange - farmData.WorldTicks;

                Season currentChecking = SeasonsHelper.NextSeason(farmData.CurrentSeason);
                while ((currentChecking & definition.HarvestSeasons) == 0 && currentChecking != farmData.CurrentSeason) // tree won't bloom this season, check the next until finding
                {
                    secondsUntilNextFruit += 1020u; // we already have the next season, lets check the next
                    currentChecking = SeasonsHelper.NextSeason(currentChecking);
                }

                return secondsUntilNextFruit;
            }
        }

        /// <summary>
        /// ticksPassed is not used; with fewer than two TickSeasons entries the state is left as it
        /// is.
        /// </summary>
        public override void Tick(uint ticksPassed)
        {
            if (farmTile.FarmData.TickSeasons.Count > 1)
            {
                // Only the latest entry's season matters, tested against the definition's harvest
                // seasons as bit flags.
                if ((farmTile.FarmData.TickSeasons[farmTile.FarmData.TickSeasons.Count - 1].Season & definition.HarvestSeasons) != 0)
                    State = TreeState.ReadyToGather;
                else
                    State = TreeState.WaitingSeason;
            }
        }

        /// <summary>
        /// Does nothing unless ReadyToGather, so a direct call on a waiting tree has no effect.
        /// </summary>
        public void Harvest(PlayerScript player)
        {
            if(state == TreeState.ReadyToGather)
            {
                // XP comes straight from the definition rather than from watering, and the value
                // returned by EarnXp is what gets reported.
                uint xpGained = farmTile.FarmData.EarnXp(definition.HarvestXp, player, true);
                farmTile.FarmData.ItemHarvested(definition, player);

                if (player != null)
                    player.EarnEffort(1);

                farmTile.FarmData.EarnMoney(HarvestMoney, player);
                harvestedResources.Clear(); harvestedResources.Add(definition.Resource);

                // A successful roll appends the super-harvest resource to the shared list before
                // it is earned and reported.
                bool superHarvested = farmTile.FarmData.FarmRandom.RollDice(GameGlobals.TreeSuperHarvestChance(Level));
                if (superHarvested)
                    FarmResource.AddToList(harvestedResources, GameGlobals.SuperHarvestResource);

                farmTile.FarmData.EarnResources(harvestedResources);
                farmTile.FarmData.CheckQuestProgress(player, definition, 1);
                farmTile.FarmData.ActionPerformed(farmTile.WorldPosition, xpGained, HarvestMoney, harvestedResources);

                // The state changes before OnHarvest, so OnStateChange listeners run first and
                // OnHarvest listeners see WaitingSeason.
                State = TreeState.WaitingSeason;

                
                if (OnHarvest != null)
                    OnHarvest.Invoke(superHarvested);

            }

            
        }

        /// <summary>
        /// Harvest on a waiting tree sets failReason to TreeNotReady and falls through to the final
        /// return false; other unhandled work types return false with None.
        /// </summary>
        public override bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason, int rotation = -1)
        {
            failReason = FailedActionReason.None;

            switch (workType)
            {
                case WorkType.Harvest:
                    {
                        if (state == TreeState.ReadyToGather)
                        {
                            if (performWork)
                                Harvest(player);

                            return true;
                        }
                        else
                        {
                            failReason = FailedActionReason.TreeNotReady;
                        }
                        break;
                    }
                case WorkType.Recycle:
                    {
                        if (performWork)
                        {
                            // Clearing happens before payment; the definition field still holds
                            // the tree's definition.
                            farmTile.ClearContents();
                            farmTile.SetGrass();

                            FarmMoney recycleMoney = farmTile.FarmData.GetRecycleMoney(definition);
                            farmTile.Chunk.FarmData.EarnMoney(recycleMoney, player);

                            farmTile.Chunk.FarmData.ActionPerformed(farmTile.WorldPosition, 0, recycleMoney, null);
                        }
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }

            return false;
        }

        /// <summary>
        /// Trees only pair with trees; any tree fits for recycling, otherwise the states must
        /// match.
        /// </summary>
        public override bool IsVehicleCompatible(FarmTileContents otherTile, bool forRecycle)
        {
            if (otherTile.Category != FarmTileContentsType.Tree)
                return false;
            if (forRecycle) return true; // we don't check for age if it's just for recycling

            FarmTree otherTree = otherTile as FarmTree;
            if (state != otherTree.state)
                return false;

            return true;
        }

        public override JObject ToJson()
        {
            JObject json = base.ToJson();

            json.Add("state", (int)state);
            json.Add("id", definition.FullId);

            return json;
        }

        protected override bool FromJson(JObject json)
        {
            if (!base.FromJson(json))
                return false;

            // State goes through the setter before the definition is resolved, so OnStateChange
            // may fire while loading; a missing state defaults to 0, which is ReadyToGather.
            State = (TreeState)JsonHelper.ParseIntAttribute(json, "state", 0);

            string definitionId = JsonHelper.GetAttribute(json, "id", string.Empty);

            shopItemDefinition = this.definition = ShopManager.GetFarmItem<TreeDefinition>(definitionId);

            if (definition == null)
            {
                Debug.LogError("Tree definition not found! " + definitionId);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Binary layout after the base data is the definition hash, then state as one byte;
        /// FromBinary reads them in this order.
        /// </summary>
        public override void ToBinary(BinaryWriter writer)
        {
            base.ToBinary(writer);
            writer.Write(definition.FullIdHash);
            writer.Write((byte)state);
        }

        protected override void FromBinary(BinaryReader reader)
        {
            base.FromBinary(reader);

            int definitionId = reader.ReadInt32();

            shopItemDefinition = definition = ShopManager.GetFarmItemByHash<TreeDefinition>(definitionId);

            if (definition == null)
            {
                // Only logged; loading goes on and still reads the state byte.
                Debug.LogError("Tree definition not found! " + definitionId);
            }

            State = (TreeState)reader.ReadByte();
        }
    }
}
