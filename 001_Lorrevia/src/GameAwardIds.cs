/// <summary>
/// Holds award id strings as compile-time constants, so callers refer to a name instead of spelling
/// the string. Every string is lower-case words joined by underscores; most spell their constant's
/// name, while the Reach level awards drop the word Reach, as ReachFarmLevel5 gives farm_level_5.
/// Level awards cover farm levels 5, 10, 20 and 40, player levels 5 and 10, and crop and tree level
/// 10. ChickenCategory is the one member that is not a string: it is typed AnimalRaces and equals
/// AnimalRaces.Chicken, 0. Because these are const, C# copies each value into the code that uses
/// it, so such code must be rebuilt after a value changes.
/// </summary>
public static class GameAwardIds
{
	public const string ReachFarmLevel5 = "farm_level_5";
	public const string ReachFarmLevel10 = "farm_level_10";
	public const string ReachFarmLevel20 = "farm_level_20";
	public const string ReachFarmLevel40 = "farm_level_40";
	public const string ReachPlayerLevel5 = "player_level_5";
	public const string ReachPlayerLevel10 = "player_level_10";
	public const string ReachCropLevel10 = "crop_level_10";
	public const string ReachTreeLevel10 = "tree_level_10";
	public const string Complete10Quests = "complete_10_quests";
	public const string VisitFarm = "visit_farm";
	public const string FillVisitBoost = "fill_visit_boost";
	public const string BuyAnimal = "buy_animal";
	public const string BuyTree = "buy_tree";
	public const string BuyFlower = "buy_flower";
	public const string BuyCrop = "buy_crop";
	public const string BuyFish = "buy_fish";
	public const string BuySign = "buy_sign";
	public const string BuildPOI = "build_poi";
	public const string BuildSprinkler = "build_sprinkler";
	public const string BuildFeeder = "build_feeder";
	public const string BuildShop = "build_shop";
	public const string CompleteTutorial = "complete_tutorial";
	public const string Build100ChickenField = "build_100_chicken_field";
	public const AnimalRaces ChickenCategory = AnimalRaces.Chicken;
	public const string DecorationGesture = "decoration_gesture";
	public const string Harvest10000Items = "harvest_10000_items";
	public const string UnlockChunk = "unlock_chunk";
	public const string UnlockAllChunks = "unlock_all_chunks";
	public const string BuildFuelPump = "build_fuel_pump";
	public const string CompleteQuest = "complete_quest";
	public const string CustomizeAvatar = "customize_avatar";
	public const string CustomizeTractor = "customize_tractor";
	public const string Join3AnimalFields = "join_3_animal_fields";
	public const string BigFishCatch = "big_fish_catch";
	public const string UseTractor = "use_tractor";
	public const string EarnCoins = "earn_coins";
	public const string EarnDiamonds = "earn_diamonds";
	public const string EarnMedals = "earn_medals";
	public const string WalkDistance = "walk_distance";
	public const string EnterOldFarm = "enter_old_farm";
	public const string PlowTiles = "plow_tiles";
	public const string EnterPhotoMode = "enter_photo_mode";
	public const string PlaceDecorations = "place_decorations";
	public const string EnterHouse = "enter_house";
	public const string FinishRecipe = "finish_recipe";
	public const string PlaceHouseDecorations = "place_house_decorations";
}
