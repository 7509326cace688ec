/*
 * Represents a networked game session as a Steam lobby. The host publishes the session state, the
 * join-in-progress flag, its gamertag and its unique id as lobby data. Every other member reads
 * these back in its lobby data handler, and the same handler lets a new owner republish its name
 * and id after host migration. The session advertises the lobby through rich presence, can point
 * an owning party's members at itself through the party join key, and captures voice on each
 * Update once InitVoice has run. Leave and Dispose undo the lobby, presence, voice and transport
 * setup.
 */
using System;
using Steamworks;
using Lorrevia.Utils;
using Lorrevia.Game.Network.Transport;
using UnityEngine;
using Lorrevia.Game.Steam.Network.Transport;
using Lorrevia.Game.Network;
using Lorrevia.Game;
using UnityEngine.Networking;

namespace Lorrevia.Game.Steam.Network
{
    public class SteamSession : ISession
    {
        #region Properties

        #region Accessors

        CSteamID lobby;
        SteamSessionProperties properties;
        SessionVisibility visibility;
        /// <summary>
        /// Owner seen at construction or at the last update; each lobby update compares against it
        /// to detect a change of host.
        /// </summary>
        CSteamID previousLobbyOwner;
        ISignedInGamer gamer;
        bool allowJoinInProgress;
        SessionState sessionState;
        SteamParty party;
        /// <summary>
        /// isRecording tracks whether StartVoiceRecording has been called without a matching stop;
        /// voiceInitialized is set only by InitVoice.
        /// </summary>
        bool isRecording;
        bool voiceInitialized;

        #endregion Accessors

        #region SessionProperties

        public CSteamID Lobby { get { return lobby; } }

        /// <summary>
        /// Gets a value indicating whether the current gamer is the host of the session. Host responsibilities include adjusting session properties, determining when the game starts and ends, and managing gamers (adding, removing, etc).
        /// </summary>
        public bool IsHost
        {
            get
            {
                return LobbyOwner == SteamUser.GetSteamID();
            }
        }

        /// <summary>
        /// Gets the gamer holding the session.
        /// </summary>
        public Steamworks.CSteamID LobbyOwner
        {
            get
            {
                return SteamMatchmaking.GetLobbyOwner(lobby);
            }
        }

        /// <summary>
        /// Gets the visibility for the current network session.
        /// </summary>
        public SessionVisibility Visibility
        {
            get
            {
                return visibility;
            }
        }

        public ISignedInGamer Gamer { get { return gamer; } }

        /// <summary>
        /// Gets or sets whether or not players can join the current game session if the game is currently in progress.
        /// </summary>
        public bool AllowJoinInProgress
        {
            get
            {
                return allowJoinInProgress;
            }
            // Only the host can change the flag; on other members the setter is ignored and the
            // value follows lobby data.
            set
            {
                if (IsHost)
                {
                    SteamMatchmaking.SetLobbyData(lobby, SteamNetworkInterface.LobbyAllowJoinInProgress, value ? "1" : "0");
                    allowJoinInProgress = value;
                }
            }
        }

        public SessionState SessionState
        {
            get
            {
                return sessionState;
            }
        }

        #endregion SessionProperties

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Party session: the party's gamer becomes the session gamer, and SetJoinable and Leave
        /// also use the party's lobby.
        /// </summary>
        public SteamSession(SteamParty party, Steamworks.CSteamID lobby, SessionVisibility visibility)
            : this(party.Gamer, lobby, visibility)
        {
            this.party = party;
        }

        /// <summary>
        /// previousLobbyOwner is captured first so that the update handler can detect later host
        /// changes. The host seeds lobby data with state Lobby and join-in-progress off; other
        /// members parse the same keys, where any flag value other than "1", including a missing
        /// one, reads as false.
        /// </summary>
        public SteamSession(ISignedInGamer gamer, CSteamID lobby, SessionVisibility visibility)
        {
            this.visibility = visibility;
            this.lobby = lobby;
            this.gamer = gamer;
            this.previousLobbyOwner = SteamMatchmaking.GetLobbyOwner(lobby);
            
            if (IsHost)
            {
                sessionState = SessionState.Lobby;
                allowJoinInProgress = false;
                SteamMatchmaking.SetLobbyData(lobby, SteamNetworkInterface.LobbyAllowJoinInProgress, allowJoinInProgress ? "1" : "0");
                SteamMatchmaking.SetLobbyData(lobby, SteamNetworkInterface.LobbySessionState, GameMath.IntToString((int)sessionState));
                SteamMatchmaking.SetLobbyData(lobby, "name", gamer.Gamertag);
                SteamMatchmaking.SetLobbyData(lobby, "owner", gamer.UniqueId);
            }
            else
            {
                sessionState = (SessionState)GameMath.ParseInt(SteamMatchmaking.GetLobbyData(lobby, SteamNetworkInterface.LobbySessionState));
                string allowJip = SteamMatchmaking.GetLobbyData(lobby, SteamNetworkInterface.LobbyAllowJoinInProgress);
                allowJoinInProgress = (allowJip == "1");
            }

            // Rich presence holds the lobby id as text; Leave clears it only while it still names
            // this lobby.
            SteamFriends.SetRichPresence(SteamNetworkInterface.RichPresenceLobby, GameMath.ULongToString(lobby.m_SteamID));
            SteamNetworkInterface.Instance.OnLobbyDataUpdated += new Action<LobbyDataUpdate_t>(lobby_LobbyDataUpdated);
            properties = new SteamSessionProperties(lobby);
        }

        /// <summary>
        /// Ignores updates for other lobbies. When the owner differs from the last one seen, the
        /// new owner rewrites name and owner with its own details; non-hosts re-read the state and
        /// the join-in-progress flag on every update.
        /// </summary>
        void lobby_LobbyDataUpdated(LobbyDataUpdate_t args)
        {
            if (args.m_ulSteamIDLobby != (ulong)this.lobby)
                return;

            if (SteamMatchmaking.GetLobbyOwner(lobby) != previousLobbyOwner)
            {
                previousLobbyOwner = SteamMatchmaking.GetLobbyOwner(lobby);
                if (IsHost)
                {
                    SteamMatchmaking.SetLobbyData(lobby, "name", gamer.Gamertag);
                    SteamMatchmaking.SetLobbyData(lobby, "owner", gamer.UniqueId);
                }
            }

            if (!IsHost)
            {
                sessionState = (SessionState)GameMath.ParseInt(SteamMatchmaking.GetLobbyData(lobby, SteamNetworkInterface.LobbySessionState));
                allowJoinInProgress = (SteamMatchmaking.GetLobbyData(lobby, SteamNetworkInterface.LobbyAllowJoinInProgress) == "1");
            }
        }

        /// <summary>
        /// Host-only: moves to Gameplay and publishes it; the lobby is closed to new joiners unless
        /// join-in-progress is allowed.
        /// </summary>
        public void StartGame()
        {
            if (IsHost)
            {
                sessionState = SessionState.Gameplay;
                SteamMatchmaking.SetLobbyData(lobby, SteamNetworkInterface.LobbySessionState, GameMath.IntToString((int)sessionState));
                if (!allowJoinInProgress)
                {
                    SteamMatchmaking.SetLobbyJoinable(lobby, false);
                }
            }
        }

        /// <summary>
        /// Not limited to the host. Opening the lobby in a party session also writes this lobby's
        /// id to the party's join key, and non-host party members pick that up in their refresh and
        /// raise OnJoinSession.
        /// </summary>
        public void SetJoinable(bool joinable)
        {
            SteamMatchmaking.SetLobbyJoinable(lobby, joinable);
            if (joinable && party != null)
            {
                SteamMatchmaking.SetLobbyData(party.Lobby, SteamNetworkInterface.LobbyPartyJoinSession, lobby.ToString());
            }
        }

        /// <summary>
        /// Host-only: returns to the Lobby state and reopens the lobby whatever the
        /// join-in-progress flag says.
        /// </summary>
        public void EndGame()
        {
            if (IsHost)
            {
                sessionState = SessionState.Lobby;
                SteamMatchmaking.SetLobbyData(lobby, SteamNetworkInterface.LobbySessionState, GameMath.IntToString((int)sessionState));
                SteamMatchmaking.SetLobbyJoinable(lobby, true);
            }
        }

        /// <summary>
        /// Enables voice chat on SteamNetworking and SteamSockets.
        /// </summary>
        public void InitVoice()
        {
            // Recording starts here only if voice is enabled; after this, Update starts or stops
            // recording as VoiceEnabled changes.
            voiceInitialized = true;
            if (SteamNetworkInterface.Instance.VoiceEnabled)
            {
                SteamUser.StartVoiceRecording();
                isRecording = true;
            }
        }

        #endregion Constructors

        #region ISession Implementation

        public int CurrentGamerCount
        {
            get
            {
                return SteamMatchmaking.GetNumLobbyMembers(lobby);
            }
        }

        /// <summary>
        /// No private slots are tracked; all free capacity is reported as public slots, which is
        /// the limit minus current members.
        /// </summary>
        public int OpenPrivateGamerSlots
        {
            get
            {
                return 0;
            }
        }

        public int OpenPublicGamerSlots
        {
            get
            {
                return SteamMatchmaking.GetLobbyMemberLimit(lobby) - CurrentGamerCount;
            }
        }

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

        public ISessionProperties SessionProperties
        {
            get { return properties; }
        }

        public event Action<byte[], uint> OnVoiceAvailable;

        public event Action<ISession> OnLeave;

        /// <summary>
        /// 5 * 1024 = 5120 bytes, reused for every voice read.
        /// </summary>
        private byte[] voiceBuffer = new byte[1024 * 5];

        /// <summary>
        /// The transport is pumped first. Voice is polled only after InitVoice: available data is
        /// read into the shared buffer and passed with its byte count to OnVoiceAvailable, so
        /// handlers must use or copy it before the next Update overwrites it. Turning voice off
        /// stops recording, and turning it back on restarts it.
        /// </summary>
        public void Update()
        {
            if (transport != null)
                transport.Update();
            if (voiceInitialized)
            {
                if (SteamNetworkInterface.Instance.VoiceEnabled)
                {
                    if (!isRecording)
                    {
                        SteamUser.StartVoiceRecording();
                        isRecording = true;
                    }

                    uint avail;
                    SteamUser.GetAvailableVoice(out avail);
                    if (avail > 0)
                    {
                        uint size;
                        EVoiceResult result = SteamUser.GetVoice(true, voiceBuffer, (uint)voiceBuffer.Length, out size);
                        // Any result other than OK drops this frame's voice without raising the
                        // event.
                        if (result == EVoiceResult.k_EVoiceResultOK)
                        {
                            if (OnVoiceAvailable != null)
                                OnVoiceAvailable(voiceBuffer, size);
                        }
                    }
                }
                else
                {
                    if (isRecording)
                    {
                        SteamUser.StopVoiceRecording();
                        isRecording = false;
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the current game session. If the local player is the host, a new host will be assigned.
        /// </summary>
        public void Leave()
        {
            // Leaves the lobby and unsubscribes. If this session belongs to a party that this
            // client hosts, it then clears the party join key so members are not sent to a
            // finished session.
            UnityEngine.Debug.Log("Leaving lobby " + lobby.ToString());
            SteamMatchmaking.LeaveLobby(lobby);

            SteamNetworkInterface.Instance.OnLobbyDataUpdated -= lobby_LobbyDataUpdated;

            if (party != null && party.IsHost)
            {
                SteamMatchmaking.SetLobbyData(party.Lobby, SteamNetworkInterface.LobbyPartyJoinSession, string.Empty);
            }

            if (OnLeave != null)
                OnLeave(this);

            // Rich presence is cleared only when it still holds this lobby's id, so presence
            // written by a newer session is kept. lobby becomes Nil afterwards, which tells
            // Dispose that Leave already ran.
            String richPresence = SteamFriends.GetFriendRichPresence(((SteamGamer)gamer).SteamID, SteamNetworkInterface.RichPresenceLobby);
            ulong lobbyIdInRich = GameMath.ParseULong(richPresence);
            if (lobbyIdInRich == lobby.m_SteamID)
                SteamFriends.SetRichPresence(SteamNetworkInterface.RichPresenceLobby, String.Empty);
            lobby = CSteamID.Nil;
        }

        /// <summary>
        /// Sets the visiblity of this session. Use this to turn private sessions into public, public into private, etc.
        /// </summary>
        /// <param name="visibility">The new visibility used to reset the visible property.</param>
        public void ChangeVisibility(SessionVisibility visibility)
        {
            // Only the host can change visibility, and the stored value changes only if Steam
            // accepts the new lobby type. Private and FriendsOnly both become friends-only
            // lobbies.
            if (IsHost)
            {
                ELobbyType lt;
                switch (visibility)
                {
                    case SessionVisibility.Private:
                    case SessionVisibility.FriendsOnly:
                        lt = ELobbyType.k_ELobbyTypeFriendsOnly;
                        break;
                    // PublicPrivate, PublicPublic and any unlisted value map to a public lobby.
                    case SessionVisibility.PublicPrivate:
                    case SessionVisibility.PublicPublic:
                    default:
                        lt = ELobbyType.k_ELobbyTypePublic;
                        break;

                }

                if (SteamMatchmaking.SetLobbyType(lobby, lt))
                {
                    this.visibility = visibility;
                }
            }
        }

        public void ShowInviteDialog()
        {
            SteamPlatformInterface.Instance.ShowGameInvite(this);
        }

        #endregion ISession Implementation

        #region IDisposable Implementation

        /// <summary>
        /// Calls Leave only if it has not run yet, stops any recording, and disposes the transport;
        /// a second call finds everything already reset and does nothing more.
        /// </summary>
        public void Dispose()
        {
            if (lobby != CSteamID.Nil)
            {
                Leave();
                SteamNetworkInterface.Instance.OnLobbyDataUpdated -= lobby_LobbyDataUpdated;
            }

            if (voiceInitialized && isRecording)
            {
                SteamUser.StopVoiceRecording();
                isRecording = false;
            }

            lobby = CSteamID.Nil;
            if (transport != null)
            {
                transport.Dispose();
                transport = null;
            }
        }

        #endregion IDisposable Implementation

        #region ITransportInterface Implementation

        SteamTransport transport;

        public ITransport Transport
        {
            get { return transport; }
        }

        public bool HasCustomTransport
        {
            get { return true; }
        }

        /// <summary>
        /// Until this runs, Transport is null and Update skips the transport.
        /// </summary>
        public void InitializeTransport(UnityEngine.Networking.NetworkManager manager)
        {
            transport = new SteamTransport(manager, this);
        }

        #endregion

        /// <summary>
        /// Teams, muting and talk detection are no-ops here; IsGamerTalking always reports false.
        /// </summary>
        public void SetTeam(int? team)
        {
        }

        public void MuteGamer(IGamer gamer, bool mute)
        {
        }

        public bool IsGamerTalking(IGamer gamer)
        {
            return false;
        }
    }
}
