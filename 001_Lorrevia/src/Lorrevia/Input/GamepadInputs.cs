using System;
using UnityEngine;

namespace Lorrevia.Input
{
	/// <summary>
	/// Pad controls of the pads that the groups read (InputManager.GamepadIndices). One is the only pad index there is.
	/// </summary>
	public class GamepadButtonInput : IInput
	{
		Buttons button;

		public GamepadButtonInput(Buttons button)
		{
			this.button = button;
		}

		public GamepadIndex Gamepad
		{
			get
			{
				return GamepadIndex.One;
			}
		}

		public Vector2 Read()
		{
			return new Vector2(ButtonValue(button), 0f);
		}

		internal static float ButtonValue(Buttons button)
		{
			return Lorrevia.Input.Gamepad.ButtonStatus(InputManager.GamepadIndices, button) ? 1f : 0f;
		}
	}

	/// <summary>
	/// Two pad buttons making an axis (negative, positive), or four making a stick.
	/// </summary>
	public class GamepadButtonAxisInput : IInput
	{
		Buttons negative;
		Buttons positive;
		Buttons? down;
		Buttons? up;

		public GamepadButtonAxisInput(Buttons negative, Buttons positive)
		{
			this.negative = negative;
			this.positive = positive;
		}

		internal GamepadButtonAxisInput(Buttons left, Buttons right, Buttons down, Buttons up) : this(left, right)
		{
			this.down = down;
			this.up = up;
		}

		public GamepadIndex Gamepad
		{
			get
			{
				return GamepadIndex.One;
			}
		}

		public Vector2 Read()
		{
			float y = up.HasValue ? GamepadButtonInput.ButtonValue(up.Value) - GamepadButtonInput.ButtonValue(down.Value) : 0f;
			return new Vector2(GamepadButtonInput.ButtonValue(positive) - GamepadButtonInput.ButtonValue(negative), y);
		}
	}

	/// <summary>
	/// A stick; or one axis of it, or one direction read as a button (0..1), for a bind on part of a stick.
	/// </summary>
	public class GamepadAxis2Input : IInput
	{
		Stick stick;
		Vector2 along;
		bool oneWay;
		DeadZoneSetting deadZone;

		public GamepadAxis2Input(Stick stick)
		{
			this.stick = stick;
		}

		internal GamepadAxis2Input(Stick stick, Vector2 along, bool oneWay) : this(stick)
		{
			this.along = along;
			this.oneWay = oneWay;
		}

		public GamepadIndex Gamepad
		{
			get
			{
				return GamepadIndex.One;
			}
		}

		public void SetDeadZone(DeadZoneSetting deadZone)
		{
			this.deadZone = deadZone;
		}

		public Vector2 Read()
		{
			Vector2 value = Lorrevia.Input.Gamepad.StickValue(InputManager.GamepadIndices, stick);
			if (deadZone != null)
			{
				value = deadZone.Apply(value);
			}
			if (along == Vector2.zero)
			{
				return value;
			}
			float part = Vector2.Dot(value, along);
			return new Vector2(oneWay ? Math.Max(part, 0f) : part, 0f);
		}
	}

	public class GamepadTriggerInput : IInput
	{
		Trigger trigger;

		public GamepadTriggerInput(Trigger trigger)
		{
			this.trigger = trigger;
		}

		public GamepadIndex Gamepad
		{
			get
			{
				return GamepadIndex.One;
			}
		}

		public Vector2 Read()
		{
			return new Vector2(Lorrevia.Input.Gamepad.TriggerValue(InputManager.GamepadIndices, trigger), 0f);
		}
	}

	/// <summary>
	/// A circular dead zone: a stick closer to the centre than inner reads 0, one within outer of the rim reads
	/// full, and the distance between is scaled onto 0..1.
	/// </summary>
	public class DeadZoneSetting
	{
		float inner;
		float outer;

		public DeadZoneSetting(DeadZoneTypes type, float inner, float outer)
		{
			this.inner = inner;
			this.outer = outer;
		}

		internal Vector2 Apply(Vector2 value)
		{
			float distance = value.magnitude;
			if (distance <= inner)
			{
				return Vector2.zero;
			}
			return value * (Math.Min((distance - inner) / (1f - inner - outer), 1f) / distance);
		}
	}
}
