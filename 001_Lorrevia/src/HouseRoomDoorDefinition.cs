/*
 * Room material definition in the Door category, so its FullId is "Door" plus the asset name.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/House/Room Door Definition")]
public class HouseRoomDoorDefinition : HouseRoomMaterialDefinition
{
	public override HouseMaterialType Category
	{
		get
		{
			return HouseMaterialType.Door;
		}
	}
}
