/*
 * Runs a fixed, linear farm tutorial as a state machine that is checked every frame. The owner
 * calls Update each frame; it asks UpdateStep whether the current step's goal is met. If so, it
 * calls EndStep to detach that step's handlers, advances currentStep by one and raises
 * OnStepComplete. It then either reports completion to StageScript and OnTutorialComplete, or
 * calls BeginStep for the next step. BeginStep subscribes a handler to the local player's work or
 * shop-selection events, or records a baseline such as a start time or camera mode, and UpdateStep
 * later reads the counters and flags those handlers fill. GetText turns the current step and its
 * counters into a localized prompt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Logic.Farm.Contents;

namespace Logic.Farm
{
    //Note the enum is in order of the tutorial
    public class FarmTutorial
    {
        /// <summary>
        /// Update moves on with currentStep++, so the declaration order is the play order:
        /// Step9_MoveItems comes before Step10_Harvest even though the switches below list them the
        /// other way round. Count marks the end of the playable steps.
        /// </summary>
        public enum TutorialSteps
        {
            Step1_MoveAround,
            Step2_Sprint,
            Step3_ChangeCamera,
            Step4_Plow,
            Step5_OpenShop,
            Step6_Plant,
            Step7_Water,
            Step8_Time,
            Step9_MoveItems,
            Step10_Harvest,
            Step11_Seasons,
            Step12_QuestInfo,
            Step13_WaitForFuelDepot,
            Step14_PurchaseGasDepot,
            Step15_UseVehicle,
            Step16_PlowWithVehicle,
            Step17_TutorialComplete,
            Count,

            /// <summary>
            /// TutorialComplete (100) and TutorialSkipped (101) lie past Count, so incrementing
            /// from a playable step never reaches them. A tutorial built at either one matches no
            /// case in BeginStep or UpdateStep, and Update then does nothing.
            /// </summary>
            TutorialComplete = 100,
            TutorialSkipped
        }

        private TutorialSteps currentStep;

        /// <summary>
        /// Called after completed step
        /// </summary>
        public event Action<TutorialSteps> OnStepComplete;

        /// <summary>
        /// Called the first time the player finishes the tutorial
        /// </summary>
        public event Action OnTutorialComplete;

        /// <summary>
        /// Raised by the work handlers only while a counted step is still short of its target. The
        /// action that reaches the target does not raise it, because completion is reported by
        /// OnStepComplete on the following Update.
        /// </summary>
        public event Action<TutorialSteps> OnStepProgress;

        /// <summary>
        /// Distance is accumulated as speed times frame time, and the step needs strictly more than
        /// 10. At a steady speed of 5, that is just over two seconds of movement.
        /// </summary>
        const float MoveAround_Distance = 10f;
        float moveAroundDistance;

        /// <summary>
        /// Only frames spent sprinting add time. The total carries over between separate sprints
        /// because nothing resets it.
        /// </summary>
        const float Sprint_Time = 2f;
        float sprintTime;

        /// <summary>
        /// Camera mode seen on the last changed frame. BeginStep captures it first, so the mode the
        /// player starts in does not count as a change.
        /// </summary>
        MilkThirdPersonCamera.CameraModes changeCamera_CameraMode;
        int changeCamera_cameraChanges;

        int plow_landPlowed;
        const int Plow_PlowTilesRequired = 5;
        /// <summary>
        /// The shop selection in Step5 and the placement in Step6 are both matched against this
        /// same item id.
        /// </summary>
        const string OpenShop_Item = "Lettuce";
        bool openShop_itemSelected;
        const string Plant_Item = "Lettuce";
        const int Plant_ItemPlantCount = 5;
        int plant_itemsPlanted;

        const int Water_ItemWaterCount = 5;
        int water_itemsWatered;

        /// <summary>
        /// Seconds after Step8_Time begins before it completes on its own, with no player action
        /// needed.
        /// </summary>
        const float TimeWarning_WaitTime = 15f;
        float timeWarning_startTime;

        const int Harvest_ItemHarvestCount = 5;
        int harvest_itemsHarvested;

        bool moveItem_movedItem;

        const int Seasons_ItemHarvestCount = 3;
        int seasons_itemsHarvested;

        float questInfo_startTime;
        const float QuestInfo_WaitTime = 30f;

        /// <summary>
        /// The shop entry id is used to test affordability in Step13, while the placed item's id is
        /// matched in Step14's handler; the two strings differ.
        /// </summary>
        const string FuelDepot_ItemId_Shop = "BuildingFuelDepot";
        const string FuelDepot_ItemId = "FuelDepot";
        bool purchaseGasDepot_PurchasedGasDepot;

        bool plowWithVehicle_plowedWithVehicle;

        /// <summary>
        /// Start time for the final step, which ends 20 seconds after it begins and then completes
        /// the tutorial.
        /// </summary>
        float tutorialComplete_startTime;
        const float TutorialComplete_WaitTime = 20f;

        public TutorialSteps CurrentStep { get { return currentStep; } }

        /// <summary>
        /// Begins the given step at once, so StageScript.Instance.LocalPlayer must already exist
        /// when the tutorial is created. All counters and flags start at zero or false whichever
        /// step is passed in.
        /// </summary>
        public FarmTutorial(TutorialSteps step)
        {
            currentStep = step;
            BeginStep(step);
        }
        /// <summary>
        /// Unsubscribes exactly the handlers BeginStep attached for the same step, so the two
        /// switches must list the same event-driven steps. Steps driven by polling or timers need
        /// nothing here. Without this, a finished step's handler would stay attached to the
        /// player's events.
        /// </summary>
        private void EndStep(TutorialSteps step)
        { 
            switch (step)
            {
                case TutorialSteps.Step4_Plow:
                    StageScript.Instance.LocalPlayer.OnPerformWork -= Plow_OnPerformWork;
                    break;
                case TutorialSteps.Step5_OpenShop:
                    StageScript.Instance.LocalPlayer.OnSelectedShopItemChanged -= OpenShop_OnSelectItem;
                    break;
                case TutorialSteps.Step6_Plant:
                    StageScript.Instance.LocalPlayer.OnPerformWork -= Plant_OnPerformWork; 
                    break;
                case TutorialSteps.Step7_Water:
                    StageScript.Instance.LocalPlayer.OnPerformWork -= Water_OnPerformWork;
                    break;
                case TutorialSteps.Step10_Harvest:
                    StageScript.Instance.LocalPlayer.OnPerformWork -= Harvest_OnPerformWork;
                    break;
                case TutorialSteps.Step9_MoveItems:
                    StageScript.Instance.LocalPlayer.OnPerformWork -= MoveItem_OnPerformWork;
                    break;
                case TutorialSteps.Step11_Seasons:
                    StageScript.Instance.LocalPlayer.OnPerformWork -= Seasons_OnPerformWork;
                    break;
                case TutorialSteps.Step14_PurchaseGasDepot:
                    StageScript.Instance.LocalPlayer.OnPerformWork -= PurchaseGasDepot_OnPerformWork;
                    break;
                case TutorialSteps.Step16_PlowWithVehicle:
                    StageScript.Instance.LocalPlayer.OnPerformWork -= PlowWithVehicle_OnPerformWork;
                    break;
            }
        }
        /// <summary>
        /// Prepares a step before its first UpdateStep. Event-driven steps attach a handler that
        /// feeds a counter or flag, timed steps store Time.time as their start, and Step3 records
        /// the current camera mode. The remaining steps poll game state directly and need no setup.
        /// </summary>
        private void BeginStep(TutorialSteps step)
        {
            switch (step)
            {
                case TutorialSteps.Step3_ChangeCamera:
                    changeCamera_CameraMode = StageScript.Instance.LocalPlayer.Controller.ThirdPersonCamera.CameraMode;
                    break;
                case TutorialSteps.Step4_Plow:
                    StageScript.Instance.LocalPlayer.OnPerformWork += Plow_OnPerformWork;
                    break;
                case TutorialSteps.Step5_OpenShop:
                    StageScript.Instance.LocalPlayer.OnSelectedShopItemChanged += OpenShop_OnSelectItem;
                    break;
                case TutorialSteps.Step6_Plant:
                    StageScript.Instance.LocalPlayer.OnPerformWork += Plant_OnPerformWork; 
                    break;
                case TutorialSteps.Step7_Water:
                    StageScript.Instance.LocalPlayer.OnPerformWork += Water_OnPerformWork;
                    break;
                case TutorialSteps.Step8_Time:
                    timeWarning_startTime = Time.time;
                    break;
                case TutorialSteps.Step10_Harvest:
                    StageScript.Instance.LocalPlayer.OnPerformWork += Harvest_OnPerformWork;
                    break;
                case TutorialSteps.Step9_MoveItems:
                    StageScript.Instance.LocalPlayer.OnPerformWork += MoveItem_OnPerformWork;
                    break;
                case TutorialSteps.Step11_Seasons:
                    StageScript.Instance.LocalPlayer.OnPerformWork += Seasons_OnPerformWork;
                    break;
                case TutorialSteps.Step12_QuestInfo:
                    questInfo_startTime = Time.time;
                    break;
                case TutorialSteps.Step14_PurchaseGasDepot:
                    StageScript.Instance.LocalPlayer.OnPerformWork += PurchaseGasDepot_OnPerformWork;
                    break;
                case TutorialSteps.Step16_PlowWithVehicle:
                    StageScript.Instance.LocalPlayer.OnPerformWork += PlowWithVehicle_OnPerformWork;
                    break;
                case TutorialSteps.Step17_TutorialComplete:
                    tutorialComplete_startTime = Time.time;
                    break;
            }
        }

        /// <summary>
        /// Update the current step, advancing to the next one when it is complete
        /// </summary>
        public void Update()
        {
            bool stepComplete = UpdateStep(currentStep);
            if (stepComplete)
            {
                EndStep(currentStep);
                // Advancing before raising OnStepComplete means listeners receive the step just
                // entered, not the one finished; after Step17 they receive Count.
                currentStep++;

                if (OnStepComplete != null) OnStepComplete(currentStep);

                // Reached only when Step17_TutorialComplete finishes and the increment yields
                // Count. BeginStep is skipped because there is no next step to start.
                if (currentStep >= TutorialSteps.Count)
                {
                    StageScript.Instance.TutorialComplete();

                    if (OnTutorialComplete != null) OnTutorialComplete();
                }
                else
                {
                    BeginStep(currentStep);
                }
            }
        }
        /// <summary>
        /// Call this to skip to the end of the tutorial
        /// </summary>
        public void Skip()
        {
            // Detaches the handlers that BeginStep attached for the current step, through EndStep.
            EndStep(currentStep);
        }

        /// <summary>
        /// Returns true once the step's goal is met. Event-driven steps complete on the Update
        /// after their handler reaches the target. Steps without a case, such as Count or the
        /// values above it, always return false.
        /// </summary>
        private bool UpdateStep(TutorialSteps step)
        {
            switch (step)
            {
                case TutorialSteps.Step1_MoveAround:
                    // Speed is sampled once per frame and multiplied by that frame's duration,
                    // which gives an approximate distance travelled.
                    moveAroundDistance += StageScript.Instance.LocalPlayer.Controller.Speed * Time.deltaTime;
                    if (moveAroundDistance > MoveAround_Distance)
                    {
                        return true;
                    }
                    break;
                case TutorialSteps.Step2_Sprint:
                    sprintTime += StageScript.Instance.LocalPlayer.Controller.IsSprinting ? Time.deltaTime : 0f;
                    if (sprintTime > Sprint_Time)
                    {
                        return true;
                    }
                    break;
                case TutorialSteps.Step3_ChangeCamera:
                    MilkThirdPersonCamera.CameraModes cameraMode = StageScript.Instance.LocalPlayer.Controller.ThirdPersonCamera.CameraMode;
                    // Every frame whose mode differs from the last recorded mode counts as one
                    // change, so switching away and back counts twice. Three changes finish the
                    // step.
                    if (cameraMode != changeCamera_CameraMode)
                    {
                        changeCamera_CameraMode = cameraMode;
                        changeCamera_cameraChanges++;
                        if (changeCamera_cameraChanges >= 3)
                        {
                            return true;
                        }
                    }
                    break;
                case TutorialSteps.Step4_Plow:
                    // The handler may add several tiles at once. For example, plowing 3 tiles and
                    // then 4 gives 7, which also passes the >= 5 check.
                    if (plow_landPlowed >= Plow_PlowTilesRequired)
                    {
                        return true;
                    }
                    break;
                case TutorialSteps.Step5_OpenShop:
                    if (openShop_itemSelected)
                    {
                        return true;
                    }
                    break;
                case TutorialSteps.Step6_Plant:
                    if (plant_itemsPlanted >= Plant_ItemPlantCount)
                    {
                        return true;
                    }
                    break;
                case TutorialSteps.Step7_Water:
                    if (water_itemsWatered >= Water_ItemWaterCount)
                    {
                        return true;
                    }
                    break;
                case TutorialSteps.Step8_Time:
                    // Completes strictly more than 15 seconds after BeginStep stored the start
                    // time.
                    if (Time.time - timeWarning_startTime > TimeWarning_WaitTime)
                    {
                        return true;
                    }
                    break;
                case TutorialSteps.Step10_Harvest:
                    if (harvest_itemsHarvested >= Harvest_ItemHarvestCount)
                    {
                        return true;
                    }
                    break;
                case TutorialSteps.Step9_MoveItems:
                    if (moveItem_movedItem)
                    {
                        return true;
                    }
                    break;
                case TutorialSteps.Step11_Seasons:
                    if (seasons_itemsHarvested >= Seasons_ItemHarvestCount)
                    {
                        return true;
                    }
                    break;
                case TutorialSteps.Step12_QuestInfo:
                    if (Time.time - questInfo_startTime > QuestInfo_WaitTime)
                    {
                        return true;
                    }
                    break;
                case TutorialSteps.Step13_WaitForFuelDepot:
                    FailedActionReason reason;
                    FarmMoney cost;
                    // Finishes as soon as the local player can afford the fuel depot's shop entry.
                    // The cost and reason out parameters are required by CanBuy but are ignored
                    // here.
                    if (StageScript.Instance.FarmData.CanBuy(StageScript.Instance.LocalPlayer, ShopManager.GetFarmItem(FuelDepot_ItemId_Shop), out cost, out reason))
                    {
                        return true;
                    }
                    break;
                case TutorialSteps.Step14_PurchaseGasDepot:
                    if (purchaseGasDepot_PurchasedGasDepot)
                    {
                        return true;
                    }
                    break;
                case TutorialSteps.Step15_UseVehicle:
                    // Checked directly every frame, so getting into any vehicle completes the step
                    // without an event handler.
                    if (StageScript.Instance.LocalPlayer.UsingVehicle)
                    {
                        return true;
                    }
                    break;
                case TutorialSteps.Step16_PlowWithVehicle:
                    if (plowWithVehicle_plowedWithVehicle)
                    {
                        return true;
                    }
                    break;
                case TutorialSteps.Step17_TutorialComplete:
                    if (Time.time - tutorialComplete_startTime > TutorialComplete_WaitTime)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }
        /// <summary>
        /// Builds the prompt for the current step. Counted steps insert progress such as "3/5" into
        /// the localized format string's placeholder. Step13, and any step without a case including
        /// Count, yield an empty string.
        /// </summary>
        public string GetText()
        {
            try
            {
                switch (currentStep)
                {
                    case TutorialSteps.Step1_MoveAround:
                        return Localization.Get("Tutorial_MoveAround", true);
                    case TutorialSteps.Step2_Sprint:
                        return Localization.Get("Tutorial_Sprint", true);
                    case TutorialSteps.Step3_ChangeCamera:
                        return Localization.Get("Tutorial_ChangeCamera", true);
                    case TutorialSteps.Step4_Plow:
                        return string.Format(Localization.Get("Tutorial_Plow", true), plow_landPlowed + "/" + Plow_PlowTilesRequired);
                    case TutorialSteps.Step5_OpenShop:
                        return Localization.Get("Tutorial_OpenShop", true);
                    case TutorialSteps.Step6_Plant:
                        return string.Format(Localization.Get("Tutorial_Plant", true), plant_itemsPlanted + "/" + Plant_ItemPlantCount);
                    case TutorialSteps.Step7_Water:
                        return string.Format(Localization.Get("Tutorial_Water", true), water_itemsWatered + "/" + Water_ItemWaterCount);
                    case TutorialSteps.Step8_Time:
                        return Localization.Get("Tutorial_Time", true);
                    case TutorialSteps.Step9_MoveItems:
                        return Localization.Get("Tutorial_MoveItems", true);
                    case TutorialSteps.Step10_Harvest:
                        return string.Format(Localization.Get("Tutorial_Harvest", true), harvest_itemsHarvested + "/" + Harvest_ItemHarvestCount);
                    case TutorialSteps.Step11_Seasons:
                        return string.Format(Localization.Get("Tutorial_Seasons", true), seasons_itemsHarvested + "/" + Seasons_ItemHarvestCount);
                    case TutorialSteps.Step12_QuestInfo:
                        return Localization.Get("Tutorial_QuestInfo", true);
                    case TutorialSteps.Step13_WaitForFuelDepot:
                        return string.Empty;
                    case TutorialSteps.Step14_PurchaseGasDepot:
                        return Localization.Get("Tutorial_PurchaseFuelDepot", true);
                    case TutorialSteps.Step15_UseVehicle:
                        return Localization.Get("Tutorial_UseVehicle", true);
                    case TutorialSteps.Step16_PlowWithVehicle:
                        return Localization.Get("Tutorial_VehiclePlow", true);
                    case TutorialSteps.Step17_TutorialComplete:
                        return Localization.Get("Tutorial_TutorialComplete", true);
                }
            }
            catch(Exception ex)
            {
                // Any exception from the lookup or from string.Format, such as a translated string
                // with a malformed placeholder, is logged with the step and language. The prompt
                // then falls back to empty.
                Debug.LogError("Error parsing tutorial text: " + currentStep + " " + Localization.language);
            }
            return string.Empty;
        }

        /// <summary>
        /// Counts every tile in a plow action, so one action covering several tiles can add
        /// several; other work types are ignored. Example: 4 tiles plowed, then 2 more, gives 6.
        /// The second action raises no progress event, and UpdateStep finishes the step on the next
        /// frame.
        /// </summary>
        private void Plow_OnPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation)
        {
            if (workType == WorkType.Plow)
            {
                plow_landPlowed += tiles.Count;

                if (OnStepProgress != null && plow_landPlowed < Plow_PlowTilesRequired) OnStepProgress(currentStep);
            }
        }
        /// <summary>
        /// Sets a flag that nothing clears when the selected shop item's id matches. A null
        /// selection leaves it unset.
        /// </summary>
        private void OpenShop_OnSelectItem(ShopItemDefinition shopItem)
        {
            if (shopItem != null && shopItem.Id == OpenShop_Item)
            {
                openShop_itemSelected = true;
            }
        }
        /// <summary>
        /// Counts placements of the matching item only, one per tile. Placing any other item, or a
        /// null item, does not count.
        /// </summary>
        private void Plant_OnPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation)
        {
            if (workType == WorkType.Place && 
                item != null && item.Id == Plant_Item)
            {
                plant_itemsPlanted += tiles.Count;

                if (OnStepProgress != null && plant_itemsPlanted < Plant_ItemPlantCount) OnStepProgress(currentStep);
            }
        }
        /// <summary>
        /// Counts one per tile of Refill work, against a target of five.
        /// </summary>
        private void Water_OnPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation)
        {
            if (workType == WorkType.Refill)
            {
                water_itemsWatered += tiles.Count;

                if (OnStepProgress != null && water_itemsWatered < Water_ItemWaterCount) OnStepProgress(currentStep);
            }
        }
        /// <summary>
        /// Counts one per harvested tile whose floor state is Gravel. It raises a progress event
        /// per tile while the count is still below five, so one harvest over several tiles can
        /// raise several events.
        /// </summary>
        private void Harvest_OnPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation)
        {
            if(workType == WorkType.Harvest)
            {
                foreach (FarmTile f in tiles)
                {
                    if (f.Floor == FarmTileState.Gravel)
                    {
                        harvest_itemsHarvested++;

                        if (OnStepProgress != null && harvest_itemsHarvested < Harvest_ItemHarvestCount) OnStepProgress(currentStep);
                    }
                }
            }
        }
        /// <summary>
        /// Any single Move action sets the flag.
        /// </summary>
        private void MoveItem_OnPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation)
        {
            if(workType == WorkType.Move)
            {
                moveItem_movedItem = true;
            }
        }
        /// <summary>
        /// Counts only harvested tiles whose contents are a FarmTree, one per tile, against a
        /// target of three.
        /// </summary>
        private void Seasons_OnPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation)
        {
            if (workType == WorkType.Harvest)
            {
                foreach (FarmTile f in tiles)
                {
                    if (f.Contents is FarmTree)
                    {
                        seasons_itemsHarvested++;

                        if (OnStepProgress != null && seasons_itemsHarvested < Seasons_ItemHarvestCount) OnStepProgress(currentStep);
                    }
                }
            }
        }
        /// <summary>
        /// Matches the placed item's id, not the shop entry id used in Step13.
        /// </summary>
        private void PurchaseGasDepot_OnPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation)
        {
            if (workType == WorkType.Place && item.Id == FuelDepot_ItemId)
            {
                purchaseGasDepot_PurchasedGasDepot = true;
            }
        }
        /// <summary>
        /// Any plow action done while using a vehicle sets the flag, however many tiles it covers.
        /// </summary>
        private void PlowWithVehicle_OnPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation)
        {
            if (workType == WorkType.Plow && usingVehicle)
            {
                plowWithVehicle_plowedWithVehicle = true;
            }
        }
    }
}
