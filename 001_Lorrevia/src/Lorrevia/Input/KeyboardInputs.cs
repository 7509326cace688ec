using UnityEngine;

namespace Lorrevia.Input
{
	public class KeyboardButtonInput : IInput
	{
		KeyCode key;

		public KeyboardButtonInput(KeyCode key)
		{
			this.key = key;
		}

		public Vector2 Read()
		{
			return new Vector2(KeyValue(key), 0f);
		}

		/// <summary>
		/// 1 while the key is held. A key skipped in a rebind (-1) is never held.
		/// </summary>
		internal static float KeyValue(KeyCode key)
		{
			// While KeyboardAllowed is false every key reads 0, so the axis inputs built on
			// KeyValue also read 0.
			return key > KeyCode.None && InputManager.KeyboardAllowed && UnityEngine.Input.GetKey(key) ? 1f : 0f;
		}
	}

	public class KeyboardAxisInput : IInput
	{
		KeyCode negative;
		KeyCode positive;

		public KeyboardAxisInput(KeyCode negative, KeyCode positive)
		{
			this.negative = negative;
			this.positive = positive;
		}

		public Vector2 Read()
		{
			// Both keys held cancel out: 1 - 1 = 0. The result is always -1, 0 or 1.
			return new Vector2(KeyboardButtonInput.KeyValue(positive) - KeyboardButtonInput.KeyValue(negative), 0f);
		}
	}

	public class KeyboardAxis2Input : IInput
	{
		KeyCode left;
		KeyCode right;
		KeyCode down;
		KeyCode up;

		public KeyboardAxis2Input(KeyCode left, KeyCode right, KeyCode down, KeyCode up)
		{
			this.left = left;
			this.right = right;
			this.down = down;
			this.up = up;
		}

		public Vector2 Read()
		{
			// The two axes are not normalised: a diagonal reads (1, 1), length about 1.41.
			return new Vector2(KeyboardButtonInput.KeyValue(right) - KeyboardButtonInput.KeyValue(left), KeyboardButtonInput.KeyValue(up) - KeyboardButtonInput.KeyValue(down));
		}
	}
}
