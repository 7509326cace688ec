using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorrevia.Input
{
	/// <summary>
	/// A pad, and the queries over a player's pads: they read the states of this frame and the one before that the
	/// GamepadManager keeps. The triggers also count as the buttons LTrigger and RTrigger.
	/// </summary>
	public class Gamepad
	{
		/// <summary>
		/// A stick is pushed past the inner radius of the circular dead zone that CharacterInput gives the sticks.
		/// </summary>
		const float StickDeadZone = 0.3f;

		/// <summary>
		/// A trigger is pressed at half travel, where a button list holds (ButtonInputState).
		/// </summary>
		const float TriggerThreshold = 0.5f;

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
		/// Reads the connected pads once a frame.
		/// </summary>
		public static void UpdateStatus()
		{
			if (GamepadManager.Instance != null)
			{
				GamepadManager.Instance.Update();
			}
		}

		public static void VibrateFor(List<GamepadIndex> indices, float left, float right, float duration = 0f)
		{
			foreach (GamepadIndex index in indices)
			{
				if (State(index) != null)
				{
					GamepadManager.Instance.Vibrate(index, left, right, duration);
				}
			}
		}

		public static void TurnOffLight(List<GamepadIndex> indices)
		{
			foreach (GamepadIndex index in indices)
			{
				if (State(index) != null)
				{
					GamepadManager.Instance.TurnOffLight(index);
				}
			}
		}

		public static bool ButtonStatus(List<GamepadIndex> indices, Buttons button)
		{
			return indices.Exists(index => Held(index, button));
		}

		public static bool ButtonPressed(List<GamepadIndex> indices, Buttons button)
		{
			return indices.Exists(index => Pressed(index, button));
		}

		public static bool ButtonReleased(List<GamepadIndex> indices, Buttons button)
		{
			return indices.Exists(index => Released(index, button));
		}

		/// <summary>
		/// The Released/Pressed queries below find the first control that changed on any of the pads, and the pad.
		/// </summary>
		public static bool ButtonReleased(List<GamepadIndex> indices, out Buttons button, ref GamepadIndex index)
		{
			return FirstButton(indices, Released, out button, ref index);
		}

		public static bool AnyButtonPressed(out Buttons button, ref GamepadIndex index)
		{
			return FirstButton(GamepadManager.PadIndices, Pressed, out button, ref index);
		}

		/// <summary>
		/// The first button, on the first of the pads, for which the edge holds.
		/// </summary>
		static bool FirstButton(List<GamepadIndex> indices, Func<GamepadIndex, Buttons, bool> edge, out Buttons button, ref GamepadIndex index)
		{
			foreach (GamepadIndex pad in indices)
			{
				for (button = Buttons.A; button <= Buttons.RTrigger; button++)
				{
					if (edge(pad, button))
					{
						index = pad;
						return true;
					}
				}
			}
			button = Buttons.A;
			return false;
		}

		/// <summary>
		/// A stick is pressed in the frame it leaves the dead zone.
		/// </summary>
		public static bool StickPressed(List<GamepadIndex> indices, out Stick stick, out StickDirection direction, ref GamepadIndex index)
		{
			foreach (GamepadIndex pad in indices)
			{
				for (stick = Stick.Left; stick <= Stick.Right; stick++)
				{
					StickDirection? now = Direction(pad, stick, false);
					if (now.HasValue && !Direction(pad, stick, true).HasValue)
					{
						direction = now.Value;
						index = pad;
						return true;
					}
				}
			}
			stick = Stick.Left;
			direction = StickDirection.XPlus;
			return false;
		}

		public static bool TriggerPressed(List<GamepadIndex> indices, out Trigger trigger, ref GamepadIndex index)
		{
			foreach (GamepadIndex pad in indices)
			{
				for (trigger = Trigger.Left; trigger <= Trigger.Right; trigger++)
				{
					if (Pressed(pad, Buttons.LTrigger + (int)trigger))
					{
						index = pad;
						return true;
					}
				}
			}
			trigger = Trigger.Left;
			return false;
		}

		/// <summary>
		/// The stick pushed furthest on any of the pads.
		/// </summary>
		internal static Vector2 StickValue(List<GamepadIndex> indices, Stick stick)
		{
			Vector2 value = Vector2.zero;
			foreach (GamepadIndex index in indices)
			{
				GamepadState state = State(index);
				if (state != null && state.Sticks[(int)stick].sqrMagnitude > value.sqrMagnitude)
				{
					value = state.Sticks[(int)stick];
				}
			}
			return value;
		}

		internal static float TriggerValue(List<GamepadIndex> indices, Trigger trigger)
		{
			float value = 0f;
			foreach (GamepadIndex index in indices)
			{
				GamepadState state = State(index);
				if (state != null)
				{
					value = Math.Max(value, state.Triggers[(int)trigger]);
				}
			}
			return value;
		}

		static GamepadState State(GamepadIndex index, bool previousFrame = false)
		{
			return GamepadManager.Instance != null ? GamepadManager.Instance.State(index, previousFrame) : null;
		}

		static bool Held(GamepadIndex index, Buttons button, bool previousFrame = false)
		{
			GamepadState state = State(index, previousFrame);
			if (state == null)
			{
				return false;
			}
			return button >= Buttons.LTrigger ? state.Triggers[button - Buttons.LTrigger] >= TriggerThreshold : state.Buttons[(int)button];
		}

		static bool Pressed(GamepadIndex index, Buttons button)
		{
			return Held(index, button) && !Held(index, button, true);
		}

		/// <summary>
		/// A pad that went away releases nothing.
		/// </summary>
		static bool Released(GamepadIndex index, Buttons button)
		{
			return State(index) != null && !Held(index, button) && Held(index, button, true);
		}

		/// <summary>
		/// The way a stick is pushed past the dead zone, along its larger axis; null within it.
		/// </summary>
		static StickDirection? Direction(GamepadIndex index, Stick stick, bool previousFrame)
		{
			GamepadState state = State(index, previousFrame);
			if (state == null || state.Sticks[(int)stick].magnitude <= StickDeadZone)
			{
				return null;
			}
			Vector2 value = state.Sticks[(int)stick];
			if (Math.Abs(value.x) >= Math.Abs(value.y))
			{
				return value.x > 0f ? StickDirection.XPlus : StickDirection.XMinus;
			}
			return value.y > 0f ? StickDirection.YPlus : StickDirection.YMinus;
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
