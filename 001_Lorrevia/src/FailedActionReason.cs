/// <summary>
/// Codes for why a farm action failed, with None, 0, first; the others cover tiles, money,
/// resources, season, levels, space, readiness, fuel, chunks, permission and item limits.
/// </summary>
public enum FailedActionReason
{
	None,
	NoTile,
	TileNotEmpty,
	NotEnoughMoney,
	NotEnoughResources,
	IncorrectSeason,
	XpLevelNeeded,
	ItemLevelNeeded,
	NotEnoughSpace,
	LandNotPlowed,
	LandNotEmpty,
	TreeNotReady,
	AnimalHasEnoughFood,
	VehicleNotAvailable,
	BuildingNotReady,
	ToolNotReady,
	StorageIsFull,
	PondNotReady,
	AnimalNotReady,
	FuelTankIsFull,
	FuelTankIsEmpty,
	ChunkUnlocked,
	ChunkLocked,
	TileNotMovable,
	TileEmpty,
	NotPermitted,
	NotReady,
	TooManyItems,
	MaterialAlreadySet
}
