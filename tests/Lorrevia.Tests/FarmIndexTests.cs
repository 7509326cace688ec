using System.Collections.Generic;
using System.IO;
using System.Linq;
using Config;
using Logic.Farm;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Utils;
using Xunit;

namespace Lorrevia.Tests
{
	// The farm index farms.xml (FarmManager, LocalFarmHeader), a new farm (FarmManager.CreateFarm,
	// which builds it through FarmData.InitializeFarm), the farm file (gzip JSON, with its .bak) and the network copy
	// (FarmData.ToBinary/FromBinary); catalogs loaded as GameInit.Preload loads them, the profile as
	// PressAToStart.PlayerChosen opens it.
	public class FarmIndexTests : ProfileTest
	{
		public FarmIndexTests()
		{
			WelcomeMessageManager.Preload();
			GameConfig.InitInstance(PlayerIndex.One);
			WaitForStorage();
			OpenProfile();
		}

		/// <summary>
		/// Waits so the new farm's files are stored before the test reads them.
		/// </summary>
		static LocalFarmHeader CreateFarm(string name)
		{
			Assert.True(FarmManager.Instance.CreateFarm(name, out LocalFarmHeader header));
			WaitForStorage();
			return header;
		}

		static FarmData Load(LocalFarmHeader header)
		{
			bool done = false, success = false;
			// LoadFarm returns the farm at once, but it is usable only after the callback reports
			// success.
			FarmData farm = header.LoadFarm((data, ok) => { done = true; success = ok; });
			RunUntil(() => done);
			Assert.True(success);
			return farm;
		}

		static void Save(FarmData farm, bool backup)
		{
			Assert.Equal(FarmData.SaveError.None, farm.Save(backup));
			// Save only queues the write; SavePending stays set until it is stored.
			RunUntil(() => !farm.SavePending);
		}

		[Fact]
		public void NewFarmIsBuiltAndSaved()
		{
			// The name is trimmed and the first farm takes slot 0, stored as farm_0.data.
			LocalFarmHeader header = CreateFarm("  Sunny Acres  ");
			Assert.Equal("Sunny Acres", header.Name);
			Assert.Equal(0, header.Slot);
			Assert.Equal(PlayMode.Online, header.PlayMode);
			Assert.False(GameConfig.GameConfigSection.ShowTutorial);
			StoredFile("farm_0.data");

			FarmData farm = Load(header);
			Assert.Equal(2000, farm.Money.Coins);
			Assert.Equal(10, farm.Money.Bills);
			Assert.Equal(Season.Spring, farm.CurrentSeason);
			Assert.True(farm.GetChunk(new Int2(GameGlobals.FarmChunkSize.x / 2, GameGlobals.FarmChunkSize.y / 2)).IsUnlocked);
			Assert.False(farm.GetChunk(Int2.Zero).IsUnlocked);
			Assert.Equal(2000, header.Money.Coins);
		}

		[Fact]
		public void FarmIndexIsSavedAndLoadedBack()
		{
			LocalFarmHeader header = CreateFarm("Sunny Acres");
			// The gamer comes from an "id:name" string; the ban, favourite and recent lists key on
			// the id alone.
			IGamer friend = PlatformInterface.Instance.ReadGamer(PlayerIndex.One, "76561190000000077:Friend");
			header.SetPermissions(PlayMode.Public, PlayerPermissions.Plant, PlayerPermissions.Quests);
			header.SetUserPermissions(friend, PlayerPermissions.Build);
			FarmManager.Instance.BanPlayer(PlatformInterface.Instance.ReadGamer(PlayerIndex.One, "76561190000000078:Rude"));
			FarmManager.Instance.ToggleFavorite("76561190000000077", "Friend");
			FarmManager.Instance.AddRecentPlayer("76561190000000077");
			FarmManager.Instance.Save();

			WaitForStorage();
			// Reopening the profile reads farms.xml back, so every check below is on what the
			// index stored.
			OpenProfile();
			LocalFarmHeader loaded = Assert.Single(FarmManager.Instance.Farms);
			Assert.Equal("Sunny Acres", loaded.Name);
			Assert.Equal(PlayMode.Public, loaded.PlayMode);
			Assert.Equal(header.LastSave, loaded.LastSave);
			Assert.Equal(header.Money, loaded.Money);
			// The last argument of SetPermissions sets the public permissions.
			Assert.Equal(PlayerPermissions.Quests, loaded.PublicPermissions);
			Assert.Equal(PlayerPermissions.Build, loaded.GetPermissionsForPlayer(friend, out bool specific));
			Assert.True(specific);
			Assert.Equal(PlayerPermissions.Owner, loaded.GetPermissionsForPlayer(PlatformInterface.Instance.GetGamer(PlayerIndex.One)));
			Assert.True(FarmManager.Instance.BannedPlayers.ContainsKey("76561190000000078"));
			Assert.True(FarmManager.Instance.IsFavorite("76561190000000077"));
			Assert.Equal(new[] { "76561190000000077" }, FarmManager.Instance.RecentPlayers);
			// The loaded header is handed back for its slot, not replaced by a new one.
			Assert.Same(loaded, FarmManager.Instance.GetOrCreateFarm(0));
		}

		[Fact]
		public void LostIndexIsRebuiltFromFarmFiles()
		{
			CreateFarm("First");
			CreateFarm("Second");
			// With farms.xml gone, the index is rebuilt from farm_0.data and farm_1.data, each
			// named Recover_<slot>.
			File.Delete(StoredFile("farms.xml"));

			WaitForStorage();
			OpenProfile();
			Assert.Equal(new[] { 0, 1 }, FarmManager.Instance.Farms.Select(f => f.Slot).OrderBy(s => s));
			LocalFarmHeader recovered = FarmManager.Instance.GetSlot(1);
			Assert.Equal("Recover_1", recovered.Name);
			Assert.Equal(2000, recovered.Money.Coins);
			Assert.Equal(LocalFarmHeader.DataVersion, recovered.Version);
			Assert.Equal(2000, Load(recovered).Money.Coins);
		}

		[Fact]
		public void SavedFarmLoadsBackEqual()
		{
			LocalFarmHeader header = CreateFarm("Sunny Acres");
			FarmData farm = Load(header);
			farm.EarnMoney(new FarmMoney(coins: 345, medals: 2), null);
			farm.EarnXp(150, null, false);
			Save(farm, false);

			FarmData loaded = Load(header);
			Assert.Equal(farm.Money, loaded.Money);
			Assert.Equal(farm.Experience.Level, loaded.Experience.Level);
			Assert.Equal(farm.Experience.Progress, loaded.Experience.Progress);
			Assert.Equal(farm.ActiveQuests.Count, loaded.ActiveQuests.Count);
			Assert.Equal(farm.Money, header.Money);
			using (var gzip = new System.IO.Compression.GZipStream(File.OpenRead(StoredFile("farm_0.data")), System.IO.Compression.CompressionMode.Decompress))
			using (var text = new StreamReader(gzip))
			{
				// The farm file is gzip-compressed JSON that opens with its version.
				Assert.StartsWith("{\"Version\":79", text.ReadToEnd());
			}
		}

		[Fact]
		public void DamagedFarmFileLoadsFromBackup()
		{
			LocalFarmHeader header = CreateFarm("Sunny Acres");
			FarmData farm = Load(header);
			farm.EarnMoney(new FarmMoney(coins: 345), null);
			Save(farm, true);
			File.WriteAllText(StoredFile("farm_0.data"), "not a farm");

			// 2000 + 345: the backup made by this save already holds the earned coins.
			Assert.Equal(2345, Load(header).Money.Coins);
		}

		[Fact]
		public void BinaryCopyRoundTrips()
		{
			FarmData farm = Load(CreateFarm("Sunny Acres"));
			farm.EarnMoney(new FarmMoney(coins: 345), null);
			byte[] data = farm.ToBinary();

			FarmData copy = FarmData.FromBinary(new MemoryStream(data));
			Assert.False(copy.IsLocal);
			Assert.Equal(farm.Money, copy.Money);
			Assert.Equal(data, copy.ToBinary());
		}

		// FarmManager.CreateFarm: a blank name is refused and a long one is cut to 40 characters; a deleted farm's
		// slot and file are freed for the next farm.
		[Fact]
		public void FarmNamesAndSlotsFollowTheIndexRules()
		{
			Assert.False(FarmManager.Instance.CreateFarm("   ", out LocalFarmHeader none));
			Assert.Null(none);
			LocalFarmHeader first = CreateFarm(new string('a', 50));
			Assert.Equal(40, first.Name.Length);
			CreateFarm("Second");

			Assert.True(FarmManager.Instance.DeleteFarm(first));
			WaitForStorage();
			// The search covers every folder under steamDir, so the file is gone from all of them.
			Assert.Empty(Directory.GetFiles(steamDir, "farm_0.data", SearchOption.AllDirectories));
			// Third takes the freed slot 0 rather than slot 2.
			Assert.Equal(0, CreateFarm("Third").Slot);
		}

		// The persistent recent-player list keeps the 25 latest, oldest first, without repeats.
		[Fact]
		public void RecentPlayersKeepTheLatestTwentyFive()
		{
			for (int i = 0; i < 27; i++)
				FarmManager.Instance.AddRecentPlayer("7656119000000" + (1000 + i));
			FarmManager.Instance.AddRecentPlayer("76561190000001005");

			List<string> recent = FarmManager.Instance.RecentPlayers.ToList();
			Assert.Equal(25, recent.Count);
			// Ids 1000 to 1026 leave 1002 to 1026; adding 1005 again moves it to the end, so 1002
			// stays first.
			Assert.Equal("76561190000001002", recent[0]);
			Assert.Equal("76561190000001005", recent[24]);
			Assert.Single(recent, id => id == "76561190000001005");
		}
	}
}
