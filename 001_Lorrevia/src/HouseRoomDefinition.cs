/// <summary>
/// Serializable per-room data: the room's Index and its default wall, door and floor definitions.
/// The constructor sets all four, and they stay editable as public fields.
/// </summary>
[System.Serializable]
public class HouseRoomDefinition
{
	public int Index;
	public HouseRoomWallDefinition DefaultWallDecoration;
	public HouseRoomDoorDefinition DefaultDoorDecoration;
	public HouseRoomFloorDefinition DefaultFloorDecoration;

	public HouseRoomDefinition(HouseRoomWallDefinition defaultWall, HouseRoomDoorDefinition defaultDoor, HouseRoomFloorDefinition defaultFloor, int index)
	{
		this.DefaultWallDecoration = defaultWall;
		this.DefaultDoorDecoration = defaultDoor;
		this.DefaultFloorDecoration = defaultFloor;
		this.Index = index;
	}
}
