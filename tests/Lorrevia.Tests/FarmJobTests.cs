using System;
using System.Collections.Generic;
using System.Linq;
using Logic.Events;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Farm.House;
using Logic.Mode;
using Lorrevia.Utils;
using Xunit;

namespace Lorrevia.Tests
{
	// The farm jobs (FarmData.Work and friends) on a farm made by the new-farm path
	// (FarmManager.CreateFarm, then the header's LoadFarm) from the shipped Resources data, with the catalogs loaded as
	// GameInit.Preload loads them and the profile opened as PressAToStart.PlayerChosen opens it.
	public class FarmJobTests : FarmTest
	{
		/// <summary>
		/// The owner works unless a player is given; a failure's reason is left in reason.
		/// </summary>
		bool Do(WorkType work, FarmTile tile, FarmItemDefinition item = null, int rotation = 0, PlayerScript player = null)
		{
			return farm.Work(player ?? owner, true, tile, work, out reason, item, rotation);
		}

		// The farm's experience within its level.
		uint Xp()
		{
			return GameGlobals.FarmExperienceFunction(farm.Experience.Level) - farm.Experience.ExperienceToNextLevel;
		}

		FarmTile PlantedCrop(int x, int y)
		{
			FarmTile tile = Tile(x, y);
			Assert.True(Do(WorkType.Plow, tile));
			Assert.True(Do(WorkType.Place, tile, Item<CropDefinition>("CropBroccoli")));
			return tile;
		}

		[Fact]
		public void CropIsPlowedPlantedWateredAndHarvested()
		{
			CropDefinition broccoli = Item<CropDefinition>("CropBroccoli");
			// The quest asks for broccoli once abandoned quests are replaced by one that does.
			while (!farm.IsQuestItem(broccoli))
				farm.AbandonQuest(farm.ActiveQuests[0]);
			Quest.QuestItem wanted = farm.ActiveQuests[0].QuestItems.First(q => q.ShopItem == broccoli);
			long coins = farm.Money.Coins;
			uint xp = Xp();

			FarmTile tile = PlantedCrop(5, 5);
			// Plowing and the broccoli seed cost 10 coins each.
			Assert.Equal(coins - 10 - 10, farm.Money.Coins);
			Assert.True(Do(WorkType.Refill, tile));
			var crop = (global::Logic.Farm.Contents.FarmCrop)tile.Contents;
			Assert.Equal(broccoli.MaxWaterLevel, crop.WaterLevel);
			// A watered tick grows the crop twice (the spring's first weather is dry).
			farm.Tick(100);
			Assert.Equal(200u, crop.GrowthPoints);
			Assert.Equal(broccoli.MaxWaterLevel - 100, crop.WaterLevel);
			Assert.False(Do(WorkType.Harvest, tile));
			// Counting the 100 ticks before, the crop is ticked past its grow time here.
			farm.Tick(broccoli.GrowTime);
			Assert.True(Do(WorkType.Harvest, tile));

			// -20 for plowing and seed, +25 from the harvest.
			Assert.Equal(coins - 20 + 25, farm.Money.Coins);
			// The four jobs (plow, plant, refill, harvest) earn 4 XP together.
			Assert.Equal(xp + 1 + 1 + 2, Xp());
			Assert.Equal(1, farm.GetResource(FarmResourceType.Vegetable).Amount);
			Assert.Equal(1u, wanted.Progress);
			Assert.True(farm.GetItemLevelProgress(broccoli) > 0);
			Assert.Equal(FarmTileState.Gravel, tile.Floor);
		}

		[Fact]
		public void TreeBearsFruitInItsHarvestSeasons()
		{
			TreeDefinition apple = Item<TreeDefinition>("TreeApple");
			FarmTile tile = Tile(6, 6);
			Assert.True(Do(WorkType.Place, tile, apple));
			Assert.False(Do(WorkType.Harvest, tile));
			Assert.Equal(FailedActionReason.TreeNotReady, reason);
			// Ticking exactly to NextSeasonChange turns spring into summer, a harvest season of
			// the apple tree.
			farm.Tick(farm.NextSeasonChange - farm.WorldTicks);
			Assert.Equal(Season.Summer, farm.CurrentSeason);
			long coins = farm.Money.Coins;
			Assert.True(Do(WorkType.Harvest, tile));
			Assert.Equal(coins + 20, farm.Money.Coins);
			Assert.Equal(2, farm.GetResource(FarmResourceType.Fruit).Amount);
		}

		[Fact]
		public void FlowerGrowsAndIsHarvested()
		{
			FlowerDefinition tulip = Item<FlowerDefinition>("FlowerTulip");
			FarmTile tile = Tile(7, 7);
			Assert.True(Do(WorkType.Place, tile, tulip));
			Assert.True(Do(WorkType.Refill, tile));
			// Watered, the tulip is ready after MaxGrowth ticks.
			farm.Tick(tulip.MaxGrowth);
			long coins = farm.Money.Coins;
			Assert.True(Do(WorkType.Harvest, tile));
			Assert.True(farm.Money.Coins > coins);
			Assert.Equal(1, farm.GetResource(FarmResourceType.Flower).Amount);
		}

		[Fact]
		public void AnimalFieldIsFedAndHarvested()
		{
			AnimalDefinition chicken = Item<AnimalDefinition>("AnimalChicken");
			FarmTile tile = Tile(10, 3);
			Assert.True(Do(WorkType.Place, tile, chicken));
			Assert.Single(farm.AnimalFields);
			farm.Tick(chicken.HarvestInterval);
			// A full interval without feed leaves nothing to harvest.
			Assert.False(Do(WorkType.Harvest, tile));
			long coins = farm.Money.Coins;
			Assert.True(Do(WorkType.Refill, tile));
			Assert.Equal(coins - 20, farm.Money.Coins);
			farm.Tick(chicken.HarvestInterval);
			Assert.True(Do(WorkType.Harvest, tile));
			// -20 for the feed, +60 for the harvest.
			Assert.Equal(coins - 20 + 60, farm.Money.Coins);
			Assert.Equal(1, farm.GetResource(FarmResourceType.Egg).Amount);
		}

		[Fact]
		public void PondIsFished()
		{
			PondDefinition trout = Item<PondDefinition>("PondTrout");
			FarmTile tile = Tile(12, 3);
			Assert.True(Do(WorkType.Place, tile, trout));
			Assert.False(Do(WorkType.Harvest, tile));
			farm.Tick(trout.FishInterval);
			long coins = farm.Money.Coins;
			uint xp = Xp();
			Assert.True(Do(WorkType.Harvest, tile));
			// A catch pays 40 and a fish, a miss pays 5; both earn the fishing XP.
			Assert.Contains(farm.Money.Coins - coins, new long[] { 40, 5 });
			Assert.Equal(xp + 3, Xp());
		}

		[Fact]
		public void MarketIsPlacedAndBuysTheHarvest()
		{
			BuildingDefinition market = Item<BuildingDefinition>("BuildingMarket");
			FarmTile tile = Tile(14, 4);
			Assert.True(Do(WorkType.Place, tile, market));
			// The market covers (15, 5) too, so the harvest there reaches it.
			Assert.False(Do(WorkType.Harvest, Tile(15, 5)));
			Assert.Equal(FailedActionReason.NotEnoughResources, reason);
			farm.EarnResources(new FarmResource(FarmResourceType.Vegetable, 5));
			long coins = farm.Money.Coins;
			Assert.True(Do(WorkType.Harvest, Tile(15, 5)));
			// The market buys all five vegetables for 60 coins.
			Assert.Equal(coins + 60, farm.Money.Coins);
			Assert.Equal(0, farm.GetResource(FarmResourceType.Vegetable).Amount);
		}

		[Fact]
		public void DecorationFenceAndRoadArePlaced()
		{
			long coins = farm.Money.Coins;
			Assert.True(Do(WorkType.Place, Tile(3, 12), Item<DecorationDefinition>("DecorationFlagpole")));
			// The rotation argument here encodes the left border, not flipped.
			Assert.True(Do(WorkType.Place, Tile(4, 12), Item<FenceDefinition>("FenceWood"), BorderHelper.EncodeBorderFlip(Border.Left, false)));
			Assert.True(Do(WorkType.Place, Tile(5, 12), Item<RoadDefinition>("RoadGravel")));
			// The flagpole costs 50 (its refund in EmptyFarmRefundsWhatTheOwnerPlaced); the fence
			// and road cost 10 together.
			Assert.Equal(coins - 50 - 5 - 5, farm.Money.Coins);
			Assert.Contains(farm.Buildings, b => b.Definition.FullId == "DecorationFlagpole");
			Assert.NotNull(farm.GetFence(Tile(4, 12).TileId, Border.Left));
			Assert.Equal("RoadGravel", Tile(5, 12).Contents.ShopItemDefinition.FullId);
			// The fence sits on the edge the two tiles share.
			Assert.False(farm.CanPlaceFence(Tile(3, 12).TileId, Border.Right, out reason));
		}

		[Fact]
		public void ItemsAreMovedAndRecycled()
		{
			FarmTile crop = PlantedCrop(5, 8);
			Assert.True(farm.TryMoveTile(owner, crop, Tile(6, 8), out reason));
			Assert.Null(crop.Contents);
			Assert.Equal("CropBroccoli", Tile(6, 8).Contents.ShopItemDefinition.FullId);

			FarmTile tree = Tile(8, 8);
			Assert.True(Do(WorkType.Place, tree, Item<TreeDefinition>("TreeApple")));
			long coins = farm.Money.Coins;
			Assert.True(Do(WorkType.Recycle, tree, null, -1));
			// Recycling the 150-coin apple tree pays back 30.
			Assert.Equal(coins + 30, farm.Money.Coins);
			Assert.Null(tree.Contents);
		}

		[Fact]
		public void LandIsExpandedAtItsLevel()
		{
			Int2 east = GameGlobals.InitialChunk + Int2.Right;
			// The chunk east of the initial one is bought through its UnlockChunk marker building.
			InternalBuilding marker = farm.Buildings.OfType<InternalBuilding>().Single(b => b.InternalType == InternalBuildingTypes.UnlockChunk && b.TargetChunk == east);
			FarmTile tile = farm.GetTile(marker.TopLeftTile);
			Assert.False(Do(WorkType.Harvest, tile));
			Assert.Equal(FailedActionReason.XpLevelNeeded, reason);
			while (farm.Experience.Level < GameGlobals.ChunkUnlockLevel(1))
				farm.EarnXp(100, null, false);
			long bills = farm.Money.Bills;
			// Working the marker buys the chunk for ChunkPrice(1) bills and removes the marker.
			Assert.True(Do(WorkType.Harvest, tile));
			Assert.True(farm.GetChunk(east).IsUnlocked);
			Assert.Equal(bills - GameGlobals.ChunkPrice(1).Bills, farm.Money.Bills);
			Assert.DoesNotContain(marker, farm.Buildings);
		}

		[Fact]
		public void TicksAdvanceGrowthSeasonsAndWeather()
		{
			var changes = new List<(Season, WeatherEffects)>();
			farm.OnSeasonChange += (season, weather) => changes.Add((season, weather));
			FarmTile tile = PlantedCrop(5, 10);
			uint planted = farm.WorldTicks;
			// Stops one tick short of the season change, so nothing is reported and the crop is
			// not grown.
			farm.Tick(farm.NextSeasonChange - farm.WorldTicks - 1);
			Assert.Empty(changes);
			Assert.False(Do(WorkType.Harvest, tile));
			// This tick makes the change to summer.
			farm.Tick(1);
			// One call that spans two season changes reports the last one.
			farm.Tick(2 * GameGlobals.SeasonPeriod);
			// The count is uint, so the grow time must not have passed already; this tick brings
			// the change to spring.
			farm.Tick(planted + Item<CropDefinition>("CropBroccoli").GrowTime - farm.WorldTicks);
			Assert.Equal(new[] { Season.Summer, Season.Winter, Season.Spring }, changes.Select(c => c.Item1));
			var weathers = new Dictionary<Season, WeatherEffects[]>
			{
				{ Season.Summer, new[] { WeatherEffects.None, WeatherEffects.Heat, WeatherEffects.Rain } },
				{ Season.Winter, new[] { WeatherEffects.None, WeatherEffects.Snow, WeatherEffects.Rain } },
				{ Season.Spring, new[] { WeatherEffects.None, WeatherEffects.Rain } },
			};
			// Each season's weather is one of its own effects, or None.
			Assert.All(changes, c => Assert.Contains(c.Item2, weathers[c.Item1]));
			// Whatever the weather, a crop is grown once its grow time has passed.
			Assert.True(Do(WorkType.Harvest, tile));
		}

		[Fact]
		public void DailyRewardIsPaidPerDayPassed()
		{
			Assert.False(farm.CheckRewards(out FarmMoney earned));
			// Two days pass, so two daily rewards are due.
			farm.Tick(2 * GameGlobals.TicksPerDay);
			FarmMoney before = farm.Money;
			Assert.True(farm.CheckRewards(out earned));
			Assert.Equal(GameGlobals.DailyReward * 2, earned);
			Assert.Equal(before + earned, farm.Money);
			// A second check with no new day pays nothing.
			Assert.False(farm.CheckRewards(out earned));
		}

		[Fact]
		public void QuestsAreGeneratedCompletedAndAbandoned()
		{
			Quest quest = farm.ActiveQuests.Single();
			// A new farm has a single very short quest.
			Assert.Equal(QuestLengths.VeryShort, quest.Length);
			long medals = farm.Money.Medals;
			foreach (Quest.QuestItem item in quest.QuestItems)
				farm.CheckQuestProgress(owner, item.ShopItem, item.RequiredAmount);
			Assert.Equal(medals + quest.RewardMoney.Medals, farm.Money.Medals);
			Quest next = farm.ActiveQuests.Single();
			Assert.NotSame(quest, next);

			// After one tick the quest may be abandoned; afterwards the next abandon waits
			// AbandonQuestInterval ticks.
			farm.Tick(1);
			Assert.True(farm.CanAbandonQuest(owner, out reason));
			farm.AbandonQuest(next);
			Assert.NotSame(next, farm.ActiveQuests.Single());
			Assert.False(farm.CanAbandonQuest(owner, out reason));
			Assert.Equal(FailedActionReason.NotReady, reason);
			farm.Tick(GameGlobals.AbandonQuestInterval);
			Assert.True(farm.CanAbandonQuest(owner, out reason));

			// A level-up adds a second quest of another length.
			while (farm.Experience.Level < 6)
				farm.EarnXp(100, null, false);
			Assert.Equal(2, farm.ActiveQuests.Select(q => q.Length).Distinct().Count());
		}

		[Fact]
		public void EventTierUnlocksItsRewardOnHarvests()
		{
			EventProgress festival = FarmManager.Instance.ActiveEvents.Single();
			EventProgress.EventTierProgress tier = festival.TierProgress.Single();
			DecorationDefinition scarecrow = Item<DecorationDefinition>("DecorationScarecrow");
			Assert.True(FarmManager.Instance.IsLockedEvent(scarecrow));
			var unlocked = new List<ItemDefinition>();
			FarmManager.Instance.OnRewardUnlocked += unlocked.Add;
			// One broccoli per item the tier requires, in a row from (5, 14).
			var tiles = Enumerable.Range(0, tier.Tier.RequiredItemCount).Select(i => PlantedCrop(5 + i, 14)).ToList();
			farm.Tick(Item<CropDefinition>("CropBroccoli").GrowTime);
			foreach (FarmTile tile in tiles)
				Assert.True(Do(WorkType.Harvest, tile));
			Assert.True(tier.Complete);
			// The tier's reward is reported once, as the only unlocked item.
			Assert.Equal(new ItemDefinition[] { scarecrow }, unlocked);
			Assert.False(FarmManager.Instance.IsLockedEvent(scarecrow));

			// A profile saved while the event had a second tier loads the tier that it still has.
			var saved = new System.Xml.Linq.XElement("Events");
			festival.ToXml(saved);
			// The saved progress gets an entry for tier index 1, which the event no longer has.
			saved.Add(System.Xml.Linq.XElement.Parse("<Progress index=\"1\" progress=\"3\"/>"));
			// That entry is dropped and tier 0 keeps its completion.
			Assert.True(EventProgress.FromXml(saved).TierProgress.Single().Complete);
		}

		[Fact]
		public void HouseIsBuiltStepByStep()
		{
			long coins = farm.Money.Coins;
			HouseBuilding house = BuiltHouse();
			Assert.Equal(house.Definition.ConstructionSteps, house.CompletedConstructionSteps);
			// The price, then every step but the first (which the purchase starts).
			Assert.Equal(coins - 1000 - 200 * (house.Definition.ConstructionSteps - 1), farm.Money.Coins);
			Assert.Single(house.HouseData.Rooms);

			// A save made before the cottage had its room gets the room new, and saves again.
			var saved = house.HouseData.ToJson();
			saved[HouseData.JSON_ROOMS] = new Newtonsoft.Json.Linq.JArray();
			HouseData loaded = HouseData.FromJson(house, saved);
			Assert.NotNull(loaded.GetRoom(0));
			Assert.Single((Newtonsoft.Json.Linq.JArray)loaded.ToJson()[HouseData.JSON_ROOMS]);
		}

		[Fact]
		public void HouseIsFurnishedAndItsRoomRefinished()
		{
			HouseData home = BuiltHouse().HouseData;
			HouseTile spot = home.GetTile(new Int2(1, 2));
			// The table at (1, 2) takes a lamp in its appliance slot (0, 0).
			Assert.True(home.Work(owner, true, spot, WorkType.Place, out reason, ShopManager.GetHouseItem("Table"), 0));
			Assert.True(home.Work(owner, true, spot, WorkType.Place, out reason, ShopManager.GetHouseItem("Lamp"), ApplianceHelper.EncodeApplianceSlot(0, 0)));
			Assert.False(home.Work(owner, true, home.GetTile(new Int2(2, 2)), WorkType.Place, out reason, ShopManager.GetHouseItem("Stove"), 0));
			Assert.Equal(FailedActionReason.NotEnoughSpace, reason);

			HouseRoomMaterialDefinition brick = ShopManager.GetHouseMaterial("WallBrick");
			long coins = farm.Money.Coins;
			Assert.True(home.SetRoomMaterial(owner, 0, brick, out reason));
			Assert.Same(brick, home.GetRoom(0).Wall);
			// The brick wall costs 100 coins.
			Assert.Equal(coins - 100, farm.Money.Coins);
			Assert.False(home.SetRoomMaterial(owner, 0, brick, out reason));
			Assert.Equal(FailedActionReason.MaterialAlreadySet, reason);
		}

		[Fact]
		public void RecipeIsCookedOnAHouseTool()
		{
			HouseData home = BuiltHouse().HouseData;
			HouseTile spot = home.GetTile(new Int2(4, 3));
			Assert.True(home.Work(owner, true, spot, WorkType.Place, out reason, ShopManager.GetHouseItem("Stove"), 0));
			// The stove, placed last, is the last item of Furniture.
			var stove = (global::Logic.Farm.House.Furniture.HouseTool)home.Furniture.Last();
			RecipeDefinition soup = ShopManager.GetRecipe("VegetableSoup");
			stove.SetRecipe(soup);
			Assert.False(home.Work(owner, true, spot, WorkType.Recipe, out reason));
			Assert.Equal(FailedActionReason.NotEnoughResources, reason);
			// Four vegetables are enough for the soup; the harvest uses all four.
			farm.EarnResources(new FarmResource(FarmResourceType.Vegetable, 4));
			// Each cooking step is followed by InteractionInterval ticks before the next one.
			for (uint step = 0; step < soup.NumberOfInteractions; step++)
			{
				Assert.True(home.Work(owner, true, spot, WorkType.Recipe, out reason));
				farm.Tick(soup.InteractionInterval);
			}
			long coins = farm.Money.Coins;
			Assert.True(home.Work(owner, true, spot, WorkType.Harvest, out reason));
			Assert.Equal(coins + 80, farm.Money.Coins);
			Assert.Equal(0, farm.GetResource(FarmResourceType.Vegetable).Amount);
			// One cooking raises the soup's recipe level to 2.
			Assert.Equal(2u, farm.GetRecipeLevel(soup));
		}

		[Fact]
		public void EmptyFarmRefundsWhatTheOwnerPlaced()
		{
			PlantedCrop(5, 5);
			Assert.True(Do(WorkType.Place, Tile(6, 6), Item<TreeDefinition>("TreeApple")));
			Assert.True(Do(WorkType.Place, Tile(3, 12), Item<DecorationDefinition>("DecorationFlagpole")));
			FarmMoney before = farm.Money;
			// Even Full permissions do not let this player empty the farm; the owner may.
			Assert.False(farm.EmptyFarm(Player(PlayerPermissions.Full, false), true, out FarmMoney refund, out reason));
			Assert.True(farm.EmptyFarm(owner, true, out refund, out reason));
			// The price of each: broccoli 10, apple tree 150, flagpole 50 (a planted tile's plowing is not refunded).
			Assert.Equal(new FarmMoney(210, 0, 0, 0), refund);
			Assert.Equal(before + refund, farm.Money);
			// Emptied tiles go back to empty grass.
			Assert.True(Tile(5, 5).IsEmpty && Tile(5, 5).IsGrass && Tile(6, 6).IsEmpty);
			Assert.DoesNotContain(farm.Buildings, b => b.Definition.FullId == "DecorationFlagpole");
			// The farm still has a spawn point after being emptied.
			Assert.NotNull(farm.GetSpawnPoint());
		}

		[Fact]
		public void WorkNeedsThePlayersPermission()
		{
			PlayerScript guest = Player(PlayerPermissions.Harvest, false);
			// Harvest permission lets a guest harvest but neither plow nor recycle.
			Assert.False(Do(WorkType.Plow, Tile(5, 5), player: guest));
			Assert.Equal(FailedActionReason.NotPermitted, reason);
			FarmTile crop = PlantedCrop(5, 5);
			Assert.False(Do(WorkType.Recycle, crop, null, -1, guest));
			Assert.Equal(FailedActionReason.NotPermitted, reason);
			farm.Tick(Item<CropDefinition>("CropBroccoli").GrowTime);
			Assert.True(Do(WorkType.Harvest, crop, player: guest));
			// A farmhand works with no player: it may plant but not build.
			Assert.False(farm.Work(null, true, Tile(6, 6), WorkType.Place, out reason, Item<TreeDefinition>("TreeApple"), 0));
			Assert.Equal(FailedActionReason.NotPermitted, reason);
		}
	}
}
