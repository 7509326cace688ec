/*
 * A quest asks for set amounts of a randomly chosen set of harvest items and carries a fixed money
 * and experience reward plus lore text. GenerateQuest picks items and amounts from the farm's
 * level and the quest length. CheckProgress is fed harvested items and advances every matching,
 * unfinished QuestItem, and Complete holds once every item reaches its amount. Quests are saved as
 * JSON (items by full id) or as binary (items by id hash, with counts stored as bytes). Loading
 * builds new lore when the save is version 18 or older or when its lore is missing.
 */
using System.Collections.Generic;
using System.IO;
using Logic.Farm;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class Quest
{
    /// <summary>
    /// JSON keys used by both save and load; renaming one stops existing saves from reading that
    /// field.
    /// </summary>
    private const string JSON_QUEST_ITEMS = "QuestItems";
    private const string JSON_REWARD_MONEY = "RewardMoney";
    private const string JSON_QUEST_LENGTH = "Length";
    private const string JSON_QUEST_PINNED = "Pinned";
    private const string JSON_REWARD_EXPERIENCE = "RewardExperience";

    private const string JSON_QUEST_ITEM = "QuestItem";
    private const string JSON_QUEST_AMOUNT = "QuestAmount";
    private const string JSON_QUEST_PROGRESS = "QuestProgress";

    private const string JSON_QUEST_LORE = "QuestLore";

    private List<QuestItem> questItems;
    private FarmMoney rewardMoney;
    private uint rewardExperience;
    private QuestLengths length;
    private QuestLoreData.QuestLore lore;

    private Quest(QuestLengths length, List<QuestItem> items, FarmMoney rewardMoney, uint rewardExperience,
        QuestLoreData.QuestLore lore)
    {
        questItems = items;
        this.rewardMoney = rewardMoney;
        this.rewardExperience = rewardExperience;
        this.length = length;
        this.lore = lore;
    }

    /// <summary>
    /// Empty instance for the loaders, which set every field directly.
    /// </summary>
    private Quest()
    {
    }

    public List<QuestItem> QuestItems
    {
        get { return questItems; }
    }

    public FarmMoney RewardMoney
    {
        get { return rewardMoney; }
    }

    public uint RewardExperience
    {
        get { return rewardExperience; }
    }

    public QuestLengths Length
    {
        get { return length; }
    }

    public QuestLoreData.QuestLore Lore
    {
        get { return lore; }
    }

    #region QuestItem

    /// <summary>
    /// One requirement of a quest: an item definition, the amount needed and the amount gathered so
    /// far.
    /// </summary>
    public class QuestItem
    {
        private HarvestItemDefinition shopItem;
        private uint requiredAmount;
        private uint progress;

        public QuestItem(HarvestItemDefinition sid, uint requiredAmount)
        {
            this.shopItem = sid;
            this.requiredAmount = requiredAmount;
            this.progress = 0;
        }

        public HarvestItemDefinition ShopItem
        {
            get { return shopItem; }
        }

        public uint RequiredAmount
        {
            get { return requiredAmount; }
        }

        public uint Progress
        {
            get { return progress; }
        }

        /// <summary>
        /// Definitions are compared by reference. Progress is clamped to the requirement: with 10
        /// required, 8 gathered and 5 more harvested, progress becomes 10. It returns false once
        /// complete, so finished items stop reporting changes.
        /// </summary>
        public bool CheckProgress(HarvestItemDefinition definition, uint amount)
        {
            if (definition == shopItem && !Complete)
            {
                progress = System.Math.Min(requiredAmount, progress + amount);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A required amount of 0 counts as complete from the start.
        /// </summary>
        public bool Complete
        {
            get { return progress >= requiredAmount; }
        }

        public JObject ToJson()
        {
            JObject json = new JObject();
            json.Add(JSON_QUEST_ITEM, shopItem.FullId);
            json.Add(JSON_QUEST_AMOUNT, requiredAmount);
            json.Add(JSON_QUEST_PROGRESS, progress);
            return json;
        }

        /// <summary>
        /// Field order (id hash, required, progress) must match FromBinary.
        /// </summary>
        public void ToBinary(BinaryWriter writer)
        {
            writer.Write(shopItem.FullIdHash);
            writer.Write(requiredAmount);
            writer.Write(progress);
        }

        /// <summary>
        /// Returns null for missing JSON or an unknown item id, and the quest loader then drops
        /// that entry. Missing amounts default to 0.
        /// </summary>
        public static QuestItem FromJson(JObject json)
        {
            if (json == null)
            {
                return null;
            }

            string id = json.GetAttribute(JSON_QUEST_ITEM, string.Empty);
            HarvestItemDefinition definition = ShopManager.GetFarmItem<HarvestItemDefinition>(id);
            if (definition == null)
            {
                Debug.LogError("Could not find quest item " + id);
                return null;
            }

            uint reqAmount = json.ParseUIntAttribute(JSON_QUEST_AMOUNT, 0);
            uint prog = json.ParseUIntAttribute(JSON_QUEST_PROGRESS, 0);
            return new QuestItem(definition, reqAmount) {progress = prog};
        }

        public static QuestItem FromBinary(BinaryReader reader)
        {
            int id = reader.ReadInt32();
            HarvestItemDefinition definition = ShopManager.GetFarmItemByHash<HarvestItemDefinition>(id);
            uint amount = reader.ReadUInt32();
            uint prog = reader.ReadUInt32();
            return new QuestItem(definition, amount) {progress = prog};
        }
    }

    #endregion

    /// <summary>
    /// Every item is checked, with no early exit, so a definition listed more than once advances
    /// each entry. It returns true if any entry moved.
    /// </summary>
    public bool CheckProgress(HarvestItemDefinition item, uint amount)
    {
        bool progressChanged = false;
        foreach (QuestItem q in questItems)
        {
            if (q.CheckProgress(item, amount))
            {
                progressChanged = true;
            }
        }

        return progressChanged;
    }

    /// <summary>
    /// A quest with no items counts as complete.
    /// </summary>
    public bool Complete
    {
        get
        {
            bool complete = true;
            foreach (QuestItem q in questItems)
            {
                if (!q.Complete)
                {
                    complete = false;
                    break;
                }
            }

            return complete;
        }
    }

    /// <summary>
    /// The candidate list for this farm and length goes through random.Pick with the drawn count,
    /// and the items left in that list become the quest items. Each item's amount depends on its
    /// definition, the length, the farm level, a random blend value and the number of items. The
    /// reward depends only on level and length. Passing the current quests lets lore generation
    /// take them into account.
    /// </summary>
    public static Quest GenerateQuest(QuestLengths length, FastRandom random, FarmData farm, List<Quest> currentQuests = null)
    {
        int questItemCount = random.Next(1, 4);
        var questItems = ShopManager.GetQuestItems(farm, length);
        random.Pick(questItems, questItemCount);

        List<QuestItem> quArr = new List<QuestItem>(questItems.Count);
        foreach (HarvestItemDefinition d in questItems)
        {
            float lerpy = random.NextFloat();
            uint requiredForQuest = GameGlobals.QuestItemCount(d, length, farm.Experience.Level, lerpy, questItems.Count);
            quArr.Add(new QuestItem(d, requiredForQuest));
        }

        FarmMoney rewardMoney;
        uint rewardExperience;
        GameGlobals.QuestReward(farm.Experience.Level, length, out rewardMoney, out rewardExperience);
        QuestLoreData.QuestLore lore = QuestLoreData.Instance.GenerateQuestLore(quArr, random, currentQuests);
        return new Quest(length, quArr, rewardMoney, rewardExperience, lore);
    }

    /// <summary>
    /// The pinned flag is written only when true, as the string "true"; ParseBoolAttribute reads it
    /// back, and a missing key means false.
    /// </summary>
    public JObject ToJson(bool isPinned)
    {
        JObject json = new JObject();

        JArray questJson = new JArray();
        foreach (QuestItem q in questItems)
        {
            questJson.Add(q.ToJson());
        }

        json.Add(JSON_QUEST_ITEMS, questJson);
        json.Add(JSON_QUEST_LENGTH, (int) length);
        json.Add(JSON_REWARD_MONEY, rewardMoney.ToJson());
        json.Add(JSON_REWARD_EXPERIENCE, rewardExperience);
        json.Add(JSON_QUEST_LORE, lore.ToJson());

        if (isPinned)
        {
            json.Add(JSON_QUEST_PINNED, "true");
        }

        return json;
    }

    /// <summary>
    /// The item count and length are written as single bytes, so the item list must stay under 256
    /// entries. Field order must match FromBinary.
    /// </summary>
    public void ToBinary(BinaryWriter writer)
    {
        writer.Write((byte) this.questItems.Count);
        foreach (QuestItem item in this.questItems)
        {
            item.ToBinary(writer);
        }

        writer.Write((byte) this.length);
        this.rewardMoney.ToBinary(writer);
        writer.Write(this.rewardExperience);

        this.lore.ToBinary(writer);
    }

    /// <summary>
    /// Unknown items are dropped, and a quest with no usable items loads as null. pinned is false
    /// whenever null is returned.
    /// </summary>
    public static Quest FromJson(JObject json, FarmData farmData, out bool pinned)
    {
        pinned = false;
        if (json == null)
        {
            return null;
        }

        Quest q = new Quest();
        q.questItems = new List<QuestItem>();
        JArray questItems = json.GetValue(JSON_QUEST_ITEMS) as JArray;
        if (questItems != null)
        {
            for (int i = 0; i < questItems.Count; i++)
            {
                QuestItem qi = QuestItem.FromJson(questItems[i] as JObject);
                if (qi != null)
                {
                    q.questItems.Add(qi);
                }
            }
        }

        if (q.questItems.Count == 0)
        {
            return null;
        }

        q.length = (QuestLengths) json.ParseIntAttribute(JSON_QUEST_LENGTH, 0);
        q.rewardMoney = FarmMoney.FromJson(json.GetValue(JSON_REWARD_MONEY) as JObject);
        q.rewardExperience = json.ParseUIntAttribute(JSON_REWARD_EXPERIENCE, 0);
        pinned = json.ParseBoolAttribute(JSON_QUEST_PINNED, false);

        // Saves of version 18 or older hold no lore, so new lore is generated. The null check
        // below also covers newer saves whose lore failed to parse.
        if (farmData.VersionBeingLoaded <= 18)
        {
            UpgradeQuestFromV18(json, q, farmData.ActiveQuests);
        }
        else
        {
            q.lore = QuestLoreData.QuestLore.FromJson(json.GetValue(JSON_QUEST_LORE) as JObject);
        }

        if (q.lore == null)
        {
            // Uses the global GameMath.Random, so rebuilt lore is not reproducible from farm
            // state.
            q.lore = QuestLoreData.Instance.GenerateQuestLore(q.questItems, GameMath.Random, farmData.ActiveQuests);
        }

        return q;
    }

    public static void UpgradeQuestFromV18(JObject json, Quest quest, List<Quest> currentQuests)
    {
        quest.lore = QuestLoreData.Instance.GenerateQuestLore(quest.QuestItems, GameMath.Random, currentQuests);
    }

    /// <summary>
    /// Reads fields in the order written by ToBinary.
    /// </summary>
    public static Quest FromBinary(BinaryReader reader)
    {
        Quest q = new Quest();

        byte count = reader.ReadByte();
        q.questItems = new List<QuestItem>(count);
        for (int i = 0; i < count; i++)
        {
            QuestItem item = QuestItem.FromBinary(reader);
            q.questItems.Add(item);
        }

        q.length = (QuestLengths) reader.ReadByte();
        q.rewardMoney = FarmMoney.FromBinary(reader);
        q.rewardExperience = reader.ReadUInt32();

        q.lore = QuestLoreData.QuestLore.FromBinary(reader);

        return q;
    }
}
