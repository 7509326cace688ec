using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

namespace Lorrevia.Input.Controller
{
	/// <summary>
	/// The default binds, and each player's binds. A player's binds are asked for before the player's config is
	/// loaded, so Save keeps them in PlayerPrefs, one key per player.
	/// </summary>
	public class GameControllerManager
	{
		const string PrefsKey = "Controls";

		public static GameControllerManager Instance { get; private set; }

		GameController defaultController = CreateDefaultController();

		Dictionary<PlayerIndex, GameController> players = new Dictionary<PlayerIndex, GameController>();

		public static void Init()
		{
			Instance = new GameControllerManager();
		}

		/// <summary>
		/// The binds shown while no player is chosen.
		/// </summary>
		public GameController GetDefaultController()
		{
			return defaultController;
		}

		/// <summary>
		/// The defaults with what Save stored for the player over them; unreadable stored binds leave the defaults.
		/// </summary>
		public GameController GetPlayerController(PlayerIndex player)
		{
			GameController controller;
			if (!players.TryGetValue(player, out controller))
			{
				controller = CreateDefaultController();
				string saved = PlayerPrefs.GetString(PrefsKey + player, string.Empty);
				if (saved.Length > 0)
				{
					try
					{
						controller.FromXml(XElement.Parse(saved));
					}
					catch (Exception e)
					{
						Debug.LogException(e);
						controller = CreateDefaultController();
					}
				}
				players.Add(player, controller);
			}
			return controller;
		}

		/// <summary>
		/// Puts the player's binds back to the defaults; Save stores them.
		/// </summary>
		public void ClearPlayerController(PlayerIndex player)
		{
			players[player] = CreateDefaultController();
		}

		public void Save(PlayerIndex player)
		{
			PlayerPrefs.SetString(PrefsKey + player, GetPlayerController(player).ToXml().ToString(SaveOptions.DisableFormatting));
		}

		/// <summary>
		/// One bind list for each CharacterInput.InputActions value up to Pause, which has fixed binds.
		/// </summary>
		static GameController CreateDefaultController()
		{
			return new GameController(new List<GameControllerBinds>
			{
				Quad(0, "Move", KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D, Stick.Left),
				Quad(1, "Aim", KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, Stick.Right),
				Button(2, "Run", InputType.ButtonMod, KeyCode.LeftShift, -1, Buttons.RightShoulder),
				Button(3, "Interact", InputType.Button, KeyCode.E, 0, Buttons.A),
				Button(4, "Cancel", InputType.Button, KeyCode.Q, 1, Buttons.B),
				Button(5, "Shop", InputType.Button, KeyCode.Tab, -1, Buttons.Y),
				Button(6, "Recycle", InputType.Button, KeyCode.R, -1, Buttons.X),
				Button(7, "MoveContent", InputType.Button, KeyCode.F, -1, Buttons.LeftShoulder),
				Button(8, "Vehicle", InputType.Button, KeyCode.V, -1, null),
				Button(9, "Camera", InputType.Button, KeyCode.C, -1, null),
				Button(10, "TextChat", InputType.Button, KeyCode.T, -1, null),
				Button(11, "VoiceChat", InputType.Button, KeyCode.B, -1, null),
				Button(12, "Gesture1", InputType.Button, KeyCode.Alpha1, -1, null),
				Button(13, "Gesture2", InputType.Button, KeyCode.Alpha2, -1, null),
				Button(14, "Gesture3", InputType.Button, KeyCode.Alpha3, -1, null),
				Button(15, "Gesture4", InputType.Button, KeyCode.Alpha4, -1, null),
				Button(16, "ShowPlayers", InputType.Button, KeyCode.LeftAlt, -1, null),
				Button(17, "QuestLog", InputType.Button, KeyCode.J, -1, null),
				Button(18, "Map", InputType.Button, KeyCode.M, -1, null)
			});
		}

		static GameControllerBinds Quad(int id, string name, KeyCode up, KeyCode down, KeyCode left, KeyCode right, Stick stick)
		{
			GameControllerBinds binds = new GameControllerBinds(id, name, InputType.Quad, Controller.Keyboard, Controller.Gamepad);
			binds.SetBind(new GameControllerBind(Controller.Keyboard, GameControllerBind.InputCodeTypes.digital2DPad_Alt, (int)up, (int)down, (int)left, (int)right));
			binds.SetBind(new GameControllerBind(Controller.Gamepad, GameControllerBind.InputCodeTypes.analogue2DButton, (int)stick));
			return binds;
		}

		/// <summary>
		/// A mouse button below 0 or no pad button leaves that device's list empty.
		/// </summary>
		static GameControllerBinds Button(int id, string name, InputType type, KeyCode key, int mouseButton, Buttons? padButton)
		{
			GameControllerBinds binds = new GameControllerBinds(id, name, type, Controller.Keyboard, Controller.Mouse, Controller.Gamepad);
			binds.SetBind(new GameControllerBind(Controller.Keyboard, GameControllerBind.InputCodeTypes.digitalButton, (int)key));
			if (mouseButton >= 0)
			{
				binds.SetBind(new GameControllerBind(Controller.Mouse, GameControllerBind.InputCodeTypes.digitalButton, mouseButton));
			}
			if (padButton.HasValue)
			{
				binds.SetBind(new GameControllerBind(Controller.Gamepad, GameControllerBind.InputCodeTypes.digitalButton, (int)padButton.Value));
			}
			return binds;
		}
	}
}
