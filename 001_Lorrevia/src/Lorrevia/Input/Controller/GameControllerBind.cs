using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

namespace Lorrevia.Input.Controller
{
	/// <summary>
	/// One bind of an action on one device. Ids that the kind of bind does not use are -1, and so is a key or
	/// button skipped in a rebind.
	/// </summary>
	public class GameControllerBind
	{
		public enum InputCodeTypes
		{
			/// <summary>A key, mouse button or pad button: Id.</summary>
			digitalButton,
			/// <summary>A pad button as a modifier: Id.</summary>
			analogue1DButton_Split,
			/// <summary>A trigger: Id.</summary>
			digitalTrigger,
			/// <summary>A trigger as a modifier: Id.</summary>
			analogue1DTrigger,
			/// <summary>A whole stick: Id.</summary>
			analogue2DButton,
			/// <summary>One axis of a stick: IdDown the Stick, IdUp the Axis.</summary>
			analogue1DButton,
			/// <summary>One direction of a stick: IdDown the Stick, IdUp the StickDirection; on the mouse, a wheel direction: Id +1 up, -1 down.</summary>
			digital2DPad,
			/// <summary>One direction of a stick as a modifier.</summary>
			analogue2DPad,
			/// <summary>Two keys or buttons making an axis: IdDown negative, IdUp positive.</summary>
			analogue1DButton_Alt,
			/// <summary>Four keys or buttons making a stick: IdUp, IdDown, IdLeft, IdRight.</summary>
			digital2DPad_Alt
		}

		// Codes of the controls in Controls(), beyond the range of key and button codes.
		const int TriggerControl = 1000;
		const int StickControl = 2000;
		const int WheelControl = 3000;

		public readonly Controller Controller;
		public readonly InputCodeTypes InputCodeType;
		public readonly int Id;
		public readonly int IdUp;
		public readonly int IdDown;
		public readonly int IdLeft;
		public readonly int IdRight;

		public GameControllerBind(Controller controller, InputCodeTypes inputCodeType, int id)
			: this(controller, inputCodeType, id, -1, -1, -1, -1)
		{
		}

		public GameControllerBind(Controller controller, InputCodeTypes inputCodeType, int idDown, int idUp)
			: this(controller, inputCodeType, -1, idUp, idDown, -1, -1)
		{
		}

		public GameControllerBind(Controller controller, InputCodeTypes inputCodeType, int idUp, int idDown, int idLeft, int idRight)
			: this(controller, inputCodeType, -1, idUp, idDown, idLeft, idRight)
		{
		}

		GameControllerBind(Controller controller, InputCodeTypes inputCodeType, int id, int idUp, int idDown, int idLeft, int idRight)
		{
			Controller = controller;
			InputCodeType = inputCodeType;
			Id = id;
			IdUp = idUp;
			IdDown = idDown;
			IdLeft = idLeft;
			IdRight = idRight;
		}

		/// <summary>
		/// Reads a bind written by ToXml.
		/// </summary>
		internal GameControllerBind(Controller controller, XElement element)
			: this(controller, (InputCodeTypes)Enum.Parse(typeof(InputCodeTypes), (string)element.Attribute("Code")), (int)element.Attribute("Id"),
				(int)element.Attribute("Up"), (int)element.Attribute("Down"), (int)element.Attribute("Left"), (int)element.Attribute("Right"))
		{
		}

		internal XElement ToXml()
		{
			return new XElement("Bind", new XAttribute("Code", InputCodeType), new XAttribute("Id", Id),
				new XAttribute("Up", IdUp), new XAttribute("Down", IdDown), new XAttribute("Left", IdLeft), new XAttribute("Right", IdRight));
		}

		/// <summary>
		/// A keyboard bind of this type is one key, two (negative, positive) for an axis, or four for a quad.
		/// </summary>
		public static InputCodeTypes GetKeyboardEquivalent(InputType type)
		{
			switch (type)
			{
				case InputType.Axis:
					return InputCodeTypes.analogue1DButton_Alt;
				case InputType.Quad:
					return InputCodeTypes.digital2DPad_Alt;
				default:
					return InputCodeTypes.digitalButton;
			}
		}

		/// <summary>
		/// Mouse buttons bind as keys do.
		/// </summary>
		public static InputCodeTypes GetMouseEquivalent(InputType type)
		{
			return GetKeyboardEquivalent(type);
		}

		/// <summary>
		/// Only buttons take a wheel direction.
		/// </summary>
		public static InputCodeTypes GetMouseWheelEquivalent(InputType type)
		{
			return InputCodeTypes.digital2DPad;
		}

		/// <summary>
		/// Two binds conflict when they share a control on the same device: a key or button, a trigger, a wheel
		/// direction, or a stick direction (a whole stick covers its four directions, an axis its two).
		/// </summary>
		public bool CheckConflict(GameControllerBind other)
		{
			if (other.Controller != Controller)
			{
				return false;
			}
			List<int> controls = Controls();
			return other.Controls().Exists(controls.Contains);
		}

		List<int> Controls()
		{
			List<int> controls = new List<int>();
			switch (InputCodeType)
			{
				case InputCodeTypes.digitalTrigger:
				case InputCodeTypes.analogue1DTrigger:
					controls.Add(TriggerControl + Id);
					break;
				case InputCodeTypes.analogue2DButton:
				case InputCodeTypes.analogue1DButton:
					int stick = InputCodeType == InputCodeTypes.analogue2DButton ? Id : IdDown;
					for (StickDirection direction = StickDirection.XPlus; direction <= StickDirection.YMinus; direction++)
					{
						if (InputCodeType == InputCodeTypes.analogue2DButton || (int)Gamepad.DirectionToAxis(direction) == IdUp)
						{
							controls.Add(StickControl + stick * 4 + (int)direction);
						}
					}
					break;
				case InputCodeTypes.digital2DPad:
				case InputCodeTypes.analogue2DPad:
					controls.Add(Controller == Controller.Mouse ? WheelControl + Id : StickControl + IdDown * 4 + IdUp);
					break;
				default:
					foreach (int id in new int[] { Id, IdUp, IdDown, IdLeft, IdRight })
					{
						if (id >= 0)
						{
							controls.Add(id);
						}
					}
					break;
			}
			return controls;
		}

		/// <summary>
		/// The input that reads the bind. Mouse binds are one button or a wheel direction: no action that the
		/// mouse can take is an axis or a quad.
		/// </summary>
		internal IInput GetInput()
		{
			bool gamepad = Controller == Controller.Gamepad;
			switch (InputCodeType)
			{
				case InputCodeTypes.digitalTrigger:
				case InputCodeTypes.analogue1DTrigger:
					return new GamepadTriggerInput((Trigger)Id);
				case InputCodeTypes.analogue2DButton:
					return new GamepadAxis2Input((Stick)Id);
				case InputCodeTypes.analogue1DButton:
					return new GamepadAxis2Input((Stick)IdDown, IdUp == (int)Axis.X ? Vector2.right : Vector2.up, false);
				case InputCodeTypes.digital2DPad:
				case InputCodeTypes.analogue2DPad:
					if (Controller == Controller.Mouse)
					{
						return new MouseWheelInput(Id);
					}
					return new GamepadAxis2Input((Stick)IdDown, Gamepad.DirectionVector((StickDirection)IdUp), true);
				case InputCodeTypes.analogue1DButton_Alt:
					if (gamepad)
					{
						return new GamepadButtonAxisInput((Buttons)IdDown, (Buttons)IdUp);
					}
					return new KeyboardAxisInput((KeyCode)IdDown, (KeyCode)IdUp);
				case InputCodeTypes.digital2DPad_Alt:
					if (gamepad)
					{
						return new GamepadButtonAxisInput((Buttons)IdLeft, (Buttons)IdRight, (Buttons)IdDown, (Buttons)IdUp);
					}
					return new KeyboardAxis2Input((KeyCode)IdLeft, (KeyCode)IdRight, (KeyCode)IdDown, (KeyCode)IdUp);
				default:
					if (gamepad)
					{
						return new GamepadButtonInput((Buttons)Id);
					}
					if (Controller == Controller.Mouse)
					{
						return new MouseButton2TriggerInput(Id);
					}
					return new KeyboardButtonInput((KeyCode)Id);
			}
		}
	}
}
