/*
 * Edits a four-slot copy of the farm's welcome message. Start copies up to four existing lines and
 * leaves the remaining slots null. Each slot becomes a button that opens
 * EditWelcomeMessageTextDialog, which writes its choice back through SetLine. ActionClear empties
 * the selected slot, and only ActionBack stores the slots on the farm as a new WelcomeMessage.
 */
using System;
using System.Collections;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

class EditWelcomeMessageScreen : MilkPanel
{
    public GameObject ButtonPrefab;

    Transform buttonRoot;
    /// <summary>
    /// A null slot is an empty line and is shown with the localized Empty label.
    /// </summary>
    WelcomeMessage.WelcomeMessageLineData[] lines = new WelcomeMessage.WelcomeMessageLineData[4];

    int lastSelectIndex = 0;
    int selectedLine = 0;

    public override void Awake()
    {
        base.Awake();

        buttonRoot = gameObject.GetChild("Content").transform;
    }

    public override void Start()
    {
        // Example: a farm with two lines fills slots 0 and 1 and nulls 2 and 3; any lines beyond
        // the fourth are ignored.
        var linesToSet = Math.Min(4, StageScript.Instance.FarmData.WelcomeMessage.Lines.Count);
        for (int l = 0; l < linesToSet; ++l)
        {
            lines[l] = StageScript.Instance.FarmData.WelcomeMessage.Lines[l];
        }
        for (int l = linesToSet; l < 4; ++l)
        {
            lines[l] = null;
        }
        base.Start();
    }

    protected override void OnInteractable(bool value)
    {
        if (value)
        {
            StopAllCoroutines();
            StartCoroutine(updateButtons(lastSelectIndex));
        }
    }

    private IEnumerator updateButtons(int selectIndex = 0)
    {
        // The first wait precedes clearing, and the second lets Unity's deferred destroy finish
        // before buttons are reselected by child index.
        yield return null;

        buttonRoot.gameObject.DestroyChildren();
        yield return null;

        if (StageScript.Instance != null)
        {
            selectIndex = Mathf.Clamp(selectIndex, 0, lines.Length);

            for (int i = 0; i < lines.Length; i++)
            {
                var item = lines[i];

                setButton(i, item);
            }

            EventSystem.current.SetSelectedGameObject(buttonRoot.GetChild(selectIndex).gameObject);
        }
    }

    private void setButton(int index, WelcomeMessage.WelcomeMessageLineData lineData)
    {
        var button = Instantiate(ButtonPrefab, buttonRoot);

        var nameObj = button.GetChildWithSuffix("Name");
        var nameText = nameObj.GetComponentInChildren<TextMeshProUGUI>();
        if (lineData != null)
            nameText.text = lineData.GetText();
        else nameText.text = Localization.Get("Empty");

        var mainButton = button.GetComponent<Button>();

        mainButton.onClick.AddListener(() =>
        {
            lastSelectIndex = index;
            openLine(index);
        });

        var notifier = button.AddComponent<UISelectionNotifier>();
        notifier.OnSelection += () =>
        {
            lastSelectIndex = index;
            selectLine(index);
        };
    }

    private void selectLine(int index)
    {
        selectedLine = index;
    }

    private void openLine(int index)
    {
        GameObject go = PanelManager.Instance.Push("UI/Game/EditWelcomeMessageTextDialog");
        var m = go.GetComponent<EditWelcomeMessageTextDialog>();
        m.SetIndex(this, index);
    }

    /// <summary>
    /// Called by the text dialog; it only replaces the slot and does not rebuild the buttons, which
    /// happens on the next updateButtons run.
    /// </summary>
    public void SetLine(int lineIndex, WelcomeMessageManager.LineDefinition lineDefinition)
    {
        lines[lineIndex] = new WelcomeMessage.WelcomeMessageLineData(lineDefinition);
    }

    public void ActionClear()
    {
        // selectedLine follows each row's selection notifier, so this clears whichever row last
        // had focus.
        if (selectedLine >= 0 && selectedLine < lines.Length)
        {
            lines[selectedLine] = null;
            StopAllCoroutines();
            StartCoroutine(updateButtons(lastSelectIndex));
        }
    }

    public override void ActionBack()
    {
        StageScript.Instance.FarmData.SetWelcomeMessage(new WelcomeMessage(lines));
        base.ActionBack();
    }
}
