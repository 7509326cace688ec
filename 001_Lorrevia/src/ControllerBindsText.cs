/*
 * Turns the current input bindings into display text, made of localized sprite tags or coloured
 * key names, and registers each one as a localization snippet alias such as {ActionMove}. Help
 * texts that contain those tags then show the player's real buttons. Refresh picks the main
 * player's controller, or the default one when no main player is set, and decides per action
 * whether to show gamepad, mouse or keyboard binds. It builds each text through GetInputText and
 * the per-device helpers. The player index and gamepad flag it used are remembered, and
 * NeedRefresh compares them so that RefreshIfNeeded and Get rebuild only after a change.
 */
using Lorrevia.Utils.Workers;
using Lorrevia;
using UnityEngine;
using System.Collections.Generic;
using Lorrevia.Input;
using Lorrevia.Input.Controller;

/// <summary>
/// Can be used to initialize custom text replacing the {tags} by actions in the game, to make help messages
/// </summary>
public static class ControllerBindsText {
    /// <summary>
    /// Together with lastPlayer and lastGamepadInput, this records the state used by the last
    /// Refresh; NeedRefresh compares all three.
    /// </summary>
    private static bool isInitialized = false;
    private static PlayerIndex? lastPlayer;
    private static bool lastGamepadInput;

    /// <summary>
    /// The doubled braces are escapes for string.Format, so formatting with "Pause" yields
    /// "{ActionPause}".
    /// </summary>
    public const string ActionFormat = "{{Action{0}}}";

    private static string GamepadPrefix {
        get {
            switch (GameInit.Instance.GamepadType) {
                case GamepadTypes.PS4:
                    return "PS4_";
                case GamepadTypes.Switch:
                    return "Switch_";
                // Any gamepad type not listed here, as well as XBoxOne, uses the XboxOne_ sprite
                // prefix.
                default:
                case GamepadTypes.XBoxOne:
                    return "XboxOne_";
            }
        }
    }

    private static string GetCodeText(long code) {
        // -1 marks an unbound key and gives an empty string, so a comma-joined list can contain
        // empty entries.
        if (code == -1) {
            return "";
        }

        KeyCode keyCode = (KeyCode)code;
        if (keyCode >= KeyCode.A && keyCode <= KeyCode.Z) {
            return Localization.GetSpriteText("Key_" + keyCode.ToString());
        }
        if (keyCode >= KeyCode.Alpha0 && keyCode <= KeyCode.Alpha9) {
            // Digit keys are named by their digit rather than their enum name: Alpha7 is 7 steps
            // after Alpha0, '0' + 7 gives '7', and the sprite key becomes Key_7.
            return Localization.GetSpriteText("Key_" + (char)('0' + (keyCode - KeyCode.Alpha0)));
        }
        // Each remaining key either has a sprite named after its enum name, has a sprite under a
        // shorter name, or falls back to its enum name shown as plain coloured text.
        switch ((KeyCode)(int)code) {
            case KeyCode.LeftShift:
            case KeyCode.RightShift:
            case KeyCode.LeftAlt:
            case KeyCode.RightAlt:
            case KeyCode.Insert:
            case KeyCode.Home:
            case KeyCode.End:
            case KeyCode.Tab:
            case KeyCode.Backspace:
            case KeyCode.Escape:
            case KeyCode.Space:
            case KeyCode.Delete:
                return Localization.GetSpriteText("Key_" + keyCode.ToString());
            case KeyCode.PageDown:
                return Localization.GetSpriteText("Key_PgDown");
            case KeyCode.PageUp:
                return Localization.GetSpriteText("Key_PgUp");
            case KeyCode.LeftControl:
                return Localization.GetSpriteText("Key_LeftCtrl");
            case KeyCode.RightControl:
                return Localization.GetSpriteText("Key_RightCtrl");
            case KeyCode.Return:
                return Localization.GetSpriteText("Key_Enter");
            default:
                return "<color=#ffdc7f>" + (keyCode).ToString() + "</color>";
        }
    }

    private static string GetControllerButtonText(long button) {
        if (button == -1) {
            return string.Empty;
        }

        // The sprite key joins the gamepad prefix and the button's enum name; for Start on a PS4
        // pad it is PS4_Gamepad_Start.
        return Localization.GetSpriteText(GamepadPrefix + "Gamepad_" + (Buttons)button);
    }

    private static string GetMouseButtonText(long button) {
        if (button == -1) {
            return string.Empty;
        }
        // Buttons 0 to 2 have the sprites Mouse_Button1 to Mouse_Button3. Higher buttons are shown
        // as their one-based number, so button 4 becomes "5".
        if (button <= 2)
            return Localization.GetSpriteText("Mouse_Button" + (button + 1));

        return (button + 1).ToString();
    }

    /// <summary>
    /// Only the first bind in the list for the given device is described. A missing or empty list
    /// returns an empty string.
    /// </summary>
    public static string GetInputText(GameControllerBinds gameControllerInputCode, Controller controller) {
        var bindList = gameControllerInputCode.GetBindList(controller);
        string str = "";
        if (bindList != null && bindList.Count > 0) {
            var bind = bindList[0];
            switch (controller) {
                case Controller.Keyboard:
                    switch (gameControllerInputCode.Type) {
                        case InputType.Axis:
                            // An axis lists its down key before its up key, separated by a comma.
                            str += GetCodeText(bind.IdDown) + ", " + GetCodeText(bind.IdUp);
                            break;
                        case InputType.Quad:
                            // The arrow keys and the W, S, A, D set each collapse to one combined
                            // sprite only when all four directions match exactly. Any other layout
                            // is listed up, down, left, right.
                            if (bind.IdUp == (int) KeyCode.UpArrow && bind.IdDown == (int) KeyCode.DownArrow &&
                                bind.IdLeft == (int) KeyCode.LeftArrow && bind.IdRight == (int) KeyCode.RightArrow) {
                                str += Localization.GetSpriteText("Key_" + "Arrows");
                            } else if (bind.IdUp == (int) KeyCode.W && bind.IdDown == (int) KeyCode.S &&
                                bind.IdLeft == (int) KeyCode.A && bind.IdRight == (int) KeyCode.D) {
                                str += Localization.GetSpriteText("Key_" + "WSAD");
                            } else {
                                str += GetCodeText(bind.IdUp) + ", " + GetCodeText(bind.IdDown) + ", " + GetCodeText(bind.IdLeft) + ", " + GetCodeText(bind.IdRight);
                            }
                            break;
                        default:
                            str += GetCodeText(bind.Id);
                            break;
                    }
                    break;
                case Controller.Gamepad:

                    switch (bind.InputCodeType) {
                        case GameControllerBind.InputCodeTypes.analogue1DButton:
                            // For this type, IdDown selects the stick (0 is left, anything else
                            // right) and IdUp selects the axis (0 is horizontal, anything else
                            // vertical).
                            if (bind.IdDown == 0)
                                str += Localization.GetSpriteText(GamepadPrefix + "Gamepad_LStick") + " ";
                            else
                                str += Localization.GetSpriteText(GamepadPrefix + "Gamepad_RStick") + " ";

                            if (bind.IdUp == 0)
                                str += Localization.Get("INPUT_AXIS_HORIZONTAL", true);
                            else
                                str += Localization.Get("INPUT_AXIS_VERTICAL", true);


                            break;
                        case GameControllerBind.InputCodeTypes.analogue2DButton:
                            // Id picks the stick: 0 is the left one, and any other value the right
                            // one.
                            if (bind.Id == 0)
                                str += Localization.GetSpriteText(GamepadPrefix + "Gamepad_LStick");
                            else
                                str += Localization.GetSpriteText(GamepadPrefix + "Gamepad_RStick");
                            break;
                        case GameControllerBind.InputCodeTypes.analogue1DButton_Alt:
                            str += GetControllerButtonText(bind.IdDown) + ", " + GetControllerButtonText(bind.IdUp);
                            break;
                        case GameControllerBind.InputCodeTypes.analogue1DTrigger:
                        case GameControllerBind.InputCodeTypes.digitalTrigger:
                            // Both trigger kinds pick the left trigger for Id 0 and the right
                            // trigger otherwise.
                            if (bind.Id == 0)
                                str += Localization.GetSpriteText(GamepadPrefix + "Gamepad_LT");
                            else
                                str += Localization.GetSpriteText(GamepadPrefix + "Gamepad_RT");
                            break;
                        case GameControllerBind.InputCodeTypes.analogue2DPad:
                        case GameControllerBind.InputCodeTypes.digital2DPad:
                            if (bind.IdDown == 0)
                                str += Localization.GetSpriteText(GamepadPrefix + "Gamepad_LStick") + " ";
                            else
                                str += Localization.GetSpriteText(GamepadPrefix + "Gamepad_RStick") + " ";
                            // IdUp holds a StickDirection here; a value outside the four listed
                            // leaves only the stick sprite in the text.
                            switch ((StickDirection)bind.IdUp) {
                                case (StickDirection.XPlus):
                                    str += "<color=#ffdc7f>X+</color>";
                                    break;
                                case (StickDirection.XMinus):
                                    str += "<color=#ffdc7f>X-</color>";
                                    break;
                                case (StickDirection.YPlus):
                                    str += "<color=#ffdc7f>Y+</color>";
                                    break;
                                case (StickDirection.YMinus):
                                    str += "<color=#ffdc7f>Y-</color>";
                                    break;
                            }
                            break;
                        case GameControllerBind.InputCodeTypes.digitalButton:
                        case GameControllerBind.InputCodeTypes.analogue1DButton_Split:
                            str += GetControllerButtonText(bind.Id);
                            break;
                        case GameControllerBind.InputCodeTypes.digital2DPad_Alt:
                            str += GetControllerButtonText(bind.IdUp) + ", " + GetControllerButtonText(bind.IdDown) + ", " + GetControllerButtonText(bind.IdLeft) + ", " + GetControllerButtonText(bind.IdRight);
                            break;
                        default:
                            // Bind types that have no gamepad description show as "???".
                            str += "???";
                            break;
                    }

                    break;
                case Controller.Mouse:
                    switch (bind.InputCodeType) {
                        case GameControllerBind.InputCodeTypes.analogue2DPad:
                        case GameControllerBind.InputCodeTypes.digital2DPad:
                            // For pads on the mouse, a positive Id is shown as wheel up, and zero
                            // or a negative Id as wheel down.
                            str += "<color=#ffdc7f>" + Localization.Get((bind.Id > 0 ? "INPUT_MOUSE_WHEEL_UP" : "INPUT_MOUSE_WHEEL_DOWN"), true) + "</color>";
                            break;
                        case GameControllerBind.InputCodeTypes.digitalButton:
                        // The default label sits among the cases, so any bind type not listed in
                        // this switch is described as a single mouse button. The cases below it
                        // still match their own types.
                        default:
                            if (bind.Id <= 2) {
                                str += Localization.GetSpriteText("Mouse_Button" + (bind.Id + 1));
                            } else {
                                // Buttons past the third have no sprite and are shown as localized
                                // text with a one-based number; for example, Id 5 reads as button
                                // 6.
                                str += "<color=#ffdc7f>" + Localization.Get("INPUT_MOUSE_BUTTON", true) + " " + (bind.Id + 1) + "</color>";
                            }
                            break;
                        case GameControllerBind.InputCodeTypes.analogue1DButton:
                        case GameControllerBind.InputCodeTypes.analogue1DButton_Alt:
                            str += GetMouseButtonText(bind.IdUp) + ", " + GetMouseButtonText(bind.IdDown) + ", " + GetMouseButtonText(bind.IdLeft) + ", " + GetMouseButtonText(bind.IdRight);
                            break;
                        case GameControllerBind.InputCodeTypes.analogue2DButton:
                        case GameControllerBind.InputCodeTypes.digital2DPad_Alt:
                            str += GetMouseButtonText(bind.IdUp) + ", " + GetMouseButtonText(bind.IdDown) + ", " + GetMouseButtonText(bind.IdLeft) + ", " + GetMouseButtonText(bind.IdRight);
                            break;
                    }
                    break;
            }
        }
        return str;
    }

    private static bool NeedRefresh {
        get {
            // True before the first Refresh, or when the main player or the gamepad-input flag
            // differs from what the last Refresh used.
            return !isInitialized ||
                Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex != lastPlayer ||
                GameInit.Instance.GamepadInput != lastGamepadInput;
        }
    }


    public static void RefreshIfNeeded() {
        if (NeedRefresh) {
            Refresh();
        }
    }

    public static void Refresh() {
        // Set first, so NeedRefresh stays false after this call unless the player or the input
        // mode changes later.
        isInitialized = true;

        var playerIndex = Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex;
        bool hasPlayer = playerIndex.HasValue;
        Lorrevia.Game.ISignedInGamer signedInGamer = hasPlayer ? Lorrevia.Game.PlatformInterface.Instance.GetGamer(playerIndex.Value) : null;

        bool gamePadInput = GameInit.Instance.GamepadInput;
        // When there is no main player, the default controller supplies the binds.
        GameController controller = hasPlayer ? GameControllerManager.Instance.GetPlayerController(playerIndex.Value) : GameControllerManager.Instance.GetDefaultController();

        // Covers actions from Move up to, not including, Count.
        for (var inputAction = CharacterInput.InputActions.Move; inputAction < CharacterInput.InputActions.Count; inputAction++) {
            var bind = controller.GetBinds((int)inputAction);
            var snippetKey = string.Format(ActionFormat, inputAction.ToString());

            // An action with no binds is skipped and gets no new alias in this pass.
            if (bind == null) {
                continue;
            }

            List<GameControllerBind> controllers = null;

            // Gamepad input shows gamepad binds. Otherwise mouse binds are shown when the action
            // has any, and keyboard binds when it has none.
            Controller showController = Controller.Gamepad;
            if (!gamePadInput) {
                controllers = bind.GetBindList(Controller.Mouse);
                if (controllers != null && controllers.Count > 0) {
                    showController = Controller.Mouse;
                } else {
                    showController = Controller.Keyboard;
                }
            }

            Localization.SetSnippetAlias(snippetKey, GetInputText(bind, showController));
        }

        {
            // Pause is not read from the binds: it always shows Escape for keyboard and mouse
            // input and the Start button for gamepad input.
            var pause = string.Format(ActionFormat, "Pause");

            if (!gamePadInput) {
                Localization.SetSnippetAlias(pause, GetCodeText((long)KeyCode.Escape));
            } else {
                Localization.SetSnippetAlias(pause, GetControllerButtonText((long)Buttons.Start));
            }
        }

        // Stored only after all aliases are set, so the next NeedRefresh check compares against
        // the state this pass used.
        lastPlayer = playerIndex;
        lastGamepadInput = gamePadInput;
        Localization.RefreshWidgets();
    }

	public static string Get(CharacterInput.InputActions inputAction) {
        if (NeedRefresh) Refresh();
		// Formatting the enum value writes its name, so an action such as Move is looked up as
		// {ActionMove}.
		return Localization.GetSnippet (string.Format(ActionFormat, inputAction));
	}
}
