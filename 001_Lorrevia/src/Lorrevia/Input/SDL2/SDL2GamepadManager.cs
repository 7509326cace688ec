namespace Lorrevia.Input.SDL2
{
	/// <summary>
	/// The manager that finds pads through SDL2; here it reports what the engine stand-in's Input reports.
	/// </summary>
	public class SDL2GamepadManager : GamepadManager
	{
		public static void Init()
		{
			Start(new SDL2GamepadManager());
		}
	}
}
