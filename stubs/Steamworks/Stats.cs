// Stand-in for Steamworks.NET / the Steam client: stats, achievements and leaderboards (kept by the stand-in and
// saved in the storage folder), and remote storage (a local folder per app id and user id).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Steamworks
{
	public static class SteamUserStats
	{
		internal sealed class UserData
		{
			public Dictionary<string, int> Stats = new Dictionary<string, int>();
			public Dictionary<string, bool> Achievements = new Dictionary<string, bool>();
		}

		internal sealed class Score
		{
			public ulong User;
			public int Value;
			public int[] Details = Array.Empty<int>();
			public long Order;
			public ulong Ugc = UGCHandle_t.Invalid.m_UGCHandle;
		}

		internal sealed class Board
		{
			public string Name;
			public ELeaderboardSortMethod Sort;
			public ELeaderboardDisplayType Display;
			public List<Score> Scores = new List<Score>();
		}

		/// <summary>What Steam's servers keep for the app: leaderboards, and the names of the users seen.</summary>
		internal sealed class ServerData
		{
			public Dictionary<ulong, string> Names = new Dictionary<ulong, string>();
			public List<Board> Leaderboards = new List<Board>();
			public long Order;
		}

		private sealed class Download
		{
			public LeaderboardEntry_t[] Entries;
			public int[][] Details;
		}

		private static readonly object gate = new object();
		private static UserData user = new UserData();
		private static ServerData server = new ServerData();
		private static readonly Dictionary<ulong, Download> downloads = new Dictionary<ulong, Download>();
		private static ulong lastDownload;

		private static string UserFile => Path.Combine(SteamStandIn.UserFolder, "stats.json");
		private static string ServerFile => Path.Combine(SteamStandIn.AppFolder, "server.json");

		/// <summary>Reads the signed-in user's stats and the app's leaderboards (at SteamAPI.Init).</summary>
		internal static void Load()
		{
			lock (gate)
			{
				user = SteamStandIn.Load<UserData>(UserFile);
				server = SteamStandIn.Load<ServerData>(ServerFile);
				server.Names[SteamStandIn.UserId.m_SteamID] = SteamStandIn.UserName;
				SteamStandIn.Save(ServerFile, server);
			}
		}

		internal static string KnownName(CSteamID id)
		{
			lock (gate)
				return server.Names.TryGetValue(id.m_SteamID, out string name) ? name : null;
		}

		#region Stats and achievements
		// No schema: any stat or achievement name is valid. Values change in memory; StoreStats saves them.

		public static SteamAPICall_t RequestUserStats(CSteamID steamIDUser)
		{
			SteamStandIn.Check();
			return Dispatcher.Start(new UserStatsReceived_t());
		}

		public static bool GetStat(string pchName, out int pData)
		{
			SteamStandIn.Check();
			lock (gate)
				user.Stats.TryGetValue(pchName ?? string.Empty, out pData);
			return !string.IsNullOrEmpty(pchName);
		}

		public static bool SetStat(string pchName, int nData)
		{
			SteamStandIn.Check();
			if (string.IsNullOrEmpty(pchName))
				return false;
			lock (gate)
				user.Stats[pchName] = nData;
			return true;
		}

		public static bool StoreStats()
		{
			SteamStandIn.Check();
			lock (gate)
				SteamStandIn.Save(UserFile, user);
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			SteamStandIn.Check();
			lock (gate)
				user.Achievements.TryGetValue(pchName ?? string.Empty, out pbAchieved);
			return !string.IsNullOrEmpty(pchName);
		}

		/// <summary>Only the local user's achievements are known.</summary>
		public static bool GetUserAchievement(CSteamID steamIDUser, string pchName, out bool pbAchieved)
		{
			if (steamIDUser == SteamStandIn.User)
				return GetAchievement(pchName, out pbAchieved);
			pbAchieved = false;
			return false;
		}

		public static bool SetAchievement(string pchName) => SetAchieved(pchName, true);

		public static bool ClearAchievement(string pchName) => SetAchieved(pchName, false);

		private static bool SetAchieved(string name, bool achieved)
		{
			SteamStandIn.Check();
			if (string.IsNullOrEmpty(name))
				return false;
			lock (gate)
				user.Achievements[name] = achieved;
			return true;
		}

		/// <summary>Logs the progress notification; false once the achievement is unlocked.</summary>
		public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
		{
			if (!GetAchievement(pchName, out bool achieved) || achieved)
				return false;
			SteamStandIn.Log("Achievement progress " + pchName + ": " + nCurProgress + "/" + nMaxProgress);
			return true;
		}

		/// <summary>The achievements known so far: those ever set or cleared.</summary>
		public static uint GetNumAchievements()
		{
			SteamStandIn.Check();
			lock (gate)
				return (uint)user.Achievements.Count;
		}

		public static string GetAchievementName(uint iAchievement)
		{
			SteamStandIn.Check();
			lock (gate)
				return iAchievement < user.Achievements.Count ? user.Achievements.Keys.ElementAt((int)iAchievement) : string.Empty;
		}

		/// <summary>Without a schema the display name is the API name; other attributes are empty.</summary>
		public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
		{
			SteamStandIn.Check();
			return pchKey == "name" ? pchName ?? string.Empty : string.Empty;
		}

		public static SteamAPICall_t RequestGlobalStats(int nHistoryDays)
		{
			SteamStandIn.Check();
			return Dispatcher.Start(new GlobalStatsReceived_t());
		}

		/// <summary>The total of the stat over every user's stored stats in the storage folder.</summary>
		public static bool GetGlobalStat(string pchStatName, ref long pData)
		{
			SteamStandIn.Check();
			long total = 0;
			foreach (string folder in Directory.GetDirectories(SteamStandIn.AppFolder))
			{
				var stored = SteamStandIn.Load<UserData>(Path.Combine(folder, "stats.json"));
				if (stored.Stats.TryGetValue(pchStatName, out int value))
					total += value;
			}
			pData = total;
			return true;
		}
		#endregion

		#region Leaderboards
		// A handle is the board's index in the list plus one; 0 means "no board".

		private static Board GetBoard(SteamLeaderboard_t handle)
		{
			ulong index = handle.m_SteamLeaderboard;
			return index >= 1 && index <= (ulong)server.Leaderboards.Count ? server.Leaderboards[(int)index - 1] : null;
		}

		/// <summary>Best first; equal scores keep the order they were reached in.</summary>
		private static List<Score> Ranked(Board board)
		{
			return (board.Sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending
				? board.Scores.OrderBy(s => s.Value) : board.Scores.OrderByDescending(s => s.Value)).ThenBy(s => s.Order).ToList();
		}

		public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
		{
			SteamStandIn.Check();
			ulong handle = 0;
			if (!string.IsNullOrEmpty(pchLeaderboardName) && pchLeaderboardName.Length <= 128)
				lock (gate)
				{
					int index = server.Leaderboards.FindIndex(b => b.Name == pchLeaderboardName);
					if (index < 0)
					{
						server.Leaderboards.Add(new Board { Name = pchLeaderboardName, Sort = eLeaderboardSortMethod, Display = eLeaderboardDisplayType });
						index = server.Leaderboards.Count - 1;
						SteamStandIn.Save(ServerFile, server);
					}
					handle = (ulong)index + 1;
				}
			return Dispatcher.Start(new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t(handle) });
		}

		public static string GetLeaderboardName(SteamLeaderboard_t hSteamLeaderboard)
		{
			SteamStandIn.Check();
			lock (gate)
				return GetBoard(hSteamLeaderboard)?.Name ?? string.Empty;
		}

		public static int GetLeaderboardEntryCount(SteamLeaderboard_t hSteamLeaderboard)
		{
			SteamStandIn.Check();
			lock (gate)
				return GetBoard(hSteamLeaderboard)?.Scores.Count ?? 0;
		}

		/// <summary>KeepBest keeps a better earlier score; ForceUpdate always replaces it. At most 64 details are kept.</summary>
		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			ulong me = SteamStandIn.User.m_SteamID;
			var result = new LeaderboardScoreUploaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore };
			lock (gate)
			{
				Board board = GetBoard(hSteamLeaderboard);
				if (board != null)
				{
					Score score = board.Scores.Find(s => s.User == me);
					bool better = score == null || (board.Sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? nScore < score.Value : nScore > score.Value);
					if (better || eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate)
					{
						if (score == null)
							board.Scores.Add(score = new Score { User = me });
						result.m_bScoreChanged = (byte)(better || score.Value != nScore ? 1 : 0);
						if (score.Value != nScore || better)
							score.Order = ++server.Order;
						score.Value = nScore;
						int count = Math.Max(0, Math.Min(Math.Min(cScoreDetailsCount, 64), pScoreDetails?.Length ?? 0));
						score.Details = pScoreDetails == null ? Array.Empty<int>() : pScoreDetails.Take(count).ToArray();
						SteamStandIn.Save(ServerFile, server);
					}
					result.m_bSuccess = 1;
				}
			}
			return Dispatcher.Start(result);
		}

		/// <summary>
		/// Global: ranks nRangeStart..nRangeEnd (1-based). GlobalAroundUser: offsets from the user's rank, moved to stay
		/// inside the board (nothing if the user has no score). Friends: the user and friends (there are none).
		/// </summary>
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			ulong me = SteamStandIn.User.m_SteamID;
			var download = new Download();
			lock (gate)
			{
				Board board = GetBoard(hSteamLeaderboard);
				List<Score> ranked = board == null ? new List<Score>() : Ranked(board);
				int userIndex = ranked.FindIndex(s => s.User == me);
				int first = 0, count = 0;
				switch (eLeaderboardDataRequest)
				{
				case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
					first = Math.Max(1, nRangeStart) - 1;
					count = nRangeEnd - first;
					break;
				case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
					if (userIndex >= 0 && nRangeEnd >= nRangeStart)
					{
						count = Math.Min(nRangeEnd - nRangeStart + 1, ranked.Count);
						first = Math.Max(0, Math.Min(userIndex + nRangeStart, ranked.Count - count));
					}
					break;
				case ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
					first = userIndex;
					count = userIndex >= 0 ? 1 : 0;
					break;
				}
				var rows = Enumerable.Range(Math.Max(0, first), Math.Max(0, Math.Min(count, ranked.Count - first))).ToList();
				download.Entries = rows.Select(i => new LeaderboardEntry_t
				{
					m_steamIDUser = new CSteamID(ranked[i].User),
					m_nGlobalRank = i + 1,
					m_nScore = ranked[i].Value,
					m_hUGC = new UGCHandle_t(ranked[i].Ugc)
				}).ToArray();
				download.Details = rows.Select(i => (int[])ranked[i].Details.Clone()).ToArray();
				downloads[++lastDownload] = download;
				downloads.Remove(lastDownload - 16);
				return Dispatcher.Start(new LeaderboardScoresDownloaded_t
				{
					m_hSteamLeaderboard = hSteamLeaderboard,
					m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(lastDownload),
					m_cEntryCount = download.Entries.Length
				});
			}
		}

		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			SteamStandIn.Check();
			pLeaderboardEntry = default(LeaderboardEntry_t);
			lock (gate)
			{
				if (!downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out Download download) || index < 0 || index >= download.Entries.Length)
					return false;
				pLeaderboardEntry = download.Entries[index];
				if (pDetails != null)
					Array.Copy(download.Details[index], pDetails, Math.Min(Math.Min(cDetailsMax, pDetails.Length), download.Details[index].Length));
				return true;
			}
		}

		/// <summary>Links a shared file to the user's entry. FileShare never succeeds here, so no call result is made.</summary>
		public static SteamAPICall_t AttachLeaderboardUGC(SteamLeaderboard_t hSteamLeaderboard, UGCHandle_t hUGC)
		{
			ulong me = SteamStandIn.User.m_SteamID;
			lock (gate)
			{
				Score score = GetBoard(hSteamLeaderboard)?.Scores.Find(s => s.User == me);
				if (score != null)
				{
					score.Ugc = hUGC.m_UGCHandle;
					SteamStandIn.Save(ServerFile, server);
				}
			}
			return SteamAPICall_t.Invalid;
		}
		#endregion
	}

	/// <summary>Steam Cloud files: a local folder, LORREVIA_STEAM_DIR/&lt;app id&gt;/&lt;user id&gt;/remote.</summary>
	public static class SteamRemoteStorage
	{
		private const int MaxFileSize = 100 * 1024 * 1024;

		/// <summary>The file's path, or null for a name that would leave the folder.</summary>
		private static string PathOf(string name)
		{
			SteamStandIn.Check();
			string root = Path.Combine(SteamStandIn.UserFolder, "remote") + Path.DirectorySeparatorChar;
			if (string.IsNullOrEmpty(name) || name.Length > 260 || Path.IsPathRooted(name))
				return null;
			string path = Path.GetFullPath(Path.Combine(root, name));
			return path.StartsWith(root, StringComparison.Ordinal) ? path : null;
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			string path = PathOf(pchFile);
			if (path == null || pvData == null || cubData < 0 || cubData > pvData.Length || cubData > MaxFileSize)
				return false;
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
					stream.Write(pvData, 0, cubData);
				return true;
			}
			catch (IOException e)
			{
				SteamStandIn.Warn("FileWrite " + pchFile + ": " + e.Message);
				return false;
			}
		}

		/// <summary>The write is local, so the call is complete when this returns.</summary>
		public static SteamAPICall_t FileWriteAsync(string pchFile, byte[] pvData, uint cubData)
		{
			bool ok = cubData <= int.MaxValue && FileWrite(pchFile, pvData, (int)cubData);
			return Dispatcher.Start(new RemoteStorageFileWriteAsyncComplete_t { m_eResult = ok ? EResult.k_EResultOK : EResult.k_EResultFail }, true);
		}

		/// <summary>Reads up to cubDataToRead bytes; 0 if the file is missing.</summary>
		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			string path = PathOf(pchFile);
			if (path == null || pvData == null || !File.Exists(path))
				return 0;
			try
			{
				using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, System.IO.FileShare.Read))
				{
					int wanted = Math.Max(0, Math.Min(cubDataToRead, pvData.Length)), read = 0, n;
					while (read < wanted && (n = stream.Read(pvData, read, wanted - read)) > 0)
						read += n;
					return read;
				}
			}
			catch (IOException e)
			{
				SteamStandIn.Warn("FileRead " + pchFile + ": " + e.Message);
				return 0;
			}
		}

		public static bool FileExists(string pchFile)
		{
			string path = PathOf(pchFile);
			return path != null && File.Exists(path);
		}

		public static int GetFileSize(string pchFile)
		{
			string path = PathOf(pchFile);
			return path != null && File.Exists(path) ? (int)new FileInfo(path).Length : 0;
		}

		public static bool FileDelete(string pchFile)
		{
			if (!FileExists(pchFile))
				return false;
			File.Delete(PathOf(pchFile));
			return true;
		}

		/// <summary>Stops cloud sync of the file; the local copy stays, so nothing changes here.</summary>
		public static bool FileForget(string pchFile) => FileExists(pchFile);

		/// <summary>There is no UGC server: sharing fails.</summary>
		public static SteamAPICall_t FileShare(string pchFile)
		{
			SteamStandIn.Check();
			return Dispatcher.Start(new RemoteStorageFileShareResult_t { m_eResult = EResult.k_EResultFail, m_hFile = UGCHandle_t.Invalid });
		}

		public static SteamAPICall_t UGCDownload(UGCHandle_t hContent, uint unPriority)
		{
			SteamStandIn.Check();
			return Dispatcher.Start(new RemoteStorageDownloadUGCResult_t { m_eResult = EResult.k_EResultFail, m_hFile = hContent });
		}

		public static int UGCRead(UGCHandle_t hContent, byte[] pvData, int cubDataToRead, uint cOffset, EUGCReadAction eAction)
		{
			SteamStandIn.Check();
			return 0;
		}
	}
}
