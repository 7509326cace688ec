/*
 * On start, fills a quest panel for the first active quest of the farm. ValuesLabel gets one
 * rich-text row per required item, with the name on the left and progress on the right (completed
 * items in green), followed by a reward row with money and experience. QuestTitle is set to the
 * result of GenerateQuestName.
 */
using System.Text;
using UnityEngine;
using TMPro;
using Lorrevia.Utils;
using Logic.Farm;

public class QuestUI : MonoBehaviour
{
    public TextMeshProUGUI QuestTitle;
    public TextMeshProUGUI ValuesLabel;

	// Use this for initialization
	void Start ()
    {
        var farm = StageScript.Instance.FarmData;
        // At least one active quest is needed; indexing [0] on an empty collection throws.
        var testQuest = farm.ActiveQuests[0];

        var stringBuilder = new StringBuilder();

        var genName = GenerateQuestName(testQuest);
        if (!string.IsNullOrEmpty(genName))
        {
            QuestTitle.SetText(genName);
            stringBuilder.AppendLine();
        }
        
        QuestTitle.SetText(genName);
        foreach (var item in testQuest.QuestItems)
        {
            var catSnippet = string.Empty;

            // Categories without a case leave catSnippet empty, so the row starts with the name.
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
            }

            stringBuilder.Append("<align=left>");
            if (!string.IsNullOrEmpty(catSnippet))
                stringBuilder.Append(catSnippet);
            stringBuilder.Append(Localization.Get(item.ShopItem.FullId, fallbackEn: true));
            // The 1px line height puts the right-aligned progress on the name's row; the 39px line
            // height restores the spacing afterwards.
            stringBuilder.Append("<line-height=1px>\n<align=right>");
            if (item.Complete)
                stringBuilder.Append("<color=#227722>");
            stringBuilder.AppendNumber(item.Progress, AppendNumberOptions.LeadingSpace);
            stringBuilder.Append("/");
            stringBuilder.AppendNumber(item.RequiredAmount, AppendNumberOptions.LeadingSpace);
            if (item.Complete)
                stringBuilder.Append("</color>");
            stringBuilder.Append("<line-height=39px>");
            stringBuilder.AppendLine();
        }

        stringBuilder.AppendLine();

        {
            // Winnings
            stringBuilder.Append("<align=left>");
            stringBuilder.Append(Localization.GetSnippet("{Decoration}"));
            stringBuilder.Append(Localization.Get("Reward"));
            stringBuilder.Append("<line-height=1px>\n<align=right>");
            // This adds tint=1 to every self-closing tag appended so far, before the winnings are
            // written.
            stringBuilder.Replace("/>", " tint=1/>");
            FarmHelper.FormatWinnings(testQuest.RewardMoney, testQuest.RewardExperience, stringBuilder, false, false);
            stringBuilder.Append("<line-height=39px>");
        }

        FarmHelper.SetLabelText(ValuesLabel, stringBuilder);
    }

    /// <summary>
    /// Returns an empty string for any quest.
    /// </summary>
    public static string GenerateQuestName(Quest quest)
    {
        var questName = string.Empty;
        return questName;
    }
}
