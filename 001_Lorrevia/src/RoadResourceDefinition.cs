/*
 * Road shop resource that adds one extra GameObject, Group.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RoadResource", menuName = "Definitions/Farm/RoadResource")]
public class RoadResourceDefinition : ShopResourceDefinition
{
	public GameObject Group;
}
