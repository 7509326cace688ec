namespace Lorrevia.Input
{
	/// <summary>
	/// Finds the pads of the machine, and starts the InputManager with it. The engine stand-in's Input reports no
	/// joystick, so no pad is ever connected.
	/// </summary>
	public abstract class GamepadManager
	{
		public static GamepadManager Instance { get; private set; }

		protected static void Start(GamepadManager manager)
		{
			Instance = manager;
			InputManager.Instance = new InputManager();
		}

		internal bool IsConnected(GamepadIndex index)
		{
			return false;
		}

		/// <summary>
		/// The button icons to show for a pad. With no pad to name its type, the Xbox One icons (the prompts'
		/// own fallback).
		/// </summary>
		public GamepadTypes GetGamepadType(GamepadIndex index)
		{
			return GamepadTypes.XBoxOne;
		}

		public void Dispose()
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
