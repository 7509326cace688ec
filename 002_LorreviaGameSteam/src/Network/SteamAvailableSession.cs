/*
 * Wraps a Steam lobby returned by a search as an available session. The host name, owner,
 * join-in-progress flag, session state and addresses are read from lobby data once, in the
 * constructor. Member counts and open slots are queried live from Steam on each read, and
 * round-trip time comes from an optional Unity Ping.
 */
using UnityEngine;

using Lorrevia.Game.Expansion;
using Lorrevia.Game.Network;
using Lorrevia.Utils;

using Steamworks;

namespace Lorrevia.Game.Steam.Network {
	public class SteamAvailableSession : IAvailableSession {
		private CSteamID lobby;			// The lobby
		private string uniqueID;		// Unique ID of the lobby
		private SteamSessionProperties properties;	// Session properties
		
		private string hostGamertag;	// Hosts Gamertag
		private SteamGamer hostGamer;	// Hosts gamer
		
		private bool allowJoinInProgress;	// Allow joining in progress
		private SessionState sessionState;	// State of session
		
		private string internalIp;		// Internal IP
		private string publicIp;		// Public IP
		
		private Ping pingObject;		// Ping object
		

		public CSteamID Lobby { get { return lobby; } }
		public string UniqueId { get { return uniqueID; } }
		public string HostGamertag { get { return hostGamertag; } }
		public IGamer HostGamer { get { return hostGamer; } }
		public bool AllowJoinInProgress { get { return allowJoinInProgress; } }
		public SessionState SessionState { get { return sessionState; } }
		public string InternalIP { get { return internalIp; } }
		public string PublicIP { get { return publicIp; } }
		public bool IsOpen { get { return true; } }
		public Ping Ping { get { return pingObject; } }

		public SteamAvailableSession(CSteamID lobby, Ping ping) {
			this.lobby = lobby;
			this.pingObject = ping;
			
			uniqueID = lobby.ToString();
			hostGamertag = SteamMatchmaking.GetLobbyData(lobby, "name");
			// The owner's Steam ID is stored in lobby data as text and parsed to a ulong here.
			hostGamer = new SteamGamer(
				hostGamertag, new CSteamID(GameMath.ParseULong(SteamMatchmaking.GetLobbyData(lobby, "owner"))),
				false
			);
			// Only the exact string "1" enables joining in progress; a missing key or any other
			// value gives false.
			allowJoinInProgress = SteamMatchmaking.GetLobbyData(lobby, SteamNetworkInterface.LobbyAllowJoinInProgress) == "1";
			// The state is stored as an integer string and cast straight to the enum, so the cast
			// does not check that the number names a defined state.
			sessionState = (SessionState)GameMath.ParseInt(SteamMatchmaking.GetLobbyData(lobby, SteamNetworkInterface.LobbySessionState));
			internalIp = SteamMatchmaking.GetLobbyData(lobby, SteamNetworkInterface.LobbyInternalIP);
			publicIp = SteamMatchmaking.GetLobbyData(lobby, SteamNetworkInterface.LobbyPublicIP);
			
			properties = new SteamSessionProperties(lobby);
		}

		public int CurrentGamerCount { get { return SteamMatchmaking.GetNumLobbyMembers(lobby); } }
		public int OpenPrivateGamerSlots { get { return 0; } }
		/// <summary>
		/// Member limit minus current members, e.g. a limit of 8 with 3 members gives 5; both are
		/// read live, so the result can change between reads.
		/// </summary>
		public int OpenPublicGamerSlots { get { return (SteamMatchmaking.GetLobbyMemberLimit(lobby) - CurrentGamerCount); } }
		/// <summary>
		/// Unity's Ping time is in milliseconds and is divided by 1000 to give seconds, e.g. 120
		/// becomes 0.12.
		/// </summary>
		public float AverageRoundtripTime { get { return (pingObject != null) ? (pingObject.time / 1000f) : 0f; } }
		/// <summary>
		/// Reports availability only after the ping has finished.
		/// </summary>
		public bool IsAverageRoundtripTimeAvailable { get { return (pingObject != null) ? pingObject.isDone : false; } }
		public ISessionProperties SessionProperties { get { return properties; } }

		internal void ShowDebug() {
			string message = "Lobby Name:" + hostGamertag + " SteamID: " + lobby + "\nMembers:\n";
			int amt = CurrentGamerCount;
			CSteamID member;
			for (int i = 0; i < amt; i++) {
				member = SteamMatchmaking.GetLobbyMemberByIndex(lobby, i);
				message += i + "- " + member + " - " + SteamFriends.GetFriendPersonaName(member) + "\n";
			}
			
			message += "Attributes:\n";
			amt = SteamMatchmaking.GetLobbyDataCount(lobby);
			string key, value;
			for (int i = 0; i < amt; i++) {
				// Keys and values are read into buffers sized 64.
				SteamMatchmaking.GetLobbyDataByIndex(lobby, i, out key, 64, out value, 64);
				message += key + " - " + value + "\n";
			}
			
			Debug.Log(message);
		}
	}
}
