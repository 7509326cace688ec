using System.Linq;
using Config;
using Logic.Events;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Mode;
using Lorrevia.Utils;
using UnityEngine;
using Xunit;

namespace Lorrevia.Tests
{
	// The platform (SteamStorageTest) with the catalogs loaded as GameInit.Preload loads them; the profile (config.xml,
	// farms.xml) is opened as PressAToStart.PlayerChosen opens it.
	public abstract class ProfileTest : SteamStorageTest
	{
		protected ProfileTest()
		{
			ShopManager.RefreshCollection();
			CharacterManager.RefreshCollection();
			VehicleManager.RefreshCollection();
			PetManager.RefreshCollection();
			EventManager.RefreshCollection();
			QuestLoreData.Preload();
			DLCManager.RefreshCollection();
		}

		public override void Dispose()
		{
			WaitForStorage();
			FarmManager.ClearInstance();
			base.Dispose();
		}

		// The farm index of the main player, once GameConfig.InitInstance has started their config.
		protected static void OpenProfile()
		{
			FarmManager.Initialize(PlayerIndex.One);
			RunUntil(() => GameConfig.Initialized && FarmManager.Instance.Initialized);
		}

		protected static LocalPlayerSelection Selection(PlayerPermissions permissions, bool isFarmOwner)
		{
			FarmManager manager = FarmManager.Instance;
			return new LocalPlayerSelection(PlayerIndex.One, isFarmOwner, 0, manager.Avatar, manager.PlayerExperience, manager.PlayerEffort, permissions, new PlayerSpawnInfo(Vector3.zero, 0));
		}

		// A player on the farm as StageScript.LoadPlayer makes one (the GameObject stays inactive: no frame runs it).
		protected static LocalPlayerScript Player(PlayerPermissions permissions, bool isFarmOwner)
		{
			GameObject go = new GameObject("Player");
			go.SetActive(false);
			LocalPlayerScript player = go.AddComponent<LocalPlayerScript>();
			player.SetSelection(Selection(permissions, isFarmOwner));
			return player;
		}
	}

	// A farm made by the new-farm path (FarmManager.CreateFarm, then the header's LoadFarm) from the shipped Resources
	// data, and its owner.
	public abstract class FarmTest : ProfileTest
	{
		protected readonly FarmData farm;
		protected readonly PlayerScript owner;
		protected FailedActionReason reason;

		protected FarmTest()
		{
			WelcomeMessageManager.Preload();
			GameConfig.InitInstance(PlayerIndex.One);
			OpenProfile();

			Assert.True(FarmManager.Instance.CreateFarm("Test Farm", out LocalFarmHeader header));
			FarmData loaded = null;
			header.LoadFarm((data, ok) => loaded = ok ? data : null);
			RunUntil(() => loaded != null);
			farm = loaded;
			owner = Player(PlayerPermissions.Full, true);
		}

		protected static T Item<T>(string fullId) where T : FarmItemDefinition
		{
			T item = ShopManager.GetFarmItem<T>(fullId);
			Assert.NotNull(item);
			return item;
		}

		// A tile of the start chunk (the unlocked middle chunk).
		protected FarmTile Tile(int x, int y)
		{
			return farm.GetTile(new FarmTileId(GameGlobals.InitialChunk, new Int2(x, y)));
		}

		// A cottage placed at (8, 4) by the owner and built step by step.
		protected HouseBuilding BuiltHouse()
		{
			FarmTile tile = Tile(8, 4);
			Assert.True(farm.Work(owner, true, tile, WorkType.Place, out reason, Item<HouseDefinition>("HouseCottage"), 0));
			HouseBuilding house = farm.Buildings.OfType<HouseBuilding>().Single();
			while (!house.IsComplete)
			{
				farm.Tick(house.Definition.ConstructionStepInterval);
				if (!house.IsComplete)
					Assert.True(farm.Work(owner, true, tile, WorkType.Harvest, out reason, null, 0));
			}
			return house;
		}
	}
}
