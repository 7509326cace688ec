/// <summary>
/// Kinds of content a farm tile can hold; Count, 10, closes the list.
/// </summary>
public enum FarmTileContentsType
{
	Crop,
	Tree,
	Animal,
	Pond,
	Building,
	House,
	Decoration,
	Road,
	InternalBuilding,
	Flower,
	Count
}
