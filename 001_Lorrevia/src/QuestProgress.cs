/*
 * Shows a small popup with item progress whenever a quest or an event tier advances. It fades in,
 * holds for a few seconds and then fades out. Start subscribes to farm and event notifications,
 * and each handler writes its lines into the shared builder and calls showLabel, which stamps the
 * time and enables the component. Update then fades the popup by the time elapsed since that
 * stamp. When a quest is pinned, the popup stays fully visible and falls back to that quest's full
 * progress once the hold ends.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Lorrevia.Utils;
using Logic.Events;
using Logic.Mode;

internal class QuestProgress : MonoBehaviour
{
    public TextMeshProUGUI Label;
    public TextMeshProUGUI Title;

    /// <summary>
    /// Timing in seconds: 0.15 to fade in, 6 to hold after the fade-in starts, and 0.6 to fade out.
    /// </summary>
    const float WaitTime = 6f;
    const float FadeInTime = 0.15f;
    const float FadeOutTime = 0.6f;

    CanvasGroup canvasGroup;
    /// <summary>
    /// Real-time stamp set by showLabel; Update measures the fade from it.
    /// </summary>
    float lastProgress;
    StringBuilder sb = new StringBuilder();

    void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        StageScript.Instance.FarmData.OnQuestProgress += FarmData_OnQuestProgress;
        StageScript.Instance.FarmData.OnNewQuest += FarmData_OnNewQuest;
        StageScript.Instance.FarmData.OnQuestPinned += FarmData_OnQuestPinned;
        StageScript.Instance.FarmData.OnQuestUnpinned += FarmData_OnQuestUnpinned;

        FarmManager.Instance.OnEventProgressChange += FarmManager_OnEventProgressChange;

        // Shows the pinned quest straight away if there is one. Otherwise Update stays off until a
        // notification arrives.
        if (StageScript.Instance.FarmData.PinnedQuest != null)
            FarmData_OnQuestProgress(StageScript.Instance.FarmData.PinnedQuest, null);
        else
            enabled = false;
    }

    void OnDestroy()
    {
        // Unsubscribing only happens on singletons that still exist.
        if (BaseStageScript.HasInstance)
        {
            StageScript.Instance.FarmData.OnQuestProgress -= FarmData_OnQuestProgress;
            StageScript.Instance.FarmData.OnNewQuest -= FarmData_OnNewQuest;
            StageScript.Instance.FarmData.OnQuestPinned -= FarmData_OnQuestPinned;
            StageScript.Instance.FarmData.OnQuestUnpinned -= FarmData_OnQuestUnpinned;
        }

        if (FarmManager.HasInstance)
        {
            FarmManager.Instance.OnEventProgressChange -= FarmManager_OnEventProgressChange;
        }
    }

    /// <summary>
    /// Lists each item from the updated tiers once, keeping its first tier, and highlights every
    /// line because all of them changed.
    /// </summary>
    void FarmManager_OnEventProgressChange(EventProgress evt, List<EventProgress.EventTierProgress> updatedTiers)
    {
        sb.Length = 0;
        var visitedItems = new HashSet<FarmItemDefinition>();
        for (var i = 0; i < updatedTiers.Count; i++)
        {
            var tier = updatedTiers[i];
            if (visitedItems.Contains(tier.Tier.Item))
                continue;
            
            visitedItems.Add(tier.Tier.Item);
            addLine(sb, tier.Tier.Item, tier.CurrentAmount, (uint)tier.Tier.RequiredItemCount, true);
            if (i < updatedTiers.Count - 1)
                sb.AppendLine();
        }

        showLabel(sb, QuestLogScreen.GetEventTitle(evt));
    }

    void FarmData_OnQuestProgress(Quest quest, FarmItemDefinition newItem)
    {
        // Completed quests produce no popup.
        if (quest.Complete)
            return;

        sb.Length = 0;
        FillQuestText(quest, newItem, sb);
        showLabel(sb, quest.Lore.Title);
    }

    /// <summary>
    /// Writes one line per quest item, separated by line breaks. Only the line for newItem is
    /// highlighted.
    /// </summary>
    void FillQuestText(Quest quest, FarmItemDefinition newItem, StringBuilder sb)
    {
        for (var i = 0; i < quest.QuestItems.Count; i++)
        {
            var item = quest.QuestItems[i];

            addLine(sb, item.ShopItem, item.Progress, item.RequiredAmount, newItem == item.ShopItem);

            if (i < quest.QuestItems.Count - 1)
                sb.AppendLine();
        }
    }

    void FarmData_OnQuestPinned(Quest newQuest)
    {
        FarmData_OnQuestProgress(newQuest, null);
    }

    void FarmData_OnNewQuest(Quest newQuest)
    {
        FarmData_OnQuestProgress(newQuest, null);
    }

    /// <summary>
    /// Unpinning hides the popup at once and stops Update.
    /// </summary>
    void FarmData_OnQuestUnpinned()
    {
        canvasGroup.alpha = 0f;
        enabled = false;
    }

    /// <summary>
    /// Alpha is the fade-in ramp times the fade-out ramp. For example, at 6.3 s fade-in is 1 and
    /// fade-out is 1 − 0.3/0.6 = 0.5, so alpha is 0.5. From 6.6 s on, alpha reaches 0.
    /// </summary>
    void Update()
    {
        var pinnedQuest = StageScript.Instance.FarmData.PinnedQuest;
        
        // Show stats for a few seconds after no changes
        float delta = Time.realtimeSinceStartup - lastProgress;
        float alphaFadeIn = Mathf.Clamp01(delta / FadeInTime);
        float alphaFadeOut = 1f - Mathf.Clamp01((delta - WaitTime) / FadeOutTime);
        float alpha = alphaFadeIn * alphaFadeOut;
        if (alpha < float.Epsilon)
        {
            // When the fade ends with a quest pinned, the popup switches to the full unhighlighted
            // text of that quest and stays fully visible.
            if (pinnedQuest != null)
            {
                enabled = false;
                canvasGroup.alpha = 1f;

                sb.Length = 0;
                FillQuestText(pinnedQuest, null, sb);
                Title.text = pinnedQuest.Lore.Title;
                FarmHelper.SetLabelText(Label, sb);
            }
            else
            {
                canvasGroup.alpha = 0f;
                enabled = false;
            }
        }
        else
        {
            // A pinned quest keeps the popup opaque through the whole cycle, so only unpinned
            // popups fade.
            if (pinnedQuest != null)
            {
                canvasGroup.alpha = 1f;
            }
            else
                canvasGroup.alpha = alpha;
        }
    }

    /// <summary>
    /// If the popup is already running, the stamp is set back by FadeInTime so it stays fully
    /// visible and the hold restarts. Otherwise it fades in from zero.
    /// </summary>
    void showLabel(StringBuilder content, string title)
    {
        Title.text = title;
        FarmHelper.SetLabelText(Label, content);
        if (enabled)
            lastProgress = Time.realtimeSinceStartup - FadeInTime;
        else
            lastProgress = Time.realtimeSinceStartup;

        enabled = true;
    }

    /// <summary>
    /// Writes "&lt;category icon&gt; &lt;name&gt;: current/required". isModified wraps the line in
    /// the highlight color, and the category snippet's self-closing tag gets tint=1.
    /// </summary>
    void addLine(StringBuilder sb, FarmItemDefinition shopDef, uint currentAmount, uint requiredAmount, bool isModified = false)
    {
        if (isModified)
            sb.Append("<color=#AB1836>");

        var itemCatSnippet = string.Empty;
        itemCatSnippet = FarmHelper.GetSnippet(shopDef.Category);
        if (!string.IsNullOrEmpty(itemCatSnippet))
        {
            itemCatSnippet = itemCatSnippet.Replace("/>", " tint=1/>");
            sb.Append(itemCatSnippet);
            sb.Append(' ');
        }
        sb.Append(Localization.Get(shopDef.FullId, true));

        sb.Append(": ");
        sb.AppendNumber(currentAmount, AppendNumberOptions.LeadingSpace);
        sb.Append("/");
        sb.AppendNumber(requiredAmount, AppendNumberOptions.LeadingSpace);

        if (isModified)
            sb.Append("</color>");
    }
}
