/*
 * Room material definition in the Wall category, so its FullId is "Wall" plus the asset name.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/House/Room Wall Definition")]
public class HouseRoomWallDefinition : HouseRoomMaterialDefinition
{
	public override HouseMaterialType Category
	{
		get
		{
			return HouseMaterialType.Wall;
		}
	}
}
