// Stand-in for Steamworks.NET / the Steam client: handles, enums and callback structs (only the members the Steam layer uses).
using System;

namespace Steamworks
{
	public struct CSteamID : IEquatable<CSteamID>
	{
		public static readonly CSteamID Nil = new CSteamID();
		public ulong m_SteamID;
		public CSteamID(ulong id) { m_SteamID = id; }
		public static explicit operator ulong(CSteamID id) => id.m_SteamID;
		public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
		public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
		public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
		public override bool Equals(object obj) => obj is CSteamID o && Equals(o);
		public override int GetHashCode() => m_SteamID.GetHashCode();
		public override string ToString() => m_SteamID.ToString();
	}

	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint id) { m_AppId = id; }
		public static bool operator ==(AppId_t a, AppId_t b) => a.m_AppId == b.m_AppId;
		public static bool operator !=(AppId_t a, AppId_t b) => a.m_AppId != b.m_AppId;
		public override bool Equals(object obj) => obj is AppId_t o && o.m_AppId == m_AppId;
		public override int GetHashCode() => m_AppId.GetHashCode();
		public override string ToString() => m_AppId.ToString();
	}

	public struct CGameID
	{
		public ulong m_GameID;
		public AppId_t AppID() => new AppId_t((uint)(m_GameID & 0xFFFFFF));
	}

	public struct SteamAPICall_t
	{
		public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
		public ulong m_SteamAPICall;
		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
		public static bool operator ==(SteamAPICall_t a, SteamAPICall_t b) => a.m_SteamAPICall == b.m_SteamAPICall;
		public static bool operator !=(SteamAPICall_t a, SteamAPICall_t b) => a.m_SteamAPICall != b.m_SteamAPICall;
		public override bool Equals(object obj) => obj is SteamAPICall_t o && o.m_SteamAPICall == m_SteamAPICall;
		public override int GetHashCode() => m_SteamAPICall.GetHashCode();
	}

	public struct SteamLeaderboard_t
	{
		public ulong m_SteamLeaderboard;
		public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
		public static bool operator ==(SteamLeaderboard_t a, SteamLeaderboard_t b) => a.m_SteamLeaderboard == b.m_SteamLeaderboard;
		public static bool operator !=(SteamLeaderboard_t a, SteamLeaderboard_t b) => a.m_SteamLeaderboard != b.m_SteamLeaderboard;
		public override bool Equals(object obj) => obj is SteamLeaderboard_t o && o.m_SteamLeaderboard == m_SteamLeaderboard;
		public override int GetHashCode() => m_SteamLeaderboard.GetHashCode();
	}

	public struct SteamLeaderboardEntries_t
	{
		public ulong m_SteamLeaderboardEntries;
		public SteamLeaderboardEntries_t(ulong value) { m_SteamLeaderboardEntries = value; }
	}

	public struct UGCHandle_t
	{
		public static readonly UGCHandle_t Invalid = new UGCHandle_t(ulong.MaxValue);
		public ulong m_UGCHandle;
		public UGCHandle_t(ulong value) { m_UGCHandle = value; }
		public static bool operator ==(UGCHandle_t a, UGCHandle_t b) => a.m_UGCHandle == b.m_UGCHandle;
		public static bool operator !=(UGCHandle_t a, UGCHandle_t b) => a.m_UGCHandle != b.m_UGCHandle;
		public override bool Equals(object obj) => obj is UGCHandle_t o && o.m_UGCHandle == m_UGCHandle;
		public override int GetHashCode() => m_UGCHandle.GetHashCode();
	}

	/// <summary>The wrapper's struct pack size, which the game logs beside the one it was compiled for.</summary>
	public static class CWrapperHelper
	{
		public const int PackSize = 8;
	}

	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, System.Text.StringBuilder pchDebugText);

	public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }
	public enum ESteamAPICallFailure { k_ESteamAPICallFailureNone = -1, k_ESteamAPICallFailureInvalidHandle = 2 }
	public enum EChatRoomEnterResponse
	{
		k_EChatRoomEnterResponseSuccess = 1, k_EChatRoomEnterResponseDoesntExist = 2, k_EChatRoomEnterResponseNotAllowed = 3,
		k_EChatRoomEnterResponseFull = 4, k_EChatRoomEnterResponseError = 5, k_EChatRoomEnterResponseBanned = 6,
		k_EChatRoomEnterResponseClanDisabled = 8, k_EChatRoomEnterResponseCommunityBan = 9,
		k_EChatRoomEnterResponseMemberBlockedYou = 10, k_EChatRoomEnterResponseYouBlockedMember = 11
	}
	public enum ELobbyComparison
	{
		k_ELobbyComparisonEqualToOrLessThan = -2, k_ELobbyComparisonLessThan = -1, k_ELobbyComparisonEqual = 0,
		k_ELobbyComparisonGreaterThan = 1, k_ELobbyComparisonEqualToOrGreaterThan = 2, k_ELobbyComparisonNotEqual = 3
	}
	public enum ELobbyType { k_ELobbyTypeFriendsOnly = 1, k_ELobbyTypePublic = 2, k_ELobbyTypeInvisible = 3 }
	public enum ELobbyDistanceFilter { k_ELobbyDistanceFilterClose, k_ELobbyDistanceFilterDefault, k_ELobbyDistanceFilterFar, k_ELobbyDistanceFilterWorldwide }
	public enum EP2PSend { k_EP2PSendUnreliable = 0, k_EP2PSendUnreliableNoDelay = 1, k_EP2PSendReliable = 2 }
	public enum ELeaderboardDataRequest { k_ELeaderboardDataRequestGlobal = 0, k_ELeaderboardDataRequestGlobalAroundUser = 1, k_ELeaderboardDataRequestFriends = 2 }
	public enum ELeaderboardSortMethod { k_ELeaderboardSortMethodAscending = 1, k_ELeaderboardSortMethodDescending = 2 }
	public enum ELeaderboardDisplayType { k_ELeaderboardDisplayTypeNumeric = 1 }
	public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodKeepBest = 1, k_ELeaderboardUploadScoreMethodForceUpdate = 2 }
	[Flags] public enum EFriendFlags { k_EFriendFlagImmediate = 0x04 }
	public enum EGamepadTextInputMode { k_EGamepadTextInputModeNormal = 0 }
	public enum EGamepadTextInputLineMode { k_EGamepadTextInputLineModeSingleLine = 0 }
	public enum EOverlayToStoreFlag { k_EOverlayToStoreFlag_None = 0 }
	public enum EVoiceResult { k_EVoiceResultOK = 0, k_EVoiceResultNoData = 3 }
	public enum EUGCReadAction { k_EUGCRead_Close = 2 }

	// Callback and call-result structs: only the fields the Steam layer reads. k_iCallback ids are Steam's.
	public struct SteamShutdown_t { public const int k_iCallback = 704; }
	public struct GameOverlayActivated_t { public const int k_iCallback = 331; public byte m_bActive; }
	public struct GamepadTextInputDismissed_t { public const int k_iCallback = 714; public bool m_bSubmitted; public uint m_unSubmittedText; }
	public struct PersonaStateChange_t { public const int k_iCallback = 304; public ulong m_ulSteamID; }
	public struct AvatarImageLoaded_t { public const int k_iCallback = 334; public CSteamID m_steamID; public int m_iImage; public int m_iWide; public int m_iTall; }
	public struct FriendRichPresenceUpdate_t { public const int k_iCallback = 336; }
	public struct GameLobbyJoinRequested_t { public const int k_iCallback = 333; public CSteamID m_steamIDLobby; public CSteamID m_steamIDFriend; }
	public struct FriendGameInfo_t { public CGameID m_gameID; public CSteamID m_steamIDLobby; }

	public struct LobbyEnter_t { public const int k_iCallback = 504; public ulong m_ulSteamIDLobby; public uint m_EChatRoomEnterResponse; }
	public struct LobbyDataUpdate_t { public const int k_iCallback = 505; public ulong m_ulSteamIDLobby; public byte m_bSuccess; }
	public struct LobbyChatUpdate_t { public const int k_iCallback = 506; public ulong m_ulSteamIDLobby; }
	public struct LobbyMatchList_t { public const int k_iCallback = 510; public uint m_nLobbiesMatching; }
	public struct LobbyCreated_t { public const int k_iCallback = 513; public EResult m_eResult; public ulong m_ulSteamIDLobby; }

	public struct UserStatsReceived_t { public const int k_iCallback = 1101; }
	public struct GlobalStatsReceived_t { public const int k_iCallback = 1112; }
	public struct LeaderboardFindResult_t { public const int k_iCallback = 1104; public SteamLeaderboard_t m_hSteamLeaderboard; }
	public struct LeaderboardScoresDownloaded_t
	{
		public const int k_iCallback = 1105;
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
		public int m_cEntryCount;
	}
	public struct LeaderboardScoreUploaded_t
	{
		public const int k_iCallback = 1106;
		public byte m_bSuccess;
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public int m_nScore;
		public byte m_bScoreChanged;
	}
	public struct LeaderboardEntry_t { public CSteamID m_steamIDUser; public int m_nGlobalRank; public int m_nScore; public UGCHandle_t m_hUGC; }

	public struct P2PSessionRequest_t { public const int k_iCallback = 1202; public CSteamID m_steamIDRemote; }
	public struct P2PSessionState_t { public byte m_bConnectionActive; public byte m_bConnecting; }

	public struct RemoteStorageFileShareResult_t { public const int k_iCallback = 1307; public EResult m_eResult; public UGCHandle_t m_hFile; }
	public struct RemoteStorageDownloadUGCResult_t { public const int k_iCallback = 1317; public EResult m_eResult; public UGCHandle_t m_hFile; public int m_nSizeInBytes; }
	public struct RemoteStorageFileWriteAsyncComplete_t { public const int k_iCallback = 1331; public EResult m_eResult; }
}
