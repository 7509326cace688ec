/// <summary>
/// Names the four sides of a rectangle, clockwise from Top.
/// </summary>
public enum Border
{
	Top,
	Right,
	Bottom,
	Left
}
