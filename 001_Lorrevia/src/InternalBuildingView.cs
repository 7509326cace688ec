/*
 * Plays an effect prefab at the building's position whenever an unlock-chunk internal building is
 * interacted with.
 */
using UnityEngine;
using Logic.Farm.Buildings;

public class InternalBuildingView : BaseBuildingView
{
    [Header("Internal Building Properties")]
    public GameObject InteractFxPrefab;

    /// <summary>
    /// Holding the building in a field lets OnDestroy remove the handler from the same object it
    /// was added to.
    /// </summary>
    private InternalBuilding building;

    public InternalBuilding Decoration { get { return BaseBuilding as InternalBuilding; } }

    public override void Init(FarmDataView farmDataView, Logic.Farm.Buildings.BaseBuilding baseBuilding)
    {
        base.Init(farmDataView, baseBuilding);

        if (baseBuilding != null)
        {
            building = baseBuilding as InternalBuilding;

            InternalBuildingTypes type = building.InternalType;
            switch (type)
            {
                // Only the UnlockChunk type subscribes, so other internal types never spawn the
                // effect.
                case InternalBuildingTypes.UnlockChunk:
                    building.OnInteract += Building_OnInteract;
                    break;

                default:
                    break;
            }
        }
    }

    protected override void OnDestroy()
    {
        if (building != null) building.OnInteract -= Building_OnInteract;
        base.OnDestroy();
    }

    private void Building_OnInteract()
    {
        // The effect is not parented to the building, and no effect spawns when the prefab is not
        // set.
        if(InteractFxPrefab != null)
            Instantiate(InteractFxPrefab, transform.position, transform.rotation);
    }
}
