using UnityEngine;

namespace Lorrevia.Input
{
	/// <summary>
	/// A mouse button read as a trigger: 1 while held.
	/// </summary>
	public class MouseButton2TriggerInput : IInput
	{
		int button;

		public MouseButton2TriggerInput(int button)
		{
			this.button = button;
		}

		public Vector2 Read()
		{
			return new Vector2(InputManager.KeyboardAllowed && UnityEngine.Input.GetMouseButton(button) ? 1f : 0f, 0f);
		}
	}

	/// <summary>
	/// A mouse wheel bind (direction +1 up, -1 down) read as a button: held in a frame where the wheel turns that way.
	/// </summary>
	internal class MouseWheelInput : IInput
	{
		int direction;

		public MouseWheelInput(int direction)
		{
			this.direction = direction;
		}

		public Vector2 Read()
		{
			return new Vector2(InputManager.KeyboardAllowed && UnityEngine.Input.mouseScrollDelta.y * direction > 0f ? 1f : 0f, 0f);
		}
	}
}
