/*
 * Runs multi-step recipes on a piece of house furniture. A recipe is chosen while the tool is
 * idle; each paid interaction then moves the tool into InProgress, where game ticks count up to
 * the recipe's interval. Each finished interval adds a completed step and parks the tool in
 * NeedsInteraction. Once the completed steps equal the recipe's interaction count, a harvest pays
 * out rewards and returns the tool to Idle with no recipe. Work performs each of these actions, or
 * only checks them when performWork is false, and CanInteract picks which action applies; state,
 * recipe and counters are saved to JSON or binary.
 */
using System;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm.House.Furniture
{
    /// <summary>
    /// Furniture object that can do work for the players (like make sugar, churn milk into butter, sell stuff)
    /// </summary>
    public class HouseTool : BaseFurniture, IGestureLocation
    {
        #region defines

        /// <summary>
        /// Idle means no work is under way. InProgress means ticks are counting toward the current
        /// interval. NeedsInteraction means an interval has finished and a player must either pay
        /// for the next step or harvest.
        /// </summary>
        public enum ToolStates
        {
            Idle,
            InProgress,
            NeedsInteraction,
        }

        /// <summary>
        /// Keys of the JSON save; the binary save writes the same fields in a fixed order without
        /// names.
        /// </summary>
        private const string JSON_STATE = "ToolState";
        private const string JSON_WAITTIMEELAPSED = "RecipeWaitTime";
        private const string JSON_RECIPE = "Recipe";
        private const string JSON_COMPLETESTEPS = "RecipeCompleteSteps";

        #endregion

        #region members

        /// <summary>
        /// At runtime it is assigned through the State property so OnStateChange fires. The loaders
        /// set it directly and raise no event.
        /// </summary>
        private ToolStates state;

        private RecipeDefinition currentRecipe;
        /// <summary>
        /// Ticks counted within the current interval. It is reset to zero whenever an interval
        /// finishes or a step is paid for.
        /// </summary>
        private uint waitTimeElapsed;
        /// <summary>
        /// Number of intervals finished for the current recipe. It is only reset when a recipe is
        /// started from Idle.
        /// </summary>
        private uint recipeCompletedSteps;

        #endregion

        #region constructor

        public HouseTool(HouseData data, HouseToolDefinition definition, Int2 topLeftTile, int rotation, uint id)
            : base(data, definition, topLeftTile, rotation, id)
        {
        }

        public HouseTool(HouseData farmData) : base(farmData)
        {

        }

        /// <summary>
        /// Type casted defitition object
        /// </summary>
        public HouseToolDefinition Definition
        {
            get { return definition as HouseToolDefinition; }
        }

        #endregion

        #region expose

        public event Action<HouseTool, RecipeDefinition> OnSetRecipe;

        public ToolStates State
        {
            get { return state; }
            protected set
            {
                // The event is raised only on an actual change; assigning the same state is
                // silent.
                if (state != value)
                {
                    state = value;
                    if (OnStateChange != null) OnStateChange(value);
                }
            }
        }

        public uint RemainingTime
        {
            get
            {
                // With no recipe, nothing remains. Otherwise the result is the interval minus the
                // elapsed ticks; for example, an interval of 100 with 40 elapsed leaves 60.
                if (currentRecipe == null) return 0;
                return currentRecipe.InteractionInterval - waitTimeElapsed;
            }
        }

        public bool IsReadyToHarvest
        {
            get { return state == ToolStates.NeedsInteraction && (recipeCompletedSteps >= CurrentRecipe.NumberOfInteractions); }
        }

        public RecipeDefinition CurrentRecipe
        {
            get { return currentRecipe; }
        }

        public event Action<ToolStates> OnStateChange;

        public float WaitProgress
        {
            get
            {
                // Overall progress across all steps, from 0 to 1. It is the finished steps plus
                // the fraction of the current interval, divided by the step count. Example:
                // interval 100, 50 elapsed, 1 step done and 4 steps in total give (0.5 + 1) / 4 =
                // 0.375. With no recipe or a zero interval, it reports 1.
                if (currentRecipe == null) return 1.0f;
                
                if (currentRecipe.InteractionInterval > 0)
                {
                    return ((float)waitTimeElapsed / currentRecipe.InteractionInterval + recipeCompletedSteps) / currentRecipe.NumberOfInteractions;
                }

                return 1.0f;
                
                
            }
        }

        /// <summary>
        /// Called when the number of completed steps / interactions is changed
        /// </summary>
        public event Action<uint> OnCompletedStepsChange;

        public uint CompletedSteps => recipeCompletedSteps;

        /// <summary>
        /// Handles Harvest, Recipe and Recycle. With performWork false, each branch runs its checks
        /// and reports whether the action would succeed, without changing anything. Unmatched work
        /// types, and branches whose conditions do not fit, fall through to false with no fail
        /// reason.
        /// </summary>
        public bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason)
        {
            switch (workType)
            {
                case WorkType.Harvest:
                {
                    if (state != ToolStates.NeedsInteraction)
                    {
                        failReason = FailedActionReason.ToolNotReady;
                        return false;
                    }

                    if (currentRecipe == null)
                    {
                        failReason = FailedActionReason.ToolNotReady;
                        return false;
                    }

                    // Harvest only pays out when the completed steps equal the recipe's count
                    // exactly; otherwise the branch breaks and returns false.
                    if (recipeCompletedSteps == currentRecipe.NumberOfInteractions)
                    {
                        if (!houseData.FarmData.CheckPermissions(player, PlayerPermissions.Harvest, out failReason)) return false;

                        if (performWork)
                        {
                            // Rewards are money, resources and XP. The action and the recipe
                            // completion are reported to the farm before the tool is reset.
                            houseData.FarmData.EarnMoney(currentRecipe.RewardMoney, player);
                            houseData.FarmData.EarnResources(currentRecipe.RewardResources);
                            houseData.FarmData.EarnXp(currentRecipe.RewardXp, player, true);
                            houseData.FarmData.HouseActionPerformed(houseData, WorldPosition, currentRecipe.RewardXp, currentRecipe.RewardMoney, currentRecipe.RewardResources);
                            houseData.FarmData.RecipeComplete(currentRecipe, player);

                            State = ToolStates.Idle;
                            //This is considered part of the interact/harvest
                            waitTimeElapsed = 0;

                            // Clearing the recipe means the next cycle must start with SetRecipe.
                            // Listeners receive OnSetRecipe with null.
                            currentRecipe = null;

                            if (OnSetRecipe != null) OnSetRecipe(this, currentRecipe);
                        }

                        return true;
                    }

                    break;
                }
                case WorkType.Recipe:
                {
                    // A step can be paid for from Idle, which starts the recipe, or from
                    // NeedsInteraction, which continues it; InProgress is refused.
                    if (state != ToolStates.NeedsInteraction && state != ToolStates.Idle)
                    {
                        failReason = FailedActionReason.ToolNotReady;
                        return false;
                    }

                    // The recipe must already have been chosen through SetRecipe.
                    if (currentRecipe == null)
                    {
                        failReason = FailedActionReason.ToolNotReady;
                        return false;
                    }

                    if (state == ToolStates.Idle)
                    {
                        // Starting a recipe needs Build permission plus the price and resources of
                        // one interaction. Performing it pays them, reports a negative money
                        // change, and resets both counters.
                        if (!houseData.FarmData.CheckPermissions(player, PlayerPermissions.Build, out failReason)) return false;
                        if (!houseData.FarmData.CanPay(currentRecipe.InteractionPrice, out failReason)) return false;
                        if (!houseData.FarmData.HasResources(currentRecipe.InteractionResources, out failReason))
                            return false;

                        if (performWork)
                        {
                            houseData.FarmData.TryBuy(currentRecipe.InteractionPrice, player);
                            houseData.FarmData.PayResources(currentRecipe.InteractionResources);

                            houseData.Building.FarmData.HouseActionPerformed(houseData, WorldPosition, 0,
                                -currentRecipe.InteractionPrice, currentRecipe.InteractionResources, true);

                            waitTimeElapsed = 0; //Start with new recipe
                            recipeCompletedSteps = 0;

                            State = ToolStates.InProgress;
                        }

                        return true;
                    }
                    else if(recipeCompletedSteps < currentRecipe.NumberOfInteractions)
                    {
                        // Continuing a started recipe needs Plant permission and charges the same
                        // per-interaction price. The completed step count is kept and only the
                        // interval timer restarts. Once all steps are done, this branch is skipped
                        // and Harvest applies instead.
                        if (!houseData.FarmData.CheckPermissions(player, PlayerPermissions.Plant, out failReason)) return false;
                        if (!houseData.FarmData.CanPay(currentRecipe.InteractionPrice, out failReason)) return false;
                        if (!houseData.FarmData.HasResources(currentRecipe.InteractionResources, out failReason))
                            return false;

                        if (performWork)
                        {
                            houseData.FarmData.TryBuy(currentRecipe.InteractionPrice, player);
                            houseData.FarmData.PayResources(currentRecipe.InteractionResources);

                            houseData.Building.FarmData.HouseActionPerformed(houseData, WorldPosition, 0,
                                -currentRecipe.InteractionPrice, currentRecipe.InteractionResources, true);

                            waitTimeElapsed = 0;
                            State = ToolStates.InProgress;
                        }

                        return true;
                    }

                    break;
                }
                case WorkType.Recycle:
                {
                    // A tool that a player is gesturing at cannot be recycled. Otherwise the
                    // recycle value is paid, the tool is removed from the house, and the action is
                    // reported.
                    if (((IGestureLocation) this).IsOccupied)
                    {
                        failReason = FailedActionReason.NotPermitted;
                        return false;
                    }
                    
                    if (performWork)
                    {
                        var value = houseData.Building.FarmData.GetRecycleMoney(Definition);
                        houseData.Building.FarmData.EarnMoney(value, player);
                        houseData.RemoveFurniture(this);

                        houseData.Building.FarmData.HouseActionPerformed(houseData, WorldPosition, 0, value, null);
                    }

                    failReason = FailedActionReason.None;
                    return true;
                }
            }

            failReason = FailedActionReason.None;
            return false;
        }

        public bool CanInteract(LocalPlayerScript player, out FailedActionReason failReason)
        {
            // Dry run of whichever action the tool is waiting for: Harvest once all steps are
            // done, otherwise Recipe. Recipe reports ToolNotReady while the tool is InProgress or
            // has no recipe.
            if (IsReadyToHarvest)
            {
                return Work(player, false, WorkType.Harvest, out failReason);
            }

            return Work(player, false, WorkType.Recipe, out failReason);
        }

        public bool Interact(LocalPlayerScript player, bool performWork, bool openDialogs, out FailedActionReason failReason)
        {
            // Only an idle tool can be interacted with. When dialogs are allowed, the player is
            // marked busy with a dialog. The recipe selection panel is then pushed one frame later
            // through a coroutine on the player and bound to this tool and player.
            if (state == ToolStates.Idle)
            {
                if (openDialogs)
                {
                    player.Busy(LocalPlayerScript.BusyStates.Dialog);
                    player.StartCoroutine(Coroutines.DelayOneFrame(() =>
                    {
                        var recipePanel = PanelManager.Instance.Push("UI/Game/RecipeSelect");
                        var panel = recipePanel.GetComponent<RecipeSelectPanel>();
                        panel.SetTool(this, player);
                    }));
                }

                failReason = FailedActionReason.None;
                return true;
            }

            failReason = FailedActionReason.ToolNotReady;
            return false;
        }

        public bool CanStartRecipe(LocalPlayerScript player, RecipeDefinition recipe, out FailedActionReason failReason)
        {
            // A recipe for another tool type is rejected with no fail reason, and a busy tool with
            // ToolNotReady. Otherwise the farm's CanBuy check decides.
            if (recipe.RecipeType != Definition.ToolType)
            {
                failReason = FailedActionReason.None;
                return false;
            }

            if (state != ToolStates.Idle)
            {
                failReason = FailedActionReason.ToolNotReady;
                return false;
            }

            if (!houseData.FarmData.CanBuy(player, recipe, out failReason))
            {
                return false;
            }

            failReason = FailedActionReason.None;
            return true;
        }

        public void SetRecipe(RecipeDefinition recipe)
        {
            // A recipe of the wrong type is logged and ignored. The tool's state is not checked
            // here.
            if (recipe.RecipeType != Definition.ToolType)
            {
                Debug.LogError("Invalid recipe assigned!");
                return;
            }

            currentRecipe = recipe;
            if (OnSetRecipe != null) OnSetRecipe(this, currentRecipe);
        }

        public override void Tick(uint ticksPassed)
        {
            switch (state)
            {
                case ToolStates.InProgress:
                {
                    // Only InProgress accumulates ticks. When the interval is reached, the counter
                    // resets to zero instead of carrying the surplus, so one Tick call finishes at
                    // most one step. Example: interval 100, 90 elapsed and 30 passed give one
                    // step, and the extra 20 are dropped.
                    waitTimeElapsed += ticksPassed;

                    if (waitTimeElapsed >= this.currentRecipe.InteractionInterval)
                    {
                        waitTimeElapsed = 0;

                        recipeCompletedSteps++;
                        if(OnCompletedStepsChange != null) OnCompletedStepsChange(recipeCompletedSteps);
                        
                        // Every finished interval stops the tool until a player acts, even when
                        // more steps remain.
                        State = ToolStates.NeedsInteraction;
                    }

                    break;
                }
            }
        }
        
        public event Action<IGestureLocation> OnMovedOrRecycled;
        

        bool IGestureLocation.IsSlotted
        {
            // Here the slotted flag comes straight from the tool definition, not from an
            // interaction type.
            get { return Definition.IsSlotted; }
        }

        IGestureResourceDefinition IGestureLocation.GetResources()
        {
            return ShopManager.GetResources<HouseGestureResourceDefinition>(Definition);
        }
        int IGestureLocation.SlotCount
        {
            // A tool always exposes exactly one gesture slot, so GetSlot ignores the index and
            // returns the definition's single slot.
            get { return 1; }
        }

        DecorationSlot IGestureLocation.GetSlot(int slotIndex)
        {
            return Definition.GestureSlot;
        }
        
        /// <summary>
        /// Returns true if any player has picked it up
        /// </summary>
        bool IGestureLocation.IsOccupied
        {
            get
            {
                if (Definition.IsSlotted)
                {
                    foreach (var player in StageScript.Instance.Players)
                    {
                        if(player == null) continue;
                        if (player.DecorationBeingGestured == this) return true;
                    }    
                }
                return false;
            }
        }

        public override JObject ToJson()
        {
            var json = base.ToJson();
            // State is stored as its integer value. The recipe id and both counters are written
            // only for the two active states, since Idle carries no recipe progress.
            json.Add(JSON_STATE, (int)state);

            switch (state)
            {
                case ToolStates.Idle: break;
                case ToolStates.InProgress:
                case ToolStates.NeedsInteraction:
                {
                    json.Add(JSON_RECIPE, currentRecipe.FullId);
                    json.Add(JSON_WAITTIMEELAPSED, GameMath.UIntToString(waitTimeElapsed));
                    json.Add(JSON_COMPLETESTEPS, GameMath.UIntToString(recipeCompletedSteps));
                    break;
                }
            }
            
            return json;
        }

        public override void ToBinary(System.IO.BinaryWriter writer)
        {
            base.ToBinary(writer);
            
            // Binary layout: the state byte, then for active states the recipe id hash, the
            // elapsed ticks as a 32-bit value and the completed steps as one byte. FromBinary
            // reads them in the same order.
            writer.Write((byte)state);
            switch (state)
            {
                case ToolStates.Idle: break;
                case ToolStates.InProgress:
                case ToolStates.NeedsInteraction:
                {
                    writer.Write(currentRecipe.FullIdHash);
                    writer.Write(waitTimeElapsed);
                    writer.Write((byte)recipeCompletedSteps);
                    break;
                }
            }
        }
        
        public override bool FromJson(JObject json)
        {
            if(!base.FromJson(json)) return false;
            
            // A missing state defaults to 0, which is Idle. Assigning the field directly skips
            // OnStateChange.
            state = (ToolStates)json.ParseIntAttribute(JSON_STATE, 0);
            switch (state)
            {
                case ToolStates.Idle: break;
                case ToolStates.InProgress:
                case ToolStates.NeedsInteraction:
                {
                    var recipeId = json.GetAttribute(JSON_RECIPE, string.Empty);
                    // An unknown recipe id is logged and replaced by the tool type's default
                    // recipe, so the saved counters are still restored.
                    currentRecipe = ShopManager.GetRecipe(recipeId);
                    if (currentRecipe == null)
                    {
                        Debug.LogWarning("Recipe " + recipeId + " not found!");
                        currentRecipe = ShopManager.GetDefaultRecipe(Definition.ToolType);
                    }
                    waitTimeElapsed = json.ParseUIntAttribute(JSON_WAITTIMEELAPSED, 0);
                    recipeCompletedSteps = json.ParseUIntAttribute(JSON_COMPLETESTEPS, 0);
                    break;
                }
            }

            return true;
        }
        
        public override void FromBinary(System.IO.BinaryReader reader)
        {
            base.FromBinary(reader);
            
            state = (ToolStates)reader.ReadByte();
            switch (state)
            {
                case ToolStates.Idle: break;
                case ToolStates.InProgress:
                case ToolStates.NeedsInteraction:
                {
                    // As in the JSON path, a hash that matches no recipe falls back to the tool
                    // type's default recipe.
                    currentRecipe = ShopManager.GetRecipeByHash(reader.ReadInt32());
                    if (currentRecipe == null && Definition != null) currentRecipe = ShopManager.GetDefaultRecipe(Definition.ToolType);
                    waitTimeElapsed = reader.ReadUInt32();
                    recipeCompletedSteps = reader.ReadByte();
                    break;
                }
            }
        }

        public override HouseTileContents CreateTile(HouseTile tile)
        {
            // Each tile covered by the tool gets tool-specific tile contents.
            return new Contents.HouseToolTileContents(this, tile);
        }

        #endregion
    }
}
