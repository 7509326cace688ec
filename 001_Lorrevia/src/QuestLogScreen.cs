/*
 * Builds the quest log panel: a list with one button per active global event, followed by the
 * farm's active quests, and a content pane that shows whichever button is selected. updateButtons
 * rebuilds the list. Each setButton overload creates a button and links its selection to the
 * matching selectItem overload, which fills the title, requirements, details text and photo. All
 * of these text builders share one StringBuilder field, so each clears it first and hands it to a
 * label before the next clear. selectedQuest holds the quest shown in the pane; ActionDiscard and
 * ActionPin act on it and do nothing while an event is shown.
 */
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

using Lorrevia.Utils;

using Logic;
using Logic.Farm;
using Logic.Events;
using Logic.Mode;

/// <summary>
/// Displays the quest log, which shows information about the story quest as well as
/// the different tiers of global events.
/// </summary>
public class QuestLogScreen : MilkPanel
{
    [Header("Quest List Properties")]
    public GameObject ButtonPrefab;
    public Transform ButtonRoot;
    public Button DiscardButton;
    public Button PinButton;

    [Header("Content Properties")]
    public TextMeshProUGUI QuestTitle;
    public Animation QuestTitleAppear;
    public TextMeshProUGUI QuestRequirements;
    public TextMeshProUGUI QuestDetails;
    public Image QuestPhoto;
    public CanvasGroup RewardIconsGroup;
    public Animation QuestChangeAnim;

    public event System.Action OnBack;

    /// <summary>
    /// Found among the children in Awake. Every rebuild of the list passes it the full array of
    /// buttons.
    /// </summary>
    UICenterOnSelected centerOnSelectedRef;
    StringBuilder sb;
    /// <summary>
    /// Set by selectItem for quests and cleared to null by selectItem for events, so it is null
    /// whenever no quest is on display.
    /// </summary>
    Quest selectedQuest;

    /// <summary>
    /// Starts the process to abandon the selected quest.
    /// </summary>
    public void ActionDiscard()
    {
        // With an event or nothing selected, selectedQuest is null and the press is ignored.
        if (selectedQuest != null)
        {
            FailedActionReason reason;
            // The farm decides whether abandoning is allowed. On success the player gets a
            // confirmation dialog with the quest title in the highlight color, and the quest is
            // only abandoned if the dialog callback receives true.
            if (StageScript.Instance.FarmData.CanAbandonQuest(StageScript.Instance.LocalPlayer, out reason))
            {
                var questBuilder = new StringBuilder();
                questBuilder.Append("<color=#AB1836>");
                fillQuestTitle(questBuilder, selectedQuest, false);
                questBuilder.Append("</color>");
                PanelManager.Instance.ShowDialog(Localization.Get("DiscardQuestTitle", true), string.Format(Localization.Get("DiscardQuestText", true), questBuilder.ToString()), false, (bool b) =>
                {
                    if (b)
                    {
                        StageScript.Instance.LocalPlayer.AbandonQuest(selectedQuest);
                        // After abandoning, the list is rebuilt with the default index 0, so focus
                        // returns to the first button.
                        updateButtons();
                    }
                });
            }
            else
            {
                string failMsg;
                // NotReady is the only reason that gets a countdown. Every other reason is turned
                // into text by FarmHelper.Localize.
                if (reason != FailedActionReason.NotReady)
                    failMsg = FarmHelper.Localize(reason);
                else
                {
                    // 23 hours.
                    var waitTime = 82800u - (StageScript.Instance.FarmData.WorldTicks - StageScript.Instance.FarmData.LastAbandonedQuest);
                    // waitTime is the 82800-tick cooldown minus the ticks elapsed since
                    // LastAbandonedQuest. For example, 80000 elapsed ticks leave 2800, which
                    // FormatTime writes in the highlight color.
                    var timeStrBuilder = new StringBuilder();
                    timeStrBuilder.Append("<color=#AB1836>");
                    FarmHelper.FormatTime(waitTime, timeStrBuilder);
                    timeStrBuilder.Append("</color>");
                    failMsg = string.Format(Localization.Get("DiscardQuestWait", true), timeStrBuilder.ToString());
                }

                // Both failure paths end here, with the reason text inserted into the
                // DiscardQuestFailed message.
                PanelManager.Instance.ShowMessageBox(Localization.Get("DiscardQuestTitle", true), string.Format(Localization.Get("DiscardQuestFailed", true), failMsg));
            }
        }
    }

    /// <summary>
    /// Pins or unpins a quest.
    /// </summary>
    public void ActionPin()
    {
        if (selectedQuest != null)
        {
            FailedActionReason reason;
            // On success the button toggles. A quest that is not the pinned one gets pinned,
            // replacing any other, and the currently pinned quest gets unpinned.
            if (StageScript.Instance.FarmData.CanPinQuests(StageScript.Instance.LocalPlayer, out reason))
            {
                if (StageScript.Instance.FarmData.PinnedQuest != selectedQuest)
                    StageScript.Instance.LocalPlayer.PinQuest(selectedQuest);
                else
                    StageScript.Instance.LocalPlayer.UnpinQuest();
            }

            // The panel closes after any pin press on a quest, even when CanPinQuests refused it;
            // no message is shown in that case.
            ActionBack();
        }
    }

    public override void Awake()
    {
        base.Awake();
        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
        // The shared builder must exist before Start calls updateButtons, because setButton writes
        // into it.
        sb = new StringBuilder();
    }

    public override void Start()
    {
        base.Start();

        updateButtons();
    }

    /// <summary>
    /// Rebuilds the whole list from scratch: old buttons are destroyed, event buttons come first,
    /// then quest buttons in sorted order. selectedIndex chooses which button gets the EventSystem
    /// selection.
    /// </summary>
    void updateButtons(int selectedIndex = 0)
    {
        // Clear out the existing buttons
        SceneUtils.DestroyChildren(ButtonRoot.gameObject, false);

        // Event tiers
        if (FarmManager.HasInstance)
        {
            // Event buttons only appear when a FarmManager exists, and they keep the order of
            // ActiveEvents.
            var evts = FarmManager.Instance.ActiveEvents;
            for (var i = 0; i < evts.Count; i++)
                setButton(evts[i]);
        }

        // Quests
        var farm = StageScript.Instance.FarmData;
        // Sorting a copy leaves the order of farm.ActiveQuests unchanged.
        var quests = new List<Quest>(farm.ActiveQuests);
        quests.Sort(CompareQuests);
        for (var i = 0; i < quests.Count; i++)
            setButton(quests[i]);

        // An empty log skips both the selection and the widget update.
        if (ButtonRoot.childCount > 0)
        {
            EventSystem.current.SetSelectedGameObject(ButtonRoot.GetChild(Mathf.Clamp(selectedIndex, 0, quests.Count - 1)).gameObject);

            var buttons = new Button[ButtonRoot.childCount];
            for (int i = 0; i < buttons.Length; i++)
                buttons[i] = ButtonRoot.GetChild(i).GetComponent<Button>();

            centerOnSelectedRef.SetWidgets(buttons);
        }
    }

    /// <summary>
    /// Sorts higher average progress first and breaks ties with the shorter Length first. For
    /// example, with 0.75 against 0.5, 0.5.CompareTo(0.75) is -1, so q1 comes first.
    /// </summary>
    int CompareQuests(Quest q1, Quest q2)
    {
        var prog1 = GetQuestProgress(q1);
        var prog2 = GetQuestProgress(q2);

        if (prog1 != prog2)
            return prog2.CompareTo(prog1);

        return q1.Length.CompareTo(q2.Length);
    }

    /// <summary>
    /// Takes the plain mean of each item's Progress/RequiredAmount. For items at 3/6 and 4/4 the
    /// result is (0.5 + 1) / 2 = 0.75. Unlike GetEventProgress, no ratio is clamped here.
    /// </summary>
    float GetQuestProgress(Quest q)
    {
        float avgPercentage = 0;
        foreach (var item in q.QuestItems)
            avgPercentage += (float)item.Progress / item.RequiredAmount;
        avgPercentage /= q.QuestItems.Count;

        return avgPercentage;
    }

    /// <summary>
    /// Clamps each tier's ratio to [0, 1] before averaging, so an overfilled tier such as 15/10
    /// counts as 1. Tiers at 15/10 and 0/10 average to 0.5.
    /// </summary>
    float GetEventProgress(EventProgress evt)
    {
        float avgPercentage = 0;
        var tiers = evt.TierProgress;
        foreach (var tier in tiers)
        {
            var percentage = Mathf.Clamp01((float)tier.CurrentAmount / tier.Tier.RequiredItemCount);
            avgPercentage += percentage;
        }
        avgPercentage /= tiers.Count;

        return avgPercentage;
    }

    public override void ActionBack()
    {
        // OnBack listeners are raised before the base panel handles the back action.
        if (OnBack != null)
            OnBack();

        base.ActionBack();
    }

    public override void Update()
    {
        // Releasing the local player's Cancel input closes the panel, but only while it is
        // Interactable.
        if (Interactable && StageScript.Instance.LocalPlayer.Input.InputGroup.IsReleased((int)CharacterInput.InputActions.Cancel))
            ActionBack();

        base.Update();
    }

    /// <summary>
    /// When showIcon is set, a length snippet and a space go before the lore title. A length
    /// outside the four cases gets only the space.
    /// </summary>
    void fillQuestTitle(StringBuilder sb, Quest quest, bool showIcon)
    {
        if (showIcon)
        { 
            switch (quest.Length)
            {
                case QuestLengths.VeryShort:
                    sb.Append(Localization.GetSnippet("{QuestVeryShort}"));
                    break;
                case QuestLengths.Short:
                    sb.Append(Localization.GetSnippet("{QuestShort}"));
                    break;
                case QuestLengths.Medium:
                    sb.Append(Localization.GetSnippet("{QuestMedium}"));
                    break;
                case QuestLengths.Long:
                    sb.Append(Localization.GetSnippet("{QuestLong}"));
                    break;
            }

            sb.Append(" ");
        }

        sb.Append(quest.Lore.Title);
    }

    void fillQuestProgress(StringBuilder sb, Quest quest)
    {
        float avgPercentage = GetQuestProgress(quest);

        // The percentage is floored, so 0.756 displays as 75%.
        int percentage = Mathf.FloorToInt(avgPercentage * 100);
        sb.Append("<size=0.8em>");
        sb.AppendNumber(percentage);
        sb.Append("%</size>");
    }

    void fillQuestProgress(StringBuilder sb, EventProgress evt)
    {
        float avgPercentage = GetEventProgress(evt);

        sb.Append("<size=0.8em>");
        sb.AppendNumber(Mathf.FloorToInt(avgPercentage * 100));
        sb.Append("%</size>");
    }

    /// <summary>
    /// Each quest button gets one rich-text label: the title with its icon aligned left, then the
    /// progress percent aligned right.
    /// </summary>
    void setButton(Quest quest)
    {
        var go = Instantiate(ButtonPrefab, ButtonRoot);
        var label = go.GetComponentInChildren<TextMeshProUGUI>();

        sb.Length = 0;
        sb.Append("<align=left>");
        fillQuestTitle(sb, quest, true);
        // The 1px line height makes the line break after the title take almost no height, so the
        // right-aligned percent draws on the title's row. The 39px line height is restored
        // afterwards.
        sb.Append("<line-height=1px>\n<align=right>");
        fillQuestProgress(sb, quest);
        sb.Append("<line-height=39px>");
        label.SetText(sb);

        var nav = go.GetComponent<Button>();
        // The notifier is added at runtime. Its lambda captures this quest, so selecting the
        // button fills the pane with it.
        var notifier = nav.gameObject.AddComponent<UISelectionNotifier>();
        notifier.OnSelection += () => { selectItem(quest); };
    }

    /// <summary>
    /// Fills the content pane for a quest: the title, one row per required item, the reward line,
    /// the lore text and the NPC photo. It also shows the Discard button and, with Full
    /// permissions, the Pin button.
    /// </summary>
    void selectItem(Quest quest)
    {
        if (QuestChangeAnim != null)
            QuestChangeAnim.Play();

        selectedQuest = quest;

        sb.Length = 0;
        fillQuestTitle(sb, quest, false);
        QuestTitle.SetText(sb);

        sb.Length = 0;

        foreach (var item in quest.QuestItems)
        {
            var catSnippet = string.Empty;

            // Categories with no case leave catSnippet empty, and that row starts directly with
            // the item name.
            switch (item.ShopItem.Category)
            {
                case ShopItemType.Animal:
                    catSnippet = Localization.GetSnippet("{Animal}");
                    break;
                case ShopItemType.Tree:
                    catSnippet = Localization.GetSnippet("{Tree}");
                    break;
                case ShopItemType.Crop:
                    catSnippet = Localization.GetSnippet("{Crop}");
                    break;
                case ShopItemType.Pond:
                    catSnippet = Localization.GetSnippet("{Pond}");
                    break;
                case ShopItemType.Flower:
                    catSnippet = Localization.GetSnippet("{FlowerCat}");
                    break;
            }

            sb.Append("<align=left>");
            if (!string.IsNullOrEmpty(catSnippet))
                sb.Append(catSnippet);
            sb.Append(Localization.Get(item.ShopItem.FullId));

            // The farm's current count of the item is appended as "(xN)", but only when it is
            // above zero.
            var count = StageScript.Instance.FarmData.CheckItemCount(item.ShopItem);
            if (count > 0)
            {
                sb.Append(" (x");
                sb.AppendNumber(count);
                sb.Append(")");
            }

            sb.Append("<line-height=1px>\n<align=right>");
            // Progress of a completed item is wrapped in the green color tag.
            if (item.Complete)
                sb.Append("<color=#227722>");
            sb.AppendNumber(item.Progress, AppendNumberOptions.LeadingSpace);
            sb.Append("/");
            sb.AppendNumber(item.RequiredAmount, AppendNumberOptions.LeadingSpace);
            if (item.Complete)
                sb.Append("</color>");
            sb.Append("<line-height=39px>");
            sb.AppendLine();
        }

        sb.AppendLine();

        {
            // Winnings
            sb.Append("<align=left>");
            sb.Append(Localization.GetSnippet("{Decoration}"));
            sb.Append(Localization.Get("Reward"));
            sb.Append("<line-height=1px>\n<align=right>");
            // This runs on everything appended so far, so every self-closing tag in the item rows
            // and in the Decoration snippet gets tint=1. The winnings appended after it are not
            // affected.
            sb.Replace("/>", " tint=1/>");
            FarmHelper.FormatWinnings(quest.RewardMoney, quest.RewardExperience, sb, false, false);
            sb.Append("<line-height=39px>");
        }

        QuestRequirements.SetText(sb);

        // Content pane
        sb.Length = 0;
        quest.Lore.FillLore(sb);
        QuestDetails.SetText(sb);

        {
            // Quest photo
            var npcPhoto = Resources.Load<Sprite>("Quests/" + quest.Lore.NpcId);
            // When no sprite exists at Quests/<NpcId>, the previous photo stays on screen.
            if (npcPhoto != null)
                QuestPhoto.sprite = npcPhoto;
            // The reward icon group is only used for events, so it is hidden for quests.
            RewardIconsGroup.alpha = 0;
        }

        // Quest editing
        DiscardButton.gameObject.SetActive(true);

        FailedActionReason reason;
        // Discard is always shown for a quest because its permission check happens on press. Pin
        // only appears with Full permissions.
        if (StageScript.Instance.FarmData.CheckPermissions(StageScript.Instance.LocalPlayer, PlayerPermissions.Full, out reason))
        {
            PinButton.gameObject.SetActive(true);
            UpdatePinLabel(quest);
        }
        else
        {
            PinButton.gameObject.SetActive(false);
        }
    }

    void UpdatePinLabel(Quest quest)
    {
        // Change label
        var label = PinButton.GetComponentInChildren<TextMeshProUGUI>();
        // The pin button's label shows Unpin for the quest that is already pinned and Pin for any
        // other.
        if (quest == StageScript.Instance.FarmData.PinnedQuest)
            label.text = Localization.Get("DialogUnpin", true);
        else
            label.text = Localization.Get("DialogPin", true);
    }

    #region Event Panel

    public static string GetEventTitle(EventProgress evt)
    {
        // The localization key is built from the event id; id 3 gives "Event3Name".
        // GetEventDescription follows the same pattern with "Description".
        return Localization.Get("Event" + evt.Event.EventId + "Name");
    }

    public static string GetEventDescription(EventProgress evt)
    {
        return Localization.Get("Event" + evt.Event.EventId + "Description");
    }

    public static Sprite GetEventPhoto(EventProgress evt)
    {
        var assetPath = "Events/Photos/Event" + evt.Event.EventId;
        // Resources.Load returns null when nothing is at the path, and selectItem assigns that
        // result straight to QuestPhoto.
        var photo = Resources.Load<Sprite>(assetPath);
        return photo;
    }

    /// <summary>
    /// Event buttons use the same two-part layout as quest buttons, with the QuestEvent snippet in
    /// place of the length icon.
    /// </summary>
    void setButton(EventProgress evt)
    {
        var go = Instantiate(ButtonPrefab, ButtonRoot);
        var label = go.GetComponentInChildren<TextMeshProUGUI>();

        sb.Length = 0;
        sb.Append("<align=left>");
        sb.Append(Localization.GetSnippet("{QuestEvent}"));
        sb.Append(' ');
        sb.Append(GetEventTitle(evt));
        sb.Append("<line-height=1px>\n<align=right>");
        fillQuestProgress(sb, evt);
        sb.Append("<line-height=39px>");
        label.SetText(sb);

        var nav = go.GetComponent<Button>();
        var notifier = nav.gameObject.AddComponent<UISelectionNotifier>();
        notifier.OnSelection += () => { selectItem(evt); };
    }

    /// <summary>
    /// Fills the content pane for an event: one row per item taken from its tiers, the reward
    /// header, the description, the event photo and one reward icon per tier.
    /// </summary>
    void selectItem(EventProgress evt)
    {
        if (QuestChangeAnim != null)
            QuestChangeAnim.Play();

        // Clearing selectedQuest makes the Discard and Pin actions ignore presses while an event
        // is shown.
        selectedQuest = null;

        sb.Length = 0;
        sb.Append("<align=left>");
        sb.Append(GetEventTitle(evt));
        QuestTitle.SetText(sb);

        sb.Length = 0;

        var tiers = evt.TierProgress;
        var visitedItems = new List<HarvestItemDefinition>();
        for (var i = 0; i < tiers.Count; i++)
        {
            var tier = tiers[i];
            var item = tier.Tier.Item;
            // An item is listed once. A completed tier is skipped when the next tier uses the same
            // item. For example, with tiers A done, A open, A open, the first is skipped, the
            // second is shown and the third is dropped as already visited. If all three are done,
            // only the last one is shown.
            if (visitedItems.Contains(item))
                continue;

            // Increasing tiers in the same item should be collapsed into one.
            if (tier.Complete && i + 1 < tiers.Count && tiers[i + 1].Tier.Item == item)
                continue;

            visitedItems.Add(item);

            var catSnippet = string.Empty;

            switch (item.Category)
            {
                case ShopItemType.Animal:
                    catSnippet = Localization.GetSnippet("{Animal}");
                    break;
                case ShopItemType.Tree:
                    catSnippet = Localization.GetSnippet("{Tree}");
                    break;
                case ShopItemType.Crop:
                    catSnippet = Localization.GetSnippet("{Crop}");
                    break;
                case ShopItemType.Pond:
                    catSnippet = Localization.GetSnippet("{Pond}");
                    break;
            }

            sb.Append("<align=left>");
            if (!string.IsNullOrEmpty(catSnippet))
                sb.Append(catSnippet);

            // Unlock states.
            if (StageScript.Instance.FarmData.IsUnlocked(item) == UnlockState.Unlocked)
                sb.Append(Localization.Get(item.FullId));
            else
                sb.Append("???");

            // Items that are not unlocked are shown as "???" but still get their owned count.
            var count = StageScript.Instance.FarmData.CheckItemCount(item);
            if (count > 0)
            {
                sb.Append(" (x");
                sb.AppendNumber(count);
                sb.Append(")");
            }

            sb.Append("<line-height=1px>\n<align=right>");
            if (tier.Complete)
                sb.Append("<color=#227722>");
            sb.AppendNumber(tier.CurrentAmount, AppendNumberOptions.LeadingSpace);
            sb.Append("/");
            sb.AppendNumber(tier.Tier.RequiredItemCount, AppendNumberOptions.LeadingSpace);
            if (tier.Complete)
                sb.Append("</color>");
            sb.Append("<line-height=39px>");
            sb.AppendLine();
        }

        sb.AppendLine();

        {
            // Winnings
            sb.Append("<align=left>");
            sb.Append(Localization.GetSnippet("{Decoration}"));
            sb.Append(Localization.Get("Reward"));
            // No amounts follow the reward header for events; the tier rewards appear as icons
            // instead.
            sb.Replace("/>", " tint=1/>");
        }

        QuestRequirements.SetText(sb);

        // Content pane
        sb.Length = 0;
        sb.Append(GetEventDescription(evt));
        QuestDetails.SetText(sb);

        {
            // Quest photo
            RewardIconsGroup.alpha = 1;
            // Child i of the icon group shows the first reward of tier i. Completed tiers are
            // drawn white, open tiers dark and translucent, and children beyond the tier count are
            // fully transparent.
            for (int i = 0; i < RewardIconsGroup.transform.childCount; i++)
            {
                var child = RewardIconsGroup.transform.GetChild(i);
                var icon = child.GetComponentInChildren<Image>();
                if (i < tiers.Count)
                {
                    var tier = tiers[i];
                    icon.sprite = SpriteLibrary.GetSprite(tier.Tier.Rewards[0].SpriteId);

                    if (tier.Complete)
                        icon.color = Color.white;
                    else
                        icon.color = new Color(0, 0, 0, 0.4f);
                }
                else
                {
                    icon.color = new Color(1, 1, 1, 0);
                }
            }

            QuestPhoto.sprite = GetEventPhoto(evt);
        }

        // Hide buttons
        DiscardButton.gameObject.SetActive(false);
        // Both buttons are hidden because they only act on quests.
        PinButton.gameObject.SetActive(false);
    }

    #endregion
}
