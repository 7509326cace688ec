using System;
using Newtonsoft.Json.Linq;
using Lorrevia.Utils;
using System.IO;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Quest lore descriptions and their generation.
/// </summary>
[CreateAssetMenu(menuName = "Other/Quest Lore Data")]
public class QuestLoreData : ScriptableObject
{
    /// <summary>
    /// The list of quests.
    /// </summary>
    public QuestLoreDescription[] QuestList;
    
    // Singleton
    private static QuestLoreData instance;

    // Initialise the dictionary of questLore
    private Dictionary<string, QuestLoreDescription> quests = new Dictionary<string, QuestLoreDescription>();
    
    // Initialise the dictionary of questLore by hash
    private Dictionary<int, QuestLoreDescription> questListHashes = new Dictionary<int, QuestLoreDescription>();
    
    // Names used in quests
    public uint TownNameCount = 10;
    public uint NpcNameCount = 10;

    /// <summary>
    /// Preloads the Quest Lore settings.
    /// </summary>
    public static void Preload()
    {
        // Loads the asset named "QuestLore" from a Resources folder ahead of time; Instance also
        // loads it on demand.
        QuestLoreData.instance = Resources.Load<QuestLoreData>("QuestLore");
    }

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static QuestLoreData Instance
    {
        get
        {
            if (QuestLoreData.instance == null)
            {
                QuestLoreData.instance = Resources.Load<QuestLoreData>("QuestLore");
            }

            return QuestLoreData.instance;
        }
    }
	
    /// <summary>
    /// Setup the dictionary of questLore
    /// </summary>
    private void OnEnable()
    {
        // For every QuestLore in the list we have loaded
        foreach (QuestLoreDescription questLore in this.QuestList)
        {
            // Add to the dictionary of quests and the dictionary of quest hashes.
            questLore.Hash = questLore.Id.GetHashCode();
            // Dictionary.Add throws on a duplicate Id or a duplicate hash, so Ids in QuestList
            // must be unique and must not collide by hash.
            this.quests.Add(questLore.Id, questLore);
            // The hash is what ToBinary writes, so loading binary depends on string.GetHashCode
            // giving the same result on both ends.
            this.questListHashes.Add(questLore.Hash, questLore);
        }
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <returns>The description.</returns>
    /// <param name="id">Identifier.</param>
    public QuestLoreData.QuestLoreDescription GetDescription(string id)
    {
        // Returns null when the id is unknown, for example an empty id from FromJson.
        this.quests.TryGetValue(id, out QuestLoreDescription questLore);
        return questLore;
    }
	
    /// <summary>
    /// Gets the description by hash.  Useful for mp.
    /// </summary>
    /// <returns>The description.</returns>
    /// <param name="hash">Identifier.</param>
    public QuestLoreData.QuestLoreDescription GetDescriptionByHash(int hash)
    {
        this.questListHashes.TryGetValue(hash, out QuestLoreDescription questLore);
        return questLore;
    }
    
    /// <summary>
    /// Gets the most used resource.
    /// </summary>
    /// <returns>The most used resource.</returns>
    public static FarmResourceType getQuestMostUsedResource(List<Quest.QuestItem> itemList)
    {
        // Array of same size as FarmResources.
        uint[] amountAccumulator = new uint[(int)FarmResourceType.Count];
        // Go through the item request list, and count each objective item.
        foreach (Quest.QuestItem item in itemList)
        {
            // Weighs each item by the required count times the units per item, e.g. 3 items of 4
            // units add 12 to that type.
            amountAccumulator[(int)item.ShopItem.Resource.Type] += item.RequiredAmount * (uint)item.ShopItem.Resource.Amount;
        }

        // We don't care about the amount, but the type.
        FarmResourceType type = FarmResourceType.Count;
        uint max = 0;
        // Go through the recorded resources and grab the largest amount.
        for (int i = 0; i < amountAccumulator.Length; ++i)
        {
            // If it's the largest split yet, save it.
            if (amountAccumulator[i] > max)
            {
                max = amountAccumulator[i];
                type = (FarmResourceType)i;
            }
        }

        return type;
    }

    /// <summary>
    /// The Quest Lore.  Different for each quest.
    /// </summary>
    /// <returns>The quest lore.</returns>
    /// <param name="items">Items list.</param>
    /// <param name="random">Random number generator.</param>
    public QuestLore GenerateQuestLore(List<Quest.QuestItem> items, FastRandom random, List<Quest> currentQuests = null)
    {
        // Filter the quest lore by choosing those with a resource type of the same type of most used thing.
        FarmResourceType mainResourceNeeded = getQuestMostUsedResource(items);
        // Create a filtered list of questlore descriptions that is the same as the mainResourceNeeded.
        List<QuestLoreDescription> filteredQuestLoreDescriptions = new List<QuestLoreDescription>();
        foreach (var item in this.QuestList)
        {
            switch (item.Type)
            {
                // Generic quest lore - can apply to any quest.
                case QuestLoreType.Generic:
                    filteredQuestLoreDescriptions.Add(item);
                    break;
                // Flower
                case QuestLoreType.Flower:
                    if (mainResourceNeeded == FarmResourceType.Flower)
                    {
                        filteredQuestLoreDescriptions.Add(item);
                    }
                    break;
                // Hair
                case QuestLoreType.Hair:
                    if (mainResourceNeeded == FarmResourceType.Hair)
                    {
                        filteredQuestLoreDescriptions.Add(item);
                    }
                    break;
                // Egg
                case QuestLoreType.Egg:
                    if (mainResourceNeeded == FarmResourceType.Egg)
                    {
                        filteredQuestLoreDescriptions.Add(item);
                    }
                    break;
                // Fish
                case QuestLoreType.Fish:
                    if (mainResourceNeeded == FarmResourceType.Fish)
                    {
                        filteredQuestLoreDescriptions.Add(item);
                    }
                    break;
                // Fruit
                case QuestLoreType.Fruit:
                    if (mainResourceNeeded == FarmResourceType.Fruit || mainResourceNeeded == FarmResourceType.Grape)
                    {
                        filteredQuestLoreDescriptions.Add(item);
                    }
                    break;
                // Food
                case QuestLoreType.Food:
                    if (mainResourceNeeded != FarmResourceType.Hair && mainResourceNeeded != FarmResourceType.Flower)
                    {
                        filteredQuestLoreDescriptions.Add(item);
                    }
                    break;
                default:
                    break;
            }
        }

        bool found = false;
        // The filtered list must be non-empty, or the indexing below fails; an empty QuestList or
        // a list with no matching entries leaves nothing to pick.
        int randomNumber = random.Next(filteredQuestLoreDescriptions.Count);

        // If there are enough quest lores to avoid repeating one already in use
        if (currentQuests != null && currentQuests.Count > 0 && currentQuests.Count < filteredQuestLoreDescriptions.Count && filteredQuestLoreDescriptions.Count > 2)
        {

            do
            {
                QuestLoreDescription checkedDescription = filteredQuestLoreDescriptions[randomNumber];
                found = true;

                // If this quest lore is the same you have another, this won't be the random one
                foreach (Quest questItem in currentQuests)
                {
                    if (questItem.Lore.Description == checkedDescription)
                    {
                        found = false;
                        break;
                    }
                }

                // Go to the next one if the quest lore is the same.
                if (!found)
                {
                    // Stepping forward from a random start favours the entry right after a run of
                    // entries already in use.
                    randomNumber++;
                    // Loop back to 0 if the random number is too high.  Eventually, we'll hit a non-copied quest Lore.
                    if (randomNumber >= filteredQuestLoreDescriptions.Count)
                    {
                        randomNumber = 0;
                    }
                }

            } while (!found); // Exit the loop when we found the quest

        }

        // Now try to do the same randomization with the name
        uint randomTownName = (uint)random.Next((int)this.TownNameCount);
        uint randomNpcName = (uint)random.Next((int)this.NpcNameCount);

        found = false;
        // Do the same things as above but with the npc name
        if(currentQuests != null && currentQuests.Count > 0 && currentQuests.Count < NpcNameCount && NpcNameCount > 2)
        {

            do
            {
                found = true;

                // If this quest lore is the same you have another, this won't be the random one
                foreach (Quest questItem in currentQuests)
                {
                    if (randomNpcName == questItem.Lore.NpcNameIndex)
                    {
                        found = false;
                        break;
                    }
                }

                // Go to the next one if the quest lore is the same.
                if (!found)
                {
                    randomNpcName++;
                    // Loop back to 0 if the random number is too high.  Eventually, we'll hit a non-copied quest Lore.
                    if (randomNpcName >= NpcNameCount)
                    {
                        randomNpcName = 0;
                    }
                }

            } while (!found); // Exit the loop when we found the quest
        }

        // Generate the quest lore
        QuestLore result = new QuestLore(filteredQuestLoreDescriptions[randomNumber], randomTownName, randomNpcName);
        return result;
    }

    /// <summary>
    /// Quest Type - determines if the quest can only be activated with certain requirements.
    /// </summary>
    public enum QuestLoreType
    {
        Generic,
        Flower,
        Hair,
        Fish,
        Egg,
        Fruit,
        Food,
    }

    /// <summary>
    /// Quest Lore Description - for configuring.
    /// </summary>
    [Serializable]
    public class QuestLoreDescription
    {
        /// <summary>
        /// Gets or sets the identifier. For localization
        /// </summary>
        /// <value>The identifier.</value>
        public string Id;

        // private hash.
        private int hash;

        // Type.
        public QuestLoreType Type;

        /// <summary>
        /// Gets or sets the hash.
        /// </summary>
        public int Hash
        {
            get
            {
                return this.hash;
            }

            set
            {
                this.hash = value;
            }
        }
    }

    /// <summary>
    /// Quest Instance - contains the description and a random town selected for this playthrough.
    /// </summary>
    public class QuestLore
    {
        /// <summary>
        ///  String to determine the QuestLoreData.
        /// </summary>
        public const string JSON_QUESTLORE_ID = "QuestLoreId";
        public const string JSON_QUESTLORE_TOWNINDEX = "QuestTownIndex";
        public const string JSON_QUESTLORE_NPCINDEX = "QuestNpcIndex";
         
        // The description
        private QuestLoreData.QuestLoreDescription description;

        // Index to which town to use.
        private uint townNameIndex;

        /// <summary>
        ///   Index to which npc to use.
        /// </summary>
        private uint npcNameIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:QuestLoreData.QuestLore"/> class.
        /// </summary>
        /// <param name="description">Description.</param>
        /// <param name="townNameIndex">Town name index.</param>
        /// <param name="npcNameIndex">Npc Name index.</param>
        public QuestLore(QuestLoreData.QuestLoreDescription description, uint townNameIndex, uint npcNameIndex)
        {
            this.description = description;
            this.townNameIndex = townNameIndex;
            this.npcNameIndex = npcNameIndex;
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public QuestLoreData.QuestLoreDescription Description
        {
            get
            {
                return this.description;
            }
        }

        /// <summary>
        /// Gets the index of the town name.
        /// </summary>
        /// <value>The index of the town name.</value>
        public uint TownNameIndex
        {
            get
            {
                return this.townNameIndex;
            }
        }

        /// <summary>
        /// Gets the town name.
        /// </summary>
        /// <value>The town name.</value>
        public string TownName
        {
            get
            {
                return Localization.Get("QuestTown" + this.TownNameIndex);
            }
        }

        /// <summary>
        /// Gets the index of the npc name.
        /// </summary>
        /// <value>The index of the npc name.</value>
        public uint NpcNameIndex
        {
            get
            {
                return this.npcNameIndex;
            }
        }

        /// <summary>
        /// Gets the npc identifier.
        /// </summary>
        /// <value>The npc identifier.</value>
        public string NpcId
        {
            get
            {
                return "QuestNpc" + this.NpcNameIndex;
            }
        }

        
        /// <summary>
        /// Gets the name of the npc.
        /// </summary>
        /// <value>The name of the npc.</value>
        public string NpcName
        {
            get
            {
                return Localization.Get(this.NpcId);
            }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get
            {
                return Localization.Get(this.description.Id + "Title");
            }
        }

        /// <summary>
        /// Fills the lore.
        /// </summary>
        /// <param name="sb">Sb.</param>
        public void FillLore(StringBuilder sb)
        {
            string message = Localization.Get(this.description.Id);
            // Format with town name
            message = string.Format(message, this.TownName);
            // Append the message to the description
            sb.Append(message);
            // Newline + align right
            sb.AppendLine();
            // align tags are TextMesh Pro rich text that right-align the NPC signature line.
            sb.Append("<align=right>");
            // '-' in front of the signature.
            sb.Append('-');
            // Append the npc name
            sb.Append(this.NpcName);
            // Close the alignment
            sb.Append("</align>");
        }

        public JObject ToJson()
        {
            JObject root = new JObject();
            root.Add(QuestLoreData.QuestLore.JSON_QUESTLORE_ID, this.description.Id);
            root.Add(QuestLoreData.QuestLore.JSON_QUESTLORE_TOWNINDEX, this.townNameIndex);
            root.Add(QuestLoreData.QuestLore.JSON_QUESTLORE_NPCINDEX, this.npcNameIndex);
            return root;
        }

        public void ToBinary(BinaryWriter writer)
        {
            writer.Write(this.description.Hash);
            // Indices are written as a single byte, so values above 255 wrap; NameCount values
            // must stay within that range.
            writer.Write((byte)this.townNameIndex);
            writer.Write((byte)this.npcNameIndex);
        }

        /// <summary>
        /// Converts the Json (or null) into a QuestLore.
        /// </summary>
        /// <returns>The Json.</returns>
        /// <param name="json">The QuestLore json.</param>
        public static QuestLoreData.QuestLore FromJson(JObject json)
        {
            if (json == null)
            {
                return null;
            }

            // Load from json.
            string questLoreId = JsonHelper.GetAttribute(json, QuestLoreData.QuestLore.JSON_QUESTLORE_ID, string.Empty);
            QuestLoreDescription questLore = QuestLoreData.Instance.GetDescription(questLoreId);

            // Other variables.
            uint townId = JsonHelper.ParseUIntAttribute(json, QuestLoreData.QuestLore.JSON_QUESTLORE_TOWNINDEX, default(uint));
            uint npcNameId = JsonHelper.ParseUIntAttribute(json, QuestLoreData.QuestLore.JSON_QUESTLORE_NPCINDEX, default(uint));

            // Create the QuestLore.
            QuestLoreData.QuestLore newLore = new QuestLoreData.QuestLore(questLore, townId, npcNameId);
            return newLore;
        }

        public static QuestLoreData.QuestLore FromBinary(BinaryReader reader)
        {
            // Load from binary
            int hash = reader.ReadInt32();
            // The read order must match ToBinary: a 4-byte hash, then town, then NPC.
            QuestLoreDescription questLore = QuestLoreData.Instance.GetDescriptionByHash(hash);
            // Other variables.
            uint townId = reader.ReadByte();
            uint npcNameId = reader.ReadByte();
            
            // Create the QuestLore.
            QuestLoreData.QuestLore newLore = new QuestLoreData.QuestLore(questLore, townId, npcNameId);
            return newLore;
        }
    }
}
