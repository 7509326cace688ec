/*
 * Represents a party as a Steam lobby and uses lobby data keys as its signalling channel. The
 * constructor subscribes to the network interface's lobby data and chat events. Each update for
 * this lobby runs RefreshLobby, which handles a pending kick, lets non-host members react to a
 * session the host has published under the join key, and rebuilds the member list. The host writes
 * its gamertag as the lobby name and writes kick requests, and members read them. Leave detaches
 * both handlers, leaves the lobby and raises OnLeave.
 */
using Steamworks;
using Lorrevia.Utils;
using System.Collections.Generic;
using Lorrevia.Game.Network;
using System;
using Lorrevia.Game;

namespace Lorrevia.Game.Steam.Network
{
    public class SteamParty : IParty
    {
        CSteamID lobby;
        SteamSessionProperties properties;
        String hostGamertag;
        SteamSignedInGamer gamer;

        #region Events

        public event Action<IParty, PartyJoinGameArgs> OnJoinSession;

        public event Action<IParty> OnLeave;

        #endregion Events

        #region Properties

        public CSteamID Lobby { get { return lobby; } }
        public String HostGamertag { get { return hostGamertag; } }

        public bool IsHost
        {
            get
            {
                return LobbyOwner == SteamUser.GetSteamID();
            }
        }

        public Steamworks.CSteamID LobbyOwner
        {
            get
            {
                return SteamMatchmaking.GetLobbyOwner(lobby);
            }
        }

        public ISignedInGamer Gamer { get { return gamer; } }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Handlers are attached before the first refresh, and gamer is assigned before IsHost and
        /// RefreshLobby use it. The host writes its gamertag as the lobby name and members read it
        /// back; the refresh at the end then replaces it with the owner's cached gamertag.
        /// </summary>
        public SteamParty(SteamSignedInGamer gamer, CSteamID lobby)
        {
            this.lobby = lobby;
            SteamNetworkInterface.Instance.OnLobbyDataUpdated += lobby_LobbyDataUpdated;
            SteamNetworkInterface.Instance.OnLobbyChatUpdated += new Action<LobbyChatUpdate_t>(lobby_LobbyChatUpdated);
            this.gamer = gamer;

            if (IsHost)
            {
                hostGamertag = gamer.Gamertag;
                SteamMatchmaking.SetLobbyData(lobby, "name", hostGamertag);
            }
            else
            {
                hostGamertag = SteamMatchmaking.GetLobbyData(lobby, "name");
            }

            properties = new SteamSessionProperties(lobby);
            RefreshLobby(lobby);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Join key value seen on the previous refresh; OnJoinSession is raised only when the key
        /// changes to a new non-empty value.
        /// </summary>
        private String lastJoin = String.Empty;

        /// <summary>
        /// A membership change in this party's lobby triggers a full refresh, so the member list
        /// and the kick state are read again.
        /// </summary>
        private void lobby_LobbyChatUpdated(LobbyChatUpdate_t args)
        {
            if (args.m_ulSteamIDLobby == (ulong)this.lobby)
            {
                RefreshLobby(lobby);
            }
        }

        private void lobby_LobbyDataUpdated(LobbyDataUpdate_t args)
        {
            // Like the chat handler, this one filters by lobby id, so only updates from this
            // party's lobby run the refresh, which reads its kick and join keys from that lobby.
            if (args.m_ulSteamIDLobby == (ulong)this.lobby)
            {
                this.RefreshLobby(new CSteamID(args.m_ulSteamIDLobby));
            }
        }

        /// <summary>
        /// Reads everything from lobby data, so it can run on every callback and once from the
        /// constructor. The kick key holds the target's 64-bit id as text. The targeted member
        /// leaves, and the host clears the key once that id is no longer among the lobby members,
        /// so later refreshes do not act on a finished kick.
        /// </summary>
        private void RefreshLobby(CSteamID sender)
        {
            String kickKeyData = SteamMatchmaking.GetLobbyData(sender, SteamNetworkInterface.LobbyPartyKickPlayer);
            if (!String.IsNullOrEmpty(kickKeyData))
            {
                ulong kickId = GameMath.ParseULong(kickKeyData);
                if (kickId == (ulong)gamer.SteamID)
                {
                    // Leave detaches the handlers and leaves the lobby, but the rest of this
                    // refresh still runs.
                    Leave();
                }
                else if (IsHost)
                {
                    bool inLobby = false;
                    int lobbyMemberCount = SteamMatchmaking.GetNumLobbyMembers(lobby);
                    for (int ii = 0; ii < lobbyMemberCount; ++ii)
                    {
                        CSteamID smemberId = SteamMatchmaking.GetLobbyMemberByIndex(lobby, ii);
                        if ((ulong)smemberId == kickId)
                        {
                            inLobby = true;
                            break;
                        }
                    }
                    if (!inLobby)
                    {
                        SteamMatchmaking.SetLobbyData(lobby, SteamNetworkInterface.LobbyPartyKickPlayer, "");
                    }
                }
            }

            // Only non-hosts follow the join key. lastJoin is overwritten even with an empty
            // value, so after the host clears the key, setting the same session id again fires
            // OnJoinSession again.
            if (!IsHost)
            {
                String joinKeyData = SteamMatchmaking.GetLobbyData(sender, SteamNetworkInterface.LobbyPartyJoinSession);
                if (!String.IsNullOrEmpty(joinKeyData) && joinKeyData != lastJoin)
                {
                    ulong joinId = GameMath.ParseULong(joinKeyData);
                    CSteamID join = new CSteamID(joinId);
                    UnityEngine.Debug.Log("Joining party game session: " + joinKeyData);

                    if (OnJoinSession != null)
                        OnJoinSession(this, new PartyJoinGameArgs(join));
                }

                lastJoin = joinKeyData;
            }

            // The list is rebuilt in lobby order on every refresh, while memberDict keeps one
            // gamer object per Steam id across refreshes, so callers see the same instance for a
            // member; entries are added and never removed.
            members.Clear();
            int memberCount = SteamMatchmaking.GetNumLobbyMembers(lobby);
            for (int ii = 0; ii < memberCount; ++ii)
            {
                CSteamID memberId = SteamMatchmaking.GetLobbyMemberByIndex(lobby, ii);
                SteamGamer member = null;
                if (!memberDict.TryGetValue((ulong)memberId, out member))
                {
                    // The local player maps to the signed-in gamer object; every other member gets
                    // a SteamFriendGamer.
                    if (memberId == gamer.SteamID)
                    {
                        member = gamer;
                    }
                    else
                    {
                        member = new SteamFriendGamer(memberId, null, false);
                    }
                    memberDict.Add((ulong)memberId, member);
                }
                members.Add(member);
            }

            {
                // The host gamertag follows the current lobby owner, which changes when Steam
                // migrates ownership; it stays as it is when the owner hasn't been cached.
                ulong hostId = (ulong)SteamMatchmaking.GetLobbyOwner(lobby);
                SteamGamer host;
                if (memberDict.TryGetValue(hostId, out host))
                {
                    hostGamertag = host.Gamertag;
                }
            }
        }

        private List<IGamer> members = new List<IGamer>();

        Dictionary<ulong, SteamGamer> memberDict = new Dictionary<ulong, SteamGamer>();

        /// <summary>
        /// Returns null for an index outside 0..Count-1.
        /// </summary>
        public IGamer GetMember(int index)
        {
            if (GameMath.Between(0, members.Count - 1, index))
            {
                return members[index];
            }
            return null;
        }

        public void SetJoinable(bool joinable)
        {
            SteamMatchmaking.SetLobbyJoinable(lobby, joinable);
        }

        private void StartVoice()
        {
            SteamUser.StartVoiceRecording();
        }

        #endregion Methods

        #region IParty Implementation

        public int CurrentGamerCount
        {
            get
            {
                return SteamMatchmaking.GetNumLobbyMembers(lobby);
            }
        }

        /// <summary>
        /// Member limit minus current count; e.g. a limit of 4 with 3 members gives 1.
        /// </summary>
        public int OpenSlots
        {
            get
            {
                return SteamMatchmaking.GetLobbyMemberLimit(lobby) - CurrentGamerCount;
            }
        }

        /// <summary>
        /// Round-trip time is not measured here: the value is -1 and the availability flag is
        /// false.
        /// </summary>
        public int AverageRoundtripTime
        {
            get
            {
                return -1;
            }
        }

        public bool IsAverageRoundtripTimeAvailable
        {
            get
            {
                return false;
            }
        }

        public ISessionProperties PartyProperties
        {
            get
            {
                return properties;
            }
        }

        public void Update()
        {

        }

        /// <summary>
        /// Only the host can kick, and only Steam gamers can be kicked. A kick is a lobby data
        /// write of the target id; each member's RefreshLobby compares it with its own id, and the
        /// target leaves on its own.
        /// </summary>
        public void KickMember(IGamer gamer)
        {
            if (!IsHost)
                return;

            SteamGamer steamGamer = gamer as SteamGamer;
            if (steamGamer == null)
                return;

            SteamMatchmaking.SetLobbyData(lobby, SteamNetworkInterface.LobbyPartyKickPlayer, GameMath.ULongToString((ulong)steamGamer.SteamID));
        }

        /// <summary>
        /// Handlers are detached first, then the lobby is left and OnLeave is raised.
        /// </summary>
        public void Leave()
        {
            UnityEngine.Debug.Log("Leaving party");
            SteamNetworkInterface.Instance.OnLobbyDataUpdated -= lobby_LobbyDataUpdated;
            SteamNetworkInterface.Instance.OnLobbyChatUpdated -= lobby_LobbyChatUpdated;
            SteamMatchmaking.LeaveLobby(lobby);
            if (OnLeave != null)
                OnLeave(this);
        }

        public void ShowInviteDialog()
        {
            UnityEngine.Debug.Log("Showing invite dialog");
            SteamPlatformInterface.Instance.ShowPartyInvite(this);
        }

        /// <summary>
        /// Does nothing: handlers stay attached and the lobby is kept until Leave is called.
        /// </summary>
        public void Dispose()
        {
            
        }

        public void MuteGamer(IGamer gamer, bool mute)
        {
        }

        public bool IsGamerTalking(IGamer gamer)
        {
            return false;
        }

        #endregion IParty Implementation
    }
}
