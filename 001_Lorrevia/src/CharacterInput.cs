/*
 * Wraps one input-manager group and exposes each player action as a property reading the matching
 * slot. The group is filled from the current player's controller binds, using each bind's Id as
 * the slot number, so bind Ids must line up with InputActions values. Recreating the group removes
 * the old one first and keeps its enabled state. Run can act as a press-driven toggle instead of a
 * held button.
 */
using Logic.Mode;
using Lorrevia;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using static Lorrevia.Input.Gamepad;
using Lorrevia.Utils;
using UnityEngine;

public class CharacterInput
{
	public InputGroup InputGroup => inputGroup;

	protected InputGroup inputGroup;

	/// <summary>
	/// Latched run state, used only while runToggle is on. Turning the toggle off clears it so
	/// running does not stay stuck on.
	/// </summary>
	private bool runValue;

	private bool runToggle;

	/// <summary>
	/// If True, sets to a constant value until Run is pressed again.
	/// </summary>
	public bool RunToggle
	{
		get
		{
			return runToggle;
		}
		set
		{
			runToggle = value;
			if (!runToggle)
			{
				runValue = false;
			}
		}
	}

	public enum InputActions
	{
		Move,
		Aim,
		Run,
		Interact,
		Cancel,
		Shop,
		Recycle,
		MoveContent,
		Vehicle,
		Camera,
		TextChat,
		VoiceChat,
		Gesture1,
		Gesture2,
		Gesture3,
		Gesture4,
		ShowPlayers,
		QuestLog,
		Map,
		Pause,
		Count
	}

	public Vector2 Movement => inputGroup.GetAxis2Value((int)InputActions.Move);

	public Vector2 Aim => inputGroup.GetAxis2Value((int)InputActions.Aim);

	public bool Run
	{
		get
		{
			if (!runToggle)
			{
				return inputGroup.GetButtonValue((int)InputActions.Run);
			}
			// Each call made while a Run press is reported flips the latch, so reading Run twice
			// during one press cancels the toggle out.
			if (inputGroup.IsPressed((int)InputActions.Run))
			{
				runValue = !runValue;
			}
			return runValue;
		}
	}

	public bool Interact => inputGroup.IsPressed((int)InputActions.Interact);

	public bool InteractStatus => inputGroup.GetButtonValue((int)InputActions.Interact);

	public bool InteractReleased => inputGroup.IsReleased((int)InputActions.Interact);

	public bool Cancel => inputGroup.IsPressed((int)InputActions.Cancel);

	public bool Pause => inputGroup.IsReleased((int)InputActions.Pause);

	public bool Gesture(out GestureIndex gestureIndex)
	{
		for (InputActions action = InputActions.Gesture1; action <= InputActions.Gesture4; action++)
		{
			if (inputGroup.IsPressed((int)action))
			{
				// Gesture1 has enum value 12, so subtracting 12 maps Gesture1 to Gesture4 onto 0
				// to 3.
				gestureIndex = (GestureIndex)(action - 12);
				return true;
			}
		}
		// When no gesture was pressed, the out value is GestureIndex.One and false is returned, so
		// callers must check the result before using it.
		gestureIndex = GestureIndex.One;
		return false;
	}

	public bool Shop => inputGroup.IsReleased((int)InputActions.Shop);

	public bool QuestLog => inputGroup.IsReleased((int)InputActions.QuestLog);

	public bool Map => inputGroup.IsPressed((int)InputActions.Map);

	public bool Recycle => inputGroup.IsReleased((int)InputActions.Recycle);

	public bool MoveContent => inputGroup.IsReleased((int)InputActions.MoveContent);

	public bool Vehicle => inputGroup.IsReleased((int)InputActions.Vehicle);

	public bool SwitchCamera => inputGroup.IsPressed((int)InputActions.Camera);

	public bool TextChat => inputGroup.IsReleased((int)InputActions.TextChat);

	public CharacterInput()
	{
		CreateInputGroup();
	}

	public void CreateInputGroup()
	{
		// Without an input manager nothing changes, and inputGroup stays as it was (null on first
		// construction).
		if (InputManager.Instance != null)
		{
			bool value = true;
			if (inputGroup != null)
			{
				// The replacement takes over the old group's Enabled flag, so recreating does not
				// re-enable disabled input. A first-time group is enabled.
				value = inputGroup.Enabled;
				InputManager.Instance.RemoveGroup(inputGroup);
			}
			inputGroup = InputManager.Instance.CreateInputGroup();
			SetupInputGroup();
			InputManager.Instance.AddInputGroup(inputGroup);
			inputGroup.Enabled = value;
		}
	}

	protected void SetupInputGroup()
	{
		// Slots 0 and 1 (Move, Aim) are two-axis. Slots 2 to 11 and 16 to 19 are buttons, covering
		// Run through VoiceChat and ShowPlayers through Pause.
		inputGroup.CreateInputList(0, InputType.Axis2);
		inputGroup.CreateInputList(1, InputType.Axis2);
		inputGroup.CreateInputList(2, InputType.Button);
		inputGroup.CreateInputList(3, InputType.Button);
		inputGroup.CreateInputList(4, InputType.Button);
		inputGroup.CreateInputList(5, InputType.Button);
		inputGroup.CreateInputList(6, InputType.Button);
		inputGroup.CreateInputList(7, InputType.Button);
		inputGroup.CreateInputList(8, InputType.Button);
		inputGroup.CreateInputList(9, InputType.Button);
		inputGroup.CreateInputList(10, InputType.Button);
		inputGroup.CreateInputList(11, InputType.Button);
		inputGroup.CreateInputList(16, InputType.Button);
		inputGroup.CreateInputList(17, InputType.Button);
		inputGroup.CreateInputList(18, InputType.Button);
		inputGroup.CreateInputList(19, InputType.Button);
		FarmWithFriendsGameSetup farmSetup = GameManager.CurrentSetup as FarmWithFriendsGameSetup;
		// Assumes the current setup is a FarmWithFriendsGameSetup; its PlayerIndex selects which
		// controller's binds feed this group.
		GameController controller = GameControllerManager.Instance.GetPlayerController(farmSetup.PlayerIndex);
		foreach (GameControllerBinds gameControllerBinds in controller.GetBindList())
		{
			foreach (IInput input in gameControllerBinds.GetInputs())
			{
				inputGroup.AddInput(gameControllerBinds.Id, input);
				if (input is GamepadAxis2Input gamepadAxis)
				{
					// Every gamepad two-axis input gets the same circular dead zone setting.
					gamepadAxis.SetDeadZone(new DeadZoneSetting(DeadZoneTypes.Circular, 0.3f, 0.15f));
				}
			}
		}
		// Pause (slot 19) also answers to the gamepad Start button and Escape, in addition to any
		// bound inputs.
		inputGroup.AddInput(19, new GamepadButtonInput(Buttons.Start));
		inputGroup.AddInput(19, new KeyboardButtonInput(KeyCode.Escape));
		ControllerBindsText.RefreshIfNeeded();
	}

	public void ResetInputGroup()
	{
		CreateInputGroup();
	}

	public void RemoveInputGroup()
	{
		if (InputManager.Instance != null && inputGroup != null)
		{
			InputManager.Instance.RemoveGroup(inputGroup);
		}
	}
}
