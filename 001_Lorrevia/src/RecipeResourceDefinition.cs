/*
 * Recipe resource with per-stage prefabs and work effects, plus a preview prefab.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RecipeResource", menuName = "Definitions/Farm/RecipeResource")]
public class RecipeResourceDefinition : ResourceDefinition
{
	public GameObject[] PrefabStages;
	public GameObject PreviewPrefab;
	public WorkEffectDefinition[] WorkEffectStages;
}
