/// <summary>
/// Kinds of house tile contents, 0 to 2, then Count 3.
/// </summary>
public enum HouseTileContentsType
{
	Decoration,
	InternalBuilding,
	Tool,
	Count
}
