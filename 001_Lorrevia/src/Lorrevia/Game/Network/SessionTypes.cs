namespace Lorrevia.Game.Network
{
	public enum SessionType
	{
		Local,
		Multiplayer
	}

	public enum SessionVisibility
	{
		Public,
		Private,
		FriendsOnly,
		PublicPrivate,
		PublicPublic,
		Systemlink
	}

	public enum SessionState
	{
		Unknown,
		Lobby,
		Gameplay
	}

	public enum SessionJoinError
	{
		None,
		Error,
		ConnectionError,
		NotAllowed,
		SessionFull,
		VersionMismatch,
		SessionNotFound,
		SessionNotJoinable
	}

	public enum SearchRange
	{
		Local,
		Medium,
		Far
	}

	public enum VoiceSupportMode
	{
		None,
		Mute,
		Supported,
		SupportedNonA2P,
		PlatformSpecific,
		NetworkStreaming
	}

	/// <summary>
	/// An accepted invite; Parameters is what the platform's JoinInvited needs.
	/// </summary>
	public class InviteAcceptedArgs
	{
		private ISignedInGamer gamer;
		private object parameters;

		public InviteAcceptedArgs(ISignedInGamer gamer, object parameters)
		{
			this.gamer = gamer;
			this.parameters = parameters;
		}

		public ISignedInGamer Gamer
		{
			get { return gamer; }
		}

		public object Parameters
		{
			get { return parameters; }
		}
	}

	/// <summary>
	/// The party host moved the party into a game; Parameters is what JoinPartyGame needs.
	/// </summary>
	public class PartyJoinGameArgs
	{
		private object parameters;

		public PartyJoinGameArgs(object parameters)
		{
			this.parameters = parameters;
		}

		public object Parameters
		{
			get { return parameters; }
		}
	}
}
