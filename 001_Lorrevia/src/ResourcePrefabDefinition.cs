using UnityEngine;

/**
 * A resource for storing prefabs
 */ 
[CreateAssetMenu(menuName = "Definitions/Resources (Prefab)")]
public class ResourcePrefabDefinition : ResourceDefinition
{
	/// <summary>
	/// The prefab this resource holds.
	/// </summary>
	public GameObject Prefab;
}
