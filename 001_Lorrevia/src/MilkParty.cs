/*
 * Keeps the current platform party in a lazily created singleton. CreateParty and JoinInvitedParty
 * are coroutines that hand their result to SetParty, which moves the OnLeave and OnJoinSession
 * handlers from the old party to the new one. Party property 0 is set to 79 on creation and
 * checked on join, so a party with another value is left at once and reported as VersionMismatch.
 * Update must be called regularly to pump the party.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Lorrevia.Utils;
using Lorrevia.Game.Network;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Lorrevia;
using Config;

class MilkParty
{
	private static MilkParty instance = null;
	public static MilkParty Instance { get { return instance != null ? instance : instance = new MilkParty(); } }
	public static bool HasParty { get { return instance != null && instance.party != null; } }
	public static bool Supported { get { return NetworkInterface.Instance.SupportsParties; } }

	/// <summary>
	/// Leaves only if a party exists, without creating the singleton.
	/// </summary>
	public static void Clear()
	{
		if (instance != null && instance.party != null)
			instance.Leave();
	}

	private IParty party = null;
	public IParty Party
	{
		get { return party; }
	}

	public System.Collections.IEnumerator CreateParty()
	{
		Future<IParty> result = new Future<IParty>();
		ISignedInGamer isg = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);

		// A gamer barred from online sessions gets the restriction message and no party is
		// created.
		if (!isg.AllowOnlineSessions)
		{
			GameInit.Instance.ShowOnlineRestrictionMessage(isg.PlayerIndex);
			yield break;
		}

		ISessionProperties properties = NetworkInterface.Instance.CreateSessionProperties();

		properties[0] = 79;

		yield return NetworkInterface.Instance.CreateParty(new List<ISignedInGamer> { isg }, 16, properties, result);

		// A failed creation passes null, which only detaches the handlers from any previous party.
		SetParty(result.Value);
	}

	void party_OnLeave(IParty obj)
	{
		// Ignores leave events from a party that is no longer current.
		if (obj == party)
		{
			party = null;
		}
	}

	public void Update()
	{
		if (party != null)
		{
			party.Update();
		}
	}

	public void ShowInvite()
	{
		party.ShowInviteDialog();
	}

	public IEnumerator JoinInvitedParty(ISignedInGamer localGamer, object parameters, Future<bool, SessionJoinError> result)
	{
		result.Value = false;
		result.Value2 = SessionJoinError.None;

		List<ISignedInGamer> guests = new List<ISignedInGamer> { localGamer };
		Future<IParty, SessionJoinError, long> joined = new Future<IParty, SessionJoinError, long>();
		yield return NetworkInterface.Instance.JoinInvitedParty(guests, parameters, joined);

		if (joined.Value != null)
		{
			if (joined.Value.PartyProperties[0] != 79)
			{
				Debug.LogError("Tried to join a game with a different network version!");
				joined.Value.Leave();

				result.Value = false;
				result.Value2 = SessionJoinError.VersionMismatch;
				yield break;
			}
			result.Value = true;
		} else
		{
			Debug.LogError("Could not join invited party!");
			// Passes on the platform's join error while Value stays false.
			result.Value2 = joined.Value2;
			yield break;
		}

		Debug.Log("Joined invited party!");

		// The old party is left before the newly joined one replaces it.
		if (party != null)
		{
			party.Leave();
		}

		SetParty(joined.Value);
	}

	private void SetParty(IParty party)
	{
		if (this.party != null)
		{
			this.party.OnLeave -= party_OnLeave;
			this.party.OnJoinSession -= OnJoinSession;
		}
		this.party = party;
		if (party != null)
		{
			this.party.OnLeave += party_OnLeave;
			this.party.OnJoinSession += OnJoinSession;
		}
	}

	public void KickPlayer(IGamer gamer)
	{
		party.KickMember(gamer);
	}

	void OnJoinSession(IParty arg1, PartyJoinGameArgs arg2)
	{
		GameInit.Instance.JoinPartyGame(arg2);
	}

	public void Leave()
	{
		if (party != null)
		{
			party.Leave();
		}
		party = null;
	}
}
