/*
 * Room material definition in the Floor category, so its FullId is "Floor" plus the asset name.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/House/Room Floor Definition")]
public class HouseRoomFloorDefinition : HouseRoomMaterialDefinition
{
	public override HouseMaterialType Category
	{
		get
		{
			return HouseMaterialType.Floor;
		}
	}
}
