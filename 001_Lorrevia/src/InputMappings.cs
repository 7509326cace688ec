/*
 * Lists each action in the main player's bind table as a clickable row showing its label and
 * current input for one Controller, and lets the player rebind it. Awake loads and sorts the bind
 * entries; updateButtons, started from OnInteractable and ActionRevert, rebuilds the rows.
 * Clicking a row opens InputMapDialog, whose keyboard, gamepad, mouse or cancel event writes or
 * clears that entry's bind. ConflictCheck then clears other entries in an overlapping group that
 * clash with the new bind, and the affected rows are redrawn. Leaving through ActionBack saves the
 * binds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Lorrevia.Game.Network;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using GameUtils = Lorrevia.GameUtils;

class InputMappings : MilkPanel
{
	/// <summary>
	/// Parent of the row objects: the "Content" child of the UICenterOnSelected found in Awake.
	/// updateButtons empties it and fills it again.
	/// </summary>
	Transform buttonRoot;

	public GameObject InputButtonPrefab;

	/// <summary>
	/// The controller whose binds this panel shows and edits; it is passed to every GetBindList,
	/// ClearBinds, dialog Init and label lookup.
	/// </summary>
	public Controller Controller;

	GameController gc;

	/// <summary>
	/// The main player's bind entries in display order, replaced with a fresh sorted copy by
	/// ActionRevert.
	/// </summary>
	List<GameControllerBinds> gameControllerInputCodeList;
	Dictionary<string, GameControllerBind> gameControllerInputs;
	/// <summary>
	/// Row objects keyed by bind Id, not by position, so handlers can find the row to redraw from a
	/// dialog's Binds.Id.
	/// </summary>
	Dictionary<int, GameObject> buttons;

	UICenterOnSelected centerOnSelectedRef;
	/// <summary>
	/// Visible row index of the last clicked row, reused to restore selection when the rows are
	/// rebuilt.
	/// </summary>
	int lastSelectIndex;

	/// <summary>
	/// Set when a gamepad dialog ends invalid while B is held, so ActionBack swallows the matching
	/// B release instead of also closing this panel.
	/// </summary>
	bool ignoreGamepadCancel;

	public override void Awake()
	{
		base.Awake();

		centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
		buttonRoot = SceneUtils.GetChild(centerOnSelectedRef.gameObject, "Content").transform;

		buttons = new Dictionary<int, GameObject>();

		gc = GameControllerManager.Instance.GetPlayerController(GameUtils.Mode.GameManager.MainPlayerIndex.Value);
		gameControllerInputCodeList = gc.GetBindList();

		// Sorted by Order, then Id, so row order does not depend on the order the controller
		// returns.
		gameControllerInputCodeList.Sort(CompareBinds);

		gameControllerInputs = new Dictionary<string, GameControllerBind>(gameControllerInputCodeList.Count);

	}

	public override void ActionBack()
	{
		// A B release that only ended a dialog clears the flag and returns before anything is
		// saved.
		if (ignoreGamepadCancel && Gamepad.ButtonReleased(InputManager.PlayerIndices, Buttons.B))
		{
			ignoreGamepadCancel = false;
			return;
		}

		// Any other back action saves the main player's binds and refreshes ControllerBindsText
		// before the base panel handles the back.
		GameControllerManager.Instance.Save(GameUtils.Mode.GameManager.MainPlayerIndex.Value);
		ControllerBindsText.Refresh();
		base.ActionBack();
	}

	protected override void OnInteractable(bool value)
	{
		if (value)
		{
			// Stopping first keeps two rebuilds from interleaving; the last clicked row is
			// selected again once the rows are rebuilt.
			base.StopAllCoroutines();
			base.StartCoroutine(updateButtons(lastSelectIndex));
		}
	}

	IEnumerator updateButtons(int selectIndex = 0)
	{
		// Waits one frame before touching the rows.
		yield return null;

		// Destroy the old values
		SceneUtils.DestroyChildren(buttonRoot.gameObject, false);

		// Wait to make sure old values are destroyed
		yield return null;

		// Every row is rebuilt, so the Id map is cleared before setButton adds entries again.
		buttons.Clear();

		for (int i = 0; i < gameControllerInputCodeList.Count; i++)
		{
			GameControllerBinds gameControllerInputCode = gameControllerInputCodeList[i];

			// Skip voice controls if voice chat is not supported
			if (gameControllerInputCode.Id == MilkNetworkManager.VoiceInput && (NetworkInterface.Instance == null || NetworkInterface.Instance.VoiceSupport == VoiceSupportMode.None))
			{
				continue;
			}
			// Entries with no bind list for this Controller get no row. If entry 1 of entries 0..2
			// is skipped, entries 0 and 2 become rows 0 and 1.
			List<GameControllerBind> gcBinds = gameControllerInputCode.GetBindList(Controller);
			if (gcBinds != null)
			{
				// The bind Id is the key here; buttons.Count is the visible row index.
				setButton(gameControllerInputCode.Id, buttons.Count, gameControllerInputCode);
			}
		}

		// Keeps a stored index inside the current row count, for example after rows were dropped.
		selectIndex = Mathf.Clamp(selectIndex, 0, buttons.Count - 1);

		EventSystem.current.SetSelectedGameObject(buttonRoot.GetChild(selectIndex).gameObject);

		// Widgets are read from the live children, so UICenterOnSelected works over exactly the
		// rows just built.
		Button[] childButtons = new Button[buttonRoot.childCount];
		for ( int i = 0; i < childButtons.Length; i++ )
		{
			childButtons[i] = buttonRoot.GetChild(i).GetComponent<Button>();
		}

		centerOnSelectedRef.SetWidgets(childButtons);
	}

	/// <summary>
	/// The click lambda captures id and index, so each row opens its own bind and records its own
	/// position. Dictionary.Add throws on a repeated key, so Ids must be unique in the list.
	/// </summary>
	void setButton(int id, int index, GameControllerBinds gcb)
	{
		GameObject go = Instantiate(InputButtonPrefab, buttonRoot) as GameObject;

		Button button = go.GetComponent<Button>();
		button.onClick.AddListener( () => { OnInputControl(id, index); } );

		FillInputControl(go, gcb);

		buttons.Add(id, go);
	}

	public void ActionRevert()
	{
		GameControllerManager.Instance.ClearPlayerController(GameUtils.Mode.GameManager.MainPlayerIndex.Value);
		gc = GameControllerManager.Instance.GetPlayerController(GameUtils.Mode.GameManager.MainPlayerIndex.Value);
		// The bind list is copied before sorting, so the sort leaves the list held by the newly
		// fetched controller untouched.
		gameControllerInputCodeList = new List<GameControllerBinds>(gc.GetBindList());
		gameControllerInputCodeList.Sort(CompareBinds);
		gameControllerInputs = new Dictionary<string, GameControllerBind>(gameControllerInputCodeList.Count);

		StartCoroutine(updateButtons(lastSelectIndex));
	}

	/// <summary>
	/// Orders by Order, then by Id. Order 1/Id 5 comes before Order 2/Id 0, and with equal Order 1,
	/// Id 3 comes before Id 7.
	/// </summary>
	int CompareBinds(GameControllerBinds first, GameControllerBinds second)
	{
		if (first.Order != second.Order)
		{
			return first.Order.CompareTo(second.Order);
		}
		
		return first.Id.CompareTo(second.Id);
	}

	void OnInputControl(int inputId, int buttonIndex)
	{
		// Stored before the dialog opens, so the rebuild after it closes selects this row.
		lastSelectIndex = buttonIndex;

		GameObject go = PanelManager.Instance.Push("UI/Menu/InputMapDialog");
		if (go != null)
		{
			InputMapDialog controlDialog = go.GetComponent<InputMapDialog>();
			// The dialog edits the live entry from gc, and the handlers below read it back through
			// controlDialog.Binds.
			GameControllerBinds binds = gc.GetBinds(inputId);
			controlDialog.Init(Controller, binds);
			controlDialog.OnKeyboardInteraction += controlDialog_OnKeyboardInteraction;
			controlDialog.OnGamepadInteraction += controlDialog_OnGamepadInteraction;
			controlDialog.OnMouseInteraction += controlDialog_OnMouseInteraction;
			controlDialog.OnCancel += controlDialog_OnCancel;
		}
	}

	/// <summary>
	/// Returns true if assigning bindsBeingAssigned clashed with another entry on this controller.
	/// Each clashing entry is cleared as a side effect.
	/// </summary>
	bool ConflictCheck(Controller controller, GameControllerBinds bindsBeingAssigned)
	{
		List<GameControllerBinds> gcBindsList = gc.GetBindList();
		List<GameControllerBind> gcBindsBeingAssigned = bindsBeingAssigned.GetBindList(controller);
		if( gcBindsBeingAssigned == null || gcBindsBeingAssigned.Count == 0 )
		{
			return false;
		}

		// Only the first bind of the entry being assigned is compared against the others.
		GameControllerBind bindBeingAssigned = gcBindsBeingAssigned[0];
		
		bool didConflict = false;

		foreach (GameControllerBinds gcBinds in gcBindsList)
		{
			// Check if we are dealing with the same bind, there shouldn't be a conflict between those
			if ( gcBinds == bindsBeingAssigned )
			{
				continue;
			}

			// Check if the buttons aren't in same group and therefore never conflicting
			if ( (gcBinds.Group & bindsBeingAssigned.Group) == 0 )
			{
				// Group is a bit mask. Groups 1 and 2 share no bit (1 & 2 == 0) and are skipped,
				// while 3 and 2 share a bit and are compared.
				continue;
			}

			// Retrieve bind(s)
			List<GameControllerBind> gcBindList = gcBinds.GetBindList( controller );

			if( gcBindList == null )
			{
				continue;
			}

			bool foundConflict = false;
			foreach( GameControllerBind gcBind in gcBindList )
			{
				if( gcBind.CheckConflict(bindBeingAssigned) )
				{
					foundConflict = true;
					break;
				}
			}

			if( foundConflict )
			{
				// The other entry loses all of its binds on this controller, not just the one that
				// clashed.
				gcBinds.ClearBinds( controller );
				// buttons is keyed by Id; a conflicting bind without a row (such as hidden
				// voice) has nothing to redraw.
				GameObject conflictRow;
				if (buttons.TryGetValue(gcBinds.Id, out conflictRow))
				{
					FillInputControl(conflictRow, gcBinds);
				}

				didConflict = true;
			}
		}
		
		return didConflict;
	}

	void ShowConflictMessage()
	{
	}

	void controlDialog_OnCancel(InputMapDialog controlDialog)
	{
		// Cancelling unbinds the action for this controller rather than keeping the old bind.
		GameControllerBinds gcBinds = controlDialog.Binds;
		
		gcBinds.ClearBinds( controlDialog.Controller );
		FillInputControl(buttons[gcBinds.Id], gcBinds);
	}

	void controlDialog_OnKeyboardInteraction(InputMapDialog controlDialog, bool valid, List<KeyCode> inputKeys)
	{
		// An invalid result clears the bind. Otherwise the key count required depends on the
		// entry's type, and any other type sets nothing.
		bool conflict = false;
		
		GameControllerBinds gcBinds = controlDialog.Binds;

		if ( !valid )
		{
			gcBinds.ClearBinds( controlDialog.Controller );
		}
		else
		{
			switch (gcBinds.Type)
			{
				case InputType.Axis:
					// Axis needs two keys, and the first two are used. Button and ButtonMod use
					// the first key, and Quad needs four.
					if (inputKeys.Count >= 2)
					{
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetKeyboardEquivalent(gcBinds.Type), (int)inputKeys[0], (int)inputKeys[1]));
					}
					break;
				case InputType.Button:
				case InputType.ButtonMod:
					if (inputKeys.Count >= 1)
					{
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetKeyboardEquivalent(gcBinds.Type), (int)inputKeys[0]));
					}
					break;
				case InputType.Quad:
					if (inputKeys.Count >= 4)
					{
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetKeyboardEquivalent(gcBinds.Type), (int)inputKeys[0], (int)inputKeys[1], (int)inputKeys[2], (int)inputKeys[3]));
					}
					break;
			}

			// Runs even when too few keys arrived and nothing was set, so it checks whatever the
			// entry already holds.
			conflict = ConflictCheck(controlDialog.Controller, gcBinds);
		}
		
		FillInputControl(buttons[gcBinds.Id], gcBinds);

		if ( conflict )
		{
			ShowConflictMessage();
		}
	}

	void controlDialog_OnGamepadInteraction(InputMapDialog controlDialog, bool valid, List<Buttons> inputButtons, List<Trigger> inputTrigger, List<Stick> inputSticks, List<StickDirection> inputDirections)
	{
		bool conflict = false;
		
		GameControllerBinds gcBinds = controlDialog.Binds;

		if (!valid)
		{
			gcBinds.ClearBinds(controlDialog.Controller);
			// Only a B held while the dialog ends invalid arms the cancel guard used by
			// ActionBack.
			if (Gamepad.ButtonStatus(InputManager.PlayerIndices, Buttons.B))
			{
				ignoreGamepadCancel = true;
			}
		}
		else
		{
			switch (gcBinds.Type)
			{
				case InputType.ButtonMod:
					// For ButtonMod, a trigger wins over a button, and a button wins over a stick.
					if (inputTrigger.Count > 0)
					{
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.analogue1DTrigger, (int)inputTrigger[0]));
					}
					else if (inputButtons.Count > 0)
					{
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.analogue1DButton_Split, (int)inputButtons[0]));
					}
					else if (inputSticks.Count > 0)
					{
						// Stick cases read inputDirections[0], so the dialog must supply a
						// direction whenever it supplies a stick.
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.analogue2DPad, (int)inputSticks[0], (int)inputDirections[0]));
					}
					break;
				case InputType.Quad:
					// For Quad, a whole stick wins, and four face buttons are the alternative.
					if (inputSticks.Count > 0)
					{
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.analogue2DButton, (int)inputSticks[0]));
					}
					else if (inputButtons.Count >= 4)
					{
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.digital2DPad_Alt, (int)inputButtons[0], (int)inputButtons[1], (int)inputButtons[2], (int)inputButtons[3]));
					}
					break;
				case InputType.Axis:
					// A stick direction is turned into an axis. The other way to bind an Axis is
					// two buttons.
					if (inputSticks.Count > 0)
					{
						Axis axis = Gamepad.DirectionToAxis(inputDirections[0]);
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.analogue1DButton, (int)inputSticks[0], (int)axis));
					}
					else if (inputButtons.Count > 1)
					{
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.analogue1DButton_Alt, (int)inputButtons[0], (int)inputButtons[1]));
					}
					break;
				case InputType.Button:
				default:
					// For Button and every other type, the order is button, then stick direction,
					// then trigger.
					if (inputButtons.Count > 0)
					{
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.digitalButton, (int)inputButtons[0]));
					}
					else if (inputSticks.Count > 0)
					{
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.digital2DPad, (int)inputSticks[0], (int)inputDirections[0]));
					}
					else if (inputTrigger.Count > 0)
					{
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.InputCodeTypes.digitalTrigger, (int)inputTrigger[0]));
					}
					break;
			}

			conflict = ConflictCheck(controlDialog.Controller, gcBinds);
		}
		
		FillInputControl(buttons[gcBinds.Id], gcBinds);

		if ( conflict )
		{
			ShowConflictMessage();
		}
	}

	void controlDialog_OnMouseInteraction(InputMapDialog controlDialog, bool valid, List<int> inputButtons, int mouseWheel)
	{
		// Same pattern as the keyboard handler, except that a Button or ButtonMod entry can also
		// take the wheel.
		bool conflict = false;
		
		GameControllerBinds gcBinds = controlDialog.Binds;
		
		if ( !valid )
		{
			gcBinds.ClearBinds( controlDialog.Controller );
		}
		else
		{
			switch (gcBinds.Type)
			{
				case InputType.Axis:
					if (inputButtons.Count >= 2)
					{
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetMouseEquivalent(gcBinds.Type), inputButtons[0], inputButtons[1]));
					}
					break;
				case InputType.Button:
				case InputType.ButtonMod:
					if (inputButtons.Count >= 1)
					{
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetMouseEquivalent(gcBinds.Type), inputButtons[0]));
					}
					else if (mouseWheel != 0)
					{
						// The nonzero wheel value is stored as it is, sign included.
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetMouseWheelEquivalent(gcBinds.Type), mouseWheel));
					}
					break;
				case InputType.Quad:
					if (inputButtons.Count >= 4)
					{
						gcBinds.SetBind(new GameControllerBind(controlDialog.Controller, GameControllerBind.GetMouseEquivalent(gcBinds.Type), inputButtons[0], inputButtons[1], inputButtons[2], inputButtons[3]));
					}
					break;
			}

			conflict = ConflictCheck(controlDialog.Controller, gcBinds);
		}
		
		FillInputControl(buttons[gcBinds.Id], gcBinds);

		if ( conflict )
		{
			ShowConflictMessage();
		}
	}

	void FillInputControl(GameObject button, GameControllerBinds gameControllerInputCode)
	{
		// Looks up the row's children by name suffix "Text" and "Key", so the prefab must have
		// both.
		string inputText = ControllerBindsText.GetInputText(gameControllerInputCode, Controller);

		TextMeshProUGUI actionText = SceneUtils.GetChildWithSuffix(button, "Text").GetComponent<TextMeshProUGUI>();
		TextMeshProUGUI inputKey = SceneUtils.GetChildWithSuffix(button, "Key").GetComponent<TextMeshProUGUI>();

		// The label key comes from the entry's Name; a Name of "jump" gives the key "BIND_JUMP".
		actionText.text = Localization.Get("BIND_" + gameControllerInputCode.Name.ToUpperInvariant());
		inputKey.text = inputText;
	}
}
