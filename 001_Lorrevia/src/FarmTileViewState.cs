/// <summary>
/// Visual tile states; value 5 is skipped, Pond is 6 and Count is 12.
/// </summary>
public enum FarmTileViewState
{
	Grass,
	Plow,
	Gravel,
	LowGrass,
	Dirt,
	Pond = 6,
	PlowWet,
	GravelWet,
	Planter,
	PlanterWet,
	PlanterDeco,
	Count
}
