/// <summary>
/// Internal building kinds: SpawnPoint 0, UnlockChunk 1, AdventureStop 2.
/// </summary>
public enum InternalBuildingTypes
{
	SpawnPoint,
	UnlockChunk,
	AdventureStop
}
