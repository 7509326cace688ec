/// <summary>
/// The eight neighbours of a tile, clockwise from Top at 0 to TopLeft at 7.
/// </summary>
public enum NeighbourTilePosition
{
	Top,
	TopRight,
	Right,
	BottomRight,
	Bottom,
	BottomLeft,
	Left,
	TopLeft
}
