/// <summary>
/// Reports whether a neighbour position is one of the four corner neighbours; every other position
/// returns false.
/// </summary>
public static class NeighbourTilePositionHelper
{
	public static bool IsDiagonal(this NeighbourTilePosition position)
	{
		switch (position)
		{
		case NeighbourTilePosition.TopRight:
		case NeighbourTilePosition.BottomRight:
		case NeighbourTilePosition.BottomLeft:
		case NeighbourTilePosition.TopLeft:
			return true;
		default:
			return false;
		}
	}
}
