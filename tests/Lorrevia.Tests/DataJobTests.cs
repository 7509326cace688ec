using System.IO;
using System.Linq;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Farm.Contents;
using Logic.Mode;
using Newtonsoft.Json.Linq;
using Steamworks;
using Xunit;

namespace Lorrevia.Tests
{
	// The jobs on the item kinds and the DLC catalog that ship in Resources, on a farm made by
	// the new-farm path (FarmTest). StageScript.Instance stays null on the stand-ins, so a decoration's edit and kick
	// (SetSignData, SignGuestbook, ResetBall) stop there; these tests run what each kind keeps and shows under them.
	public class DataJobTests : FarmTest
	{
		bool Do(WorkType work, FarmTile tile, FarmItemDefinition item = null, int rotation = 0, PlayerScript player = null)
		{
			return farm.Work(player ?? owner, true, tile, work, out reason, item, rotation);
		}

		Building Place(string fullId, FarmTile tile)
		{
			Assert.True(Do(WorkType.Place, tile, Item<BuildingDefinition>(fullId)));
			return farm.Buildings.OfType<Building>().Last(b => b.Definition.FullId == fullId);
		}

		Decoration PlaceDecoration(string fullId, FarmTile tile)
		{
			Assert.True(Do(WorkType.Place, tile, Item<DecorationDefinition>(fullId)));
			return farm.Buildings.OfType<Decoration>().Last(b => b.Definition.FullId == fullId);
		}

		// The farm as a guest receives it (FarmDataMsg carries the binary form).
		FarmData GuestCopy()
		{
			return FarmData.FromBinary(new MemoryStream(farm.ToBinary()));
		}

		// An irrigation fence waters the tiles on both its sides, and the farm finds them again on load.
		[Fact]
		public void IrrigationFenceWatersTheCropsOnBothSides()
		{
			Assert.True(Do(WorkType.Place, Tile(5, 12), Item<FenceDefinition>("FenceIrrigation"), BorderHelper.EncodeBorderFlip(Border.Left, false)));
			Assert.True(Tile(4, 12).Irrigated && Tile(5, 12).Irrigated);
			Assert.False(Tile(6, 12).Irrigated);
			FarmTile tile = Tile(4, 12);
			Assert.True(Do(WorkType.Plow, tile));
			Assert.True(Do(WorkType.Place, tile, Item<CropDefinition>("CropBroccoli")));
			// Never watered by hand, the crop grows twice per tick.
			farm.Tick(100);
			Assert.Equal(200u, ((FarmCrop)tile.Contents).GrowthPoints);
			FarmData copy = GuestCopy();
			Assert.True(copy.GetTile(Tile(4, 12).TileId).Irrigated && copy.GetTile(Tile(5, 12).TileId).Irrigated);
			Assert.False(copy.GetTile(Tile(6, 12).TileId).Irrigated);
		}

		// A feeder next to a pen fills it with grain for the pen's feed price, then waits its interval; the animals
		// then get ready.
		[Fact]
		public void FeederFillsTheNextPenWithGrain()
		{
			AnimalDefinition chicken = Item<AnimalDefinition>("AnimalChicken");
			Assert.True(Do(WorkType.Place, Tile(10, 3), chicken));
			Building feeder = Place("BuildingFeeder", Tile(11, 3));
			Assert.False(Do(WorkType.Harvest, Tile(11, 3)));
			Assert.Equal(FailedActionReason.NotEnoughResources, reason);
			farm.EarnResources(new FarmResource(FarmResourceType.Cereal, 5));
			long coins = farm.Money.Coins;
			Assert.True(Do(WorkType.Harvest, Tile(11, 3)));
			// Two loads for the one tile: twice the feed money, and half a grain per load, rounded up.
			Assert.Equal(coins - 2 * 20, farm.Money.Coins);
			Assert.Equal(4, farm.GetResource(FarmResourceType.Cereal).Amount);
			Assert.Equal(Building.BuildingState.Waiting, feeder.State);
			farm.Tick(chicken.HarvestInterval);
			Assert.True(Do(WorkType.Harvest, Tile(10, 3)));
			Assert.Equal(1, farm.GetResource(FarmResourceType.Egg).Amount);
		}

		// The feed store sells grain for coins, then waits its interval.
		[Fact]
		public void FeedStoreSellsGrainOncePerInterval()
		{
			Building store = Place("BuildingFeedStore", Tile(3, 3));
			long coins = farm.Money.Coins;
			Assert.True(Do(WorkType.Harvest, Tile(3, 3)));
			Assert.Equal(coins - 30, farm.Money.Coins);
			Assert.Equal(5, farm.GetResource(FarmResourceType.Cereal).Amount);
			Assert.False(Do(WorkType.Harvest, Tile(4, 4)));
			Assert.Equal(FailedActionReason.BuildingNotReady, reason);
			farm.Tick(store.Definition.InteractionInterval);
			Assert.True(Do(WorkType.Harvest, Tile(4, 4)));
			Assert.Equal(10, farm.GetResource(FarmResourceType.Cereal).Amount);
		}

		// The bank changes a bill into coins, for the farm's owners only.
		[Fact]
		public void BankExchangesBillsForCoins()
		{
			farm.EarnMoney(new FarmMoney(coins: 1000, bills: 1), owner);
			Place("BuildingBank", Tile(3, 3));
			Assert.False(Do(WorkType.Harvest, Tile(3, 3), player: Player(PlayerPermissions.Build, false)));
			Assert.Equal(FailedActionReason.NotPermitted, reason);
			FarmMoney money = farm.Money;
			Assert.True(Do(WorkType.Harvest, Tile(3, 3)));
			Assert.Equal(money + new FarmMoney(coins: 1000, bills: -1), farm.Money);
		}

		// The cannery turns fruit into jam.
		[Fact]
		public void CanneryTurnsFruitIntoJam()
		{
			Place("BuildingCannery", Tile(3, 3));
			Assert.False(Do(WorkType.Harvest, Tile(3, 3)));
			Assert.Equal(FailedActionReason.NotEnoughResources, reason);
			farm.EarnResources(new FarmResource(FarmResourceType.Fruit, 4));
			long coins = farm.Money.Coins;
			Assert.True(Do(WorkType.Harvest, Tile(3, 3)));
			Assert.Equal(0, farm.GetResource(FarmResourceType.Fruit).Amount);
			Assert.Equal(1, farm.GetResource(FarmResourceType.Jam).Amount);
			Assert.Equal(coins + 10, farm.Money.Coins);
		}

		// The beehive is harvested once per interval, by a player or by a farmhand (no player).
		[Fact]
		public void BeehiveIsHarvestedEachIntervalAlsoByTheFarmhand()
		{
			Building hive = Place("BuildingBeehive", Tile(3, 3));
			Assert.False(Do(WorkType.Harvest, Tile(3, 3)));
			Assert.Equal(FailedActionReason.BuildingNotReady, reason);
			Assert.False(FarmhandScript.CanWorkTile(Tile(3, 3).TileId, farm, out WorkType work));
			farm.Tick(hive.Definition.InteractionInterval);
			Assert.True(FarmhandScript.CanWorkTile(Tile(3, 3).TileId, farm, out work));
			Assert.Equal(WorkType.Harvest, work);
			long coins = farm.Money.Coins;
			Assert.True(farm.Work(null, true, Tile(3, 3), work, out reason));
			Assert.Equal(coins + 30, farm.Money.Coins);
			Assert.Equal(1, farm.GetResource(FarmResourceType.Honey).Amount);
			Assert.False(FarmhandScript.CanWorkTile(Tile(3, 3).TileId, farm, out work));
		}

		// A sign saved with an item shows it, and guests receive it.
		[Fact]
		public void SignKeepsTheItemItShows()
		{
			Decoration sign = PlaceDecoration("DecorationSign", Tile(3, 12));
			Assert.Null(sign.SignContents);
			JObject saved = sign.ToJson();
			saved.Add("sign_id", "TreeApple");
			Assert.True(sign.FromJson(saved));
			Assert.Same(Item<TreeDefinition>("TreeApple"), sign.SignContents.Item);
			Decoration copy = GuestCopy().Buildings.OfType<Decoration>().Single(b => b.Id == sign.Id);
			Assert.Same(sign.SignContents.Item, copy.SignContents.Item);
		}

		// A new planter grows the default crop, and the farm saves and loads it.
		[Fact]
		public void PlanterGrowsTheDefaultCropAndIsSaved()
		{
			Decoration planter = PlaceDecoration("DecorationPlanter", Tile(3, 12));
			Assert.Same(Item<CropDefinition>("CropBroccoli"), planter.PlanterContents.Item);
			Assert.Equal(FarmData.SaveError.None, farm.Save(false));
			RunUntil(() => !farm.SavePending);
			FarmData reloaded = null;
			FarmManager.Instance.Farms[0].LoadFarm((data, ok) => reloaded = ok ? data : null);
			RunUntil(() => reloaded != null);
			Assert.Same(planter.PlanterContents.Item, reloaded.Buildings.OfType<Decoration>().Single(b => b.Id == planter.Id).PlanterContents.Item);
		}

		// A guest book's entries show their prepared texts, and guests receive them.
		[Fact]
		public void GuestBookEntriesShowTheirTexts()
		{
			Decoration book = PlaceDecoration("DecorationGuestBook", Tile(3, 12));
			JObject saved = book.ToJson();
			var entry = new Decoration.GuestBookData.GuestBookEntry("76561190000000401", "76561190000000401:Alice", 1, new System.DateTime(2020, 5, 1));
			saved.Add("guestbook", new JObject { { "entries", new JArray { entry.ToJson() } } });
			Assert.True(book.FromJson(saved));
			Assert.Equal("Thanks for having me!", book.GuestBookContents.Entries.Single().GetText());
			Decoration copy = GuestCopy().Buildings.OfType<Decoration>().Single(b => b.Id == book.Id);
			Assert.Equal(entry.UniqueId, copy.GuestBookContents.Entries.Single().UniqueId);
		}

		// A ball is kicked (an action), it opens no dialog, and it keeps no data: the guest copy reads on past it.
		[Fact]
		public void BallOpensNoDialogAndKeepsNoData()
		{
			Decoration ball = PlaceDecoration("DecorationBall", Tile(3, 12));
			Decoration planter = PlaceDecoration("DecorationPlanter", Tile(4, 12));
			Assert.False(ball.Interact((LocalPlayerScript)owner, false, true));
			FarmData copy = GuestCopy();
			Assert.Equal(DecorationDefinition.DecorationInteractionTypes.Ball, copy.Buildings.OfType<Decoration>().Single(b => b.Id == ball.Id).Definition.Interaction);
			Assert.Same(planter.PlanterContents.Item, copy.Buildings.OfType<Decoration>().Single(b => b.Id == planter.Id).PlanterContents.Item);
		}

		// The DLC catalog holds one DLC per GameDLCs value with the platform's ids; none is owned until the
		// store says so, and an item of a DLC stays locked until then.
		[Fact]
		public void DlcItemIsLockedUntilItsDlcIsOwned()
		{
			Assert.Equal(new[] { GameDLCs.Japan, GameDLCs.China, GameDLCs.Mexico, GameDLCs.SupportersPack }, DLCManager.DLCList.Select(d => d.Dlc));
			DecorationDefinition lantern = Item<DecorationDefinition>("DecorationLantern");
			Assert.False(FarmManager.Instance.OwnsDLC(GameDLCs.Japan));
			Assert.Equal(UnlockState.Locked_DLC, farm.IsUnlocked(lantern));
			// Japan is app 1 in PlatformConfig.xml.
			SteamStandIn.SetDlcOwned(new AppId_t(1), true);
			try
			{
				Assert.True(FarmManager.Instance.OwnsDLC(GameDLCs.Japan));
				Assert.False(FarmManager.Instance.OwnsDLC(GameDLCs.China));
				Assert.Equal(UnlockState.Unlocked, farm.IsUnlocked(lantern));
			}
			finally
			{
				SteamStandIn.SetDlcOwned(new AppId_t(1), false);
			}
		}
	}
}
