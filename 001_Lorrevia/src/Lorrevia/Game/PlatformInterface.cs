using System;
using System.Collections.Generic;
using Lorrevia.Game.Scores;
using Lorrevia.Input;
using UnityEngine;

namespace Lorrevia.Game
{
	public enum InputResult
	{
		Ok,
		Busy,
		Error,
		NotImplemented = Error // no platform prompt: the callers fall back to the game's own dialog, as on an error
	}

	public enum OnlineRestrictionNotifyResult
	{
		Allow,
		Deny,
		RestrictedFromAccount
	}

	/// <summary>
	/// The platform layer: signed-in gamers per player slot, presence, overlays and text input.
	/// A platform's Init creates the single shared instance.
	/// </summary>
	public abstract class PlatformInterface
	{
		public delegate void TextInputResult(bool confirm, PlayerIndex player, string text);

		protected static PlatformInterface instance;

		public static PlatformInterface Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// The behaviour that created the platform; it lives as long as the game.
		/// </summary>
		protected MonoBehaviour monoBehaviour;

		private Dictionary<PlayerIndex, ISignedInGamer> gamers = new Dictionary<PlayerIndex, ISignedInGamer>();

		protected ILeaderboardManager leaderboardManager;

		public event Action<PlayerIndex, ISignedInGamer> SignedIn;
		public event Action<PlayerIndex, ISignedInGamer> SignedOut;

		protected PlatformInterface(MonoBehaviour monoBehaviour)
		{
			this.monoBehaviour = monoBehaviour;
		}

		public ILeaderboardManager LeaderboardManager
		{
			get { return leaderboardManager; }
		}

		public IEnumerable<ISignedInGamer> Gamers
		{
			get { return gamers.Values; }
		}

		/// <summary>
		/// Null when nobody is signed in on that slot.
		/// </summary>
		public ISignedInGamer GetGamer(PlayerIndex playerIndex)
		{
			ISignedInGamer gamer;
			gamers.TryGetValue(playerIndex, out gamer);
			return gamer;
		}

		/// <summary>
		/// The gamer whose main gamepad this is; null when none.
		/// </summary>
		public ISignedInGamer GetGamer(GamepadIndex gamepadIndex)
		{
			foreach (ISignedInGamer gamer in gamers.Values)
			{
				if (gamer.MainGamepad == gamepadIndex)
				{
					return gamer;
				}
			}
			return null;
		}

		public bool IsSignedIn(PlayerIndex playerIndex)
		{
			return gamers.ContainsKey(playerIndex);
		}

		protected void AddGamer(ISignedInGamer gamer)
		{
			gamers[gamer.PlayerIndex] = gamer;
		}

		protected void RemoveGamer(ISignedInGamer gamer)
		{
			ISignedInGamer current;
			if (gamers.TryGetValue(gamer.PlayerIndex, out current) && current == gamer)
			{
				gamers.Remove(gamer.PlayerIndex);
			}
		}

		protected void InvokeSignedIn(PlayerIndex playerIndex, ISignedInGamer gamer)
		{
			if (SignedIn != null)
			{
				SignedIn(playerIndex, gamer);
			}
		}

		protected void InvokeSignedOut(PlayerIndex playerIndex, ISignedInGamer gamer)
		{
			if (SignedOut != null)
			{
				SignedOut(playerIndex, gamer);
			}
		}

		/// <summary>
		/// Shows the presence template for presenceKey with no values.
		/// </summary>
		public void SetPresence(PlayerIndex player, string presenceKey)
		{
			SetPresence(player, presenceKey, new string[0]);
		}

		public abstract void SetPresence(PlayerIndex player, string presenceKey, params string[] values);
		public abstract void SetPresence(PlayerIndex player, string presenceKey, params int[] values);

		/// <summary>
		/// Platforms without a way to clear presence keep the last one.
		/// </summary>
		public virtual void ClearPresence(PlayerIndex player)
		{
		}

		public abstract IGamer ReadGamer(PlayerIndex playerIndex, string data);
		public abstract string WriteGamer(IGamer gamer);
		public abstract void ShowGamerCard(PlayerIndex who, IGamer gamer);
		public abstract void ShowAchievements(PlayerIndex who);
		public abstract bool CanSendMessages(PlayerIndex who);
		public abstract bool SendToFriends(PlayerIndex who, string message);
		public abstract bool IsGuideVisible { get; }
		public abstract bool HasMessaging { get; }
		public abstract bool SupportsFriends { get; }
		public abstract DateTime CurrentTime { get; }
		public abstract InputResult ShowTextInput(PlayerIndex who, string title, string message, string defaultText, TextInputResult handler, uint maxTextLength = 25);
		public abstract OnlineRestrictionNotifyResult ShowOnlineRestrictionMessage(PlayerIndex who);
		public abstract bool OpenURL(string url);
		public abstract void InitStatManager();
		public abstract void InitAwardManager();
		public abstract void InitDLCManager();
		public abstract void ShowSignIn(int paneCount, bool onlineOnly);
		public abstract void ShowSignIn(GamepadIndex gamepadIndex, bool onlineOnly, Action<ISignedInGamer, GamepadIndex> callback);

		/// <summary>
		/// Called once per frame by the game.
		/// </summary>
		public virtual void Update()
		{
		}

		/// <summary>
		/// After Dispose the platform is no longer the shared instance.
		/// </summary>
		public virtual void Dispose()
		{
			if (leaderboardManager != null)
			{
				leaderboardManager.Dispose();
				leaderboardManager = null;
			}
			if (instance == this)
			{
				instance = null;
			}
		}
	}
}
