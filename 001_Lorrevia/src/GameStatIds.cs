/// <summary>
/// Ten stat id strings kept as constants; each value is its member name with underscores between
/// the words, as QuestsCompleted gives Quests_Completed.
/// </summary>
public static class GameStatIds
{
	public const string QuestsCompleted = "Quests_Completed";
	public const string ItemsHarvested = "Items_Harvested";
	public const string TractorTiles = "Tractor_Tiles";
	public const string CoinsEarned = "Coins_Earned";
	public const string DiamondsEarned = "Diamonds_Earned";
	public const string MedalsEarned = "Medals_Earned";
	public const string DistanceWalked = "Distance_Walked";
	public const string TilesPlowed = "Tiles_Plowed";
	public const string DecorationsPlaced = "Decorations_Placed";
	public const string HouseDecorationsPlaced = "House_Decorations_Placed";
}
