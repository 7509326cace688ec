using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lorrevia.Game;
using Lorrevia.Game.Awards;
using Lorrevia.Game.Network;
using Lorrevia.Game.Scores;
using Lorrevia.Game.Stats;
using Lorrevia.Game.Steam;
using Lorrevia.Game.Steam.Network;
using Lorrevia.Game.Storage;
using Lorrevia.Utils;
using UnityEngine;
using Xunit;

namespace Lorrevia.Tests
{
	// The Steam platform layer on the Steamworks stand-in, started the way BaseGameInit.InitializePlatform starts it.
	public class SteamPlatformTests : IDisposable
	{
		const string UserId = "76561190000000042";
		readonly string steamDir = Directory.CreateTempSubdirectory("lorrevia-steam").FullName;
		readonly string dataDir = Directory.CreateTempSubdirectory("lorrevia-data").FullName;
		readonly PlatformPump pump;

		readonly Dictionary<string, string> settings = new Dictionary<string, string>();

		public SteamPlatformTests()
		{
			Set("LORREVIA_STEAM_DIR", steamDir);
			Set("LORREVIA_DATA_DIR", dataDir);
			Set("LORREVIA_STEAM_APPID", null);
			Set("LORREVIA_STEAM_USER_ID", UserId);
			Set("LORREVIA_STEAM_USER_NAME", "Tester");
			Set("LORREVIA_EXTERNAL_IP_URL", "http://127.0.0.1:9/");
			EngineLoop.Reset();
			pump = new GameObject("GameInit").AddComponent<PlatformPump>();
			StartPlatform();
		}

		public void Dispose()
		{
			if (PlatformInterface.Instance != null)
				PlatformInterface.Instance.Dispose();
			if (StorageManager.Instance != null)
				StorageManager.Instance.Dispose();
			EngineLoop.Reset();
			foreach (KeyValuePair<string, string> setting in settings)
				Environment.SetEnvironmentVariable(setting.Key, setting.Value);
			Directory.Delete(steamDir, true);
			Directory.Delete(dataDir, true);
		}

		void Set(string name, string value)
		{
			settings[name] = Environment.GetEnvironmentVariable(name);
			Environment.SetEnvironmentVariable(name, value);
		}

		// BaseGameInit.InitializePlatform's steps (GameInit's app id is 0, the stand-in's default).
		void StartPlatform()
		{
			Assert.Equal(SteamPlatformInterface.InitResult.Correct, SteamPlatformInterface.Init(pump, 0));
			SteamNetworkInterface.Init();
			PlatformInterface.Instance.InitStatManager();
			PlatformInterface.Instance.InitAwardManager();
			PlatformInterface.Instance.InitDLCManager();
			ISignedInGamer mainGamer = PlatformInterface.Instance.GetGamer(PlayerIndex.One);
			bool ready = false;
			StorageManager.Instance.AskForStorageDevice(mainGamer.PlayerIndex, (device, who) => ready = device != null);
			Assert.True(ready);
		}

		void RunCoroutine(IEnumerator routine)
		{
			PlayerRun.RunCoroutine(pump, routine);
		}

		[Fact]
		public void StatAndAchievementAreStoredAcrossRestarts()
		{
			ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(PlayerIndex.One);
			AwardManager.Instance.UnlockAward(PlayerIndex.One, GameAwardIds.CustomizeAvatar);
			StatManager.Instance.CreatePlayerStat(StatManager.Instance.Stats[GameStatIds.DistanceWalked], gamer).IncValue(250);
			AwardManager.Instance.Save();
			StatManager.Instance.Save();

			PlatformInterface.Instance.Dispose();
			StartPlatform();
			gamer = PlatformInterface.Instance.GetGamer(PlayerIndex.One);
			Assert.True(AwardManager.Instance.CreateAwardProgress(AwardManager.Instance.Awards[GameAwardIds.CustomizeAvatar]).IsUnlocked);
			Assert.False(AwardManager.Instance.CreateAwardProgress(AwardManager.Instance.Awards[GameAwardIds.CustomizeTractor]).IsUnlocked);
			Assert.Equal(250, StatManager.Instance.CreatePlayerStat(StatManager.Instance.Stats[GameStatIds.DistanceWalked], gamer).IntValue);
		}

		[Fact]
		public void SubmittedScoreIsReadBackAroundThePlayer()
		{
			ILeaderboard board = null;
			PlatformInterface.Instance.LeaderboardManager.RequestLeaderboard(PlayerIndex.One, "FarmLevel", ScoreLocations.Global, ScorePeriod.AllTime, null, (lb, result, p) => board = lb);
			PlayerRun.RunUntil(() => board != null);
			board.SubmitScore(PlayerIndex.One, 1234, new List<int> { 7 });
			List<ILeaderboardEntry> entries = null;
			board.RequestScoresAroundPlayer(PlayerIndex.One, 1, 1, null, (lb, result, list, first, count, p) => entries = list.ToList());
			PlayerRun.RunUntil(() => entries != null);
			ILeaderboardEntry entry = Assert.Single(entries);
			Assert.Equal(1234, entry.Score);
			Assert.Equal(0, entry.GlobalRank);
			Assert.Equal("Tester", entry.Gamertag);
		}

		[Fact]
		public void CreatedLobbyIsFoundBySearchConditions()
		{
			List<ISignedInGamer> players = new List<ISignedInGamer> { PlatformInterface.Instance.GetGamer(PlayerIndex.One) };
			ISessionProperties properties = NetworkInterface.Instance.CreateSessionProperties();
			properties[0] = 79;
			properties[1] = 12;
			Future<ISession, SessionJoinError, long> created = new Future<ISession, SessionJoinError, long>();
			RunCoroutine(NetworkInterface.Instance.Create(SessionType.Multiplayer, SessionVisibility.Public, players, 16, properties, true, created));
			Assert.NotNull(created.Value);
			Assert.True(created.Value.IsHost);
			// A private lobby with the same properties is found through friends only, not by the search.
			Future<ISession, SessionJoinError, long> hidden = new Future<ISession, SessionJoinError, long>();
			RunCoroutine(NetworkInterface.Instance.Create(SessionType.Multiplayer, SessionVisibility.Private, players, 16, properties, true, hidden));

			SessionFindProperties find = new SessionFindProperties();
			find[0] = new FindCondition(FindCondition.Conditions.Equals, 79);
			find[1] = new FindCondition(FindCondition.Conditions.GreaterOrEqual, 10);
			Future<IAvailableSessionCollection> found = new Future<IAvailableSessionCollection>();
			RunCoroutine(NetworkInterface.Instance.Find(SessionType.Multiplayer, SearchRange.Far, players, find, found));
			IAvailableSession session = Assert.Single(found.Value);
			Assert.Equal(((SteamSession)created.Value).Lobby, ((SteamAvailableSession)session).Lobby);
			Assert.Equal(12, ((SteamAvailableSession)session).SessionProperties[1]);
			Assert.Equal("Tester", ((SteamAvailableSession)session).HostGamer.Gamertag);

			// Made fully public by its host, the private lobby is found as well.
			((SteamSession)hidden.Value).ChangeVisibility(SessionVisibility.PublicPublic);
			RunCoroutine(NetworkInterface.Instance.Find(SessionType.Multiplayer, SearchRange.Far, players, find, found));
			Assert.Equal(2, found.Value.Count());

			// A condition the lobby does not meet leaves it out.
			find[1] = new FindCondition(FindCondition.Conditions.Greater, 12);
			RunCoroutine(NetworkInterface.Instance.Find(SessionType.Multiplayer, SearchRange.Far, players, find, found));
			Assert.Empty(found.Value);
		}
	}
}
