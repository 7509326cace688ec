using System;
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;

namespace Lorrevia.Game.Network
{
	/// <summary>
	/// The platform's sessions, parties, searches and voice. The session methods are coroutines:
	/// run them to the end, then read the result from the Future (Value2 and Value3 carry the
	/// error and a platform error code). A platform's Init creates the shared instance.
	/// </summary>
	public abstract class NetworkInterface
	{
		/// <summary>
		/// Null until a platform's Init assigns it, so Instance must not be read before that.
		/// </summary>
		protected static NetworkInterface instance;

		public static NetworkInterface Instance
		{
			get { return instance; }
		}

		public abstract bool SupportsParties { get; }
		public abstract bool SupportsInvites { get; }
		public abstract bool SupportsSearchRanges { get; }

		public abstract ISessionProperties CreateSessionProperties();

		/// <summary>
		/// The Future is the only output: run the returned enumerator to its end before reading it,
		/// or the result is not there yet.
		/// </summary>
		public abstract IEnumerator Create(SessionType sessionType, SessionVisibility visibility, List<ISignedInGamer> players, int playerNumber, ISessionProperties properties, bool joinableRightAway, Future<ISession, SessionJoinError, long> result);
		public abstract IEnumerator CreateAsParty(SessionType sessionType, SessionVisibility visibility, IParty party, int playerNumber, ISessionProperties properties, bool joinableRightAway, Future<ISession, SessionJoinError, long> result);
		public abstract IEnumerator Join(List<ISignedInGamer> players, IAvailableSession availableSession, Future<ISession, SessionJoinError, long> result);
		public abstract IEnumerator JoinAsParty(IParty party, IAvailableSession availableSession, Future<ISession, SessionJoinError, long> result);
		/// <summary>
		/// parameters is an untyped object, so each platform reads its own invite data from it.
		/// </summary>
		public abstract IEnumerator JoinInvited(List<ISignedInGamer> gamers, object parameters, Future<ISession, SessionJoinError, long> result);
		public abstract IEnumerator JoinPartyGame(IParty party, object parameters, Future<ISession, SessionJoinError, long> result);
		public abstract IEnumerator JoinByAddress(List<ISignedInGamer> players, string text, Future<ISession, SessionJoinError, long> result);

		/// <summary>
		/// Number of sessions the last search found.
		/// </summary>
		public abstract int FoundSessions { get; }
		/// <summary>
		/// With the default onlyJoinable of true, a search asks for joinable sessions only; pass
		/// false to ask for every session.
		/// </summary>
		public abstract IEnumerator Find(SessionType sessionType, SearchRange range, List<ISignedInGamer> players, SessionFindProperties properties, Future<IAvailableSessionCollection> result, bool onlyJoinable = true);
		public abstract IEnumerator FindFriends(List<ISignedInGamer> players, SessionFindProperties properties, Future<IAvailableSessionCollection> result, bool onlyJoinable = true);
		public abstract IEnumerator FindUsers(List<ISignedInGamer> players, SessionFindProperties properties, List<string> uniqueIds, Future<IAvailableSessionCollection> result, bool onlyJoinable = true);
		public abstract IEnumerator FindAsParty(SessionType sessionType, SearchRange range, IParty party, SessionFindProperties properties, Future<IAvailableSessionCollection> result, bool onlyJoinable = true);

		/// <summary>
		/// CreateParty's Future has a single value and no error slot, unlike JoinInvitedParty and
		/// the session methods, which also carry a SessionJoinError and a platform code.
		/// </summary>
		public abstract IEnumerator CreateParty(List<ISignedInGamer> players, int playerNumber, ISessionProperties properties, Future<IParty> result);
		public abstract IEnumerator JoinInvitedParty(List<ISignedInGamer> gamers, object parameters, Future<IParty, SessionJoinError, long> result);

		/// <summary>
		/// The handler also gets an invite accepted before it registered.
		/// </summary>
		public abstract void RegisterInviteAccepted(Action<object, InviteAcceptedArgs> eventHandler);
		/// <summary>
		/// Party invites have their own handler, kept apart from the session invite handler above.
		/// </summary>
		public abstract void RegisterPartyInviteAccepted(Action<object, InviteAcceptedArgs> eventHandler);

		public abstract VoiceSupportMode VoiceSupport { get; }
		public abstract bool VoiceEnabled { get; set; }
		public abstract float VoiceVolume { get; set; }
		public abstract bool SendVoice { get; set; }
		/// <summary>
		/// length is how many bytes of source to read; bytesWritten tells how much of target then
		/// holds decompressed voice.
		/// </summary>
		public abstract bool DecompressVoice(byte[] source, uint length, byte[] target, out uint bytesWritten);
	}
}
