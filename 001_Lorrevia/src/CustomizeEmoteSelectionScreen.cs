/*
 * Shows four buttons, one per emote slot, each labelled with the controller binding for that
 * slot's gesture action and showing the current emote's icon. Clicking a button stores its slot in
 * CustomizeEmoteScreen.SelectedEmoteSlot and pushes the emote menu, which reads that static value.
 * Icons are read again from the avatar whenever the panel's interactability changes, for example
 * when the pushed menu returns.
 */
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomizeEmoteSelectionScreen : MilkPanel
{
    public GameObject ButtonPrefab;

    private GridLayoutGroup grid;

    public override void Awake()
    {
        base.Awake();

        grid = GetComponentInChildren<GridLayoutGroup>();

        // Four buttons, matching the four slots that CustomizeEmoteScreen.SelectedEmoteSlot
        // allows.
        for (int i = 0; i < 4; i++)
        {
            GameObject copy = Instantiate(ButtonPrefab, grid.transform);

            // The new-item pip is destroyed, and the DLC and event overlays are hidden, on each
            // slot button.
            Image newIcon = copy.GetComponentInChildWithSuffix<Image>("IconNew", false);
            if (newIcon != null) Destroy(newIcon.gameObject);

            Image dlc = copy.GetComponentInChildWithSuffix<Image>("OverlayDLC", false);
            if (dlc != null) dlc.enabled = false;

            Image overlay = copy.GetComponentInChildWithSuffix<Image>("OverlayEvent", false);
            if (overlay != null) overlay.enabled = false;

            TextMeshProUGUI text = copy.GetComponentInChildren<TextMeshProUGUI>();
            if (text != null)
            {
                // Assumes Gesture1..Gesture4 are consecutive enum values, so slot i maps to Gesture1
                // + i.
                int inputAction = (int)CharacterInput.InputActions.Gesture1 + i;
                text.text = ControllerBindsText.Get((CharacterInput.InputActions)inputAction);
            }

            Button myButton = copy.GetComponent<Button>();
            // The loop variable is copied per iteration; capturing i directly would give every
            // listener the final value 4.
            int temp = i;
            myButton.onClick.AddListener(() => customizeEmote(temp));
        }

        updateButtonData();
    }

    public override void Start()
    {
        base.Start();

        // Child 0 is the first slot button created in Awake, so focus starts on slot 0.
        Button firstButton = grid.transform.GetChild(0).GetComponent<Button>();
        if (firstButton != null)
        {
            firstButton.Select();
        }
    }

    private void customizeEmote(int slot)
    {
        CustomizeEmoteScreen.SelectedEmoteSlot = slot;
        ActionPush("UI/Menu/CustomizeEmoteMenu");
    }

    private void updateButtonData()
    {
        Logic.Mode.PlayerAvatar avatar = Logic.Mode.FarmManager.Instance.Avatar;
        // Built fresh on each call, so the icons reflect the avatar's saved emotes, including any
        // just applied.
        CharacterSelection selection = new CharacterSelection(avatar.Selection);

        for (int i = 0; i < 4; i++)
        {
            // Relies on grid children 0..3 being the buttons created in Awake, in slot order.
            GameObject copy = grid.transform.GetChild(i).gameObject;

            Image icon = copy.GetComponentInChildWithSuffix<Image>("Icon", false);

            var emoteDef = selection.EmoteList[i];
            icon.sprite = SpriteLibrary.GetSprite(emoteDef.SpriteId);
        }

    }

    protected override void OnInteractable(bool value)
    {
        base.OnInteractable(value);

        // Refreshing here updates the icons after the emote menu applies a change and this panel
        // regains control.
        updateButtonData();
    }

}
