using System.Collections.Generic;
using UnityEngine;

namespace Lorrevia.Input
{
	/// <summary>
	/// What a pad reports in one frame: the buttons up to RightShoulder, the sticks (x to the right, y up, -1..1) and
	/// the triggers (0..1).
	/// </summary>
	internal class GamepadState
	{
		public readonly bool[] Buttons = new bool[(int)Lorrevia.Input.Buttons.RightShoulder + 1];
		public readonly Vector2[] Sticks = new Vector2[2];
		public readonly float[] Triggers = new float[2];
	}

	/// <summary>
	/// Finds the pads of the machine once a frame (Gamepad.UpdateStatus), and starts the InputManager with it. A pad
	/// that appears takes the first free pad index; the manager keeps each pad's state of this frame and of the one
	/// before. This base finds no pad.
	/// </summary>
	public abstract class GamepadManager
	{
		/// <summary>
		/// The indices that pads take, in order.
		/// </summary>
		internal static readonly List<GamepadIndex> PadIndices = new List<GamepadIndex> { GamepadIndex.One };

		public static GamepadManager Instance { get; private set; }

		GamepadState[] current = new GamepadState[PadIndices.Count];
		GamepadState[] previous = new GamepadState[PadIndices.Count];

		protected static void Start(GamepadManager manager)
		{
			Instance = manager;
			InputManager.Instance = new InputManager();
		}

		internal void Update()
		{
			FindPads();
			for (int pad = 0; pad < current.Length; pad++)
			{
				previous[pad] = current[pad];
				current[pad] = ReadPad(pad);
			}
		}

		/// <summary>
		/// Opens the pads that appeared and closes those that went away.
		/// </summary>
		protected virtual void FindPads()
		{
		}

		/// <summary>
		/// The state of the pad that holds the PadIndices entry at pad, or null when no pad holds it.
		/// </summary>
		internal virtual GamepadState ReadPad(int pad)
		{
			return null;
		}

		/// <summary>
		/// Null when the index is no pad's or no pad holds it.
		/// </summary>
		internal GamepadState State(GamepadIndex index, bool previousFrame = false)
		{
			int pad = PadIndices.IndexOf(index);
			return pad < 0 ? null : (previousFrame ? previous : current)[pad];
		}

		internal bool IsConnected(GamepadIndex index)
		{
			return State(index) != null;
		}

		/// <summary>
		/// The button icons to show for a pad. Where no pad names its type, the Xbox One icons (the prompts' own
		/// fallback).
		/// </summary>
		public virtual GamepadTypes GetGamepadType(GamepadIndex index)
		{
			return GamepadTypes.XBoxOne;
		}

		/// <summary>
		/// Strengths 0..1; a duration of 0 rumbles until the next call.
		/// </summary>
		internal virtual void Vibrate(GamepadIndex index, float left, float right, float duration)
		{
		}

		internal virtual void TurnOffLight(GamepadIndex index)
		{
		}

		public virtual void Dispose()
		{
			Instance = null;
		}
	}

	/// <summary>
	/// The manager without pads, for -disableController.
	/// </summary>
	public class DummyGamepadManager : GamepadManager
	{
		public static void Init()
		{
			Start(new DummyGamepadManager());
		}
	}
}
