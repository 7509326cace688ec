using System.Collections.Generic;
using UnityEngine;

namespace Lorrevia.Input
{
	/// <summary>
	/// Updates the input groups once a frame and holds the menu group. Created with the GamepadManager. The player
	/// indices say which devices the groups read: the pad among them, and the keyboard and mouse when they hold
	/// None (or when none is set, before a player is chosen).
	/// </summary>
	public class InputManager
	{
		public enum MenuInputCodes
		{
			Submit,
			Cancel
		}

		// Menu group lists after the MenuInputCodes.
		const int MenuMove = 2;
		const int MenuAimList = 3;

		// A held menu direction repeats after this delay, then at this interval (seconds).
		const float RepeatDelay = 0.5f;
		const float RepeatInterval = 0.1f;

		static readonly Vector2[] MenuDirections = { Vector2.up, Vector2.down, Vector2.left, Vector2.right };

		static readonly List<GamepadIndex> playerIndices = new List<GamepadIndex>();

		public static InputManager Instance { get; internal set; }

		List<InputGroup> groups = new List<InputGroup>();

		InputGroup menuGroup = new InputGroup();

		bool[] menuHeld = new bool[4];
		bool[] menuRepeat = new bool[4];
		float[] nextMenuRepeat = new float[4];

		internal InputManager()
		{
			menuGroup.AddInput((int)MenuInputCodes.Submit, new KeyboardButtonInput(KeyCode.Return));
			menuGroup.AddInput((int)MenuInputCodes.Submit, new KeyboardButtonInput(KeyCode.KeypadEnter));
			menuGroup.AddInput((int)MenuInputCodes.Submit, new GamepadButtonInput(Buttons.A));
			menuGroup.AddInput((int)MenuInputCodes.Cancel, new KeyboardButtonInput(KeyCode.Escape));
			menuGroup.AddInput((int)MenuInputCodes.Cancel, new GamepadButtonInput(Buttons.B));
			menuGroup.AddInput<Axis2InputState>(MenuMove, new KeyboardAxis2Input(KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.UpArrow));
			menuGroup.AddInput<Axis2InputState>(MenuMove, new GamepadAxis2Input(Stick.Left));
			menuGroup.AddInput<Axis2InputState>(MenuAimList, new GamepadAxis2Input(Stick.Right));
			AddInputGroup(menuGroup);
		}

		public static List<GamepadIndex> PlayerIndices
		{
			get
			{
				return playerIndices;
			}
		}

		public static bool PlayerIndicesHasGamepad
		{
			get
			{
				return playerIndices.Contains(GamepadIndex.One);
			}
		}

		/// <summary>
		/// The pads that the groups read: the player's, or every pad while none is set, as the keyboard is read.
		/// </summary>
		internal static List<GamepadIndex> GamepadIndices
		{
			get
			{
				return playerIndices.Count == 0 ? GamepadManager.PadIndices : playerIndices;
			}
		}

		internal static bool KeyboardAllowed
		{
			get
			{
				return playerIndices.Count == 0 || playerIndices.Contains(GamepadIndex.None);
			}
		}

		public static void SetIndex(GamepadIndex index)
		{
			playerIndices.Clear();
			playerIndices.Add(index);
		}

		public static void SetIndices(List<GamepadIndex> indices)
		{
			playerIndices.Clear();
			playerIndices.AddRange(indices);
		}

		public static void ClearIndices()
		{
			playerIndices.Clear();
		}

		public static Vector2 MenuMovement()
		{
			return Instance.menuGroup.GetAxis2Value(MenuMove);
		}

		public static Vector2 MenuAim()
		{
			return Instance.menuGroup.GetAxis2Value(MenuAimList);
		}

		public static bool MenuUpRepeat()
		{
			return Instance.menuRepeat[0];
		}

		public static bool MenuDownRepeat()
		{
			return Instance.menuRepeat[1];
		}

		public static bool MenuLeftRepeat()
		{
			return Instance.menuRepeat[2];
		}

		public static bool MenuRightRepeat()
		{
			return Instance.menuRepeat[3];
		}

		/// <summary>
		/// Off while the window has no focus or the platform overlay shows.
		/// </summary>
		public bool Enabled { get; set; } = true;

		public InputGroup MenuGroup
		{
			get
			{
				return menuGroup;
			}
		}

		public InputGroup CreateInputGroup()
		{
			return new InputGroup();
		}

		public void AddInputGroup(InputGroup group)
		{
			groups.Add(group);
		}

		public void RemoveGroup(InputGroup group)
		{
			groups.Remove(group);
		}

		/// <summary>
		/// A menu direction fires in the frame it is first held, then repeats while held.
		/// </summary>
		public void Update()
		{
			foreach (InputGroup group in groups)
			{
				group.Update(Enabled);
			}

			Vector2 movement = MenuMovement();
			float now = Time.realtimeSinceStartup;
			for (int i = 0; i < MenuDirections.Length; i++)
			{
				bool held = Vector2.Dot(movement, MenuDirections[i]) >= 0.5f;
				menuRepeat[i] = held && (!menuHeld[i] || now >= nextMenuRepeat[i]);
				if (menuRepeat[i])
				{
					nextMenuRepeat[i] = now + (menuHeld[i] ? RepeatInterval : RepeatDelay);
				}
				menuHeld[i] = held;
			}
		}
	}
}
