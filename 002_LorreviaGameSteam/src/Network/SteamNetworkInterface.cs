/*
 * Runs the game's sessions and parties on Steam matchmaking lobbies, and tells the two apart by a
 * lobby_type metadata value written on each lobby. Create, join and find are coroutines: each
 * starts a Steam call, then polls instance fields that the Steam callback handlers fill in
 * (createdLobby, joinedLobby, the finished flags, the found-lobby lists). Each wait gives up after
 * a fixed real-time limit, and results go back through Future values. These fields are shared, so
 * only one create, join or search should run at a time. Invites come from the command line or the
 * Steam overlay and are confirmed with a lobby data request. They are then passed to a registered
 * handler, or held until one registers.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Net;

using UnityEngine;
using UnityEngine.Networking;
using Steamworks;

using Lorrevia;
using Lorrevia.Utils;
using Lorrevia.Game.Network;

namespace Lorrevia.Game.Steam.Network
{
	public class SteamNetworkInterface : NetworkInterface, IDisposable
	{
		#region Error Code Constants
		// 0x2001
		const long ErrorCode_InvalidGamersCount = 8193L;
		// 0x2002
		const long ErrorCode_TimeoutReceivingData = 8194L;
		// 0x2003
		const long ErrorCode_SessionNotJoinable = 8195L;
		// 0x2004
		const long ErrorCode_TimeoutCreatingLobby = 8196L;
		// 0x2005
		const long ErrorCode_Join_NoSteamID = 8197L;
		#endregion

		const float RequestLobbyTimeout = 5f;
		const float PingTimeout = 5f;
		const float PresenceTimeout = 1f;
		/// <summary>
		/// Seconds allowed for the external IP lookup in GetExternalIP, measured against
		/// Time.realtimeSinceStartup so a paused or scaled game clock does not stretch it.
		/// </summary>
		const float ExternalIPTimeout = 5f;

		/// <summary>
		/// Returns null when the base singleton was created as a different NetworkInterface type,
		/// because of the as cast.
		/// </summary>
		public static new SteamNetworkInterface Instance { get { return NetworkInterface.Instance as SteamNetworkInterface; } }
		/// <summary>
		/// Creates the singleton only once. Later calls keep whatever instance already exists, even
		/// if it is not a SteamNetworkInterface.
		/// </summary>
		public static new void Init()
		{
			if (NetworkInterface.instance == null)
			{
				NetworkInterface.instance = new SteamNetworkInterface();
			}
		}

		/// <summary>
		/// Keys for lobby metadata. A key must be spelled the same on the side that writes it with
		/// SetLobbyData and the side that reads it with GetLobbyData.
		/// </summary>
		public static readonly string LobbySessionState = "session_state";
		public static readonly string LobbyHostMigration = "host_migration";
		public static readonly string LobbyAllowJoinInProgress = "join_in_progress";
		public static readonly string LobbyLobbyType = "lobby_type";

		public static readonly string LobbyPartyKickPlayer = "kick_player";
		/// <summary>
		/// The party lobby stores the joined or created session lobby id under this key, as a
		/// decimal string of its 64-bit value.
		/// </summary>
		public static readonly string LobbyPartyJoinSession = "party_joinsession";

		/// <summary>
		/// Rich presence key whose value is read as a decimal lobby id when searching the lobbies
		/// of given users.
		/// </summary>
		public static readonly string RichPresenceLobby = "lobby";

		/// <summary>
		/// Written by CreateLobby from the external IP lookup. Readers use it to start a Ping to
		/// the host. When it is absent, no ping is made.
		/// </summary>
		public static readonly string LobbyPublicIP = "publicIP";
		public static readonly string LobbyInternalIP = "internalIP";

		/// <summary>
		/// Read once, when the type is first initialized. The environment variable overrides the
		/// built-in address, so changing it later has no effect on a running process.
		/// </summary>
		public static string ExternalIPSource = Environment.GetEnvironmentVariable("LORREVIA_EXTERNAL_IP_URL") ?? "http://ipv4.icanhazip.com";

		bool voiceEnabled = false;
		public override bool VoiceEnabled { get { return voiceEnabled; } set { voiceEnabled = value; } }
		public override bool SupportsSearchRanges { get { return true; } }
		public override bool SupportsParties { get { return true; } }
		public override bool SupportsInvites { get { return true; } }

		/// <summary>
		/// The setter ignores its value, so volume always reads as 1.
		/// </summary>
		public override float VoiceVolume { get { return 1; } set {} }
		/// <summary>
		/// The setter ignores its value, so this always reads true.
		/// </summary>
		public override bool SendVoice { get { return true; } set { } }

		#region Session Invites
		/// <summary>
		/// Holds an invite that was confirmed while no handler was registered, so
		/// RegisterInviteAccepted or RegisterPartyInviteAccepted can deliver it later. Nil means
		/// nothing is pending.
		/// </summary>
		CSteamID inviteSessionId = CSteamID.Nil;
		CSteamID invitePartyId = CSteamID.Nil;
		#endregion

		Callback<LobbyDataUpdate_t> lobbyDataUpdatedCallback;

		#region Lobby Data Updated Callbacks
		/// <summary>
		/// A public wrapper over the private delegate below. Internal code can then test the
		/// delegate for null and invoke it directly. ReceiveInvite, the search and the join
		/// coroutines all subscribe temporarily, and they must unsubscribe themselves.
		/// </summary>
		public event Action<LobbyDataUpdate_t> OnLobbyDataUpdated
		{
			add { __OnLobbyDataUpdated += value; }
			remove { __OnLobbyDataUpdated -= value; }
		}
		event Action<LobbyDataUpdate_t> __OnLobbyDataUpdated = null;
		#endregion

		/// <summary>
		/// Steam raises this for every lobby whose data changed, not just one caller's lobby.
		/// Subscribers must therefore check m_ulSteamIDLobby themselves.
		/// </summary>
		void matchmaking_LobbyDataUpdated(LobbyDataUpdate_t args)
		{
			Debug.Log(string.Concat("Lobby data updated: ", args.m_ulSteamIDLobby, " - ", args.m_bSuccess));
			if (__OnLobbyDataUpdated != null) __OnLobbyDataUpdated(args);
		}

		/// <summary>
		/// Counts rich presence callbacks. FindUsersLobbies resets it and compares it with the
		/// number of user ids it asked about.
		/// </summary>
		int friendsUpdated = 0;

		Callback<FriendRichPresenceUpdate_t> richPresenceUpdatedCallback;
		void friends_richPresenceUpdated(FriendRichPresenceUpdate_t args)
		{
			++friendsUpdated;
		}

		Callback<LobbyChatUpdate_t> lobbyChatUpdatedCallback;

		#region Lobby Chat Updated Callbacks

		public event Action<LobbyChatUpdate_t> OnLobbyChatUpdated
		{
			add { __OnLobbyChatUpdated += value; }
			remove { __OnLobbyChatUpdated -= value; }
		}

		event Action<LobbyChatUpdate_t> __OnLobbyChatUpdated = null;

		#endregion

		/// <summary>
		/// Forwards lobby member changes to subscribers of OnLobbyChatUpdated.
		/// </summary>
		void matchmaking_LobbyChatUpdated(LobbyChatUpdate_t args)
		{
			if (__OnLobbyChatUpdated != null) __OnLobbyChatUpdated(args);
		}

		/// <summary>
		/// Handles a launch argument pair of the form +connect_lobby followed by an id. The id is
		/// parsed and treated as a received invite, and the index skips the id so it is not read as
		/// an option. A trailing +connect_lobby with no value is ignored.
		/// </summary>
		void CheckStartupInvite()
		{
			string[] args = Environment.GetCommandLineArgs();
			for (int i = 0; i < args.Length; ++i)
			{
				string arg = args[i];
				ulong lobbyId;
				switch (arg)
				{
				case "+connect_lobby":
					if (i < args.Length - 1)
					{
						lobbyId = GameMath.ParseULong(args[i + 1]);
						ReceiveInvite(new CSteamID(lobbyId));
						++i;
					}
					break;
				}
			}
		}

		CSteamID createdLobby = CSteamID.Nil;
		bool finishedLobbyCreate = false;
		EResult lobbyCreateResponse;

		CallResult<LobbyCreated_t> lobbyCreatedCallback;

		/// <summary>
		/// Completion handler for CreateLobby and CreateParty. It records the Steam result and the
		/// lobby id (Nil on failure), and sets finishedLobbyCreate last, which is the flag those
		/// coroutines poll.
		/// </summary>
		void matchmaking_LobbyCreated(LobbyCreated_t args, bool ioFailure)
		{
			Debug.Log(string.Concat("Lobby created: ", args.m_eResult, " - ", args.m_ulSteamIDLobby));
			lobbyCreateResponse = args.m_eResult;
			if (args.m_eResult != EResult.k_EResultOK)
			{
				createdLobby = CSteamID.Nil;
			}
			else
			{
				createdLobby = new CSteamID(args.m_ulSteamIDLobby);
				Debug.Log(string.Concat("Lobby created: ", createdLobby));
			}
			finishedLobbyCreate = true;
		}

		CSteamID lobbyInvite;

		/// <summary>
		/// Subscribes InviteLobbyDataUpdated before requesting the lobby's data, so the reply is
		/// not missed. The invite only counts once that data confirms the lobby and its type.
		/// </summary>
		void ReceiveInvite(CSteamID lobbyId)
		{
			lobbyInvite = lobbyId;
			OnLobbyDataUpdated += InviteLobbyDataUpdated;
			bool success = SteamMatchmaking.RequestLobbyData(lobbyId);
			Debug.Log(string.Concat("ReceiveInvite: ", lobbyId, " - ", success));
		}

		/// <summary>
		/// Updates for other lobbies return early and leave the handler subscribed, so it keeps
		/// waiting for the invited lobby. Once the matching update arrives, the handler
		/// unsubscribes whether or not it succeeded. A failed update drops the invite silently.
		/// </summary>
		void InviteLobbyDataUpdated(LobbyDataUpdate_t args)
		{
			CSteamID updatedLobby = new CSteamID(args.m_ulSteamIDLobby);
			if (updatedLobby != lobbyInvite)
			{
				Debug.LogWarning(string.Concat("Invited Lobby Id ", updatedLobby, " doesn't match with expected value: ", lobbyInvite));
				return;
			}
			Debug.Log(string.Concat("InviteLobbyDataUpdated ", updatedLobby, " - Success:", !(args.m_bSuccess == 0)));
			if (args.m_bSuccess != 0)
			{
				// The lobby type is read from the lobby's metadata. A missing or unparsable value
				// defaults to Session, so lobbies without the key are treated as game sessions.
				SteamLobbyTypes lt = GameMath.ParseEnum(SteamMatchmaking.GetLobbyData(updatedLobby, LobbyLobbyType), SteamLobbyTypes.Session);
				switch (lt)
				{
				default:
				case SteamLobbyTypes.Session:
					// With a handler already registered the invite fires at once. Otherwise the id
					// is kept and delivered when a handler registers.
					if (__inviteSessionAccepted != null)
					{
						__inviteSessionAccepted(this, new InviteAcceptedArgs(PlatformInterface.Instance.GetGamer(PlayerIndex.One), updatedLobby));
					}
					else
					{
						inviteSessionId = updatedLobby;
					}
					break;
				case SteamLobbyTypes.Party:
					invitePartyId = updatedLobby;
					if (__invitePartyAccepted != null)
					{
						__invitePartyAccepted(this, new InviteAcceptedArgs(PlatformInterface.Instance.GetGamer(PlayerIndex.One), updatedLobby));
					}
					else
					{
						invitePartyId = updatedLobby;
					}
					break;
				}
			}
			OnLobbyDataUpdated -= InviteLobbyDataUpdated;
		}

		bool finishedLobbyJoin;
		EChatRoomEnterResponse chatRoomEnterResponse;
		CSteamID joinedLobby;

		CallResult<LobbyEnter_t> lobbyJoinedCallback;

		/// <summary>
		/// Sets finishedLobbyJoin first, so the polling join coroutines stop waiting even on
		/// failure. joinedLobby is non-Nil only for a success response, and chatRoomEnterResponse
		/// keeps the code ShowError maps afterwards.
		/// </summary>
		void matchmaking_LobbyJoined(LobbyEnter_t args, bool ioFailure)
		{
			finishedLobbyJoin = true;
			chatRoomEnterResponse = (EChatRoomEnterResponse)args.m_EChatRoomEnterResponse;
			switch (chatRoomEnterResponse)
			{
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess:
				joinedLobby = new CSteamID(args.m_ulSteamIDLobby);
				break;
			default:
				joinedLobby = CSteamID.Nil;
				break;
			}
		}

		public override ISessionProperties CreateSessionProperties()
		{
			return new SteamSessionProperties();
		}

		#region Session Creation

		/// <summary>
		/// The players list supplies the host gamer as its first entry. Creation itself goes
		/// through CreateLobby with no party.
		/// </summary>
		public override System.Collections.IEnumerator Create(SessionType sessionType, SessionVisibility visibility, List<ISignedInGamer> players, int playerNumber, ISessionProperties properties, bool joinableRightAway, Future<ISession, SessionJoinError, long> result)
		{
			yield return CreateLobby(sessionType, visibility, playerNumber, properties, joinableRightAway, result, players, null);
		}

		/// <summary>
		/// Value3 always receives the raw Steam response code. Value2 is mapped into the game's
		/// error enum: for example, a Full response gives SessionFull with Value3 holding the
		/// numeric response. Responses not listed here only log and leave Value2 unchanged.
		/// </summary>
		void ShowError<T>(EChatRoomEnterResponse response, Future<T, SessionJoinError, long> value)
		{
			value.Value3 = (long)response;
			switch (response)
			{
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed:
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseBanned:
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseCommunityBan:
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseMemberBlockedYou:
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseYouBlockedMember:
				value.Value2 = SessionJoinError.NotAllowed;
				Debug.LogWarning("Not allowed to join session");
				break;
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist:
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseClanDisabled:
				value.Value2 = SessionJoinError.SessionNotFound;
				Debug.LogWarning("Session not found");
				break;
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseError:
				value.Value2 = SessionJoinError.ConnectionError;
				Debug.LogWarning("Error joining session");
				break;
			case EChatRoomEnterResponse.k_EChatRoomEnterResponseFull:
				value.Value2 = SessionJoinError.SessionFull;
				Debug.LogWarning("Session is full");
				break;
			default:
				Debug.LogWarning("Unknown error!");
				break;
			}
		}

		#endregion


		#region Join 


		/// <summary>
		/// Only one local gamer may join from an invite. Two gamers, for example, give NotAllowed
		/// with error code 0x2001 before anything touches Steam.
		/// </summary>
		public override System.Collections.IEnumerator JoinInvited(List<ISignedInGamer> gamers, object parameters, Future<ISession, SessionJoinError, long> result)
		{
			result.Value = null;
			result.Value2 = SessionJoinError.None;

			if (gamers.Count != 1)
			{
				result.Value2 = SessionJoinError.NotAllowed;
				result.Value3 = ErrorCode_InvalidGamersCount;
				yield break;
			}

			ISignedInGamer gamer = gamers[0];

			Future<CSteamID, SessionJoinError, long> lobby = new Future<CSteamID, SessionJoinError, long>();
			yield return JoinInvitedLobby(gamer, parameters, lobby);

			result.Value2 = lobby.Value2;
			result.Value3 = lobby.Value3;

			// A session object is built only when the lobby step produced a lobby id. Otherwise
			// the caller gets just the error pair copied above.
			if (lobby.Value != CSteamID.Nil)
			{
				result.Value = new SteamSession(gamer, lobby.Value, SessionVisibility.Private);
			}
		}

		/// <summary>
		/// parameters must hold a boxed CSteamID, normally the invite id passed to an
		/// accepted-invite handler. Any other type lands in the catch and reports error code
		/// 0x2005.
		/// </summary>
		IEnumerator JoinInvitedLobby(ISignedInGamer gamer, object parameters, Future<CSteamID, SessionJoinError, long> result)
		{
			CSteamID lobbyId = CSteamID.Nil;
			try
			{
				lobbyId = (CSteamID)parameters;
			} 
			catch 
			{
				Debug.LogError("Can't join Lobby, parameter is not a SteamID");
				result.Value2 = SessionJoinError.None;
				result.Value3 = ErrorCode_Join_NoSteamID;
				yield break;
			}

			// Clears the state that matchmaking_LobbyJoined fills, so values left by an earlier
			// join or create cannot be mistaken for this result.
			finishedLobbyJoin = false;
			joinedLobby = CSteamID.Nil;
			createdLobby = CSteamID.Nil;

			SteamAPICall_t call = SteamMatchmaking.JoinLobby(lobbyId);
			SteamPlatformInterface.SetCallResult<LobbyEnter_t>(call, lobbyJoinedCallback, (int)LobbyEnter_t.k_iCallback, matchmaking_LobbyJoined);

			bool lobbyDataUpdate = false;
			// Flags a data update for this lobby only. It is subscribed before waiting, so an
			// update that arrives during the join wait also counts.
			Action<LobbyDataUpdate_t> onDataUpdate = (args) => 
				{
					if (args.m_ulSteamIDLobby == (ulong)lobbyId)
					{
						lobbyDataUpdate = true;
					}
				};
			OnLobbyDataUpdated += onDataUpdate;

			float startTime = Time.realtimeSinceStartup;

			// Waits up to 10 s for the join callback. After a timeout joinedLobby is still Nil and
			// the failure branch below runs.
			while (!finishedLobbyJoin)
			{
				yield return null;
				if ((Time.realtimeSinceStartup - startTime) > 10f)
				{
					break;
				}
			}

			if (joinedLobby != CSteamID.Nil)
			{
				// After a successful join the lobby's metadata must also arrive within 0.5 s plus
				// 5 s. Otherwise the lobby is left and the join reports SessionNotFound with
				// 0x2002.
				yield return new WaitForSeconds(0.5f);
				startTime = Time.realtimeSinceStartup;

				while (!lobbyDataUpdate)
				{
					yield return null;
					if ((Time.realtimeSinceStartup - startTime) > 5f)
					{
						OnLobbyDataUpdated -= onDataUpdate;
						SteamMatchmaking.LeaveLobby(lobbyId);
						Debug.LogWarning("Lobby Data not received after 5 seconds!");
						result.Value2 = SessionJoinError.SessionNotFound;
						result.Value3 = ErrorCode_TimeoutReceivingData;
						yield break;
					}
				}
			}

			if (joinedLobby == CSteamID.Nil)
			{
				OnLobbyDataUpdated -= onDataUpdate;
				ShowError<CSteamID>(chatRoomEnterResponse, result);
				yield break;
			}

			OnLobbyDataUpdated -= onDataUpdate;
			result.Value = lobbyId;

		}

		public override IEnumerator JoinByAddress(List<ISignedInGamer> players, string text, Future<ISession, SessionJoinError, long> result)
		{
			result.Value = null;
			result.Value2 = SessionJoinError.None;
			yield break;
		}

		#endregion

		#region Find
		/// <summary>
		/// Reset to 0 by each search and not changed anywhere in the search code shown.
		/// </summary>
		int foundSessions = 0;
		public override int FoundSessions { get { return foundSessions; } }

		/// <summary>
		/// Lobby ids still expected in the current search. l_LobbyDataUpdated uses it to ignore
		/// unrelated updates and to know when every expected lobby has reported.
		/// </summary>
		List<CSteamID> foundLobbyList;

		int updatedLobbies = 0;
		bool finishedLobbyList = false;
		/// <summary>
		/// Lobbies whose data has arrived, each paired with a Ping to its published public IP, or
		/// null when none was published. The result filtering reads from this list.
		/// </summary>
		List<KeyValuePair<CSteamID, Ping>> foundLobbies = new List<KeyValuePair<CSteamID, Ping>>();

		CallResult<LobbyMatchList_t> lobbyListReceivedCallback;

		/// <summary>
		/// Result handler for RequestLobbyList. It subscribes l_LobbyDataUpdated before requesting
		/// each lobby's data. A lobby whose request returns false is counted as settled right away,
		/// because it will not report. If none of the requests went out, the search finishes
		/// immediately.
		/// </summary>
		void matchmaking_LobbyListReceived(LobbyMatchList_t args, bool ioFailure)
		{
			Debug.Log("Lobby list received");
			updatedLobbies = 0;
			foundLobbyList = new List<CSteamID>((int)args.m_nLobbiesMatching);
			OnLobbyDataUpdated += l_LobbyDataUpdated;
			for (int i = 0; i < (long)args.m_nLobbiesMatching; ++i)
			{
				CSteamID lobbyId = SteamMatchmaking.GetLobbyByIndex(i);

				foundLobbyList.Add(lobbyId);

				if (!SteamMatchmaking.RequestLobbyData(lobbyId))
				{
					++updatedLobbies;
				}
			}

			if (foundLobbyList.Count == updatedLobbies)
			{
				OnLobbyDataUpdated -= l_LobbyDataUpdated;
				finishedLobbyList = true;
			}
		}

		/// <summary>
		/// Each matching update adds one lobby and starts its ping. When the count of settled
		/// lobbies reaches the list size the search is marked finished. For example, with 3 listed
		/// lobbies where one request failed, the count starts at 1 and two updates bring it to 3.
		/// </summary>
		void l_LobbyDataUpdated(LobbyDataUpdate_t args)
		{
			CSteamID lobbyId = new CSteamID(args.m_ulSteamIDLobby);
			if (!foundLobbyList.Contains(lobbyId))
			{
				Debug.Log("Lobby not found in list! " + lobbyId);
				return;
			}

			++updatedLobbies;
			string publicIP = SteamMatchmaking.GetLobbyData(lobbyId, LobbyPublicIP);
			Debug.Log("Public IP: " + publicIP);
			Ping ping = null;
			if (!string.IsNullOrEmpty(publicIP))
			{
				ping = new Ping(publicIP);
			}
			foundLobbies.Add(new KeyValuePair<CSteamID, Ping>(lobbyId, ping));
			if (foundLobbyList != null && updatedLobbies >= foundLobbyList.Count)
			{
				OnLobbyDataUpdated -= l_LobbyDataUpdated;
				finishedLobbyList = true;
			}
		}

		/// <summary>
		/// The search requires as many free slots as there are local players, and passes no party.
		/// </summary>
		public override IEnumerator Find(SessionType sessionType, SearchRange range, List<ISignedInGamer> players, SessionFindProperties properties, Future<IAvailableSessionCollection> result, bool onlyJoinable = true)
		{
			yield return FindLobbies(sessionType, range, properties, result, onlyJoinable, players.Count, null);
		}

		/// <summary>
		/// With no players nothing runs, and result is left as the caller set it.
		/// </summary>
		public override IEnumerator FindFriends(List<ISignedInGamer> players, SessionFindProperties properties, Future<IAvailableSessionCollection> result, bool onlyJoinable = true)
		{
			if (players.Count != 0)
			{
				yield return FindFriendLobbies(result, properties, onlyJoinable, players[0] as SteamSignedInGamer, players.Count);
			}
		}

		/// <summary>
		/// Collects the lobbies that friends are currently in for this same game, by app id, then
		/// waits for their data. It filters and pings them the same way FindLobbies does, but with
		/// no distance, slot or property filters sent to Steam.
		/// </summary>
		IEnumerator FindFriendLobbies(Future<IAvailableSessionCollection> result, SessionFindProperties properties, bool onlyJoinable, SteamSignedInGamer gamer, int playerCount)
		{
			result.Value = null;
			foundSessions = 0;

			Debug.Log("Looking for games");

			List<IFriendGamer> friends = new List<IFriendGamer>(gamer.GetFriends());

			finishedLobbyList = false;
			foundLobbyList = new List<CSteamID>();
			foundLobbies.Clear();

			updatedLobbies = 0;

			OnLobbyDataUpdated += l_LobbyDataUpdated;

			foreach (SteamFriendGamer friendGamer in friends)
			{
				FriendGameInfo_t gameInfo;
				if (SteamFriends.GetFriendGamePlayed(friendGamer.SteamID, out gameInfo))
				{
					// Friends playing another game, or playing this one outside any lobby, are
					// skipped.
					if (gameInfo.m_gameID.AppID() != SteamUtils.GetAppID()) continue;
					if (gameInfo.m_steamIDLobby == CSteamID.Nil) continue;

					foundLobbyList.Add(gameInfo.m_steamIDLobby);

					if (!SteamMatchmaking.RequestLobbyData(gameInfo.m_steamIDLobby))
					{
						updatedLobbies++;
					}
				}
			}

			// Covers the case of no friend lobbies, or no data requests that went out, so the wait
			// below ends at once.
			if (foundLobbyList.Count == updatedLobbies)
			{
				OnLobbyDataUpdated -= l_LobbyDataUpdated;
				finishedLobbyList = true;
			}

			#region Wait
			float startTime = Time.realtimeSinceStartup;

			// Waits at most 5 s. Lobbies still missing data after that are left out, and the
			// handler is removed so late updates cannot touch the next search.
			while (!finishedLobbyList)
			{
				yield return null;
				if ((Time.realtimeSinceStartup - startTime) > 5f) break;
			}
			OnLobbyDataUpdated -= l_LobbyDataUpdated;
			#endregion

			List<IAvailableSession> availableLobbies = new List<IAvailableSession>();

			if (foundLobbyList != null)
			{
				foreach (KeyValuePair<CSteamID, Ping> kvp in foundLobbies)
				{
					SteamAvailableSession s = new SteamAvailableSession(kvp.Key, kvp.Value);
					bool allowed = true;

					// Running games that refuse join-in-progress are dropped only when
					// onlyJoinable is set. Every other lobby must still pass the caller's property
					// check.
					if (onlyJoinable && s.SessionState == SessionState.Gameplay && !s.AllowJoinInProgress)
					{
						allowed = false;
					}
					else
					{
						if (!properties.CheckCompatible(s.SessionProperties))
						{
							allowed = false;
						}

						if (allowed)
						{
							availableLobbies.Add(s);
						}
					}
				}
			}

			startTime = Time.realtimeSinceStartup;
			// Waits up to 5 s for every started ping to finish. Pings that finish only change the
			// log below, and unfinished ones do not remove a lobby from the result.
			while (Time.realtimeSinceStartup - startTime < 5f)
			{
				yield return null;
				bool receivedAllPings = true;
				foreach (SteamAvailableSession s in availableLobbies)
				{
					if (s.Ping != null && !s.Ping.isDone)
					{
						receivedAllPings = false;
						break;
					}
				}
				if (receivedAllPings) break;
			}

			foreach (SteamAvailableSession s in availableLobbies)
			{
				if (s.Ping != null)
				{
					if (!s.Ping.isDone)
					{
						Debug.Log("Ping to " + s.Ping.ip + " not finished!");
					}
					else
					{
						Debug.Log(string.Concat("Ping to ", s.Ping.ip, ": ", s.Ping.time));
					}
				}
			}

			result.Value = new SimpleAvailableSessionCollection(availableLobbies);		
		}

		/// <summary>
		/// With no players nothing runs, and result is left as the caller set it.
		/// </summary>
		public override IEnumerator FindUsers(List<ISignedInGamer> players, SessionFindProperties properties, List<string> uniqueIds, Future<IAvailableSessionCollection> result, bool onlyJoinable = true)
		{
			if (players.Count != 0)
			{
				yield return FindUsersLobbies(result, properties, onlyJoinable, players[0] as SteamSignedInGamer, players.Count, uniqueIds);
			}
		}

		/// <summary>
		/// Finds the lobbies of the given users through each one's lobby rich presence. It first
		/// waits up to 1 s for missing presence to arrive, then requests and waits for lobby data
		/// as the other searches do.
		/// </summary>
		IEnumerator FindUsersLobbies(Future<IAvailableSessionCollection> result, SessionFindProperties properties, bool onlyJoinable, SteamSignedInGamer gamer, int playerCount, List<string> uniqueIds)
		{
			result.Value = null;
			foundSessions = 0;

			List<CSteamID> friends = new List<CSteamID>(uniqueIds.Count);

			Debug.Log("Looking for games");

			friendsUpdated = 0;

			foreach (string u in uniqueIds)
			{
				// Each unique id is parsed as a decimal 64-bit Steam id.
				ulong id = GameMath.ParseULong(u);
				CSteamID csID = new CSteamID(id);
				friends.Add(csID);

				// Users whose lobby presence is already known count as settled. For the others a
				// presence request is sent, and its callback raises friendsUpdated.
				if (SteamFriends.GetFriendRichPresence(csID, RichPresenceLobby) != string.Empty)
				{
					++friendsUpdated;
				}
				else
				{
					SteamFriends.RequestFriendRichPresence(csID);
				}
			}

			float startTime = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup - startTime < 1f)
			{
				if (friendsUpdated == friends.Count) break;
				yield return null;
			}

			finishedLobbyList = false;
			foundLobbyList = new List<CSteamID>();
			foundLobbies.Clear();

			updatedLobbies = 0;

			OnLobbyDataUpdated += l_LobbyDataUpdated;

			foreach (CSteamID friend in friends)
			{
				string lobbyAddr = SteamFriends.GetFriendRichPresence(friend, RichPresenceLobby);
				// Users without a lobby in their presence after the wait contribute nothing to the
				// search.
				if (!string.IsNullOrEmpty(lobbyAddr))
				{
					CSteamID lobbyId = new CSteamID(GameMath.ParseULong(lobbyAddr));
					foundLobbyList.Add(lobbyId);
					if (!SteamMatchmaking.RequestLobbyData(lobbyId))
					{
						++updatedLobbies;
					}
				}
			}

			if (foundLobbyList.Count == updatedLobbies)
			{
				OnLobbyDataUpdated -= l_LobbyDataUpdated;
				finishedLobbyList = true;
			}

			#region Wait
			startTime = Time.realtimeSinceStartup;

			while (!finishedLobbyList)
			{
				yield return null;
				if ((Time.realtimeSinceStartup - startTime) > 5f) break;
			}
			OnLobbyDataUpdated -= l_LobbyDataUpdated;
			#endregion

			List<IAvailableSession> availableLobbies = new List<IAvailableSession>();

			if (foundLobbyList != null)
			{
				foreach (KeyValuePair<CSteamID, Ping> kvp in foundLobbies)
				{
					SteamAvailableSession s = new SteamAvailableSession(kvp.Key, kvp.Value);
					bool allowed = true;

					if (onlyJoinable && s.SessionState == SessionState.Gameplay && !s.AllowJoinInProgress)
					{
						allowed = false;
					}
					else
					{
						if (!properties.CheckCompatible(s.SessionProperties))
						{
							allowed = false;
						}

						if (allowed)
						{
							availableLobbies.Add(s);
						}
					}
				}
			}

			startTime = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup - startTime < 5f)
			{
				yield return null;
				bool receivedAllPings = true;
				foreach (SteamAvailableSession s in availableLobbies)
				{
					if (s.Ping != null && !s.Ping.isDone)
					{
						receivedAllPings = false;
						break;
					}
				}
				if (receivedAllPings) break;
			}

			foreach (SteamAvailableSession s in availableLobbies)
			{
				if (s.Ping != null)
				{
					if (!s.Ping.isDone)
					{
						Debug.Log("Ping to " + s.Ping.ip + " not finished!");
					}
					else
					{
						Debug.Log(string.Concat("Ping to ", s.Ping.ip, ": ", s.Ping.time));
					}
				}
			}

			result.Value = new SimpleAvailableSessionCollection(availableLobbies);	
		}

		#endregion

		#region Party

		#region CreateParty
		/// <summary>
		/// Parties are invisible lobbies tagged with the Party type, so FindLobbies, which filters
		/// for the Session type, never lists them. On failure result.Value stays null and only an
		/// error is logged.
		/// </summary>
		public override IEnumerator CreateParty(List<ISignedInGamer> players, int playerNumber, ISessionProperties properties, Future<IParty> result)
		{
			result.Value = null;
			SteamSignedInGamer hostPlayer = players[0] as SteamSignedInGamer;
			joinedLobby = CSteamID.Nil;
			this.createdLobby = CSteamID.Nil;
			finishedLobbyCreate = false;
			chatRoomEnterResponse = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;

			const ELobbyType lobbyType = ELobbyType.k_ELobbyTypeInvisible;
			SteamAPICall_t call = SteamMatchmaking.CreateLobby(lobbyType, playerNumber);
			SteamPlatformInterface.SetCallResult<LobbyCreated_t>(call, lobbyCreatedCallback, (int)LobbyCreated_t.k_iCallback, matchmaking_LobbyCreated);

			float startTime = Time.realtimeSinceStartup;
			// Waits up to 10 s for matchmaking_LobbyCreated. A timeout leaves createdLobby Nil and
			// takes the error branch.
			while (!finishedLobbyCreate)
			{
				yield return null;
				if ((Time.realtimeSinceStartup - startTime) > 10f) break;
			}

			if (this.createdLobby == CSteamID.Nil)
			{
				Debug.LogError("Error creating lobby:" + lobbyCreateResponse);
			}
			else
			{
				SteamMatchmaking.SetLobbyData(this.createdLobby, LobbyLobbyType, GameMath.IntToString((int)SteamLobbyTypes.Party));
				((SteamSessionProperties)properties).SetLobby(this.createdLobby);
				result.Value = new SteamParty(hostPlayer, this.createdLobby);
			}
		}
		#endregion

		#region JoinInvitedParty

		/// <summary>
		/// Same flow as JoinInvited, but wraps the joined lobby as a party. The single gamer is
		/// cast to SteamSignedInGamer.
		/// </summary>
		public override IEnumerator JoinInvitedParty(List<ISignedInGamer> gamers, object parameters, Future<IParty, SessionJoinError, long> result)
		{
			result.Value = null;
			result.Value2 = SessionJoinError.None;

			if (gamers.Count != 1)
			{
				result.Value2 = SessionJoinError.NotAllowed;
				result.Value3 = ErrorCode_InvalidGamersCount;
				yield break;
			}

			SteamSignedInGamer gamer = gamers[0] as SteamSignedInGamer;

			Future<CSteamID, SessionJoinError, long> lobby = new Future<CSteamID, SessionJoinError, long>();
			yield return JoinInvitedLobby(gamer, parameters, lobby);

			result.Value2 = lobby.Value2;
			result.Value3 = lobby.Value3;

			if (lobby.Value != CSteamID.Nil)
			{
				result.Value = new SteamParty(gamer, lobby.Value);
			}

		}

		#endregion

		#region FindAsParty

		/// <summary>
		/// The party must be a SteamParty. Its current member count becomes the number of free
		/// slots the search requires.
		/// </summary>
		public override System.Collections.IEnumerator FindAsParty(SessionType sessionType, SearchRange range, IParty party, SessionFindProperties properties, Future<IAvailableSessionCollection> result, bool onlyJoinable = true)
		{
			SteamParty sParty = party as SteamParty;
			yield return FindLobbies(sessionType, range, properties, result, onlyJoinable, sParty.CurrentGamerCount, sParty);
		}

		/// <summary>
		/// Builds a Steam lobby list request from filters, then collects lobby data through
		/// matchmaking_LobbyListReceived and l_LobbyDataUpdated. It returns the lobbies that pass
		/// the joinability and property checks.
		/// </summary>
		System.Collections.IEnumerator FindLobbies(SessionType sessionType, SearchRange range, SessionFindProperties properties, Future<IAvailableSessionCollection> result, bool onlyJoinable, int playerCount, SteamParty party = null)
		{
			result.Value = null;
			foundSessions = 0;

			ELobbyDistanceFilter filter = ELobbyDistanceFilter.k_ELobbyDistanceFilterWorldwide;
			// A Local session type always searches close lobbies whatever the range. Otherwise
			// range picks the filter: Local maps to close, Medium to far, Far to worldwide, and
			// anything else to Steam's default.
			switch (sessionType)
			{
			case SessionType.Local:
				filter = ELobbyDistanceFilter.k_ELobbyDistanceFilterClose;
				break;
			default:
				switch (range)
				{
				case SearchRange.Local:
					filter = ELobbyDistanceFilter.k_ELobbyDistanceFilterClose;
					break;
				case SearchRange.Medium:
					filter = ELobbyDistanceFilter.k_ELobbyDistanceFilterFar;
					break;
				case SearchRange.Far:
					filter = ELobbyDistanceFilter.k_ELobbyDistanceFilterWorldwide;
					break;
				default:
					filter = ELobbyDistanceFilter.k_ELobbyDistanceFilterDefault;
					break;
				}
				break;
			}

			finishedLobbyList = false;
			// Null until the list callback arrives. If the request never answers within the wait,
			// the result stays an empty collection.
			foundLobbyList = null;
			foundLobbies.Clear();

			SteamAPICall_t call;

			const int searchResults = 50;

			if (party != null)
			{
				// Each party member is added as a compatible-members filter, so listed lobbies
				// suit every member.
				for (int i = 0, n = party.CurrentGamerCount; i < n; ++i)
				{
					SteamMatchmaking.AddRequestLobbyListCompatibleMembersFilter(SteamMatchmaking.GetLobbyMemberByIndex(party.Lobby, i));
				}
			}

			// Limits the list to lobbies tagged as sessions, which hides party lobbies. The type
			// is stored as the integer of SteamLobbyTypes.
			SteamMatchmaking.AddRequestLobbyListNumericalFilter(LobbyLobbyType, (int)SteamLobbyTypes.Session, ELobbyComparison.k_ELobbyComparisonEqual);
			for (int i = 0, n = properties.Count; i < n; ++i)
			{
				FindCondition? condition = properties[i];
				if (condition.HasValue)
				{
					ELobbyComparison comp = ELobbyComparison.k_ELobbyComparisonEqual;
					switch (condition.Value.Condition)
					{
					case FindCondition.Conditions.Equals: comp = ELobbyComparison.k_ELobbyComparisonEqual; break;
					case FindCondition.Conditions.NotEquals: comp = ELobbyComparison.k_ELobbyComparisonNotEqual; break;
					case FindCondition.Conditions.Greater: comp = ELobbyComparison.k_ELobbyComparisonGreaterThan; break;
					case FindCondition.Conditions.GreaterOrEqual: comp = ELobbyComparison.k_ELobbyComparisonEqualToOrGreaterThan; break;
					case FindCondition.Conditions.Less: comp = ELobbyComparison.k_ELobbyComparisonLessThan; break;
					case FindCondition.Conditions.LessOrEqual: comp = ELobbyComparison.k_ELobbyComparisonEqualToOrLessThan; break;
					}

					// Property conditions are matched by position: condition i filters the lobby
					// key named by i as a decimal string. For example, properties[1] with
					// GreaterOrEqual and value 3 becomes key "1" with value at least 3. Null
					// entries add no filter.
					SteamMatchmaking.AddRequestLobbyListNumericalFilter
						(
							GameMath.IntToString(i),
							condition.Value.Value,
							comp);
				}

			}
			// Requires free slots for the whole group. A party of 3, for example, only finds
			// lobbies with at least 3 open places.
			SteamMatchmaking.AddRequestLobbyListFilterSlotsAvailable(playerCount);
			SteamMatchmaking.AddRequestLobbyListDistanceFilter(filter);
			SteamMatchmaking.AddRequestLobbyListResultCountFilter(searchResults);
		
			Debug.Log("Looking for games");
			call = SteamMatchmaking.RequestLobbyList();
			SteamPlatformInterface.SetCallResult<LobbyMatchList_t>(call, lobbyListReceivedCallback, (int)LobbyMatchList_t.k_iCallback, matchmaking_LobbyListReceived);

			#region Wait
			float startTime = Time.realtimeSinceStartup;

			// The search gives up after 5 s. Lobbies whose data has not arrived by then are simply
			// left out of the result rather than failing it, and their late updates are not counted.
			while (!finishedLobbyList)
			{
				yield return null;
				if ((Time.realtimeSinceStartup - startTime) > 5f) break;
			}
			OnLobbyDataUpdated -= l_LobbyDataUpdated;
			#endregion

			List<IAvailableSession> availableLobbies = new List<IAvailableSession>();

			if (foundLobbyList != null)
			{
				foreach (KeyValuePair<CSteamID, Ping> kvp in foundLobbies)
				{
					SteamAvailableSession s = new SteamAvailableSession(kvp.Key, kvp.Value);
					bool allowed = true;

					if (onlyJoinable && s.SessionState == SessionState.Gameplay && !s.AllowJoinInProgress)
					{
						allowed = false;
					}
					else
					{
						if (!properties.CheckCompatible(s.SessionProperties))
						{
							allowed = false;
						}
						if (allowed) availableLobbies.Add(s);
					}
				}
			}

			startTime = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup - startTime < 5f)
			{
				yield return null;
				bool receivedAllPings = true;
				foreach (SteamAvailableSession s in availableLobbies)
				{
					if (s.Ping != null && !s.Ping.isDone)
					{
						receivedAllPings = false;
						break;
					}
				}
				if (receivedAllPings) break;
			}

			foreach (SteamAvailableSession s in availableLobbies)
			{
				if (s.Ping != null)
				{
					if (!s.Ping.isDone)
					{
						Debug.Log("Ping to " + s.Ping.ip + " not finished!");
					}
					else
					{
						Debug.Log(string.Concat("Ping to ", s.Ping.ip, ": ", s.Ping.time));
					}
				}
			}

			result.Value = new SimpleAvailableSessionCollection(availableLobbies);		
		}
		#endregion


		#region JoinAsParty

		/// <summary>
		/// Only the host of a SteamParty may move the party into a session. Anything else reports
		/// NotAllowed with error code 0x2003.
		/// </summary>
		public override IEnumerator JoinAsParty(IParty party, IAvailableSession availableSession, Future<ISession, SessionJoinError, long> result)
		{
			SteamParty sParty = party as SteamParty;
			result.Value = null;
			if (sParty == null || !sParty.IsHost)
			{
				result.Value2 = SessionJoinError.NotAllowed;
				result.Value3 = ErrorCode_SessionNotJoinable;
				yield break;
			}

			yield return JoinLobby(availableSession, result, sParty, null);
		}

		/// <summary>
		/// parameters must be a boxed CSteamID of the session lobby. This path calls the id-based
		/// JoinLobby directly, so it skips the join-in-progress check made for available sessions.
		/// </summary>
		public override IEnumerator JoinPartyGame(IParty party, object parameters, Future<ISession, SessionJoinError, long> result)
		{
			SteamParty sParty = party as SteamParty;
			result.Value = null;
			result.Value2 = SessionJoinError.None;
			CSteamID lobbyId = CSteamID.Nil;
			try
			{
				lobbyId = (CSteamID)parameters;
			}
			catch
			{
				Debug.LogError("Can't join Lobby, parameter is not a SteamID");
				result.Value2 = SessionJoinError.None;
				result.Value3 = ErrorCode_Join_NoSteamID;
				yield break;
			}

			yield return JoinLobby(lobbyId, result, sParty, null);
		}

		/// <summary>
		/// Passes no player list. CreateLobby takes the host side from the party instead.
		/// </summary>
		public override IEnumerator CreateAsParty(SessionType sessionType, SessionVisibility visibility, IParty party, int playerNumber, ISessionProperties properties, bool joinableRightAway, Future<ISession, SessionJoinError, long> result)
		{
			yield return CreateLobby(sessionType, visibility, playerNumber, properties, joinableRightAway, result, null, party);
		}

		/// <summary>
		/// A session already in gameplay that refuses join-in-progress is rejected before any Steam
		/// call, with SessionNotJoinable and no Value3 code.
		/// </summary>
		IEnumerator JoinLobby(IAvailableSession availableSession, Future<ISession, SessionJoinError, long> result, SteamParty party = null, ISignedInGamer gamer = null)
		{
			SteamAvailableSession las = (SteamAvailableSession)availableSession;

			if (las.SessionState == SessionState.Gameplay && !las.AllowJoinInProgress)
			{
				result.Value2 = SessionJoinError.SessionNotJoinable;
				yield break;
			}

			yield return JoinLobby(las.Lobby, result, party, gamer);
		}

		/// <summary>
		/// Shared join path for sessions. It follows the same join, 10 s wait, then 0.5 s plus 5 s
		/// data wait as JoinInvitedLobby. The differences: it leaves the lobby after a failed join,
		/// and it publishes the session to the party.
		/// </summary>
		IEnumerator JoinLobby(CSteamID steamID, Future<ISession, SessionJoinError, long> result, SteamParty party = null, ISignedInGamer gamer = null)
		{
			finishedLobbyJoin = false;
			joinedLobby = CSteamID.Nil;
			createdLobby = CSteamID.Nil;

			SteamAPICall_t call = SteamMatchmaking.JoinLobby(steamID);
			SteamPlatformInterface.SetCallResult<LobbyEnter_t>(call, lobbyJoinedCallback, (int)LobbyEnter_t.k_iCallback, matchmaking_LobbyJoined);

			bool lobbyDataUpdate = false;
			Action<LobbyDataUpdate_t> onDataUpdate = (args) =>
			{
				if (args.m_ulSteamIDLobby == (ulong)steamID)
				{
					lobbyDataUpdate = true;
				}
			};
			OnLobbyDataUpdated += onDataUpdate;

			float startTime = Time.realtimeSinceStartup;

			while (!finishedLobbyJoin)
			{
				yield return null;
				if ((Time.realtimeSinceStartup - startTime) > 10f)
				{
					break;
				}
			}

			if (joinedLobby != CSteamID.Nil)
			{
				yield return new WaitForSeconds(0.5f);
				startTime = Time.realtimeSinceStartup;

				while (!lobbyDataUpdate)
				{
					yield return null;
					if ((Time.realtimeSinceStartup - startTime) > 5f)
					{
						OnLobbyDataUpdated -= onDataUpdate;
						SteamMatchmaking.LeaveLobby(steamID);
						Debug.LogWarning("Lobby Data not received after 5 seconds!");
						result.Value2 = SessionJoinError.SessionNotFound;
						result.Value3 = ErrorCode_TimeoutReceivingData;
						yield break;
					}
				}
			}

			if (joinedLobby == CSteamID.Nil)
			{
				OnLobbyDataUpdated -= onDataUpdate;
				ShowError<ISession>(chatRoomEnterResponse, result);
				SteamMatchmaking.LeaveLobby(steamID);
				yield break;
			}

			// Writes the session lobby id into the party lobby under party_joinsession, as a
			// decimal string of its 64-bit value.
			if (party != null)
			{
				SteamMatchmaking.SetLobbyData(party.Lobby, LobbyPartyJoinSession, ((ulong)steamID).ToString());
			}

			OnLobbyDataUpdated -= onDataUpdate;
			if (party != null) result.Value = new SteamSession(party, steamID, SessionVisibility.Private);
			else result.Value = new SteamSession(gamer, steamID, SessionVisibility.Private);
		}

		/// <summary>
		/// Either players (its first entry is the host) or party is used, never both. The public IP
		/// is looked up before the lobby exists, so it can be published in the lobby data right
		/// after creation.
		/// </summary>
		IEnumerator CreateLobby(SessionType sessionType, SessionVisibility visibility, int playerNumber, ISessionProperties properties, bool joinableRightAway, Future<ISession, SessionJoinError, long> result, List<ISignedInGamer> players, IParty party)
		{
			bool isParty = party != null;
			SteamParty sParty = party as SteamParty;
			ISignedInGamer hostPlayer = null;
			if (!isParty) hostPlayer = players[0];

			joinedLobby = CSteamID.Nil;
			createdLobby = CSteamID.Nil;
			finishedLobbyCreate = false;
			chatRoomEnterResponse = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;

			ELobbyType lobbyType;
			// Private and FriendsOnly both map to a friends-only lobby, found through friends,
			// while Public and any unlisted value map to a public lobby, which FindLobbies lists.
			switch (visibility)
			{
			case SessionVisibility.Private:
			case SessionVisibility.FriendsOnly:
				lobbyType = ELobbyType.k_ELobbyTypeFriendsOnly;
				break;
			default:
			case SessionVisibility.Public:
				lobbyType = ELobbyType.k_ELobbyTypePublic;
				break;
			case SessionVisibility.Systemlink:
				lobbyType = ELobbyType.k_ELobbyTypeInvisible;
				break;
			}

			// Reset to OK so that a creation that never gets a callback can be told apart from one
			// Steam rejected. The error code below relies on this.
			lobbyCreateResponse = EResult.k_EResultOK;

			Future<string> extIP = new Future<string>();

			// Takes up to the external IP timeout before the lobby is even requested. A failed
			// lookup only leaves the IP empty.
			yield return GetExternalIP(extIP);

			SteamAPICall_t call = SteamMatchmaking.CreateLobby(lobbyType, playerNumber);
			SteamPlatformInterface.SetCallResult<LobbyCreated_t>(call, lobbyCreatedCallback, (int)LobbyCreated_t.k_iCallback, matchmaking_LobbyCreated);

			float startTime = Time.realtimeSinceStartup;
			while (!finishedLobbyCreate)
			{
				yield return null;
				if ((Time.realtimeSinceStartup - startTime) > 10f) break;
			}


			if (createdLobby == CSteamID.Nil)
			{
				Debug.LogError("Error creating lobby:" + lobbyCreateResponse);
				result.Value2 = SessionJoinError.ConnectionError;
				// A Steam rejection reports its numeric EResult. A timeout with no callback leaves
				// the response at OK and reports 0x2004 instead.
				result.Value3 = (lobbyCreateResponse != EResult.k_EResultOK ? (int)lobbyCreateResponse : ErrorCode_TimeoutCreatingLobby);
				yield break;
			}

			SteamMatchmaking.SetLobbyData(createdLobby, LobbyLobbyType, GameMath.IntToString((int)SteamLobbyTypes.Session));
			// A lobby created with joinableRightAway false is marked not joinable in Steam.
			SteamMatchmaking.SetLobbyJoinable(createdLobby, joinableRightAway);
			if (!string.IsNullOrEmpty(extIP.Value))
			{
				SteamMatchmaking.SetLobbyData(createdLobby, LobbyPublicIP, extIP.Value);
			}

			((SteamSessionProperties)properties).SetLobby(createdLobby);

			string lobbyAddr = ((ulong)createdLobby).ToString();

			if (isParty)
			{
				// The session is announced to the party only when it is joinable at once.
				if (joinableRightAway)
				{
					Debug.Log("Setting Party Join Session: " + lobbyAddr);
					SteamMatchmaking.SetLobbyData(sParty.Lobby, LobbyPartyJoinSession, lobbyAddr);
				}
				result.Value = new SteamSession(sParty, createdLobby, visibility);
			}
			else
			{
				result.Value = new SteamSession(hostPlayer, createdLobby, visibility);
			}
		}

		/// <summary>
		/// Always leaves a value: an empty string on any failure, or the address text on success.
		/// It gives up after the external IP timeout and disposes the unfinished request.
		/// </summary>
		IEnumerator GetExternalIP(Future<string> ipAddress)
		{
			ipAddress.Value = "";

			WWW www = new WWW(ExternalIPSource);

			float startTime = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup - startTime < ExternalIPTimeout && !www.isDone)
			{
				yield return null;
			}

			try
			{
				if (!www.isDone)
				{
					www.Dispose();
					Debug.LogWarning("Could not Fetch IP from " + www.url);
					yield break;
				}

				if (!string.IsNullOrEmpty(www.error))
				{
					Debug.LogWarning("Could not Fetch IP from " + www.url + ": " + www.error);
					yield break;
				}

				IPAddress address = null;
				string text = www.text.Trim();
				if (!IPAddress.TryParse(text, out address) || text != address.ToString())
				{
					Debug.LogWarning("External IP source responded with something other than an IP: " + www.text);
					yield break;
				}

				ipAddress.Value = address.ToString();
				Debug.Log("External IP:" + ipAddress.Value);
			}
			catch (Exception e)
			{
				Debug.Log("Could not Fetch IP: " + e);
			}
		}

		#endregion

		#endregion

		#region Invites

		#region Join User

		/// <summary>
		/// Requires exactly one local gamer, then joins through the available-session path, which
		/// checks join-in-progress.
		/// </summary>
		public override IEnumerator Join(List<ISignedInGamer> players, IAvailableSession availableSession, Future<ISession, SessionJoinError, long> result)
		{
			result.Value = null;

			if (players.Count != 1)
			{
				result.Value2 = SessionJoinError.NotAllowed;
				result.Value3 = ErrorCode_InvalidGamersCount;
				yield break;
			}

			ISignedInGamer gamer = players[0];
			yield return JoinLobby(availableSession, result, null, gamer);
		}

		#endregion

		/// <summary>
		/// If a session invite arrived before any handler existed, registering delivers it to the
		/// handlers at once.
		/// </summary>
		public override void RegisterInviteAccepted(Action<object, InviteAcceptedArgs> eventHandler)
		{
			inviteSessionAccepted += eventHandler;
			if (inviteSessionId != CSteamID.Nil)
			{
				__inviteSessionAccepted(this, new InviteAcceptedArgs(PlatformInterface.Instance.GetGamer(PlayerIndex.One), inviteSessionId));
			}
		}

		/// <summary>
		/// Same as above for a pending party invite.
		/// </summary>
		public override void RegisterPartyInviteAccepted(Action<object, InviteAcceptedArgs> eventHandler)
		{
			invitePartyAccepted += eventHandler;
			if (invitePartyId != CSteamID.Nil)
			{
				__invitePartyAccepted(this, new InviteAcceptedArgs(PlatformInterface.Instance.GetGamer(PlayerIndex.One), invitePartyId));
			}
		}

		event Action<object, InviteAcceptedArgs> __inviteSessionAccepted = null;
		event Action<object, InviteAcceptedArgs> __invitePartyAccepted = null;

		/// <summary>
		/// A private wrapper so that registration goes through RegisterInviteAccepted, while
		/// InviteLobbyDataUpdated invokes the backing delegate directly.
		/// </summary>
		event Action<object, InviteAcceptedArgs> inviteSessionAccepted
		{
			add
			{
				__inviteSessionAccepted += value;
			}
			remove
			{
				__inviteSessionAccepted -= value;
			}
		}

		event Action<object, InviteAcceptedArgs> invitePartyAccepted
		{
			add
			{
				__invitePartyAccepted += value;
			}
			remove
			{
				__invitePartyAccepted -= value;
			}
		}

		#endregion


		Callback<GameLobbyJoinRequested_t> gameLobbyJoinCallback;

		/// <summary>
		/// Steam raises this when the user asks to join a friend's lobby through the overlay. The
		/// lobby is confirmed through ReceiveInvite, just like a launch-time invite.
		/// </summary>
		void Friends_GameLobbyJoin(GameLobbyJoinRequested_t args)
		{
			Debug.Log("GameLobbyJoin: Lobby " + args.m_steamIDLobby + " Friend " + args.m_steamIDFriend);
			ReceiveInvite(args.m_steamIDLobby);
		}

		/// <summary>
		/// All callbacks are registered before CheckStartupInvite runs. A startup invite's lobby
		/// data request can only be answered through the already-registered lobby data callback.
		/// </summary>
		protected SteamNetworkInterface()
		{
			#region Set up callbacks
			lobbyListReceivedCallback = CallResult<LobbyMatchList_t>.Create(matchmaking_LobbyListReceived);
			lobbyJoinedCallback = CallResult<LobbyEnter_t>.Create(matchmaking_LobbyJoined);
			lobbyCreatedCallback = CallResult<LobbyCreated_t>.Create();
			lobbyDataUpdatedCallback = Callback<LobbyDataUpdate_t>.Create(matchmaking_LobbyDataUpdated);
			richPresenceUpdatedCallback = Callback<FriendRichPresenceUpdate_t>.Create(friends_richPresenceUpdated);
			lobbyChatUpdatedCallback = Callback<LobbyChatUpdate_t>.Create(matchmaking_LobbyChatUpdated);
			gameLobbyJoinCallback = Callback<GameLobbyJoinRequested_t>.Create(Friends_GameLobbyJoin);
			#endregion

			CheckStartupInvite();
		}

		/// <summary>
		/// Stored in lobby metadata as integer strings through GameMath.IntToString, so Session is
		/// 0 and Party is 1. Changing the order changes the stored values.
		/// </summary>
		internal enum SteamLobbyTypes
		{
			Session,
			Party
		}

		public override VoiceSupportMode VoiceSupport { get { return VoiceSupportMode.SupportedNonA2P; } }

		#region Playback
		/// <summary>
		/// Passed to SteamUser.DecompressVoice as the desired output sample rate.
		/// </summary>
		public const int SAMPLE_RATE = 11025;
		#endregion

		/// <summary>
		/// Returns true only for an OK voice result. The target array's full length is passed as
		/// its capacity, and bytesWritten receives the number of decoded bytes.
		/// </summary>
		public override bool DecompressVoice(byte[] source, uint length, byte[] target, out uint bytesWritten)
		{
			return SteamUser.DecompressVoice(source, length, target, (uint)target.Length, out bytesWritten, SAMPLE_RATE) == EVoiceResult.k_EVoiceResultOK;
		}

		public void Dispose()
		{
		}
	}
}
