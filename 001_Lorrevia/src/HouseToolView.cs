/*
 * Extends the furniture view for tools so it shows the current recipe's model under a child named
 * "Pivot". Init subscribes to recipe and state events, and it shows the recipe at once if the tool
 * is in progress or waiting for interaction. A new recipe replaces the model with a wobble.
 * Entering InProgress redraws it without one, and returning to Idle spawns the harvest effect.
 */
using Logic.Farm.House.Furniture;
using Lorrevia.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class HouseToolView : BaseFurnitureView
{
    GameObject recipePivot;
    GameObject recipeInstance;

    HouseTool tool;

    /// <summary>
    /// Separate from the base class's private wobble coroutine; this one animates only the recipe
    /// model.
    /// </summary>
    IEnumerator wobbleCoroutine;

    public HouseTool Decoration { get { return BaseFurniture as HouseTool; } }

    public override void Init(HouseDataView farmDataView, BaseFurniture building)
    {
        base.Init(farmDataView, building);

        tool = building as HouseTool;

        recipePivot = SceneUtils.GetChild(gameObject, "Pivot");

        tool.OnSetRecipe += OnSetRecipe;
        tool.OnStateChange += OnStateChange;

        switch (tool.State)
        {
            case HouseTool.ToolStates.InProgress:
            case HouseTool.ToolStates.NeedsInteraction:
                {
                    ShowRecipe(tool.CurrentRecipe);
                    break;
                }
        }
    }
    void OnStateChange(HouseTool.ToolStates state)
    {
        if (state == HouseTool.ToolStates.InProgress)
        {
            ShowRecipe(tool.CurrentRecipe);
        }
        if (state == HouseTool.ToolStates.Idle)
        {
            var resources = ShopManager.GetResources<HouseGestureResourceDefinition>(tool.Definition);
            if (resources != null && resources.HarvestFxPrefab != null)
            {
                Instantiate<GameObject>(resources.HarvestFxPrefab, transform);
            }
        }
    }

    /// <summary>
    /// A null recipe only destroys the current model and leaves the pivot's other children in
    /// place.
    /// </summary>
    void OnSetRecipe(HouseTool house, RecipeDefinition recipe)
    {
        if (recipeInstance != null) // aka there is gonna be "new" recipe
        {
            Destroy(recipeInstance);
            recipeInstance = null;
        }

        if (recipe != null)
        {
            ShowRecipe(tool.CurrentRecipe, true);
        }
    }

    void ShowRecipe(RecipeDefinition recipe, bool wobble = false)
    {
        // Stopped first so the animation does not keep running on a model that is destroyed below.
        if (wobbleCoroutine != null)
        {
            StopCoroutine(wobbleCoroutine);
            wobbleCoroutine = null;
        }

        if (recipeInstance != null)
        {
            Destroy(recipeInstance);
        }

        recipePivot.DestroyChildren();
        
        if (recipe != null)
        {
            var resource = ShopManager.GetResources(recipe);

            int stage = 0;

            // Stage is the completed step count, one less while the tool needs interaction,
            // clamped to the prefab stages. With 3 stages, 2 steps and NeedsInteraction it is 1.
            // With 3 stages, 5 steps and InProgress it is 2. Idle always uses stage 0.
            if (tool.State != HouseTool.ToolStates.Idle)
            {
                stage = (int)tool.CompletedSteps;
                if (tool.State == HouseTool.ToolStates.NeedsInteraction)
                {
                    stage--;
                }
                stage = Mathf.Clamp(stage, 0, resource.PrefabStages.Length - 1);
            }

            var prefab = resource.PrefabStages[stage];
            // A null prefab for a stage leaves the pivot empty.
            if (prefab == null) 
                return;
                
            recipeInstance = Instantiate<GameObject>(prefab, recipePivot.transform);
            recipeInstance.transform.Reset();

            if (wobble)
            {
                wobbleCoroutine = FarmTileContentsView.Wobble(recipeInstance.transform, true, null);
                StartCoroutine(wobbleCoroutine);
            }
        }
    }

    protected override void OnDestroy()
    {
        // The base method removes the move handler first, then the tool handlers are removed here.
        base.OnDestroy();

        if (tool != null)
        {
            tool.OnSetRecipe -= OnSetRecipe;
            tool.OnStateChange -= OnStateChange;
        }
    }
}
