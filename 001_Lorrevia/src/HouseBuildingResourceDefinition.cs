/*
 * A shop resource that maps construction progress to a prefab for each building stage.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "HouseBuildingResource", menuName = "Definitions/Farm/HouseBuildingResource")]
public class HouseBuildingResourceDefinition : ShopResourceDefinition
{
    public GameObject[] ConstructionPrefabs;

    public GameObject GetConstructionPrefab(uint completedSteps)
    {
        // Steps past the end clamp to the last prefab. With three prefabs, 5 completed steps
        // return index 2, the same as 2 steps. The array needs at least one entry.
        if (completedSteps >= ConstructionPrefabs.Length)
        {
            return ConstructionPrefabs[ConstructionPrefabs.Length - 1];
        }
        return ConstructionPrefabs[completedSteps];
    }
}
