namespace Lorrevia.Input
{
	/// <summary>
	/// What a bind asks for (Button, ButtonMod: one control; Axis: two, negative then positive; Quad: four, or a
	/// stick), and what an input list holds (Button and Boolean: a button; Axis: a value in -1..1; Axis2: a stick).
	/// </summary>
	public enum InputType
	{
		Button,
		ButtonMod,
		Axis,
		Axis2,
		Quad,
		Boolean
	}

	/// <summary>
	/// A player's device: None the keyboard and mouse, One the pad, Undefined not chosen, Invalid no input at
	/// all (a dedicated server).
	/// </summary>
	public enum GamepadIndex
	{
		None,
		Undefined,
		Invalid,
		One
	}

	public enum GamepadTypes
	{
		XBox360,
		XBoxOne,
		PS4,
		Switch
	}

	public enum Buttons
	{
		A,
		B,
		X,
		Y,
		Start,
		LeftShoulder,
		RightShoulder,
		LTrigger,
		RTrigger
	}

	public enum Trigger
	{
		Left,
		Right
	}

	public enum Stick
	{
		Left,
		Right
	}

	public enum StickDirection
	{
		XPlus,
		XMinus,
		YPlus,
		YMinus
	}

	public enum Axis
	{
		X,
		Y
	}

	public enum DeadZoneTypes
	{
		Circular
	}
}
