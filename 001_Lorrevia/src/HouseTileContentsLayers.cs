/// <summary>
/// Layers within a house tile: Mid 0, Floor 1, Ceiling 2, then Count 3.
/// </summary>
public enum HouseTileContentsLayers
{
	Mid,
	Floor,
	Ceiling,
	Count
}
