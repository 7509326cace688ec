using System.Collections.Generic;
using System.Linq;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Mode;
using Lorrevia.Utils;
using UnityEngine;
using Xunit;

namespace Lorrevia.Tests
{
	// The jobs on a farm made by the new-farm path (FarmTest), with no stage: the part of each job
	// under the screens and the local player's stage calls (FarmData, buildings, players as the network makes remote
	// ones). The screens themselves are played on a stage in GamePanelTests.
	public class GameplayJobTests : FarmTest
	{
		// A visitor as StageScript.LoadPlayer makes one for a network selection, on the parts of the Player prefab
		// that it uses (its controller); the network calls it as the RPCs arrive.
		static RemotePlayerScript RemotePlayer(Vector3 at)
		{
			GameObject go = new GameObject("RemotePlayer", typeof(CharacterController), typeof(MilkThirdPersonController));
			go.transform.position = at;
			RemotePlayerScript player = go.AddComponent<RemotePlayerScript>();
			player.SetSelection(Selection(PlayerPermissions.Harvest, false));
			return player;
		}

		bool Do(WorkType work, FarmTile tile, FarmItemDefinition item = null, PlayerScript player = null)
		{
			return farm.Work(player ?? owner, true, tile, work, out reason, item, work == WorkType.Recycle ? -1 : 0);
		}

		Building Place(string fullId, FarmTile tile)
		{
			Assert.True(Do(WorkType.Place, tile, Item<BuildingDefinition>(fullId)));
			return farm.Buildings.OfType<Building>().Last(b => b.Definition.FullId == fullId);
		}

		void LevelUpTo(uint level)
		{
			while (farm.Experience.Level < level)
				farm.EarnXp(100, null, false);
		}

		static void RunFrames(float seconds)
		{
			float end = Time.time + seconds;
			while (Time.time < end)
				EngineLoop.Step();
		}

		// LocalFarmhandScript stops at StageScript.Instance (null here): the hire, its timer and the work it picks and does.
		[Fact]
		public void FarmhandIsHiredAndPicksTheWorkOfEachTile()
		{
			LevelUpTo(3);
			Building shed = Place("BuildingFarmhand", Tile(3, 3));
			Assert.True(shed.IsFarmhandPaid);
			Assert.Equal(100u, shed.RemainingTime);
			long coins = farm.Money.Coins;
			// Each hire pays and adds an interval, up to four intervals of prepaid time.
			for (int i = 0; i < 3; i++)
				Assert.True(Do(WorkType.Harvest, Tile(3, 3)));
			Assert.Equal(coins - 3 * 50, farm.Money.Coins);
			Assert.Equal(400u, shed.RemainingTime);
			Assert.False(Do(WorkType.Harvest, Tile(3, 3)));
			Assert.Equal(FailedActionReason.BuildingNotReady, reason);

			// The work the farmhand picks (FarmhandScript.CanWorkTile) and does with no player, as PerformWork does.
			FarmTile crop = Tile(6, 3);
			Assert.True(Do(WorkType.Plow, crop));
			Assert.True(Do(WorkType.Place, crop, Item<CropDefinition>("CropBroccoli")));
			Assert.True(FarmhandScript.CanWorkTile(crop.TileId, farm, out WorkType work));
			Assert.Equal(WorkType.Refill, work);
			Assert.True(farm.Work(null, true, crop, work, out reason));
			Assert.False(FarmhandScript.CanWorkTile(crop.TileId, farm, out work));
			farm.Tick(Item<CropDefinition>("CropBroccoli").GrowTime);
			Assert.True(FarmhandScript.CanWorkTile(crop.TileId, farm, out work));
			Assert.Equal(WorkType.Harvest, work);
			Assert.True(farm.Work(null, true, crop, work, out reason));
			Assert.Equal(FarmTileState.Gravel, crop.Floor);
			Assert.True(FarmhandScript.CanWorkTile(crop.TileId, farm, out work));
			Assert.Equal(WorkType.Plow, work);
			Assert.False(FarmhandScript.CanWorkTile(Tile(7, 7).TileId, farm, out work));

			// A long catch-up does not use up the paid time; live ticks do, then the farmhand stops.
			Assert.Equal(400u, shed.RemainingTime);
			for (int i = 0; i < 400 / 8; i++)
				farm.Tick(8);
			Assert.False(shed.IsFarmhandPaid);
			Assert.Equal(Building.BuildingState.Ready, shed.State);
		}

		// The local mount and the fuel paid per tile of tractor work stop at StageScript.Instance (null here).
		[Fact]
		public void TractorIsRefueledAtTheGasDepot()
		{
			var driver = (LocalPlayerScript)owner;
			Assert.Equal(0u, driver.Fuel);
			Assert.False(driver.CanSwitchVehicle);
			Building depot = Place("BuildingFuelDepot", Tile(10, 10));
			Assert.Equal(1f, depot.ResourceProgress);

			Assert.True(Do(WorkType.Harvest, Tile(10, 10)));
			Assert.Equal(driver.MaxFuel, driver.Fuel);
			Assert.Equal(GameGlobals.VehicleFuelCapacity(driver.Experience.Level), driver.Fuel);
			Assert.Equal((500f - driver.MaxFuel) / 500f, depot.ResourceProgress);
			Assert.True(driver.CanSwitchVehicle);
			Assert.False(Do(WorkType.Harvest, Tile(10, 10)));
			Assert.Equal(FailedActionReason.BuildingNotReady, reason);

			farm.Tick(10);
			Assert.Equal(Building.BuildingState.FuelReady, depot.State);
			Assert.False(Do(WorkType.Harvest, Tile(11, 11)));
			Assert.Equal(FailedActionReason.FuelTankIsFull, reason);

			// A visitor mounts as the network replays it (NetworkPlayerTransform): the tractor's speeds, then idle.
			RemotePlayerScript visitor = RemotePlayer(Vector3.zero);
			int switches = 0;
			visitor.OnVehicleStateChanged += p => switches++;
			visitor.SetVehicle(true);
			Assert.True(visitor.UsingVehicle);
			Assert.Equal(PlayerScript.PlayerState.SwitchingVehicle, visitor.State);
			Assert.Equal(4f, visitor.Controller.BaseSpeed);
			Assert.Equal(4f, visitor.Controller.SprintSpeed);
			RunFrames(0.6f);
			Assert.Equal(PlayerScript.PlayerState.Idle, visitor.State);
			visitor.SetVehicle(false);
			Assert.Equal(5f, visitor.Controller.SprintSpeed);
			Assert.Equal(2, switches);
		}

		// The Pet prefab is missing: the pet is built on what LoadPlayer uses of it (a Rigidbody) and joined as LoadPlayer joins it.
		[Fact]
		public void PetRespawnsNearItsOwner()
		{
			RemotePlayerScript walker = RemotePlayer(new Vector3(10, 0, 10));
			GameObject go = new GameObject("Pet", typeof(Rigidbody));
			PetScript pet = go.AddComponent<LocalPetScript>();
			pet.Player = walker;
			pet.Respawn();
			walker.SetPet(pet);
			Assert.Same(pet, walker.Pet);
			// Half a unit or more from the owner on each axis, and dropped from just above the ground.
			Vector3 offset = pet.transform.position - walker.transform.position;
			Assert.InRange(offset._XZ().magnitude, 0.5f, 1.2f);
			Assert.Equal(0.3f, offset.y, 3);
			Assert.Equal(PetScript.PetState.Idle, pet.State);

			// Left far behind, the pet comes back beside its owner on its next frame.
			var respawns = new List<Vector3>();
			pet.OnRespawn += (from, to) => respawns.Add(to);
			walker.transform.position = new Vector3(60, 0, 10);
			EngineLoop.Step();
			Assert.Single(respawns);
			Assert.InRange((pet.transform.position - walker.transform.position)._XZ().magnitude, 0.5f, 1.2f);
		}

		// The local input path stops at StageScript.Instance (null here): the gesture as the network replays it (RpcGesture).
		[Fact]
		public void GestureShowsTheEmoteAndIsKeptForJoiners()
		{
			CharacterEmoteDefinition second = FarmManager.Instance.Avatar.Selection.EmoteList[1];
			RemotePlayerScript waver = RemotePlayer(Vector3.zero);
			int started = 0;
			waver.OnGestureStart += () => started++;

			waver.StartGesture(GestureIndex.Two);
			Assert.Equal(1, started);
			Assert.Same(CharacterManager.GetResources<ResourceEmoteDefinition>(second), waver.CurrentGesture);
			Assert.Equal(PlayerScript.PlayerState.Gesture, waver.State);
			// A player who joins now is told the running gesture.
			PlayerSpawnInfo joiner = new PlayerSpawnInfo(waver);
			Assert.True(joiner.HasGestureIndex);
			Assert.Equal(GestureIndex.Two, joiner.GestureIndex);

			// The one-second emote ends by itself.
			RunFrames(1.5f);
			Assert.Equal(PlayerScript.PlayerState.Idle, waver.State);
			Assert.False(new PlayerSpawnInfo(waver).HasGestureIndex);
		}

		// The numbering under the teleport map, and a visitor's teleport.
		[Fact]
		public void TeleportersAreNumberedAndAnyoneCanUseThem()
		{
			Building first = Place("BuildingTeleport", Tile(3, 14));
			Building second = Place("BuildingTeleport", Tile(12, 14));
			Assert.Equal(new uint[] { 0, 1 }, new[] { first.TeleportIndex, second.TeleportIndex });
			Assert.True(Do(WorkType.Recycle, Tile(3, 14)));
			Assert.Equal(0u, Place("BuildingTeleport", Tile(4, 14)).TeleportIndex);
			Assert.True(second.CanInteract(Player(PlayerPermissions.None, false), out reason));

			RemotePlayerScript traveller = RemotePlayer(Vector3.zero);
			Vector3? arrived = null;
			traveller.OnTeleport += (from, to) => arrived = to;
			traveller.TeleportTo(second);
			Assert.Equal(second.WorldPosition, traveller.transform.position);
			Assert.Equal(second.WorldPosition, arrived);
		}

		// The exchange under the gold panels: its packing, its prices and its limits.
		[Fact]
		public void GoldNuggetsAreExchangedForCurrencyOrResource()
		{
			Building buyer = Place("BuildingGoldBuyer", Tile(5, 5));
			Assert.False(buyer.CanInteract(owner, out reason));
			Assert.Equal(FailedActionReason.NotEnoughResources, reason);
			Assert.False(buyer.CanInteract(Player(PlayerPermissions.Build, false), out reason));
			Assert.Equal(FailedActionReason.NotPermitted, reason);

			// The choice and count travel packed in the work's rotation.
			buyer.DecodeSellGoldData(buyer.EncodeSellGoldData(new GoldExchangeData(FarmResourceType.Fruit), 3), out GoldExchangeData fruit, out int count);
			Assert.Equal(GoldExchangeData.ExchangeTypes.Resource, fruit.ExchangeType);
			Assert.Equal(FarmResourceType.Fruit, fruit.ResourceType);
			Assert.Equal(3, count);

			farm.EarnResources(new FarmResource(FarmResourceType.GoldNugget, 5));
			Assert.True(buyer.CanInteract(owner, out reason));
			// A medal costs ten nuggets.
			Assert.False(farm.PerformGoldExchange(owner, buyer, true, new GoldExchangeData(MoneyTypes.Medals), 1, out reason));
			Assert.Equal(FailedActionReason.NotEnoughResources, reason);
			// A nugget gives 20 fruit, which fills the storage.
			Assert.True(farm.PerformGoldExchange(owner, buyer, true, fruit, 1, out reason));
			Assert.Equal(20, farm.GetResource(FarmResourceType.Fruit).Amount);
			Assert.False(farm.PerformGoldExchange(owner, buyer, true, fruit, 1, out reason));
			Assert.Equal(FailedActionReason.StorageIsFull, reason);
			Assert.Equal(4, farm.GetResource(FarmResourceType.GoldNugget).Amount);
		}

		[Fact]
		public void CurrenciesAreAllOrNothingAndStorageIsCapped()
		{
			var changes = new List<(FarmMoney delta, bool earned)>();
			farm.OnMoneyChange += (total, delta, earned, who) => changes.Add((delta, earned));
			FarmMoney start = farm.Money;
			var price = new FarmMoney(coins: 100, medals: 1);
			Assert.False(farm.CanPay(price, out reason));
			Assert.Equal(FailedActionReason.NotEnoughMoney, reason);
			Assert.False(farm.TryBuy(price, owner));
			Assert.Equal(start, farm.Money);
			Assert.Empty(changes);
			farm.EarnMoney(new FarmMoney(medals: 3), owner);
			Assert.Equal(2u, farm.HowManyCanPay(new FarmMoney(coins: 1000, medals: 1)));
			Assert.True(farm.TryBuy(price, owner));
			Assert.Equal(start + new FarmMoney(coins: -100, medals: 2), farm.Money);
			Assert.Equal(new[] { (new FarmMoney(medals: 3), true), (price, false) }, changes);

			// Storage holds 20 of a kind until a building adds room; a second silo costs twice the first.
			farm.EarnResources(new FarmResource(FarmResourceType.Vegetable, 25));
			Assert.Equal(20, farm.GetResource(FarmResourceType.Vegetable).Amount);
			Assert.False(farm.CanEarnResources(new List<FarmResource> { new FarmResource(FarmResourceType.Vegetable, 1) }, out reason));
			Assert.Equal(FailedActionReason.StorageIsFull, reason);
			BuildingDefinition silo = Item<BuildingDefinition>("BuildingSilo");
			Place("BuildingSilo", Tile(8, 8));
			Assert.Equal(50, farm.GetResource(FarmResourceType.Vegetable).MaxValue);
			Assert.Equal(new FarmMoney(coins: 200), farm.GetPrice(silo));
			farm.EarnResources(new FarmResource(FarmResourceType.Vegetable, 25));
			Assert.Equal(45, farm.GetResource(FarmResourceType.Vegetable).Amount);
			long coins = farm.Money.Coins;
			Assert.True(Do(WorkType.Recycle, Tile(8, 8)));
			Assert.Equal(coins + 50, farm.Money.Coins);
			Assert.Equal(20, farm.GetResource(FarmResourceType.Vegetable).MaxValue);
			Assert.Equal(20, farm.GetResource(FarmResourceType.Vegetable).Amount);
		}

		[Fact]
		public void VisitorEffortDoublesTheOwnersFarmXpAndLevelUpsPay()
		{
			PlayerScript visitor = Player(PlayerPermissions.Full, false);
			uint playerXp = owner.Experience.ExperienceToNextLevel;
			// A visitor earns effort (twice the amount) and no boost; the owner earns none.
			Assert.Equal(10u, farm.EarnXp(10, visitor));
			owner.EarnEffort(5);
			Assert.Equal(0u, owner.Effort.Value);
			visitor.EarnEffort(3);
			Assert.Equal(6u, owner.Effort.Value);
			// The profile's effort, brought home, doubles the owner's farm XP while it lasts.
			Assert.Equal(20u, farm.EarnXp(10, owner));
			Assert.Equal(playerXp - 20, owner.Experience.ExperienceToNextLevel);
			owner.Tick(4);
			Assert.Equal(2u, owner.Effort.Value);
			owner.Tick(4);
			Assert.Equal(10u, farm.EarnXp(10, owner));
			visitor.EarnEffort(10000);
			Assert.Equal(GameGlobals.MaxEffort(visitor.Experience.Level), visitor.Effort.Value);

			// A level-up pays its reward.
			var levels = new List<uint>();
			farm.OnLevelUp += e => levels.Add(e.Level);
			FarmMoney money = farm.Money;
			farm.EarnXp(farm.Experience.ExperienceToNextLevel, null);
			Assert.Equal(new uint[] { 2 }, levels);
			Assert.Equal(money + GameGlobals.LevelUpReward(2), farm.Money);
			Assert.Equal(new FarmMoney(2000, 10, 0, 0), GameGlobals.LevelUpReward(2));
		}

		// A visitor's move into the house and out, as the network replays it.
		[Fact]
		public void PlayerEntersAndLeavesTheHouse()
		{
			HouseBuilding house = BuiltHouse();
			RemotePlayerScript guest = RemotePlayer(new Vector3(1, 0, 1));
			var ended = new List<bool>();
			guest.OnEndHouseTransition += (p, inside) => ended.Add(inside);

			guest.EnterHouse(house);
			Assert.Equal(PlayerScript.PlayerState.HouseTransition, guest.State);
			Assert.False(guest.IsInHouse);
			RunFrames(0.6f);
			Assert.True(guest.IsInHouse);
			Assert.Same(house, guest.House);
			Assert.Equal(GameGlobals.House_BaseChunkPosition + house.HouseData.ChunkDefinition.PlayerStartPosition, guest.transform.position);
			Assert.Equal(house.Id, new PlayerSpawnInfo(guest).HouseId);

			guest.ExitHouse();
			RunFrames(0.6f);
			Assert.False(guest.IsInHouse);
			Assert.Null(guest.House);
			Assert.Equal(house.ExitPosition, guest.transform.position);
			Assert.Equal(new[] { true, false }, ended);
		}

		// The message that the welcome message screen stores is saved with the farm and comes back on load.
		[Fact]
		public void WelcomeMessageSetByTheOwnerIsSaved()
		{
			Assert.False(farm.WelcomeMessage.IsValid);
			var lines = new WelcomeMessage.WelcomeMessageLineData[WelcomeMessage.MaxLinesCount];
			lines[0] = new WelcomeMessage.WelcomeMessageLineData(WelcomeMessageManager.GetLine("Hello"));
			lines[2] = new WelcomeMessage.WelcomeMessageLineData(WelcomeMessageManager.GetLine("PleaseWaterCrops"));
			farm.SetWelcomeMessage(new WelcomeMessage(lines));

			Assert.Equal(FarmData.SaveError.None, farm.Save(false));
			RunUntil(() => !farm.SavePending);
			FarmData reloaded = null;
			FarmManager.Instance.Farms[0].LoadFarm((data, ok) => reloaded = ok ? data : null);
			RunUntil(() => reloaded != null);
			Assert.Equal(2, reloaded.WelcomeMessage.Lines.Count);
			Assert.Equal("Hello!\nPlease water the crops.", reloaded.WelcomeMessage.GetText());
		}

		// The farm's answers that the shop shows per item.
		[Fact]
		public void ShopItemsAreLockedOrBuyableByTheFarmsState()
		{
			BuildingDefinition market = Item<BuildingDefinition>("BuildingMarket");
			BuildingDefinition farmhand = Item<BuildingDefinition>("BuildingFarmhand");
			DecorationDefinition scarecrow = Item<DecorationDefinition>("DecorationScarecrow");
			Assert.Equal(UnlockState.Locked_Level, farm.IsUnlocked(farmhand));
			Assert.False(farm.CanBuy(owner, farmhand, out FarmMoney price, out reason));
			Assert.Equal(FailedActionReason.XpLevelNeeded, reason);
			Assert.Equal(UnlockState.Locked_Event, farm.IsUnlocked(scarecrow));
			Assert.Equal(UnlockState.Unlocked, farm.IsUnlocked(market));
			Assert.True(farm.CanBuy(owner, market, out price, out reason));
			Assert.Equal(market.Price, price);

			LevelUpTo(3);
			Assert.Equal(UnlockState.Unlocked, farm.IsUnlocked(farmhand));
			Place("BuildingMarket", Tile(14, 4));
			Assert.False(farm.CanBuy(owner, market, out price, out reason));
			Assert.Equal(FailedActionReason.TooManyItems, reason);
			farm.TryBuy(new FarmMoney(coins: farm.Money.Coins), owner);
			Assert.False(farm.CanBuy(owner, farmhand, out price, out reason));
			Assert.Equal(FailedActionReason.NotEnoughMoney, reason);
		}
	}
}
