// Stand-in for the SDL2 game-controller API (a device), under the names that the SDL2-CS binding gives it: only the
// calls that the game's SDL2GamepadManager makes. It holds a table of pads, empty unless a test attaches one
// (SDLStandIn.AttachPad) and sets its buttons and axes; the rumble and the light bar that the game sets are answered
// and not kept.
using System;
using System.Collections.Generic;

namespace SDL2
{
	public static class SDL
	{
		public const uint SDL_INIT_GAMECONTROLLER = 0x00002000;

		public enum SDL_bool
		{
			SDL_FALSE = 0,
			SDL_TRUE = 1
		}

		public enum SDL_GameControllerButton
		{
			SDL_CONTROLLER_BUTTON_A = 0,
			SDL_CONTROLLER_BUTTON_B = 1,
			SDL_CONTROLLER_BUTTON_X = 2,
			SDL_CONTROLLER_BUTTON_Y = 3,
			SDL_CONTROLLER_BUTTON_START = 6,
			SDL_CONTROLLER_BUTTON_LEFTSHOULDER = 9,
			SDL_CONTROLLER_BUTTON_RIGHTSHOULDER = 10
		}

		/// <summary>
		/// Sticks run -32768..32767, x to the right and y downwards; triggers 0..32767.
		/// </summary>
		public enum SDL_GameControllerAxis
		{
			SDL_CONTROLLER_AXIS_LEFTX,
			SDL_CONTROLLER_AXIS_LEFTY,
			SDL_CONTROLLER_AXIS_RIGHTX,
			SDL_CONTROLLER_AXIS_RIGHTY,
			SDL_CONTROLLER_AXIS_TRIGGERLEFT,
			SDL_CONTROLLER_AXIS_TRIGGERRIGHT
		}

		public enum SDL_GameControllerType
		{
			SDL_CONTROLLER_TYPE_UNKNOWN = 0,
			SDL_CONTROLLER_TYPE_XBOX360 = 1,
			SDL_CONTROLLER_TYPE_XBOXONE = 2,
			SDL_CONTROLLER_TYPE_PS3 = 3,
			SDL_CONTROLLER_TYPE_PS4 = 4,
			SDL_CONTROLLER_TYPE_NINTENDO_SWITCH_PRO = 5,
			SDL_CONTROLLER_TYPE_PS5 = 7
		}

		static bool initialized;
		static readonly Dictionary<IntPtr, SDLStandInPad> opened = new Dictionary<IntPtr, SDLStandInPad>();

		public static int SDL_Init(uint flags)
		{
			initialized |= (flags & SDL_INIT_GAMECONTROLLER) != 0;
			return 0;
		}

		/// <summary>
		/// Closes every open controller; the pads stay attached.
		/// </summary>
		public static void SDL_Quit()
		{
			opened.Clear();
			initialized = false;
		}

		/// <summary>
		/// The table is always current: there is nothing to pump.
		/// </summary>
		public static void SDL_GameControllerUpdate()
		{
		}

		public static int SDL_NumJoysticks()
		{
			return initialized ? SDLStandIn.Pads.Count : 0;
		}

		/// <summary>
		/// Every pad in the table is a game controller.
		/// </summary>
		public static SDL_bool SDL_IsGameController(int joystick_index)
		{
			return joystick_index >= 0 && joystick_index < SDL_NumJoysticks() ? SDL_bool.SDL_TRUE : SDL_bool.SDL_FALSE;
		}

		public static int SDL_JoystickGetDeviceInstanceID(int device_index)
		{
			return device_index >= 0 && device_index < SDL_NumJoysticks() ? SDLStandIn.Pads[device_index].InstanceId : -1;
		}

		/// <summary>
		/// IntPtr.Zero when there is no such device.
		/// </summary>
		public static IntPtr SDL_GameControllerOpen(int joystick_index)
		{
			if (joystick_index < 0 || joystick_index >= SDL_NumJoysticks())
			{
				return IntPtr.Zero;
			}
			SDLStandInPad pad = SDLStandIn.Pads[joystick_index];
			IntPtr handle = new IntPtr(pad.InstanceId + 1);
			opened[handle] = pad;
			return handle;
		}

		public static void SDL_GameControllerClose(IntPtr gamecontroller)
		{
			opened.Remove(gamecontroller);
		}

		public static SDL_bool SDL_GameControllerGetAttached(IntPtr gamecontroller)
		{
			SDLStandInPad pad = Open(gamecontroller);
			return pad != null && SDLStandIn.Pads.Contains(pad) ? SDL_bool.SDL_TRUE : SDL_bool.SDL_FALSE;
		}

		public static SDL_GameControllerType SDL_GameControllerGetType(IntPtr gamecontroller)
		{
			SDLStandInPad pad = Open(gamecontroller);
			return pad != null ? pad.Type : SDL_GameControllerType.SDL_CONTROLLER_TYPE_UNKNOWN;
		}

		public static byte SDL_GameControllerGetButton(IntPtr gamecontroller, SDL_GameControllerButton button)
		{
			SDLStandInPad pad = Attached(gamecontroller);
			return (byte)(pad != null && pad.Buttons.Contains(button) ? 1 : 0);
		}

		public static short SDL_GameControllerGetAxis(IntPtr gamecontroller, SDL_GameControllerAxis axis)
		{
			SDLStandInPad pad = Attached(gamecontroller);
			short value;
			return pad != null && pad.Axes.TryGetValue(axis, out value) ? value : (short)0;
		}

		/// <summary>
		/// The pad has no motors: 0 for a controller that is open, -1 for one that is not.
		/// </summary>
		public static int SDL_GameControllerRumble(IntPtr gamecontroller, ushort low_frequency_rumble, ushort high_frequency_rumble, uint duration_ms)
		{
			return Attached(gamecontroller) != null ? 0 : -1;
		}

		/// <summary>
		/// The pad has no light bar: 0 for a controller that is open, -1 for one that is not.
		/// </summary>
		public static int SDL_GameControllerSetLED(IntPtr gamecontroller, byte red, byte green, byte blue)
		{
			return Attached(gamecontroller) != null ? 0 : -1;
		}

		static SDLStandInPad Open(IntPtr gamecontroller)
		{
			SDLStandInPad pad;
			return opened.TryGetValue(gamecontroller, out pad) ? pad : null;
		}

		static SDLStandInPad Attached(IntPtr gamecontroller)
		{
			return SDL_GameControllerGetAttached(gamecontroller) == SDL_bool.SDL_TRUE ? Open(gamecontroller) : null;
		}
	}

	/// <summary>
	/// The stand-in's table of pads, for tests: AttachPad plugs a pad in, its Detach pulls it out.
	/// </summary>
	public static class SDLStandIn
	{
		internal static readonly List<SDLStandInPad> Pads = new List<SDLStandInPad>();
		static int nextInstanceId;

		public static SDLStandInPad AttachPad(SDL.SDL_GameControllerType type)
		{
			SDLStandInPad pad = new SDLStandInPad(nextInstanceId++, type);
			Pads.Add(pad);
			return pad;
		}
	}

	/// <summary>
	/// A pad in the table: the buttons held and the axes (at rest 0) that a test sets, and what the game sets.
	/// </summary>
	public sealed class SDLStandInPad
	{
		internal readonly int InstanceId;
		internal readonly SDL.SDL_GameControllerType Type;
		internal readonly HashSet<SDL.SDL_GameControllerButton> Buttons = new HashSet<SDL.SDL_GameControllerButton>();
		internal readonly Dictionary<SDL.SDL_GameControllerAxis, short> Axes = new Dictionary<SDL.SDL_GameControllerAxis, short>();

		internal SDLStandInPad(int instanceId, SDL.SDL_GameControllerType type)
		{
			InstanceId = instanceId;
			Type = type;
		}

		public void SetButton(SDL.SDL_GameControllerButton button, bool down)
		{
			if (down)
			{
				Buttons.Add(button);
			}
			else
			{
				Buttons.Remove(button);
			}
		}

		public void SetAxis(SDL.SDL_GameControllerAxis axis, short value)
		{
			Axes[axis] = value;
		}

		public void Detach()
		{
			SDLStandIn.Pads.Remove(this);
		}
	}
}
