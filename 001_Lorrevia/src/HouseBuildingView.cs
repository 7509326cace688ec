/*
 * Shows a house's construction stage by swapping in a prefab for each step. It also plays fade-in
 * and one-off effects when a build starts or a step is paid for. Init subscribes to the building's
 * step-complete and pay-next-step events and shows the first model, and OnDestroy unsubscribes
 * from both. Each ShowStep call replaces the single model held in stepInstance.
 */
using System;
using UnityEngine;
using Logic.Farm.Buildings;
using Lorrevia.Utils;

internal class HouseBuildingView : BaseBuildingView
{
    public HouseBuilding House { get { return BaseBuilding as HouseBuilding; } }

    private GameObject stepInstance;

    public override void Init(FarmDataView farmDataView, BaseBuilding building)
    {
        base.Init(farmDataView, building);

        HouseBuilding hb = building as HouseBuilding;
        hb.OnStepComplete += OnStepComplete;
        hb.OnPayNextStep += OnPayNextStep;
        
        
        // A house that is ready to upgrade shows the model one step behind its count; for example,
        // 3 completed steps shows step 2.
        if(hb.State == HouseBuilding.HouseConstructionState.ReadyToUpgrade)
            ShowStep(hb, Math.Max(0u, hb.CompletedConstructionSteps - 1u));
        else
            ShowStep(hb, hb.CompletedConstructionSteps);
    }

    protected override void Start()
    {
        base.Start();
        HouseBuilding hb = BaseBuilding as HouseBuilding;
        // Effects play only for a new build: no steps done and no wait progress.
        if(hb.CompletedConstructionSteps == 0 && hb.WaitProgress < float.Epsilon)
        {
            showBuildingEffects();
        }
    }

    /// <summary>
    /// Returns early when the object is inactive. The fx prefab is spawned without a parent at the
    /// house's pose, so it is not tied to the house's transform.
    /// </summary>
    private void showBuildingEffects()
    {
        if(!this.gameObject.activeInHierarchy)
            return;
        var alphaFaders = GetComponentsInChildren<AlphaFader>();
        if (alphaFaders != null && alphaFaders.Length > 0)
        {
            foreach (AlphaFader af in alphaFaders)
            {
                af.Fade(3f, 0.05f, 1f);
            }
        }

        HouseBuilding hb = BaseBuilding as HouseBuilding;
        HouseBuildingResourceDefinition resource = hb == null ? null : ShopManager.GetResources<HouseBuildingResourceDefinition>(hb.Definition);
        if (resource == null) return;

        if(resource.HarvestFxPrefab != null)
            Instantiate(resource.HarvestFxPrefab, transform.position, transform.rotation);
    }

    private void OnPayNextStep(HouseBuilding hb, uint stepsComplete)
    {
        // ShowStep runs first, so the faders found next belong to the new model.
        ShowStep(hb, stepsComplete);
        
        showBuildingEffects();
    }

    
    private void ShowStep(HouseBuilding hb, uint stepsComplete)
    {
        if(stepInstance != null)
        {
            // Destroy only takes effect at the end of the frame. Detaching first keeps the old
            // model out of GetComponentsInChildren calls made in the meantime.
            stepInstance.transform.parent = null;
            Destroy(stepInstance);
        }
        

        HouseBuildingResourceDefinition res = ShopManager.GetResources<HouseBuildingResourceDefinition>(hb.Definition);
        // The model follows the stepsComplete argument, which may differ from the building's count.
        GameObject pre = res.GetConstructionPrefab(stepsComplete);

        stepInstance = Instantiate(pre, transform);
        stepInstance.transform.Reset();

        
        if (gameObject.activeInHierarchy)
        {
          // Only steps 0 and 4 reset the scale and start the wobble.
          if (stepsComplete == 0 || stepsComplete == 4)
          {
              transform.localScale = Vector3.one;
              DoWobbles(true);

          }
          
          // Make sure the house is not in the player's way
          CheckPlayerCollision();
        }
    }

    private void OnStepComplete(HouseBuilding hb, uint stepsComplete)
    {
        // Only a count at or past the definition's ConstructionSteps redraws here; lower step
        // counts are drawn by OnPayNextStep.
        if (stepsComplete >= hb.Definition.ConstructionSteps)
        {
            ShowStep(hb, stepsComplete);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // BaseBuilding is read after base.OnDestroy has run.
        HouseBuilding hb = BaseBuilding as HouseBuilding;
        if (hb != null)
        {
            hb.OnStepComplete -= OnStepComplete;
            hb.OnPayNextStep -= OnPayNextStep;
        }

    }
}
