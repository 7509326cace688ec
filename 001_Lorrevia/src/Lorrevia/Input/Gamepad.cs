using System.Collections.Generic;
using UnityEngine;

namespace Lorrevia.Input
{
	/// <summary>
	/// A pad, and the queries over a player's pads. Pads are devices that the GamepadManager finds, and these
	/// machines have none: every query answers that nothing is pressed or moved, and vibration and the light bar
	/// have nothing to drive.
	/// </summary>
	public class Gamepad
	{
		GamepadIndex index;

		Gamepad(GamepadIndex index)
		{
			this.index = index;
		}

		public static bool VibrationEnabled { get; set; } = true;

		public static Gamepad Instance(GamepadIndex index)
		{
			return new Gamepad(index);
		}

		/// <summary>
		/// Only a pad can be disconnected: the keyboard and mouse (None) and no device at all count as connected.
		/// </summary>
		public bool Connected
		{
			get
			{
				return index != GamepadIndex.One || GamepadManager.Instance != null && GamepadManager.Instance.IsConnected(index);
			}
		}

		/// <summary>
		/// Reads the connected pads once a frame; there are none.
		/// </summary>
		public static void UpdateStatus()
		{
		}

		public static void VibrateFor(List<GamepadIndex> indices, float left, float right, float duration = 0f)
		{
		}

		public static void TurnOffLight(List<GamepadIndex> indices)
		{
		}

		public static bool ButtonStatus(List<GamepadIndex> indices, Buttons button)
		{
			return false;
		}

		public static bool ButtonPressed(List<GamepadIndex> indices, Buttons button)
		{
			return false;
		}

		public static bool ButtonReleased(List<GamepadIndex> indices, Buttons button)
		{
			return false;
		}

		/// <summary>
		/// The Released/Pressed queries below find the first control that changed on any of the pads, and the pad.
		/// </summary>
		public static bool ButtonReleased(List<GamepadIndex> indices, out Buttons button, ref GamepadIndex index)
		{
			button = Buttons.A;
			return false;
		}

		public static bool AnyButtonPressed(out Buttons button, ref GamepadIndex index)
		{
			button = Buttons.A;
			return false;
		}

		public static bool StickPressed(List<GamepadIndex> indices, out Stick stick, out StickDirection direction, ref GamepadIndex index)
		{
			stick = Stick.Left;
			direction = StickDirection.XPlus;
			return false;
		}

		public static bool TriggerPressed(List<GamepadIndex> indices, out Trigger trigger, ref GamepadIndex index)
		{
			trigger = Trigger.Left;
			return false;
		}

		internal static Vector2 StickValue(List<GamepadIndex> indices, Stick stick)
		{
			return Vector2.zero;
		}

		internal static float TriggerValue(List<GamepadIndex> indices, Trigger trigger)
		{
			return 0f;
		}

		public static Axis DirectionToAxis(StickDirection direction)
		{
			return direction == StickDirection.XPlus || direction == StickDirection.XMinus ? Axis.X : Axis.Y;
		}

		internal static Vector2 DirectionVector(StickDirection direction)
		{
			switch (direction)
			{
				case StickDirection.XPlus:
					return Vector2.right;
				case StickDirection.XMinus:
					return Vector2.left;
				case StickDirection.YPlus:
					return Vector2.up;
				default:
					return Vector2.down;
			}
		}
	}
}
