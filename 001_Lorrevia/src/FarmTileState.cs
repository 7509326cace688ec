/// <summary>
/// Logical ground states of a farm tile, with Count 7 after Flower.
/// </summary>
public enum FarmTileState
{
	Grass,
	Plow,
	Gravel,
	Building,
	Animal,
	Pond,
	Flower,
	Count
}
