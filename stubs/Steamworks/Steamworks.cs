// Stand-in for Steamworks.NET / the Steam client: SteamAPI, the signed-in user, friends, utils and apps.
// Settings (environment variables): LORREVIA_STEAM_USER_ID, LORREVIA_STEAM_USER_NAME, LORREVIA_STEAM_APPID,
// LORREVIA_STEAM_DIR (storage folder), LORREVIA_STEAM_LANGUAGE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Steamworks
{
	/// <summary>State and settings of the stand-in client. SetDlcOwned is for tests only.</summary>
	public static class SteamStandIn
	{
		private static readonly HashSet<uint> ownedDlcs = new HashSet<uint>();
		private static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };
		internal static bool Initialized;
		internal static AppId_t AppId;
		internal static CSteamID UserId;
		internal static string UserName;
		internal static string Language;
		internal static string AppFolder;
		internal static string UserFolder;
		internal static SteamAPIWarningMessageHook_t WarningHook;
		/// <summary>Rich presence per user id (only the local user sets any).</summary>
		internal static readonly Dictionary<ulong, Dictionary<string, string>> RichPresence = new Dictionary<ulong, Dictionary<string, string>>();

		/// <summary>Grants or withdraws ownership of a DLC for this process (nothing is owned by default).</summary>
		public static void SetDlcOwned(AppId_t dlc, bool owned)
		{
			lock (ownedDlcs)
				if (owned) ownedDlcs.Add(dlc.m_AppId); else ownedDlcs.Remove(dlc.m_AppId);
		}

		internal static bool OwnsDlc(AppId_t dlc) { lock (ownedDlcs) return ownedDlcs.Contains(dlc.m_AppId); }

		internal static void Start()
		{
			string Env(string name, string fallback)
			{
				string value = Environment.GetEnvironmentVariable(name);
				return string.IsNullOrEmpty(value) ? fallback : value;
			}
			UserId = new CSteamID(ulong.TryParse(Env("LORREVIA_STEAM_USER_ID", null), out ulong id) ? id : 76561190000000001UL);
			UserName = Env("LORREVIA_STEAM_USER_NAME", "Player");
			AppId = new AppId_t(uint.TryParse(Env("LORREVIA_STEAM_APPID", null), out uint app) ? app : 0);
			Language = Env("LORREVIA_STEAM_LANGUAGE", "english");
			string root = Env("LORREVIA_STEAM_DIR", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LorreviaSteam"));
			AppFolder = Path.Combine(Path.GetFullPath(root), AppId.ToString());
			UserFolder = Path.Combine(AppFolder, UserId.ToString());
			Directory.CreateDirectory(UserFolder);
			Initialized = true;
		}

		internal static CSteamID User { get { Check(); return UserId; } }

		internal static void Check()
		{
			if (!Initialized)
				throw new InvalidOperationException("Steamworks is not initialized.");
		}

		internal static void Log(string message) { Console.WriteLine("[Steam] " + message); }

		internal static void Warn(string message)
		{
			if (WarningHook != null) WarningHook(1, new StringBuilder(message));
			else Console.Error.WriteLine("[Steam] " + message);
		}

		internal static T Load<T>(string path) where T : new()
		{
			try
			{
				if (File.Exists(path))
					return JsonSerializer.Deserialize<T>(File.ReadAllText(path), json) ?? new T();
			}
			catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException)
			{
				Warn("Could not read " + path + ": " + e.Message);
			}
			return new T();
		}

		internal static void Save(string path, object value)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string temp = path + ".tmp";
			File.WriteAllText(temp, JsonSerializer.Serialize(value, json));
			File.Move(temp, path, true);
		}
	}

	public static class SteamAPI
	{
		/// <summary>Signs in the local user given by the settings; always succeeds.</summary>
		public static bool Init()
		{
			if (!SteamStandIn.Initialized)
			{
				SteamStandIn.Start();
				SteamUserStats.Load();
			}
			return true;
		}

		/// <summary>False: the game counts as launched by the client.</summary>
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => false;

		public static void RunCallbacks()
		{
			if (SteamStandIn.Initialized)
				Dispatcher.Run();
		}

		/// <summary>Signs out: the user leaves its lobbies and P2P sessions, its rich presence is cleared, queued callbacks are dropped.</summary>
		public static void Shutdown()
		{
			if (!SteamStandIn.Initialized)
				return;
			SteamMatchmaking.LeaveAll();
			SteamNetworking.CloseAll();
			lock (SteamStandIn.RichPresence)
				SteamStandIn.RichPresence.Remove(SteamStandIn.UserId.m_SteamID);
			Dispatcher.Clear();
			SteamStandIn.Initialized = false;
		}
	}

	public static class SteamClient
	{
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { SteamStandIn.WarningHook = pFunction; }
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() => SteamStandIn.User;

		public static bool BLoggedOn() { SteamStandIn.Check(); return true; }

		// Voice: there is no microphone, so nothing is ever recorded.
		public static void StartVoiceRecording() { SteamStandIn.Check(); }

		public static void StopVoiceRecording() { SteamStandIn.Check(); }

		public static EVoiceResult GetAvailableVoice(out uint pcbCompressed)
		{
			SteamStandIn.Check();
			pcbCompressed = 0;
			return EVoiceResult.k_EVoiceResultNoData;
		}

		public static EVoiceResult GetVoice(bool bWantCompressed, byte[] pDestBuffer, uint cbDestBufferSize, out uint nBytesWritten)
		{
			SteamStandIn.Check();
			nBytesWritten = 0;
			return EVoiceResult.k_EVoiceResultNoData;
		}

		public static EVoiceResult DecompressVoice(byte[] pCompressed, uint cbCompressed, byte[] pDestBuffer, uint cbDestBufferSize, out uint nBytesWritten, uint nDesiredSampleRate)
		{
			SteamStandIn.Check();
			nBytesWritten = 0;
			return EVoiceResult.k_EVoiceResultNoData;
		}
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() { SteamStandIn.Check(); return SteamStandIn.UserName; }

		/// <summary>The local user's name, or the name of a user the stand-in has seen signed in before.</summary>
		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			if (steamIDFriend == SteamStandIn.User)
				return SteamStandIn.UserName;
			return SteamUserStats.KnownName(steamIDFriend) ?? "[unknown]";
		}

		/// <summary>False: everything the stand-in knows about a user is already there.</summary>
		public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly) { SteamStandIn.Check(); return false; }

		// The friends list is empty.
		public static int GetFriendCount(EFriendFlags iFriendFlags) { SteamStandIn.Check(); return 0; }

		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) { SteamStandIn.Check(); return CSteamID.Nil; }

		public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
		{
			SteamStandIn.Check();
			pFriendGameInfo = default(FriendGameInfo_t);
			return false;
		}

		/// <summary>No avatar images: 0 means "no avatar set".</summary>
		public static int GetMediumFriendAvatar(CSteamID steamIDFriend) { SteamStandIn.Check(); return 0; }

		public static int GetLargeFriendAvatar(CSteamID steamIDFriend) { SteamStandIn.Check(); return 0; }

		/// <summary>Sets a key of the local user's rich presence; an empty value removes it. Limits as Steam's (64/256 chars, 30 keys).</summary>
		public static bool SetRichPresence(string pchKey, string pchValue)
		{
			ulong user = SteamStandIn.User.m_SteamID;
			if (string.IsNullOrEmpty(pchKey) || pchKey.Length > 64 || (pchValue != null && pchValue.Length > 256))
				return false;
			lock (SteamStandIn.RichPresence)
			{
				if (!SteamStandIn.RichPresence.TryGetValue(user, out var keys))
					SteamStandIn.RichPresence[user] = keys = new Dictionary<string, string>();
				if (string.IsNullOrEmpty(pchValue))
				{
					keys.Remove(pchKey);
					return true;
				}
				if (!keys.ContainsKey(pchKey) && keys.Count >= 30)
					return false;
				keys[pchKey] = pchValue;
				return true;
			}
		}

		public static string GetFriendRichPresence(CSteamID steamIDFriend, string pchKey)
		{
			SteamStandIn.Check();
			lock (SteamStandIn.RichPresence)
				return SteamStandIn.RichPresence.TryGetValue(steamIDFriend.m_SteamID, out var keys) && keys.TryGetValue(pchKey, out var value) ? value : string.Empty;
		}

		/// <summary>The presence is already known in-process; the update callback comes on the next RunCallbacks.</summary>
		public static void RequestFriendRichPresence(CSteamID steamIDFriend)
		{
			SteamStandIn.Check();
			Dispatcher.Post(new FriendRichPresenceUpdate_t());
		}

		// There is no overlay: these only log.
		public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID) { SteamStandIn.Check(); SteamStandIn.Log("Overlay (not available): " + pchDialog + " of " + steamID); }

		public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby) { SteamStandIn.Check(); SteamStandIn.Log("Overlay (not available): invite dialog for lobby " + steamIDLobby); }

		public static void ActivateGameOverlayToWebPage(string pchURL) { SteamStandIn.Check(); SteamStandIn.Log("Overlay (not available): web page " + pchURL); }

		public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag) { SteamStandIn.Check(); SteamStandIn.Log("Overlay (not available): store page of app " + nAppID); }
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID() { SteamStandIn.Check(); return SteamStandIn.AppId; }

		public static uint GetServerRealTime() { SteamStandIn.Check(); return (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

		public static bool IsSteamInBigPictureMode() { SteamStandIn.Check(); return false; }

		/// <summary>False: there is no Big Picture overlay to show the keyboard.</summary>
		public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText)
		{
			SteamStandIn.Check();
			return false;
		}

		public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText)
		{
			SteamStandIn.Check();
			pchText = string.Empty;
			return false;
		}

		// No images exist (avatars are 0), so every image handle is invalid.
		public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
		{
			SteamStandIn.Check();
			pnWidth = pnHeight = 0;
			return false;
		}

		public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize) { SteamStandIn.Check(); return false; }

		public static bool IsAPICallCompleted(SteamAPICall_t hSteamAPICall, out bool pbFailed) => Dispatcher.IsCompleted(hSteamAPICall, out pbFailed);

		public static bool GetAPICallResult(SteamAPICall_t hSteamAPICall, IntPtr pCallback, int cubCallback, int iCallbackExpected, out bool pbFailed)
			=> Dispatcher.ReadResult(hSteamAPICall, pCallback, cubCallback, iCallbackExpected, out pbFailed);

		public static ESteamAPICallFailure GetAPICallFailureReason(SteamAPICall_t hSteamAPICall) => Dispatcher.FailureReason(hSteamAPICall);
	}

	public static class SteamApps
	{
		/// <summary>Not owned, unless a test granted it with SteamStandIn.SetDlcOwned.</summary>
		public static bool BIsDlcInstalled(AppId_t appID) { SteamStandIn.Check(); return SteamStandIn.OwnsDlc(appID); }

		public static string GetCurrentGameLanguage() { SteamStandIn.Check(); return SteamStandIn.Language; }

		public static string GetAvailableGameLanguages() { SteamStandIn.Check(); return SteamStandIn.Language; }
	}
}
