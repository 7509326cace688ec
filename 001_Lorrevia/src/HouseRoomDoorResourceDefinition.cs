/*
 * Door resource holding two prefabs: the door itself and its exit variant.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RoomDoorResource", menuName = "Definitions/House/Room Door Resource")]
public class HouseRoomDoorResourceDefinition : HouseMaterialResourceDefinition
{
	public GameObject DoorExitPrefab;
	public GameObject DoorPrefab;
}
