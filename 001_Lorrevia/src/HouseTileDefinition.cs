/// <summary>
/// Serializable data for one house grid tile. It records whether the tile is usable, which
/// furniture starts on it and at what rotation, and its room index.
/// </summary>
[System.Serializable]
public class HouseTileDefinition
{
	public HouseTileDefinition(bool isValid, HouseFurnitureDefinition startItem, int startItemRotation, int roomIndex)
	{
		this.IsValid = isValid;
		this.StartItem = startItem;
		this.StartItemRotation = startItemRotation;
		this.RoomIndex = roomIndex;
	}

	public bool IsValid;
	public HouseFurnitureDefinition StartItem;
	public int StartItemRotation;
	public int RoomIndex;
}
