/*
 * A panel that shows a title, body text and a choice from a list of options, closed by OK or
 * Cancel, and passes the result to selectionCallback. Awake finds the OK and Cancel buttons and
 * the selector among the children by name suffix. SetValues, SetOptions and Options therefore need
 * Awake to have run first.
 */
using Lorrevia.Utils;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// To make a custom selector, with external text:
/// ------------------------------------------------
/// Hierarchy:
/// - Container (UISelectorContainer)
///     - Button (Yes)
///     - Button (No)
///     - Selector (MilkUISelector)
///         - Left Button (MilkTouchButton)
///         - Right Button (MilkTouchButton)
///         - Label (TMProUGUI)
/// </summary>
public class UISelectorContainer : MilkPanel {
    public string OkButtonTag = "OK";
    public string CancelButtonTag = "Cancel";
    public string SelectorInputTag = "Selector";
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Body;
    private GameObject okButton;
    private GameObject cancelButton;
    private MilkUISelector selector;

    /// <summary>
    /// Receives true for OK or false for Cancel, together with the selector's current index in
    /// either case.
    /// </summary>
    public Action<bool, int> selectionCallback;

    public override void Awake() {
        base.Awake();
        okButton = SceneUtils.GetChildWithSuffix(gameObject, OkButtonTag);
        cancelButton = SceneUtils.GetChildWithSuffix(gameObject, CancelButtonTag);
        selector = SceneUtils.GetComponentInChildrenWithSuffix<MilkUISelector>(gameObject, SelectorInputTag);
    }

    public List<string> Options {
        get {
            return selector.Options;
        }
        set {
            selector.Options = value;
        }
    }


    public void SetOptions(List<string> options, int selectedIndex = -1) {
        selector.Options = options;
        // A selectedIndex of -1 leaves the selector's current value as it is.
        if (selectedIndex != -1) {
            selector.Value = selectedIndex;
        }
    }

    public void ActionOK() {
        // The panel is closed through ActionBack before the callback runs.
        ActionBack();
        
        if (selectionCallback != null) {
            selectionCallback(true, selector.Value);
        }
    }

    public void ActionCancel() {
        ActionBack();

        if (selectionCallback != null) {
            selectionCallback(false, selector.Value);
        }
    }

    public void SetValues(string titleText, string bodyText, string okText, string cancelText, List<string> options, int selectedValue = -1) {
        // Activates the panel before filling it, so a hidden container can be shown and set in one
        // call.
        gameObject.SetActive(true);
        Title.text = titleText;
        Body.text = bodyText;
        // Each button's label is the first TextMeshProUGUI found under that button.
        okButton.GetComponentInChildren<TextMeshProUGUI>().text = okText;
        cancelButton.GetComponentInChildren<TextMeshProUGUI>().text = cancelText;
        selector.Options = options;
        // As in SetOptions, -1 keeps the selector's current value.
        if (selectedValue != -1) {
            selector.Value = selectedValue;
        }
    }
}
