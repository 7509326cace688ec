using UnityEngine;

namespace Lorrevia.Input
{
	/// <summary>
	/// One control in an input list. Read gives its value this frame: a button or trigger in x (0..1), an axis in x
	/// (-1..1), a stick in x and y.
	/// </summary>
	public interface IInput
	{
		/// <summary>
		/// The device the control is on: the keyboard and mouse (None) unless the input is on a pad.
		/// </summary>
		GamepadIndex Gamepad
		{
			get
			{
				return GamepadIndex.None;
			}
		}

		Vector2 Read();
	}
}
