namespace Lorrevia.Input.Controller
{
	/// <summary>
	/// The device a bind is on.
	/// </summary>
	public enum Controller
	{
		Keyboard,
		Mouse,
		Gamepad
	}
}
