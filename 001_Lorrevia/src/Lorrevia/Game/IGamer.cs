using Lorrevia.Input;
using UnityEngine;

namespace Lorrevia.Game
{
	/// <summary>
	/// Gamer pictures come in two sizes; the value indexes the platform's texture cache.
	/// </summary>
	public enum GamerTextureSize
	{
		Medium,
		Large
	}

	/// <summary>
	/// Any player known to the platform: a local gamer, a friend, or a remote player.
	/// </summary>
	public interface IGamer
	{
		string Gamertag { get; }
		string UniqueId { get; }
		Texture GetTexture(GamerTextureSize size);
	}

	/// <summary>
	/// A gamer signed in on this machine, bound to a player slot and optionally to a gamepad.
	/// </summary>
	public interface ISignedInGamer : IGamer
	{
		PlayerIndex PlayerIndex { get; }
		GamepadIndex? MainGamepad { get; }
		void SetMainGamepad(GamepadIndex gamepadIndex);
		void ClearMainGamepad();
		bool AllowOnlineSessions { get; }
	}

	public interface IFriendGamer : IGamer
	{
	}
}
