using System.Collections.Generic;
using UnityEngine;

namespace Lorrevia.Input
{
	/// <summary>
	/// The value of an input list, updated once a frame from the strongest of its inputs.
	/// </summary>
	public abstract class InputState
	{
		/// <summary>
		/// inputs is null while the group or the manager is disabled, which reads as nothing held.
		/// </summary>
		internal abstract void Update(List<IInput> inputs);

		/// <summary>
		/// The input with the largest value, or null when every input is at rest.
		/// </summary>
		protected static IInput Strongest(List<IInput> inputs, out Vector2 value)
		{
			IInput strongest = null;
			value = Vector2.zero;
			if (inputs != null)
			{
				foreach (IInput input in inputs)
				{
					Vector2 read = input.Read();
					if (read.sqrMagnitude > value.sqrMagnitude)
					{
						strongest = input;
						value = read;
					}
				}
			}
			return strongest;
		}
	}

	/// <summary>
	/// A button: held at half travel or more. Pressed and Released are true only in the frame the state changes.
	/// </summary>
	public class ButtonInputState : InputState
	{
		IInput held;

		internal bool Value { get { return held != null; } }

		internal bool Pressed { get; private set; }

		public bool Released { get; private set; }

		/// <summary>
		/// The input whose release was the last one seen.
		/// </summary>
		public IInput WhoReleased { get; private set; }

		internal override void Update(List<IInput> inputs)
		{
			IInput previous = held;
			Vector2 value;
			IInput strongest = Strongest(inputs, out value);
			held = value.magnitude >= 0.5f ? strongest : null;
			// Disabling drops what was held without reporting a release.
			Pressed = held != null && previous == null;
			Released = inputs != null && held == null && previous != null;
			if (Released)
			{
				WhoReleased = previous;
			}
		}
	}

	public class TriggerInputState : InputState
	{
		internal float Value { get; private set; }

		internal override void Update(List<IInput> inputs)
		{
			Vector2 value;
			Strongest(inputs, out value);
			Value = System.Math.Max(value.x, 0f);
		}
	}

	public class AxisInputState : InputState
	{
		internal float Value { get; private set; }

		internal override void Update(List<IInput> inputs)
		{
			Vector2 value;
			Strongest(inputs, out value);
			Value = value.x;
		}
	}

	public class Axis2InputState : InputState
	{
		internal Vector2 Value { get; private set; }

		internal override void Update(List<IInput> inputs)
		{
			Vector2 value;
			Strongest(inputs, out value);
			Value = value;
		}
	}
}
