/*
 * Prefab resource extended with a preview prefab and two harvest effect prefabs, one normal and
 * one super.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ShopResource", menuName = "Definitions/Farm/ShopResource")]
public class ShopResourceDefinition : ResourcePrefabDefinition
{
	public GameObject PreviewPrefab;

	[Header("Extra Parameters")]
	public GameObject HarvestFxPrefab;
	public GameObject SuperHarvestFxPrefab;
}
