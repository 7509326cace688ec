/*
 * Shows a planted item inside a planter decoration by spawning a model under PlanterRoot. Init
 * places the current contents and subscribes to data changes only for the Planter interaction.
 * Each change clears PlanterRoot and spawns the new item. When no building is attached, Start
 * places a broccoli crop as a default and matches its layers to this object.
 */
using System;
using UnityEngine;
using Logic.Farm.Buildings;
using Lorrevia.Utils;

internal class DecorationViewPlanter : DecorationView
{
    public Transform PlanterRoot;

    protected override void Start()
    {
        base.Start();

        if(BaseBuilding == null)
        {
            // PlaceItem returns null when the item has no shop resources, so the layer change
            // below is skipped.
            GameObject instance = PlaceItem(ShopManager.GetFarmItem("CropBroccoli"));

            if (instance != null)
                SceneUtils.SetLayerRecursive(instance, gameObject.layer);
        }

    }

    public override void Init(FarmDataView farmDataView, BaseBuilding building)
    {
        base.Init(farmDataView, building);

        Decoration decoration = building as Decoration;
        if (decoration == null) return;

        DecorationDefinition.DecorationInteractionTypes type = decoration.Definition.Interaction;
        switch (type)
        {
            case DecorationDefinition.DecorationInteractionTypes.Planter:
                {
                    OnPlanterChange(decoration.PlanterContents);
                    decoration.OnDataChange += OnDataChange;
                }
                break;
            default:
                break;
        }
    }

    protected override void OnDestroy()
    {
        if (Decoration != null) Decoration.OnDataChange -= OnDataChange;
        base.OnDestroy();
    }

    private void OnDataChange(Decoration.DecorationData decorationData)
    {
        DecorationDefinition.DecorationInteractionTypes type = Decoration.Definition.Interaction;
        switch (type)
        {
            case DecorationDefinition.DecorationInteractionTypes.Planter:
                OnPlanterChange(decorationData as Decoration.PlanterData);
                break;
            default:
                break;
        }
    }

    private void OnPlanterChange(Decoration.PlanterData signData)
    {
        // Without a root there is nowhere to clear or place, so the old model is left alone.
        if (PlanterRoot == null) return;

        // The old model is cleared before the null check, so empty planter data leaves the planter
        // empty.
        PlanterRoot.gameObject.DestroyChildren(false);

        if (signData == null || signData.Item == null) return;

        PlaceItem(signData.Item);


    }

    /// <summary>
    /// Uses the preview prefab when there is one and otherwise the full prefab. Each copy is reset
    /// under PlanterRoot and turned to a random yaw from NextFloat(360f), so repeated planters do
    /// not all face the same way.
    /// </summary>
    private GameObject PlaceItem(FarmItemDefinition item)
    {
        ShopResourceDefinition resources = ShopManager.GetResources(item);
        if (resources == null) return null;

        GameObject instance = null;
        if (resources.PreviewPrefab != null)
        {
            instance = Instantiate(resources.PreviewPrefab, PlanterRoot);
            instance.transform.Reset();
            instance.transform.localRotation = Quaternion.Euler(0f, GameMath.Random.NextFloat(360f), 0f);
        }
        else
        {
            instance = Instantiate(resources.Prefab, PlanterRoot);
            instance.transform.Reset();
            instance.transform.localRotation = Quaternion.Euler(0f, GameMath.Random.NextFloat(360f), 0f);
        }

        CropDefinition cropDef = item as CropDefinition;
        // Crops are scaled evenly by ScaleAsDecoration; for example, 0.5 gives a scale of (0.5,
        // 0.5, 0.5). Other item types keep the prefab's scale.
        if (cropDef != null)
        {
            instance.transform.localScale = new Vector3(cropDef.ScaleAsDecoration,
                cropDef.ScaleAsDecoration, cropDef.ScaleAsDecoration);
        }

        return instance;
    }
}
