/// <summary>
/// Nine work kinds, from Plow 0 through Recipe 8.
/// </summary>
public enum WorkType
{
	Plow,
	Place,
	Refill,
	Harvest,
	Recycle,
	Move,
	MoveFence,
	MoveAppliance,
	Recipe
}
