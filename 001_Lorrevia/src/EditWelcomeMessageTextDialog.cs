/*
 * Offers every predefined welcome message line as a button. Choosing one passes its definition to
 * the EditWelcomeMessageScreen for the slot given in SetIndex, pops this panel and raises
 * OnDialogClose. SetIndex must run before a choice is made, since selectText uses the stored
 * screen and index.
 */
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class EditWelcomeMessageTextDialog : MilkPanel
{
    public event System.Action OnDialogClose;

    public GameObject ButtonPrefab;

    Transform buttonRoot;

    UICenterOnSelected centerOnSelectedRef;

    EditWelcomeMessageScreen screen;
    int lineIndex;

    public override void Awake()
    {
        base.Awake();
        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
        buttonRoot = centerOnSelectedRef.gameObject.GetChild("Content").transform;
    }

    public override void Start()
    {
        base.Start();
        updateButtons();
    }

    public void SetIndex(EditWelcomeMessageScreen screen, int index)
    {
        this.screen = screen;
        this.lineIndex = index;
    }

    private void updateButtons()
    {
        // The loop variable shadows the lineIndex field, which stays the target slot.
        for (var lineIndex = 0; lineIndex < WelcomeMessageManager.LinesCount; ++lineIndex)
        {
            setButton(lineIndex);
        }

        var selectable = new Button[buttonRoot.childCount];
        for (int i = 0; i < selectable.Length; i++)
        {
            selectable[i] = buttonRoot.GetChild(i).GetComponent<Button>();
        }
        
        // Selects the first option, which assumes WelcomeMessageManager.LinesCount is at least
        // one.
        selectable[0].Select();
        centerOnSelectedRef.SetWidgets(selectable);
    }

    private void setButton(int index)
    {
        var button = Instantiate(ButtonPrefab, buttonRoot);

        var nameObj = button.GetChildWithSuffix("Name");
        var nameText = nameObj.GetComponentInChildren<TextMeshProUGUI>();
        nameText.text = WelcomeMessageManager.GetLine(index).GetDefaultText();

        var mainButton = button.GetComponent<Button>();

        mainButton.onClick.AddListener(() =>
        {
            selectText(index);
        });
    }

    private void selectText(int index)
    {
        var welcomeMessageLine = WelcomeMessageManager.GetLine(index);
        // Lines that take parameters are still stored; only a warning is logged.
        if(welcomeMessageLine.ParameterType != WelcomeMessageManager.LineDefinition.LineParameters.None)
        {
            Debug.LogWarning("Line parameters not implemented!");
        }
        // The slot is updated before the pop, so the screen already holds the new line when it is
        // shown again.
        screen.SetLine(lineIndex, welcomeMessageLine);
        PanelManager.Instance.Pop();
        if (OnDialogClose != null)
        {
            OnDialogClose();
        }
    }

    public override void ActionBack()
    {
        // Backing out raises OnDialogClose too, so listeners hear of every close, with or without
        // a choice.
        base.ActionBack();
        if (OnDialogClose != null)
        {
            OnDialogClose();
        }
    }
}
