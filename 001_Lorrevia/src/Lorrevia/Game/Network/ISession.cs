using System;
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Game.Network.Transport;
using UnityEngine.Networking;

namespace Lorrevia.Game.Network
{
	/// <summary>
	/// Integer session settings addressed by index, visible to players searching for sessions;
	/// null means unset.
	/// </summary>
	public interface ISessionProperties
	{
		int? this[int index] { get; set; }
	}

	/// <summary>
	/// A joined or hosted game session.
	/// </summary>
	public interface ISession
	{
		bool IsHost { get; }
		bool AllowJoinInProgress { get; set; }
		ISessionProperties SessionProperties { get; }
		void SetJoinable(bool joinable);
		void StartGame();
		void EndGame();
		void Leave();
		void Update();
		event Action<ISession> OnLeave;

		bool HasCustomTransport { get; }
		ITransport Transport { get; }
		void InitializeTransport(NetworkManager manager);

		void InitVoice();
		event Action<byte[], uint> OnVoiceAvailable;
		void MuteGamer(IGamer gamer, bool mute);
		bool IsGamerTalking(IGamer gamer);
	}

	/// <summary>
	/// A group of players that searches for and joins games together.
	/// </summary>
	public interface IParty
	{
		ISessionProperties PartyProperties { get; }
		void KickMember(IGamer gamer);
		void ShowInviteDialog();
		void Leave();
		void Update();
		event Action<IParty, PartyJoinGameArgs> OnJoinSession;
		event Action<IParty> OnLeave;
	}

	/// <summary>
	/// A session found by a search.
	/// </summary>
	public interface IAvailableSession
	{
		int CurrentGamerCount { get; }
		float AverageRoundtripTime { get; }
		bool IsAverageRoundtripTimeAvailable { get; }
		string HostGamertag { get; }
		int OpenPublicGamerSlots { get; }
		ISessionProperties SessionProperties { get; }
	}

	public interface IAvailableSessionCollection : IEnumerable<IAvailableSession>
	{
	}

	public class SimpleAvailableSessionCollection : IAvailableSessionCollection
	{
		private List<IAvailableSession> sessions;

		public SimpleAvailableSessionCollection(List<IAvailableSession> sessions)
		{
			this.sessions = sessions;
		}

		public IEnumerator<IAvailableSession> GetEnumerator()
		{
			return sessions.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return sessions.GetEnumerator();
		}
	}
}
