using System.Collections.Generic;
using UnityEngine;

namespace Lorrevia.Input
{
	/// <summary>
	/// Input lists by id: each list has a state type and the inputs that feed it. InputManager updates the group
	/// once a frame while it is added there; a disabled group reads as nothing held.
	/// </summary>
	public class InputGroup
	{
		/// <summary>
		/// List ids of the player's group that other screens read.
		/// </summary>
		public static class ButtonID
		{
			/// <summary>
			/// Hold to show every player's name tag: CharacterInput.InputActions.ShowPlayers.
			/// </summary>
			public const int GamerTags = 16;
		}

		class InputList
		{
			public InputState State;
			public List<IInput> Inputs = new List<IInput>();
		}

		Dictionary<int, InputList> lists = new Dictionary<int, InputList>();

		public bool Enabled { get; set; } = true;

		/// <summary>
		/// Axis lists hold a value, Axis2 and Quad lists a stick, the others a button.
		/// </summary>
		public void CreateInputList(int id, InputType type)
		{
			InputList list = new InputList();
			switch (type)
			{
				case InputType.Axis:
					list.State = new AxisInputState();
					break;
				case InputType.Axis2:
				case InputType.Quad:
					list.State = new Axis2InputState();
					break;
				default:
					list.State = new ButtonInputState();
					break;
			}
			lists[id] = list;
		}

		/// <summary>
		/// A list that was not created first becomes a button list.
		/// </summary>
		public void AddInput(int id, IInput input)
		{
			AddInput<ButtonInputState>(id, input);
		}

		public void AddInput<T>(int id, IInput input) where T : InputState, new()
		{
			InputList list;
			if (!lists.TryGetValue(id, out list))
			{
				list = new InputList();
				list.State = new T();
				lists.Add(id, list);
			}
			list.Inputs.Add(input);
		}

		/// <summary>
		/// Null when there is no list with that id or its state is of another type.
		/// </summary>
		public T GetInputState<T>(int id) where T : InputState
		{
			InputList list;
			return lists.TryGetValue(id, out list) ? list.State as T : null;
		}

		public bool GetButtonValue(int id)
		{
			ButtonInputState state = GetInputState<ButtonInputState>(id);
			return state != null && state.Value;
		}

		public bool IsPressed(int id)
		{
			ButtonInputState state = GetInputState<ButtonInputState>(id);
			return state != null && state.Pressed;
		}

		public bool IsReleased(int id)
		{
			ButtonInputState state = GetInputState<ButtonInputState>(id);
			return state != null && state.Released;
		}

		public float GetTriggerValue(int id)
		{
			TriggerInputState state = GetInputState<TriggerInputState>(id);
			return state != null ? state.Value : 0f;
		}

		public float GetAxisValue(int id)
		{
			AxisInputState state = GetInputState<AxisInputState>(id);
			return state != null ? state.Value : 0f;
		}

		public Vector2 GetAxis2Value(int id)
		{
			Axis2InputState state = GetInputState<Axis2InputState>(id);
			return state != null ? state.Value : Vector2.zero;
		}

		internal void Update(bool enabled)
		{
			foreach (InputList list in lists.Values)
			{
				list.State.Update(enabled && Enabled ? list.Inputs : null);
			}
		}
	}
}
