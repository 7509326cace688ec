/*
 * Wall resource holding one material for the walls and another for the ceiling.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RoomWallResource", menuName = "Definitions/House/Room Wall Resource")]
public class HouseRoomWallResourceDefinition : HouseMaterialResourceDefinition
{
	public Material WallMaterial;
	public Material CeilingMaterial;
}
