// Stand-in for Steamworks.NET / the Steam client: lobbies and P2P packets, kept inside the process (no networking).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
	public static class SteamMatchmaking
	{
		private sealed class Lobby
		{
			public CSteamID Id;
			public AppId_t App;
			public ELobbyType Type;
			public int MemberLimit;
			public bool Joinable = true;
			public CSteamID Owner;
			public readonly List<CSteamID> Members = new List<CSteamID>();
			public readonly List<KeyValuePair<string, string>> Data = new List<KeyValuePair<string, string>>();

			public string Get(string key) => Data.FirstOrDefault(kv => kv.Key == key).Value ?? string.Empty;
		}

		private const ulong LobbyIdBase = 0x0186000000000000UL;
		private static readonly object gate = new object();
		private static readonly Dictionary<CSteamID, Lobby> lobbies = new Dictionary<CSteamID, Lobby>();
		private static readonly List<Func<Lobby, bool>> filters = new List<Func<Lobby, bool>>();
		private static List<CSteamID> lobbyList = new List<CSteamID>();
		private static int resultCount = 50;
		private static ulong lastLobby;

		private static Lobby Find(CSteamID id) => lobbies.TryGetValue(id, out Lobby lobby) ? lobby : null;

		/// <summary>The lobby, if the local user is one of its members.</summary>
		private static Lobby Joined(CSteamID id)
		{
			Lobby lobby = Find(id);
			return lobby != null && lobby.Members.Contains(SteamStandIn.User) ? lobby : null;
		}

		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
		{
			CSteamID me = SteamStandIn.User;
			var result = new LobbyCreated_t { m_eResult = EResult.k_EResultFail };
			if (cMaxMembers >= 1 && cMaxMembers <= 250)
				lock (gate)
				{
					var lobby = new Lobby { Id = new CSteamID(LobbyIdBase + ++lastLobby), App = SteamStandIn.AppId, Type = eLobbyType, MemberLimit = cMaxMembers, Owner = me };
					lobby.Members.Add(me);
					lobbies[lobby.Id] = lobby;
					result = new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.Id.m_SteamID };
				}
			SteamAPICall_t call = Dispatcher.Start(result);
			if (result.m_eResult == EResult.k_EResultOK)
				Dispatcher.Post(new LobbyEnter_t { m_ulSteamIDLobby = result.m_ulSteamIDLobby, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess });
			return call;
		}

		/// <summary>Enters the lobby (LobbyEnter_t); on success the lobby's data follows (LobbyDataUpdate_t).</summary>
		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
		{
			CSteamID me = SteamStandIn.User;
			EChatRoomEnterResponse response;
			lock (gate)
			{
				Lobby lobby = Find(steamIDLobby);
				if (lobby == null)
					response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
				else if (lobby.Members.Contains(me))
					response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
				else if (!lobby.Joinable)
					response = EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
				else if (lobby.Members.Count >= lobby.MemberLimit)
					response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
				else
				{
					lobby.Members.Add(me);
					response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
				}
			}
			SteamAPICall_t call = Dispatcher.Start(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = (uint)response });
			if (response == EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
				Dispatcher.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_bSuccess = 1 });
			return call;
		}

		/// <summary>Ownership passes to the next member; an empty lobby is gone.</summary>
		public static void LeaveLobby(CSteamID steamIDLobby)
		{
			CSteamID me = SteamStandIn.User;
			lock (gate)
			{
				Lobby lobby = Find(steamIDLobby);
				if (lobby == null || !lobby.Members.Remove(me))
					return;
				if (lobby.Members.Count == 0)
					lobbies.Remove(steamIDLobby);
				else if (lobby.Owner == me)
					lobby.Owner = lobby.Members[0];
			}
		}

		internal static void LeaveAll()
		{
			CSteamID[] joined;
			lock (gate)
				joined = lobbies.Values.Where(l => l.Members.Contains(SteamStandIn.UserId)).Select(l => l.Id).ToArray();
			foreach (CSteamID id in joined)
				LeaveLobby(id);
		}

		/// <summary>True, and the data comes as LobbyDataUpdate_t (m_bSuccess 0 for a lobby that does not exist).</summary>
		public static bool RequestLobbyData(CSteamID steamIDLobby)
		{
			SteamStandIn.Check();
			bool exists;
			lock (gate)
				exists = Find(steamIDLobby) != null;
			Dispatcher.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_bSuccess = (byte)(exists ? 1 : 0) });
			return true;
		}

		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
		{
			SteamStandIn.Check();
			lock (gate)
				return Find(steamIDLobby)?.Get(pchKey) ?? string.Empty;
		}

		/// <summary>Only the owner may set data; a change reaches the members as LobbyDataUpdate_t.</summary>
		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
		{
			CSteamID me = SteamStandIn.User;
			if (string.IsNullOrEmpty(pchKey) || pchValue == null)
				return false;
			lock (gate)
			{
				Lobby lobby = Joined(steamIDLobby);
				if (lobby == null || lobby.Owner != me)
					return false;
				int index = lobby.Data.FindIndex(kv => kv.Key == pchKey);
				if (index >= 0 && lobby.Data[index].Value == pchValue)
					return true;
				var entry = new KeyValuePair<string, string>(pchKey, pchValue);
				if (index >= 0) lobby.Data[index] = entry; else lobby.Data.Add(entry);
			}
			Dispatcher.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_bSuccess = 1 });
			return true;
		}

		/// <summary>Only the owner may delete data; a removal reaches the members as LobbyDataUpdate_t.</summary>
		public static bool DeleteLobbyData(CSteamID steamIDLobby, string pchKey)
		{
			CSteamID me = SteamStandIn.User;
			lock (gate)
			{
				Lobby lobby = Joined(steamIDLobby);
				if (lobby == null || lobby.Owner != me || lobby.Data.RemoveAll(kv => kv.Key == pchKey) == 0)
					return false;
			}
			Dispatcher.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_bSuccess = 1 });
			return true;
		}

		public static int GetLobbyDataCount(CSteamID steamIDLobby)
		{
			SteamStandIn.Check();
			lock (gate)
				return Find(steamIDLobby)?.Data.Count ?? 0;
		}

		/// <summary>Key and value are cut to their buffer sizes (which count the terminating zero).</summary>
		public static bool GetLobbyDataByIndex(CSteamID steamIDLobby, int iLobbyData, out string pchKey, int cchKeyBufferSize, out string pchValue, int cchValueBufferSize)
		{
			SteamStandIn.Check();
			pchKey = pchValue = string.Empty;
			lock (gate)
			{
				Lobby lobby = Find(steamIDLobby);
				if (lobby == null || iLobbyData < 0 || iLobbyData >= lobby.Data.Count)
					return false;
				string Cut(string s, int size) => s.Length < size ? s : s.Substring(0, Math.Max(0, size - 1));
				pchKey = Cut(lobby.Data[iLobbyData].Key, cchKeyBufferSize);
				pchValue = Cut(lobby.Data[iLobbyData].Value, cchValueBufferSize);
				return true;
			}
		}

		public static int GetNumLobbyMembers(CSteamID steamIDLobby)
		{
			SteamStandIn.Check();
			lock (gate)
				return Find(steamIDLobby)?.Members.Count ?? 0;
		}

		/// <summary>Members are only visible from inside the lobby.</summary>
		public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
		{
			lock (gate)
			{
				Lobby lobby = Joined(steamIDLobby);
				return lobby != null && iMember >= 0 && iMember < lobby.Members.Count ? lobby.Members[iMember] : CSteamID.Nil;
			}
		}

		public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
		{
			lock (gate)
				return Joined(steamIDLobby)?.Owner ?? CSteamID.Nil;
		}

		public static int GetLobbyMemberLimit(CSteamID steamIDLobby)
		{
			SteamStandIn.Check();
			lock (gate)
				return Find(steamIDLobby)?.MemberLimit ?? 0;
		}

		public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
		{
			CSteamID me = SteamStandIn.User;
			lock (gate)
			{
				Lobby lobby = Joined(steamIDLobby);
				if (lobby == null || lobby.Owner != me)
					return false;
				lobby.Joinable = bLobbyJoinable;
				return true;
			}
		}

		public static bool SetLobbyType(CSteamID steamIDLobby, ELobbyType eLobbyType)
		{
			CSteamID me = SteamStandIn.User;
			lock (gate)
			{
				Lobby lobby = Joined(steamIDLobby);
				if (lobby == null || lobby.Owner != me)
					return false;
				lobby.Type = eLobbyType;
				return true;
			}
		}

		#region Lobby search
		// Filters gather until RequestLobbyList, which applies them and clears them.

		/// <summary>The lobby's value of the key, read as a number, compared with nValueToMatch; a missing or non-numeric value never matches.</summary>
		public static void AddRequestLobbyListNumericalFilter(string pchKeyToMatch, int nValueToMatch, ELobbyComparison eComparisonType)
		{
			SteamStandIn.Check();
			lock (gate)
				filters.Add(lobby =>
				{
					if (!int.TryParse(lobby.Get(pchKeyToMatch), out int value))
						return false;
					switch (eComparisonType)
					{
					case ELobbyComparison.k_ELobbyComparisonEqualToOrLessThan: return value <= nValueToMatch;
					case ELobbyComparison.k_ELobbyComparisonLessThan: return value < nValueToMatch;
					case ELobbyComparison.k_ELobbyComparisonGreaterThan: return value > nValueToMatch;
					case ELobbyComparison.k_ELobbyComparisonEqualToOrGreaterThan: return value >= nValueToMatch;
					case ELobbyComparison.k_ELobbyComparisonNotEqual: return value != nValueToMatch;
					default: return value == nValueToMatch;
					}
				});
		}

		public static void AddRequestLobbyListFilterSlotsAvailable(int nSlotsAvailable)
		{
			SteamStandIn.Check();
			lock (gate)
				filters.Add(lobby => lobby.MemberLimit - lobby.Members.Count >= nSlotsAvailable);
		}

		/// <summary>Every lobby is in this process, so every distance matches.</summary>
		public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter eLobbyDistanceFilter) { SteamStandIn.Check(); }

		/// <summary>Lobbies with members the user has blocked are left out; nobody is blocked here.</summary>
		public static void AddRequestLobbyListCompatibleMembersFilter(CSteamID steamIDLobby) { SteamStandIn.Check(); }

		public static void AddRequestLobbyListResultCountFilter(int cMaxResults)
		{
			SteamStandIn.Check();
			lock (gate)
				resultCount = cMaxResults;
		}

		/// <summary>Joinable public lobbies of this app that pass the filters, oldest first (LobbyMatchList_t).</summary>
		public static SteamAPICall_t RequestLobbyList()
		{
			SteamStandIn.Check();
			lock (gate)
			{
				// Only public lobbies are listed here, while Steam also returns invisible ones in
				// searches. Results come in order of lobby id, not by distance as on Steam.
				lobbyList = lobbies.Values
					.Where(l => l.App == SteamStandIn.AppId && l.Type == ELobbyType.k_ELobbyTypePublic && l.Joinable && l.Members.Count > 0 && filters.All(f => f(l)))
					.OrderBy(l => l.Id.m_SteamID).Take(Math.Max(0, resultCount)).Select(l => l.Id).ToList();
				filters.Clear();
				resultCount = 50;
				return Dispatcher.Start(new LobbyMatchList_t { m_nLobbiesMatching = (uint)lobbyList.Count });
			}
		}

		public static CSteamID GetLobbyByIndex(int iLobby)
		{
			SteamStandIn.Check();
			lock (gate)
				return iLobby >= 0 && iLobby < lobbyList.Count ? lobbyList[iLobby] : CSteamID.Nil;
		}
		#endregion
	}

	/// <summary>P2P packets between users of this process: a packet waits in the receiver's queue for its channel.</summary>
	public static class SteamNetworking
	{
		private sealed class Packet
		{
			public CSteamID From, To;
			public int Channel;
			public byte[] Data;
		}

		private const int MaxQueued = 1024;
		private static readonly object gate = new object();
		private static readonly List<Packet> packets = new List<Packet>();
		private static readonly HashSet<CSteamID> sessions = new HashSet<CSteamID>();

		/// <summary>Unreliable packets up to 1200 bytes, reliable ones up to 1 MB, as Steam allows.</summary>
		public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel)
		{
			CSteamID me = SteamStandIn.User;
			// Only k_EP2PSendReliable gets the 1 MB limit. k_EP2PSendReliableWithBuffering is held
			// to 1200 bytes here, while Steam treats it as reliable too.
			bool reliable = eP2PSendType == EP2PSend.k_EP2PSendReliable;
			if (steamIDRemote == CSteamID.Nil || cubData > (pubData?.Length ?? 0) || cubData > (reliable ? 1024 * 1024 : 1200))
				return false;
			var packet = new Packet { From = me, To = steamIDRemote, Channel = nChannel, Data = new byte[cubData] };
			if (cubData > 0)
				Array.Copy(pubData, packet.Data, cubData);
			lock (gate)
			{
				sessions.Add(steamIDRemote);
				// Once 1024 packets wait for a user, the oldest one for that user is dropped, even
				// a reliable one. Steam does not drop reliable packets this way.
				if (packets.Count(p => p.To == steamIDRemote) >= MaxQueued)
					packets.Remove(packets.First(p => p.To == steamIDRemote));
				packets.Add(packet);
			}
			return true;
		}

		private static Packet Next(int channel)
		{
			CSteamID me = SteamStandIn.User;
			return packets.FirstOrDefault(p => p.To == me && p.Channel == channel);
		}

		public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel)
		{
			lock (gate)
			{
				Packet packet = Next(nChannel);
				pcubMsgSize = (uint)(packet?.Data.Length ?? 0);
				return packet != null;
			}
		}

		/// <summary>Takes the next packet of the channel; a smaller buffer gets the packet's first bytes.</summary>
		public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel)
		{
			lock (gate)
			{
				Packet packet = Next(nChannel);
				pcubMsgSize = 0;
				psteamIDRemote = CSteamID.Nil;
				if (packet == null)
					return false;
				packets.Remove(packet);
				if (pubDest != null)
					Array.Copy(packet.Data, pubDest, Math.Min(packet.Data.Length, Math.Min(cubDest, pubDest.Length)));
				pcubMsgSize = (uint)packet.Data.Length;
				psteamIDRemote = packet.From;
				return true;
			}
		}

		public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
		{
			SteamStandIn.Check();
			lock (gate)
				sessions.Add(steamIDRemote);
			return true;
		}

		/// <summary>Ends the session and drops the packets waiting between the two users.</summary>
		public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
		{
			CSteamID me = SteamStandIn.User;
			lock (gate)
			{
				packets.RemoveAll(p => (p.From == me && p.To == steamIDRemote) || (p.From == steamIDRemote && p.To == me));
				return sessions.Remove(steamIDRemote);
			}
		}

		/// <summary>A session opened by a send or an accept counts as connected until it is closed.</summary>
		public static bool GetP2PSessionState(CSteamID steamIDRemote, out P2PSessionState_t pConnectionState)
		{
			SteamStandIn.Check();
			lock (gate)
			{
				bool open = sessions.Contains(steamIDRemote);
				pConnectionState = new P2PSessionState_t { m_bConnectionActive = (byte)(open ? 1 : 0) };
				return open;
			}
		}

		internal static void CloseAll()
		{
			CSteamID[] open;
			lock (gate)
				open = sessions.ToArray();
			foreach (CSteamID remote in open)
				CloseP2PSessionWithUser(remote);
		}
	}
}
