/*
 * Floor resource that pairs a render Material with a PhysicMaterial for the floor's collider
 * surface.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RoomFloorResource", menuName = "Definitions/House/Room Floor Resource")]
public class HouseRoomFloorResourceDefinition : HouseMaterialResourceDefinition
{
	public Material FloorMaterial;
	public PhysicMaterial PhysicMaterial;
}
