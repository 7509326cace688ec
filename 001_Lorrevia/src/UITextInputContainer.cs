using Lorrevia.Input;
using Lorrevia.Utils;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// To make a custom text input, when using an UITextField with external Text:
/// ------------------------------------------------
/// Hierarchy:
/// - Container (UITextInputContainer)
///     - Title (TextMeshProUGUI)
///     - Text Container
///         - Body (TextMeshProUGUI)
///         - * Form (GameObject) *
///             - * ... whatever you want *
///         - InputField (TMP_InputField)
///         - Info Button (GameObject)
///     - Btn Section
///         - Button OK (UITouchButton)
///             - Label (TextMeshProUGUI)
///         - Button Cancel (UITouchButton)
///             - Label (TMProUGUI)
///     - InfoContainer (GameObject)
///         - Title
///         - Body
///         - Close Button
/// </summary>
[AddComponentMenu("Game/UI/Text Input Container")]
public class UITextInputContainer : MilkPanel {
    /// <summary>
    /// Child objects are found by name suffix, so button names must end with these strings.
    /// </summary>
    public string OkButtonTag = "OK";            // If you need to find buttons by string, note that button names are to be let by user
    public string CancelButtonTag = "Cancel";
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Body;

    private GameObject okButton;
    private GameObject cancelButton;

    public TMP_InputField InputField;
    public Action<bool, string> callback;

    public override void Awake () {
        base.Awake();
        okButton = SceneUtils.GetChildWithSuffix(gameObject, OkButtonTag);
        cancelButton = SceneUtils.GetChildWithSuffix(gameObject, CancelButtonTag);
    }

    /// <summary>
    /// Callback: value = true when input is ok
    /// </summary>
    public void ActionOK() {
        // Ignored when Space is released this frame, so a space typed into the field does not
        // confirm the dialog.
        if (Input.GetKeyUp(KeyCode.Space)) {
            return;
        }
        // The field is disabled before closing so it stops taking keystrokes.
        InputField.enabled = false;
        ActionBack();

        if (callback != null) {
            callback(true, InputField.text);
        }
    }

    /// <summary>
    /// The cancel callback still passes the typed text; callers must check the flag.
    /// </summary>
    public void ActionCancel() {
        InputField.enabled = false;
        ActionBack();

        if (callback != null) {
            callback(false, InputField.text);
        }
    }

    public void SetValues(string titleText, string bodyText, string okText, string cancelText, string defaultText) {
        gameObject.SetActive(true);
        Title.text = titleText;
        Body.text = bodyText;
        okButton.GetComponentInChildren<TextMeshProUGUI>().text = okText;
        cancelButton.GetComponentInChildren<TextMeshProUGUI>().text = cancelText;
        // The field starts out with the given text.
        InputField.text = defaultText;
    }

    public override void Update() {
        base.Update();

        // Enter only confirms while the panel is interactable and not being torn down.
        if (!Interactable || IsDestroying) {
            return;
        }
        // Both Enter keys confirm by calling the OK button's click, so the same path as a click is
        // used.
        if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter)) {
            if (okButton != null) {
                Button b = okButton.GetComponent<Button>();
                if (b != null) {
                    b.onClick.Invoke();
                }
            }
        }
    }
}
