using System;
using SDL2;
using UnityEngine;

namespace Lorrevia.Input.SDL2
{
	/// <summary>
	/// The manager that finds pads through SDL2's game controllers: each pad index holds one open controller,
	/// read once a frame.
	/// </summary>
	public class SDL2GamepadManager : GamepadManager
	{
		/// <summary>
		/// The SDL button of each Buttons value up to RightShoulder; the triggers are axes.
		/// </summary>
		static readonly SDL.SDL_GameControllerButton[] ButtonMap =
		{
			SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_A,
			SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_B,
			SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_X,
			SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_Y,
			SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_START,
			SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_LEFTSHOULDER,
			SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_RIGHTSHOULDER
		};

		/// <summary>
		/// SDL axes run from -32768 to 32767, so dividing by 32767 can go slightly below -1;
		/// AxisValue clamps that.
		/// </summary>
		const float AxisRange = 32767f;

		class Pad
		{
			public IntPtr Controller;
			public int InstanceId;
		}

		/// <summary>
		/// A slot's index is the pad index; a slot stays null while no controller is open in it.
		/// </summary>
		Pad[] pads = new Pad[PadIndices.Count];

		public static void Init()
		{
			SDL.SDL_Init(SDL.SDL_INIT_GAMECONTROLLER);
			Start(new SDL2GamepadManager());
		}

		protected override void FindPads()
		{
			// Update first, so attachment states and the device count are current for the checks
			// below.
			SDL.SDL_GameControllerUpdate();
			for (int i = 0; i < pads.Length; i++)
			{
				// Detached controllers are closed and their slots freed before new devices are
				// looked at, so a pad plugged in again can take a freed slot.
				if (pads[i] != null && SDL.SDL_GameControllerGetAttached(pads[i].Controller) == SDL.SDL_bool.SDL_FALSE)
				{
					SDL.SDL_GameControllerClose(pads[i].Controller);
					pads[i] = null;
				}
			}
			for (int device = 0; device < SDL.SDL_NumJoysticks(); device++)
			{
				// With every slot taken, further devices are ignored until a slot frees.
				int free = Array.IndexOf(pads, null);
				if (free < 0)
				{
					break;
				}
				// Instance IDs, not device indices, identify an open controller, because device
				// indices shift as devices come and go. The check keeps a pad that is already open
				// from being opened again.
				int id = SDL.SDL_JoystickGetDeviceInstanceID(device);
				if (SDL.SDL_IsGameController(device) == SDL.SDL_bool.SDL_TRUE && Array.Find(pads, p => p != null && p.InstanceId == id) == null)
				{
					IntPtr controller = SDL.SDL_GameControllerOpen(device);
					// A failed open leaves the slot free for the next device or the next call.
					if (controller != IntPtr.Zero)
					{
						pads[free] = new Pad { Controller = controller, InstanceId = id };
					}
				}
			}
		}

		internal override GamepadState ReadPad(int pad)
		{
			if (pads[pad] == null)
			{
				// A slot with no open controller gives null, not a neutral state.
				return null;
			}
			IntPtr controller = pads[pad].Controller;
			GamepadState state = new GamepadState();
			for (int i = 0; i < ButtonMap.Length; i++)
			{
				// Buttons index i reads ButtonMap[i], so ButtonMap's order must match the Buttons
				// values.
				state.Buttons[i] = SDL.SDL_GameControllerGetButton(controller, ButtonMap[i]) != 0;
			}
			state.Sticks[(int)Stick.Left] = StickValue(controller, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTX, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTY);
			state.Sticks[(int)Stick.Right] = StickValue(controller, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_RIGHTX, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_RIGHTY);
			state.Triggers[(int)Trigger.Left] = AxisValue(controller, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_TRIGGERLEFT);
			state.Triggers[(int)Trigger.Right] = AxisValue(controller, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_TRIGGERRIGHT);
			return state;
		}

		/// <summary>
		/// SDL's y runs downwards.
		/// </summary>
		static Vector2 StickValue(IntPtr controller, SDL.SDL_GameControllerAxis x, SDL.SDL_GameControllerAxis y)
		{
			return new Vector2(AxisValue(controller, x), -AxisValue(controller, y));
		}

		static float AxisValue(IntPtr controller, SDL.SDL_GameControllerAxis axis)
		{
			// Example: -32768 / 32767 is about -1.00003 and is clamped to -1. Triggers come in as
			// 0..32767, so they read 0..1.
			return Math.Max(SDL.SDL_GameControllerGetAxis(controller, axis) / AxisRange, -1f);
		}

		IntPtr Controller(GamepadIndex index)
		{
			int pad = PadIndices.IndexOf(index);
			return pad >= 0 && pads[pad] != null ? pads[pad].Controller : IntPtr.Zero;
		}

		public override GamepadTypes GetGamepadType(GamepadIndex index)
		{
			IntPtr controller = Controller(index);
			if (controller == IntPtr.Zero)
			{
				// Without an open controller, the base class decides the type.
				return base.GetGamepadType(index);
			}
			switch (SDL.SDL_GameControllerGetType(controller))
			{
				case SDL.SDL_GameControllerType.SDL_CONTROLLER_TYPE_XBOX360:
					return GamepadTypes.XBox360;
				case SDL.SDL_GameControllerType.SDL_CONTROLLER_TYPE_PS3:
				case SDL.SDL_GameControllerType.SDL_CONTROLLER_TYPE_PS4:
				case SDL.SDL_GameControllerType.SDL_CONTROLLER_TYPE_PS5:
					return GamepadTypes.PS4;
				case SDL.SDL_GameControllerType.SDL_CONTROLLER_TYPE_NINTENDO_SWITCH_PRO:
					return GamepadTypes.Switch;
				default:
					// Every other type, unknown ones included, counts as XBoxOne.
					return GamepadTypes.XBoxOne;
			}
		}

		internal override void Vibrate(GamepadIndex index, float left, float right, float duration)
		{
			IntPtr controller = Controller(index);
			if (controller != IntPtr.Zero)
			{
				// Strengths are clamped to 0..1 and scaled to 0..65535. Duration is in seconds,
				// turned to milliseconds: 0.25 s gives 250 ms.
				SDL.SDL_GameControllerRumble(controller, (ushort)(Mathf.Clamp01(left) * ushort.MaxValue), (ushort)(Mathf.Clamp01(right) * ushort.MaxValue), (uint)(duration * 1000f));
			}
		}

		internal override void TurnOffLight(GamepadIndex index)
		{
			IntPtr controller = Controller(index);
			if (controller != IntPtr.Zero)
			{
				SDL.SDL_GameControllerSetLED(controller, 0, 0, 0);
			}
		}

		public override void Dispose()
		{
			foreach (Pad pad in pads)
			{
				if (pad != null)
				{
					SDL.SDL_GameControllerClose(pad.Controller);
				}
			}
			// Controllers are closed before SDL_Quit, which shuts down the subsystem they belong
			// to.
			SDL.SDL_Quit();
			base.Dispose();
		}
	}
}
