/*
 * Runs a modal rebinding prompt. After Init picks a controller kind and a bind, each Update polls
 * that device, shows a localized prompt based on how many inputs have been gathered, and appends
 * presses or skip markers to per-device lists. OnGUI feeds key releases and wheel scrolls into the
 * last-input fields that Update consumes, while Update itself polls Shift, mouse buttons and
 * gamepad state. Escape, the cancel button or holding gamepad B sets a shared skip flag, which the
 * next Update turns into a -1 entry. Once enough entries exist, EndDialog waits one frame, then
 * DoEndDialog hides and pops the panel and hands the lists to the callback for the active
 * controller.
 */
using System;
using System.Collections.Generic;
using Lorrevia;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Input Map Dialog
/// ----------------
/// </summary>


public class InputMapDialog : MilkPanel
{
    /// <summary>
    /// Signature of the gamepad result callback. The flag says whether any real input was captured,
    /// followed by buttons (a skip shows up as -1 cast to Buttons), triggers, sticks and stick
    /// directions, each list in capture order.
    /// </summary>
    public delegate void GamepadInteractionHandler(InputMapDialog ims, bool valid, List<global::Lorrevia.Input.Buttons> buttons, List<global::Lorrevia.Input.Trigger> triggers, List<global::Lorrevia.Input.Stick> sticks, List<StickDirection> directions);

    /// <summary>
    /// Prompt text for the current step, rewritten on every Update from the collected count.
    /// </summary>
    public TextMeshProUGUI body;
    /// <summary>
    /// Set once in Init from the bind name.
    /// </summary>
    public TextMeshProUGUI title;

    /// <summary>
    /// Suffix passed to SceneUtils.GetChildWithSuffix in Awake to find the skip button, so it must
    /// hold its final value before Awake runs.
    /// </summary>
    public string CancelButtonTag = "Cancel";
    GameObject cancelButton;

    /// <summary>
    /// Raised with the dialog, the valid flag and the collected keys, where a skipped prompt
    /// appears as (KeyCode)(-1).
    /// </summary>
    public Action<InputMapDialog, bool, List<KeyCode>> OnKeyboardInteraction;
    public GamepadInteractionHandler OnGamepadInteraction;
    /// <summary>
    /// Mouse result: the valid flag, clicked button indices in prompt order (-1 for a skip), and
    /// the wheel direction from inputMouseWheel.
    /// </summary>
    public Action<InputMapDialog, bool, List<int>, int> OnMouseInteraction;
    public Action<InputMapDialog> OnCancel;

    /// <summary>
    /// Gate for Update, set in Init and cleared in DoEndDialog. While it is false, Update does
    /// nothing, not even base.Update.
    /// </summary>
    bool mIsVisible;
    public bool isVisible { get { return mIsVisible; } }

    Controller controller;
    public Controller Controller { get { return controller; } }

    GameControllerBinds gameControllerInputBinds;
    public GameControllerBinds Binds { get { return gameControllerInputBinds; } }


    /// <summary>
    /// Handoff fields written by OnGUI or by the polling switch in Update, and consumed by the
    /// collecting switch later in Update. KeyCode.None, -1 and 0 mean nothing is pending.
    /// </summary>
    KeyCode lastInputKey = KeyCode.None;
    int lastInputMouseButton = -1;
    int lastInputMouseWheel = 0;

    /// <summary>
    /// These lists are filled in the order the prompts ask for them (up, down, left, right for
    /// Quad), so the callback reads directions by position. A skip adds -1, so a position is never
    /// dropped.
    /// </summary>
    List<KeyCode> inputKeys = new List<KeyCode>(4);
    /// <summary>
    /// Gamepad buttons are kept as long so a skip can be stored as -1. ToButtonList casts them back
    /// when the dialog ends.
    /// </summary>
    List<long> inputButtons = new List<long>(4);
    List<int> inputMouseButtons = new List<int>(4);
    /// <summary>
    /// This stays -1 unless a wheel scroll ends a Button or ButtonMod mouse bind. Otherwise it is -1
    /// for a scroll up and 1 for a scroll down, the sign of the GUI delta flipped.
    /// </summary>
    int inputMouseWheel = -1;
    /// <summary>
    /// Triggers, sticks and directions get at most one entry each, because any of these calls
    /// EndDialog at once and Update then stops collecting.
    /// </summary>
    List<global::Lorrevia.Input.Trigger> inputTrigger = new List<global::Lorrevia.Input.Trigger>(1);
    List<global::Lorrevia.Input.Stick> inputStick = new List<global::Lorrevia.Input.Stick>(1);
    List<StickDirection> inputDirection = new List<StickDirection>(1);

    /// <summary>
    /// Real time at which B went down, or 0 while B is up. Update compares it with the current time
    /// to detect a 0.6 second hold.
    /// </summary>
    float buttonBPress = 0;
    /// <summary>
    /// Set when a B hold has produced a skip and kept until the frame B is released, so that
    /// release is not bound as a button.
    /// </summary>
    bool buttonBSkipped;

    /// <summary>
    /// Becomes true the first time a real input is stored and never goes back. A bind finished only
    /// by skips reports false.
    /// </summary>
    bool valid = false;
    /// <summary>
    /// Skip request raised by Escape, the cancel button or a B hold. Each controller branch
    /// consumes it by adding -1 and clearing it.
    /// </summary>
    bool skip = false;

    /// <summary>
    /// Fallback for B polling when InputManager reports no players, or only GamepadIndex.None. The
    /// bind reads further down still pass InputManager.PlayerIndices.
    /// </summary>
    List<GamepadIndex> fixedPlayerIndices = new List<GamepadIndex>()
	{
		GamepadIndex.One
	};



    public override void Awake()
    {
        base.Awake();
        // Awake expects a child matching the suffix to exist. Clicking its Button runs
        // OnButtonSkip, which only raises the flag, so the skip is handled in the next Update.
        cancelButton = SceneUtils.GetChildWithSuffix(gameObject, CancelButtonTag);
        cancelButton.GetComponent<Button>().onClick.AddListener(OnButtonSkip);
    }

    public void Init(Controller controller, GameControllerBinds binds)
    {
        Debug.Log("Init");
        // Stores the device and the bind, then activates the object. Update polls only the
        // controller kind given here.
        this.controller = controller;
        gameControllerInputBinds = binds;
        gameObject.SetActive(true);

        // The skip hint names the B hold for gamepads and Escape otherwise, matching how Update
        // raises skip; keyboard and mouse share the Escape text.
        TextMeshProUGUI cancelText = cancelButton.GetComponentInChildren<TextMeshProUGUI>();
        if (controller == Controller.Gamepad)
        {
            cancelText.text = Localization.Get("Hold {Gamepad_ButtonB} to skip");
        }
        else
        {
            cancelText.text = Localization.Get("{Escape} Skip");
        }
        // Left empty here and filled by the first Update with the first prompt.
        body.text = string.Empty;
        // The localization key is built from the bind name, for example a bind named jump gives
        // BIND_JUMP.
        title.text = Localization.Get("BIND_" + gameControllerInputBinds.Name.ToUpperInvariant());
        if (!mIsVisible)
        {
            mIsVisible = true;
        }
    }

    void OnButtonSkip()
    {
        skip = true;
    }

    /// <summary>
    /// GUI events can arrive several times per frame. Only KeyUp events with a real key and
    /// ScrollWheel events are used, and each simply overwrites the pending value that Update reads.
    /// </summary>
    void OnGUI()
    {
        Event keyEvent = Event.current;
        if (keyEvent.type == EventType.KeyUp && keyEvent.keyCode != KeyCode.None)
        {
            Debug.Log(keyEvent.keyCode);
            lastInputKey = keyEvent.keyCode;

            // A Return event seen together with a keypad Enter release is stored as KeypadEnter
            // instead of Return.
            if (keyEvent.keyCode == KeyCode.Return && Input.GetKeyUp(KeyCode.KeypadEnter))
            {
                lastInputKey = KeyCode.KeypadEnter;
            }
        }
        else if (keyEvent.type == EventType.ScrollWheel)
        {
            Debug.Log(keyEvent.delta.y);

            // A zero vertical delta leaves the pending value unchanged. Otherwise the sign is
            // flipped, so a delta of 3 stores -1 and a delta of -3 stores 1.
            if (keyEvent.delta.y != 0)
            {
                lastInputMouseWheel = -Math.Sign(keyEvent.delta.y);
            }
        }
    }

    public override void Update()
    {
        if (!mIsVisible)
        {
            return;
        }
        // After EndDialog, no more input is gathered and the prompt is not changed during the
        // frame before DoEndDialog runs.
        if (endingDialog)
        {
            return;
        }

        // Escape is polled for every controller kind, so it also skips a gamepad or mouse prompt.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            skip = true;
        }
        // Marks frames where B is down after a hold-skip, plus the frame B is let go after one.
        // Button releases are ignored on those frames so the B used to skip is not bound.
        bool isButtonHolding = false;
        switch (controller)
        {
            case Controller.Keyboard:
                // Shift is caught here on key down, besides anything OnGUI reports on key up;
                // whichever writes last decides lastInputKey.
                if (Input.GetKeyDown(KeyCode.LeftShift))
                {
                    lastInputKey = KeyCode.LeftShift;
                }
                else if (Input.GetKeyDown(KeyCode.RightShift))
                {
                    lastInputKey = KeyCode.RightShift;
                }
                break;
            case Controller.Mouse:
                // Scans mouse buttons 0 to 6 and keeps the lowest index pressed down this frame.
                // Any exception from polling an index is logged and ends the scan.
                for (int i = 0; i < 7; i++)
                {
                    try
                    {
                        if (Input.GetMouseButtonDown(i))
                        {
                            lastInputMouseButton = i;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        break;
                    }
                }
                break;
            case Controller.Gamepad:
                List<GamepadIndex> values = InputManager.PlayerIndices;
                if (InputManager.PlayerIndices.Count == 0 || (InputManager.PlayerIndices.Count == 1 && InputManager.PlayerIndices[0] == GamepadIndex.None))
                {
                    values = fixedPlayerIndices;
                }

                // The frame B goes down starts the hold timer.
                if (Gamepad.ButtonPressed(values, Buttons.B))
                {
                    buttonBPress = Time.realtimeSinceStartup;
                }

                if (Gamepad.ButtonStatus(values, Buttons.B))
                {
                    // Worked example: B goes down at 10.0 s. At 10.6 s the hold reaches 0.6 s, a
                    // skip is raised and the timer restarts, so a continued hold skips again at
                    // 11.2 s.
                    if (buttonBPress != 0 && Time.realtimeSinceStartup - buttonBPress >= 0.6f)
                    {
                        this.buttonBPress = Time.realtimeSinceStartup;
                        skip = true;
                        buttonBSkipped = true;
                    }
                    if (buttonBSkipped)
                    {
                        isButtonHolding = true;
                    }
                }
                else
                {
                    // On release after a hold-skip, this one frame still counts as holding so the
                    // B release is not taken as input, then the markers reset.
                    if (buttonBSkipped)
                    {
                        isButtonHolding = true;
                        buttonBSkipped = false;
                    }
                    buttonBPress = 0;
                }
                break;
        }

        switch (controller)
        {
            case Controller.Keyboard:
                if (skip)
                {
                    // A skip wins over a pending key in the same frame. The pending key is not
                    // cleared, so it is taken on a later frame unless the dialog ends first.
                    inputKeys.Add((KeyCode)(-1));
                    skip = false;
                }
                else if (lastInputKey != KeyCode.None)
                {
                    // An Escape release was already counted as a skip by the check above. Here it
                    // is kept from being stored as a key and stays in lastInputKey until the next
                    // key release replaces it, so the prompt stays as last set.
                    if (lastInputKey == KeyCode.Escape)
                    {
                        break;
                    }
                    inputKeys.Add(lastInputKey);
                    lastInputKey = KeyCode.None;
                    valid = true;
                }
                // The prompt is chosen from how many keys have been collected, so each key press
                // moves on to the next direction. Button and ButtonMod need 1 key, Axis needs 2 and
                // Quad needs 4.
                switch (gameControllerInputBinds.Type)
                {
                    case InputType.ButtonMod:
                    case InputType.Button:
                        body.text = Localization.Get("PRESS_KEY");

                        // Button and ButtonMod end on the first entry, whether it is a key or a
                        // skip.
                        if (inputKeys.Count > 0)
                        {
                            EndDialog();
                        }
                        break;
                    case InputType.Axis:
                        // Any category other than Horizontal is prompted as vertical, up first
                        // then down.
                        if (gameControllerInputBinds.Category == "Horizontal")
                        {
                            if (inputKeys.Count < 1)
                            {
                                body.text = Localization.Get("PRESS_LEFT_KEY");
                            }
                            else
                            {
                                body.text = Localization.Get("PRESS_RIGHT_KEY");
                            }
                        }
                        else
                        {
                            if (inputKeys.Count < 1)
                            {
                                body.text = Localization.Get("PRESS_UP_KEY");
                            }
                            else
                            {
                                body.text = Localization.Get("PRESS_DOWN_KEY");
                            }
                        }
                        // Reaching exactly 2 ends the dialog, and the ending flag stops later
                        // frames from adding a third.
                        if (inputKeys.Count == 2)
                        {
                            EndDialog();
                        }
                        break;
                    case InputType.Quad:
                        if (inputKeys.Count < 1)
                        {
                            body.text = Localization.Get("PRESS_UP_KEY");
                        }
                        else if (inputKeys.Count < 2)
                        {
                            body.text = Localization.Get("PRESS_DOWN_KEY");
                        }
                        else if (inputKeys.Count < 3)
                        {
                            body.text = Localization.Get("PRESS_LEFT_KEY");
                        }
                        else
                        {
                            body.text = Localization.Get("PRESS_RIGHT_KEY");
                        }
                        if (inputKeys.Count == 4)
                        {
                            EndDialog();
                        }
                        break;
                }
                break;
            case Controller.Gamepad:
                Buttons button;
                StickDirection stickPressedDirection;
                Stick stickPressed;
                global::Lorrevia.Input.Trigger triggerPressed;
                // Starts at player One and is passed by ref to every Gamepad query made this
                // frame.
                GamepadIndex index = GamepadIndex.One;
                switch (gameControllerInputBinds.Type)
                {
                    case InputType.Button:
                        // A single button tries a released button first, then a stick push, then a
                        // trigger press. Only the first source that reports something is looked
                        // at, so a refused release also blocks the stick and trigger checks for
                        // that frame.
                        body.text = Localization.Get("PRESS_BUTTON");
                        if (skip)
                        {
                            inputButtons.Add(-1);
                            skip = false;
                            EndDialog();
                            break;
                        }
                        if (Gamepad.ButtonReleased(InputManager.PlayerIndices, out button, ref index))
                        {
                            // Trigger buttons are refused as plain buttons here, as is a B release
                            // during a hold-skip. A refused release leaves the dialog open.
                            if ((long)button != (long)Buttons.LTrigger && (long)button != (long)Buttons.RTrigger && !isButtonHolding)
                            {
                                valid = true;
                                inputButtons.Add((long)button);
                                EndDialog();
                            }
                        }
                        else if (Gamepad.StickPressed(InputManager.PlayerIndices, out stickPressed, out stickPressedDirection, ref index))
                        {
                            valid = true;
                            inputStick.Add(stickPressed);
                            inputDirection.Add(stickPressedDirection);
                            EndDialog();
                        }
                        else if (Gamepad.TriggerPressed(InputManager.PlayerIndices, out triggerPressed, ref index))
                        {
                            valid = true;
                            inputTrigger.Add(triggerPressed);
                            EndDialog();
                        }
                        break;
                    case InputType.Axis:
                        if (gameControllerInputBinds.Category == "Horizontal")
                        {
                            if (inputButtons.Count < 1)
                            {
                                body.text = Localization.Get("PRESS_LEFT_BUTTON");
                            }
                            else
                            {
                                body.text = Localization.Get("PRESS_RIGHT_BUTTON");
                            }
                        }
                        else
                        {
                            if (inputButtons.Count < 1)
                            {
                                // Vertical gamepad Axis asks for down first and then up, the
                                // reverse of the keyboard and mouse order. Callbacks reading by
                                // position depend on this.
                                body.text = Localization.Get("PRESS_DOWN_BUTTON");
                            }
                            else
                            {
                                body.text = Localization.Get("PRESS_UP_BUTTON");
                            }
                        }
                        // A skip fills the current position with -1, and the dialog ends only once
                        // both positions are filled.
                        if (skip)
                        {
                            inputButtons.Add(-1);
                            skip = false;
                            if (inputButtons.Count == 2)
                            {
                                EndDialog();
                            }
                            break;
                        }
                        // A stick movement ends an Axis or Quad bind right away, even if only
                        // some buttons were collected. The stick then stands for the whole axis.
                        if (Gamepad.StickPressed(InputManager.PlayerIndices, out stickPressed, out stickPressedDirection, ref index))
                        {
                            valid = true;
                            inputStick.Add(stickPressed);
                            inputDirection.Add(stickPressedDirection);
                            EndDialog();
                        }
                        else if (Gamepad.ButtonReleased(InputManager.PlayerIndices, out button, ref index) && !isButtonHolding)
                        {
                            valid = true;
                            inputButtons.Add((long)button);
                            if (inputButtons.Count == 2)
                            {
                                EndDialog();
                            }
                        }
                        break;
                    case InputType.ButtonMod:
                        body.text = Localization.Get("PRESS_BUTTON");

                        if (skip)
                        {
                            inputButtons.Add(-1);
                            skip = false;
                            EndDialog();
                            break;
                        }

                        // ButtonMod checks triggers before sticks and buttons, so a trigger pull
                        // wins over other input in the same frame. Trigger buttons arriving as
                        // releases are refused.
                        if (Gamepad.TriggerPressed(InputManager.PlayerIndices, out triggerPressed, ref index))
                        {
                            valid = true;
                            inputTrigger.Add(triggerPressed);
                            EndDialog();
                        }
                        else if (Gamepad.StickPressed(InputManager.PlayerIndices, out stickPressed, out stickPressedDirection, ref index))
                        {
                            valid = true;
                            inputStick.Add(stickPressed);
                            inputDirection.Add(stickPressedDirection);
                            EndDialog();
                        }
                        else if (Gamepad.ButtonReleased(InputManager.PlayerIndices, out button, ref index) && (long)button != (long)Buttons.LTrigger && (long)button != (long)Buttons.RTrigger && !isButtonHolding)
                        {
                            inputButtons.Add((long)button);
                            valid = true;
                            EndDialog();
                        }
                        break;
                    case InputType.Quad:
                        if (inputButtons.Count < 1)
                        {
                            body.text = Localization.Get("PRESS_UP_BUTTON");
                        }
                        else if (inputButtons.Count < 2)
                        {
                            body.text = Localization.Get("PRESS_DOWN_BUTTON");
                        }
                        else if (inputButtons.Count < 3)
                        {
                            body.text = Localization.Get("PRESS_LEFT_BUTTON");
                        }
                        else
                        {
                            body.text = Localization.Get("PRESS_RIGHT_BUTTON");
                        }
                        if (skip)
                        {
                            inputButtons.Add(-1);
                            skip = false;
                            // Quad ends once four positions are filled by any mix of skips and
                            // buttons. For example, binding up, skipping down and binding left and
                            // right gives button, -1, button, button.
                            if (inputButtons.Count >= 4)
                            {
                                EndDialog();
                            }
                            break;
                        }
                        // Unlike the other stick branches, Quad records no direction here, so
                        // inputDirection stays empty for this case.
                        if (Gamepad.StickPressed(InputManager.PlayerIndices, out stickPressed, out stickPressedDirection, ref index))
                        {
                            valid = true;
                            inputStick.Add(stickPressed);
                            EndDialog();
                        }
                        else if (Gamepad.ButtonReleased(InputManager.PlayerIndices, out button, ref index) && !isButtonHolding)
                        {
                            inputButtons.Add((long)button);
                            valid = true;
                            if (inputButtons.Count >= 4)
                            {
                                EndDialog();
                            }
                        }
                        break;
                }
                break;
            case Controller.Mouse:
                // A click found by the polling switch is appended before the bind type is checked,
                // so it counts toward whichever prompt is showing.
                if (lastInputMouseButton != -1)
                {
                    inputMouseButtons.Add(lastInputMouseButton);
                    lastInputMouseButton = -1;
                    valid = true;
                }

                switch (gameControllerInputBinds.Type)
                {
                    case InputType.Button:
                    case InputType.ButtonMod:
                        body.text = Localization.Get("PRESS_BUTTON");

                        // A skip in the same frame as a click still adds -1 after the click, and
                        // the dialog ends either way.
                        if (skip)
                        {
                            inputMouseButtons.Add(-1);
                            skip = false;
                            EndDialog();
                            break;
                        }

                        if (inputMouseButtons.Count > 0)
                        {
                            EndDialog();
                        }
                        else if (lastInputMouseWheel != 0)
                        {
                            inputMouseWheel = lastInputMouseWheel;
                            valid = true;
                            EndDialog();
                        }
                        break;
                    case InputType.Axis:
                        if (gameControllerInputBinds.Category == "Horizontal")
                        {
                            if (inputMouseButtons.Count < 1)
                            {
                                body.text = Localization.Get("PRESS_LEFT_BUTTON");
                            }
                            else
                            {
                                body.text = Localization.Get("PRESS_RIGHT_BUTTON");
                            }
                        }
                        else
                        {
                            if (inputMouseButtons.Count < 1)
                            {
                                body.text = Localization.Get("PRESS_UP_BUTTON");
                            }
                            else
                            {
                                body.text = Localization.Get("PRESS_DOWN_BUTTON");
                            }
                        }
                        if (skip)
                        {
                            inputMouseButtons.Add(-1);
                            skip = false;
                            if (inputMouseButtons.Count >= 2)
                            {
                                EndDialog();
                            }
                            break;
                        }

                        // Clicks are appended above, so this ends the dialog on the frame the
                        // second entry arrives.
                        if (inputMouseButtons.Count >= 2)
                        {
                            EndDialog();
                        }
                        break;
                    case InputType.Quad:
                        if (inputMouseButtons.Count < 1)
                        {
                            body.text = Localization.Get("PRESS_UP_BUTTON");
                        }
                        else if (inputMouseButtons.Count < 2)
                        {
                            body.text = Localization.Get("PRESS_DOWN_BUTTON");
                        }
                        else if (inputMouseButtons.Count < 3)
                        {
                            body.text = Localization.Get("PRESS_LEFT_BUTTON");
                        }
                        else
                        {
                            body.text = Localization.Get("PRESS_RIGHT_BUTTON");
                        }
                        if (skip)
                        {
                            inputMouseButtons.Add(-1);
                            skip = false;
                            if (inputMouseButtons.Count >= 4)
                            {
                                EndDialog();
                            }
                            break;
                        }
                        // The fourth click ends the dialog, with earlier skips counted as filled
                        // positions.
                        if (inputMouseButtons.Count == 4)
                        {
                            EndDialog();
                        }
                        break;
                }
                break;
        }
        // Runs only on frames where the dialog is visible and not ending, after this frame's input
        // has been handled.
        base.Update();
    }

    /// <summary>
    /// Covers the one-frame gap between EndDialog and DoEndDialog. While it is set, Update returns
    /// early and further EndDialog calls are ignored.
    /// </summary>
    bool endingDialog = false;
    void EndDialog()
    {
        if (endingDialog) return;
        endingDialog = true;
        Debug.Log("End Dialog");
        // Coroutines.DelayOneFrame defers DoEndDialog, so the close and the callback happen on a
        // later frame than the input that finished the bind.
        StartCoroutine(Coroutines.DelayOneFrame(DoEndDialog));
    }
    void DoEndDialog()
    {
        // Resetting input makes axes and buttons read as zero for one frame, so the press that
        // ended the bind is not seen again by whatever handles input next.
        Input.ResetInputAxes();
        mIsVisible = false;
        // The dialog is hidden and popped from PanelManager before the callback runs.
        PanelManager.Instance.Pop();
        // Only the callback for the active controller is raised, and only if one is assigned.
        // Keys, triggers, sticks, directions and mouse buttons go out as the dialog's own list
        // objects, while gamepad buttons go through ToButtonList.
        switch (controller)
        {
            case Controller.Keyboard:
                if (OnKeyboardInteraction != null)
                {
                    OnKeyboardInteraction(this, valid, inputKeys);
                }
                break;
            case Controller.Gamepad:
                if (OnGamepadInteraction != null)
                {
                    OnGamepadInteraction(this, valid, ToButtonList(inputButtons), inputTrigger, inputStick, inputDirection);
                }
                break;
            case Controller.Mouse:
                if (OnMouseInteraction != null)
                {
                    OnMouseInteraction(this, valid, inputMouseButtons, inputMouseWheel);
                }
                break;
        }
    }

    /// <summary>
    /// Builds a new list with each long cast back to Buttons, keeping the order, so a skip comes
    /// out as (Buttons)(-1).
    /// </summary>
    List<global::Lorrevia.Input.Buttons> ToButtonList(List<long> list)
    {
        List<global::Lorrevia.Input.Buttons> buttonList = new List<global::Lorrevia.Input.Buttons>(list.Count);
        foreach (long item in list)
        {
            buttonList.Add((global::Lorrevia.Input.Buttons)item);
        }
        return buttonList;
    }
}
