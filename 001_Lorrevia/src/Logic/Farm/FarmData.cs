/*
 * Holds and changes the whole state of one farm: money, farm experience, per-crop and per-recipe
 * experience, resources, quests, the chunk grid with its tiles and fences, buildings, animal
 * fields, ponds, seasons, weather and world time. Player actions usually pass through a Can* check
 * or through Work with performWork false as a dry run, then change state inside lock(this) and
 * raise events after the lock is released. Save and Load post jobs to StorageManager; those jobs
 * write or read gzipped JSON (BSON for saves at version 54 or lower) through one static
 * MemoryStream that every user locks. After loading, FromJson rebuilds all collections, runs the
 * version upgrades in ascending order, then simulates the time passed since the save with Tick.
 * ToBinary and FromBinary exchange a compact gzipped binary snapshot whose field order must match
 * exactly on both sides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Logic.Farm.Buildings;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.Game.Steam.Storage;
using Lorrevia.Game.Storage;
using Lorrevia.Utils;
using Lorrevia.Utils.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm
{
  public partial class FarmData
  {
    /// <summary>
    /// Directory prefix for farm files. It is joined with FarmManager.GetSlotPath for both the main
    /// file and the backup file, and Save creates the directory in the container when it is
    /// missing.
    /// </summary>
    public const string FARM_SAVE_PATH = "Farms/";

    /// <summary>
    /// Key names for the JSON written by ToJson and read by FromJson and GetHeader. Changing any
    /// value means older save files no longer supply that field, and the parser falls back to its
    /// default.
    /// </summary>
    public const string PROPERTY_VERSION = "Version";
    public const string PROPERTY_MONEY = "Money";
    public const string PROPERTY_EXPERIENCE = "Experience";
    public const string PROPERTY_ITEMEXPERIENCE = "ItemExperience";
    public const string PROPERTY_RECIPEEXPERIENCE = "RecipeExperience";
    public const string PROPERTY_ID = "Id";
    public const string PROPERTY_NEXTBUILDINGID = "NextBuildingId";
    public const string PROPERTY_RESOURCES = "Resources";
    public const string PROPERTY_RESOURCE = "Resource";
    public const string PROPERTY_AMOUNT = "Amount";
    public const string PROPERTY_CHUNKS = "Chunks";
    public const string PROPERTY_BUILDINGS = "Buildings";
    public const string PROPERTY_ANIMALS = "Animals";
    public const string PROPERTY_PONDS = "Ponds";
    public const string PROPERTY_TICKS = "Ticks";
    public const string PROPERTY_SAVEDATE = "SaveDate";
    public const string PROPERTY_NEXTSEASONCHANGE = "NextSeasonChange";
    public const string PROPERTY_LASTDAILYREWARD = "LastDailyReward";
    public const string PROPERTY_LASTABANDONEDQUEST = "LastAbandonedQuest";
    public const string PROPERTY_SEASON = "Season";
    public const string PROPERTY_WEATHER = "Weather";
    public const string PROPERTY_WEATHERRANDOM = "WeatherRandom";
    public const string PROPERTY_QUESTS = "Quests";
    public const string PROPERTY_FARMRANDOM = "FarmRandom";
    public const string PROPERTY_WELCOMEMESSAGE = "WelcomeMessage";
    public const string PROPERTY_VIEWED_ITEMS = "ViewedItems";

    //Old
    public const string PROPERTY_QUEST_V15 = "Quest";
    /// <summary>
    /// FromJson reads the farm random seed under this key only when the saved version is 23 or
    /// lower.
    /// </summary>
    public const string PROPERTY_QUESTRANDOM_V23 = "QuestRandom"; //Changed to FarmRandom in v23

    /// <summary>
    /// Shared static serialization buffer with an initial capacity of 500000 bytes that grows as
    /// needed. Save, TryLoad and ToBinary all lock it, so only one save, load or binary snapshot
    /// runs at a time across every FarmData instance.
    /// </summary>
    private static MemoryStream memoryStream = new MemoryStream(500000);
    /// <summary>
    /// Writes into memoryStream and is used only by ToBinary while that lock is held.
    /// memoryStream.SetLength(0) also pulls the position back to 0, so each snapshot starts at the
    /// beginning of the buffer.
    /// </summary>
    private static BinaryWriter writer = new BinaryWriter(memoryStream);

    /// <summary>
    /// Starts empty. InitializeRandom sets the starting amounts, and FromJson or FromBinary replace
    /// the whole value.
    /// </summary>
    private FarmMoney money = new FarmMoney();
    /// <summary>
    /// Uses FarmExperienceFunction with a level cap of 200. FromBinary, GetHeader and FromJson
    /// rebuild it with the same pair so levels stay comparable.
    /// </summary>
    private Experience experience = new Experience(GameGlobals.FarmExperienceFunction, 200u);
    /// <summary>
    /// Holds one storage per FarmResourceType, stored at the index equal to the enum value.
    /// GetResource and every Earn/Pay method index it directly, so the list must always contain
    /// exactly FarmResourceType.Count entries in enum order.
    /// </summary>
    private List<FarmResourceStorage> resources;
    /// <summary>
    /// LoadFarm copies this from the header before loading, because TryLoad needs it to choose
    /// between the BSON and text JSON readers. FromJson then overwrites it with the version stored
    /// in the file.
    /// </summary>
    private int versionBeingLoaded;
    /// <summary>
    /// Has an entry only after a crop is first harvested. GetItemLevel and GetItemLevelProgress
    /// treat a missing entry as level 1 with progress 0.
    /// </summary>
    private Dictionary<HarvestItemDefinition, Experience> itemExperience;
    /// <summary>
    /// Has an entry only after a recipe is first completed; a missing entry reads as level 1 and
    /// progress 0.
    /// </summary>
    private Dictionary<RecipeDefinition, Experience> recipeExperience;
    /// <summary>
    /// The capacity is QuestLengths.Count. CheckNewQuests tops the list up and gives each new quest
    /// the first length not already present.
    /// </summary>
    private List<Quest> activeQuests;
    /// <summary>
    /// Scratch list reused by both CheckQuestProgress overloads. Completed quests are collected
    /// during the first loop and replaced in a second loop, so activeQuests is never changed while
    /// it is being iterated.
    /// </summary>
    private List<Quest> tempCompletedQuestList = new List<Quest>();
    /// <summary>
    /// Either null or one of activeQuests. Every path that removes a quest from activeQuests clears
    /// this field when it matches.
    /// </summary>
    private Quest pinnedQuest;
    /// <summary>
    /// Seeds quest generation through GenerateNewQuest. Its current seed is stored on save, so
    /// quest rolls continue from the same sequence after loading.
    /// </summary>
    private FastRandom farmRandom;
    private WelcomeMessage welcomeMessage;
    /// <summary>
    /// Used as a set: only the keys matter and every stored value is true.
    /// </summary>
    private Dictionary<ItemDefinition, bool> viewedItems = new Dictionary<ItemDefinition, bool>();
    /// <summary>
    /// Filled by UpdateOwnerDLCs after a JSON load, or read from the stream by FromBinary. CheckDLC
    /// looks here before asking FarmManager.
    /// </summary>
    private List<GameDLCs> ownerDLCs = new List<GameDLCs>();

    /// <summary>
    /// Non-null only for a farm created or loaded through InitializeFarm or LoadFarm. IsLocal, Save
    /// and every permission setter depend on it.
    /// </summary>
    private LocalFarmHeader localHeader;
    /// <summary>
    /// Set to the same object as localHeader for local farms. A farm built by FromBinary gets its
    /// header only through SetHeader.
    /// </summary>
    private FarmHeader farmHeader;
    /// <summary>
    /// Sized FarmChunkSize.x by FarmChunkSize.y. Every cell is filled by InitializeRandom, FromJson
    /// or FromBinary, and most methods index it without a null check.
    /// </summary>
    private FarmChunk[,] chunks;
    private List<BaseBuilding> buildings;
    private List<AnimalField> animalFields;
    private List<Pond> ponds;

    private Season currentSeason;
    private WeatherEffects currentWeather;
    private FastRandom weatherRandom;
    /// <summary>
    /// World tick at which Tick next advances the season. Each advance adds 1020.
    /// </summary>
    private uint nextSeasonChange;
    /// <summary>
    /// At normal simulation speed FromJson adds one tick per second of real time, since it divides
    /// the DateTime tick gap by 10,000,000.
    /// </summary>
    private uint worldTicks;
    /// <summary>
    /// DateTime.Now.Ticks taken at the end of each Tick call.
    /// </summary>
    private long lastTickTime;
    /// <summary>
    /// World tick of the last abandoned quest. A value of 0 disables the cooldown in
    /// CanAbandonQuest.
    /// </summary>
    private uint lastAbandonedQuest;
    /// <summary>
    /// Always moved forward in whole multiples of 86400 by CheckRewards, so leftover ticks count
    /// toward the next reward.
    /// </summary>
    private uint lastDailyReward;

    /// <summary>
    /// Starts at 1 and is shared by buildings, animal fields, ponds and split fields. It is
    /// persisted so ids stay unique across sessions.
    /// </summary>
    private uint nextBuildingId = 1;

    /// <summary>
    /// When true, CanPlaceBuilding and CanMoveBuilding accept tiles in locked chunks. Only
    /// InitializeRandom and CheckUnlockBuildings set it, and both reset it straight after their
    /// placements.
    /// </summary>
    private bool bypassChunkUnlock = false;

    /// <summary>
    /// Set by Save before the job is posted and cleared in OnSaveComplete, so a second Save returns
    /// SavePending instead of starting an overlapping write.
    /// </summary>
    private bool savePending;
    /// <summary>
    /// DateTime ticks taken when the save is posted; OnSaveComplete uses it to measure how long the
    /// save took.
    /// </summary>
    private long lastSave;

    /// <summary>
    /// Records a season and weather together with the world tick at which they began. Tick fills
    /// TickSeasons so consumers can apply each season change that fell inside a single multi-tick
    /// step.
    /// </summary>
    public struct TickSeason
    {
      public Season Season;
      public WeatherEffects Weather;
      public UInt32 StartTime;
      public TickSeason(Season season, WeatherEffects weather, uint startTime)
      {
        Season = season;
        Weather = weather;
        StartTime = startTime;
      }
    }
    /// <summary>
    /// Cleared at the start of every Tick. Its first entry is always the state before that tick.
    /// </summary>
    private List<TickSeason> tickSeasons = new List<TickSeason>();

    /// <summary>
    /// Result of Save. None only means the job was posted; write errors arrive later through
    /// OnSaveError.
    /// </summary>
    public enum SaveError
    {
      None,
      NotLocal,
      SavePending,
      NoManager,
      NoStorage,
    }

    /// <summary>
    /// The constructor is private, so instances come only from InitializeFarm, LoadFarm and
    /// FromBinary. Each resource storage starts with the values 0 and 20, and the chunk cells stay
    /// null until one of those paths fills them.
    /// </summary>
    private FarmData()
    {
      chunks = new FarmChunk[GameGlobals.FarmChunkSize.x, GameGlobals.FarmChunkSize.y];

      resources = new List<FarmResourceStorage>((int)FarmResourceType.Count);
      itemExperience = new Dictionary<HarvestItemDefinition, Experience>();
      recipeExperience = new Dictionary<RecipeDefinition, Experience>();
      buildings = new List<BaseBuilding>();
      animalFields = new List<AnimalField>();
      ponds = new List<Pond>();
      activeQuests = new List<Quest>((int)QuestLengths.Count);

      for (int i = 0; i < (int)FarmResourceType.Count; i++)
      {
        resources.Add(new FarmResourceStorage((FarmResourceType)i, 0, 20));
      }
    }

    #region Properties
    public bool IsLocal
    {
      get { return localHeader != null; }
    }

    public FarmMoney Money
    {
      get { return money; }
    }

    public Experience Experience
    {
      get { return experience; }
    }

    /// <summary>
    /// Indexes by the enum value. A value at or above FarmResourceType.Count would be out of range.
    /// </summary>
    public FarmResourceStorage GetResource(FarmResourceType resource)
    {
      return resources[(int)resource];
    }

    public int VersionBeingLoaded
    {
      get { return versionBeingLoaded; }
    }
    #endregion

    #region Actions

    public event ActionPerformedHandler OnActionPerformed;
    public event HouseActionPerformedHandler OnHouseActionPerformed;
    public event Action<byte, PlayerPermissions> OnPlayerPermissionsChanged;
    public event Action OnPermissionsChanged;
    /// <summary>
    /// OnSave is raised after every completed save job, including failed ones. OnSaveError is
    /// raised before it when there was an exception.
    /// </summary>
    public event System.Action OnSave;
    public event Action<Exception> OnSaveError;
    #endregion

    #region ItemLevel
    public Dictionary<HarvestItemDefinition, Experience> ItemExperience
    {
      get { return itemExperience; }
    }

    /// <summary>
    /// Returns 1 for a crop that has never been harvested, because no Experience entry exists for
    /// it yet.
    /// </summary>
    public uint GetItemLevel(HarvestItemDefinition crop)
    {
      Experience experience;
      if (itemExperience.TryGetValue(crop, out experience))
      {
        return experience.Level;
      }
      return 1;
    }

    public float GetItemLevelProgress(HarvestItemDefinition crop)
    {
      Experience experience;
      if (itemExperience.TryGetValue(crop, out experience))
      {
        return experience.Progress;
      }
      return 0;
    }

    /// <summary>
    /// Creates the crop's Experience on the first harvest, using the crop's own function and level
    /// cap. Earn returns true on a level-up, and OnItemLevelUp is raised inside the lock, while
    /// OnItemHarvested is raised outside it with the amount cast to int.
    /// </summary>
    public void ItemHarvested(HarvestItemDefinition crop, PlayerScript player, uint amount = 1)
    { 
      lock (this) {
        Experience experience;
        if (!itemExperience.TryGetValue (crop, out experience)) {
          experience = new Experience (crop.ExperienceFunction, crop.LevelCap);
          itemExperience.Add (crop, experience);
        }

        if (experience.Earn (amount)) {
          if (OnItemLevelUp != null) {
            OnItemLevelUp (crop, experience);
          }
        }
      }
      if (OnItemHarvested != null)
      {
        OnItemHarvested(crop, (int)amount, player);
      }
    }
    #endregion
    #region RecipeLevel
    public Dictionary<RecipeDefinition, Experience> RecipeExperience
    {
      get { return recipeExperience; }
    }

    public uint GetRecipeLevel(RecipeDefinition crop)
    {
      Experience experience;
      if (recipeExperience.TryGetValue(crop, out experience))
      {
        return experience.Level;
      }
      return 1;
    }

    public float GetRecipeLevelProgress(RecipeDefinition crop)
    {
      Experience experience;
      if (recipeExperience.TryGetValue(crop, out experience))
      {
        return experience.Progress;
      }
      return 0;
    }

    /// <summary>
    /// Works like ItemHarvested but always earns exactly 1 point per call, and it uses the recipe's
    /// own experience function and level cap.
    /// </summary>
    public void RecipeComplete(RecipeDefinition crop, PlayerScript player)
    {
      lock (this) {
        Experience experience;
        if (!recipeExperience.TryGetValue (crop, out experience)) {
          experience = new Experience (crop.ExperienceFunction, crop.LevelCap);
          recipeExperience.Add (crop, experience);
        }

        if (experience.Earn (1)) {
          if (OnRecipeLevelUp != null) {
            OnRecipeLevelUp (crop, experience);
          }
        }
      }
      if (OnRecipeHarvested != null)
      {
        OnRecipeHarvested(crop, player);
      }
    }
    #endregion

    #region DLC

    /// <summary>
    /// Checks if the local player owns the dlc or if the farm has been bought with the dlc.
    /// </summary>
    /// <param name="dlc">The DLC to check for.</param>
    /// <returns>True if the local player owns the dlc or the farm has been bought with the dlc.</returns>
    public bool CheckDLC(GameDLCs dlc)
    {
      if (ownerDLCs.Contains(dlc))
      {
        return true;
      }
      // When the farm's record doesn't list the DLC, ownership by the local FarmManager is enough.
      return FarmManager.Instance.OwnsDLC(dlc);
    }

    /// <summary>
    /// Checks if the farm has been bought with the dlc
    /// </summary>
    /// <param name="dlc">The DLC to check for.</param>
    /// <returns>True if the farm has been bought with the dlc.</returns>
    public bool CheckOwnerDLC(GameDLCs dlc)
    {
      return ownerDLCs.Contains(dlc);
    }
    #endregion

    #region Requirement Checks
    /// <summary>
    /// Checks run in this order, and the first failure decides the result: DLC, event lock, farm
    /// level, item levels. Secret items report SecretLocked for level failures but still report
    /// Locked_DLC and Locked_Event. For example, a secret item with MinLevel 5 on a level 3 farm
    /// returns SecretLocked.
    /// </summary>
    public UnlockState IsUnlocked(ShopItemDefinition definition)
    {
      if (definition.RequiresDLC && !CheckDLC(definition.RequiredDLC))
      {
        return UnlockState.Locked_DLC;
      }
      if (FarmManager.Instance.IsLockedEvent(definition))
      {
        return UnlockState.Locked_Event;
      }
      if (experience.Level < definition.MinLevel)
      {
        return definition.IsSecret ? UnlockState.SecretLocked : UnlockState.Locked_Level;
      }
      if (definition.ItemLevelRequirements != null && definition.ItemLevelRequirements.Count > 0)
      {
        foreach (var requirement in definition.ItemLevelRequirements)
        {
          if (GetItemLevel(requirement.Item) < requirement.Level)
          {
            return definition.IsSecret ? UnlockState.SecretLocked : UnlockState.Locked_ItemLevel;
          }
        }
      }
      return UnlockState.Unlocked;
    }

    /// <summary>
    /// Follows the same order as the shop version, but ignores secrecy and checks recipe levels
    /// through GetRecipeLevel.
    /// </summary>
    public UnlockState IsUnlocked(RecipeDefinition definition)
    {
      if (definition.RequiresDLC && !CheckDLC(definition.RequiredDLC))
      {
        return UnlockState.Locked_DLC;
      }
      if (FarmManager.Instance.IsLockedEvent(definition))
      {
        return UnlockState.Locked_Event;
      }
      if (experience.Level < definition.MinLevel)
      {
        return UnlockState.Locked_Level;
      }
      if (definition.RecipeLevelRequirements != null && definition.RecipeLevelRequirements.Count > 0)
      {
        foreach (var requirement in definition.RecipeLevelRequirements)
        {
          if (GetRecipeLevel(requirement.Item) < requirement.Level)
          {
            return UnlockState.Locked_ItemLevel;
          }
        }
      }
      return UnlockState.Unlocked;
    }

    #endregion

    #region Quests
    public List<Quest> ActiveQuests
    {
      get { return activeQuests; }
    }

    public Quest PinnedQuest
    {
      get { return pinnedQuest; }
    }

    public FastRandom FarmRandom
    {
      get { return farmRandom; }
    }

    /// <summary>
    /// Pays out quests that are already complete without adding progress; FromJson calls it after
    /// the offline Tick. Rewards go to the farm only, with a null player and no experience boost.
    /// </summary>
    public void CheckQuestProgress()
    {
      tempCompletedQuestList.Clear();

      for (int i = 0; i < activeQuests.Count; i++)
      {
        var quest = activeQuests[i];
        if (quest.Complete)
        {
          Debug.Log("Quest Complete!");
          EarnMoney(quest.RewardMoney, null);
          EarnXp(quest.RewardExperience, null, false);
          tempCompletedQuestList.Add(quest);
          if (OnQuestComplete != null)
          {
            OnQuestComplete(quest);
          }
        }
      }

      for (int i = 0; i < tempCompletedQuestList.Count; i++)
      {
        Quest completedQuest = tempCompletedQuestList[i];
        Quest newQuest;
        lock (this)
        {
          // The replacement is generated while the completed quest is still in activeQuests, and
          // that list is passed to Quest.GenerateQuest.
          newQuest = GenerateNewQuest(completedQuest.Length);
          activeQuests.Remove(completedQuest);
          if (pinnedQuest == completedQuest)
          {
            pinnedQuest = null;
          }
          activeQuests.Add(newQuest);
        }
        if (OnNewQuest != null)
        {
          OnNewQuest(newQuest);
        }
      }
    }

    /// <summary>
    /// Adds harvested progress to every active quest, raising OnQuestProgress for each quest that
    /// accepted it, then pays out and replaces completed quests in a second loop, as the
    /// parameterless overload does.
    /// </summary>
    public void CheckQuestProgress(PlayerScript player, HarvestItemDefinition item, uint amount = 1)
    {
      tempCompletedQuestList.Clear();

      for (int i = 0; i < activeQuests.Count; i++)
      {
        var quest = activeQuests[i];
        if (quest.CheckProgress(item, amount))
        {
          if (OnQuestProgress != null)
          {
            OnQuestProgress(quest, item);
          }
          if (quest.Complete)
          {
            Debug.Log("Quest Complete!");
            EarnMoney(quest.RewardMoney, null);
            EarnXp(quest.RewardExperience, null, false);
            tempCompletedQuestList.Add(quest);
            if (OnQuestComplete != null)
            {
              OnQuestComplete(quest);
            }
          }
        }
      }

      for (int i = 0; i < tempCompletedQuestList.Count; i++)
      {
        Quest completedQuest = tempCompletedQuestList[i];
        Quest newQuest;
        lock (this)
        {
          newQuest = GenerateNewQuest(completedQuest.Length);
          activeQuests.Remove(completedQuest);
          activeQuests.Add(newQuest);
          if (pinnedQuest == completedQuest)
          {
            pinnedQuest = null;
          }
        }
        if (OnNewQuest != null)
        {
          OnNewQuest(newQuest);
        }
      }

      // Event progress is forwarded only from the farm that owns the data, or when the acting
      // player is not remote, so the same harvest is not counted by more than one client.
      if (IsLocal || (player != null && !player.IsRemote))
      {
        FarmManager.Instance.CheckEventProgress(item, amount);
      }
    }

    /// <summary>
    /// Draws from farmRandom, whose seed is saved with the farm, so quest generation continues the
    /// same sequence after a reload.
    /// </summary>
    private Quest GenerateNewQuest(QuestLengths questLength)
    {
      return Quest.GenerateQuest(questLength, farmRandom, this, activeQuests);
    }

    /// <summary>
    /// Returns the first active quest with that length. FromBinary uses it to resolve the pinned
    /// quest, which the stream stores only by length.
    /// </summary>
    public Quest GetQuest(QuestLengths questLength)
    {
      foreach (var quest in activeQuests)
      {
        if (quest.Length == questLength)
        {
          return quest;
        }
      }
      return null;
    }

    /// <summary>
    /// Requires Full permission and enforces a cooldown of 82800 world ticks. For example, a quest
    /// abandoned at tick 100000 can't be abandoned again at tick 150000, because the difference is
    /// 50000.
    /// </summary>
    public bool CanAbandonQuest(PlayerScript player, out FailedActionReason failReason)
    {
      if (!CheckPermissions(player, PlayerPermissions.Full, out failReason))
      {
        return false;
      }
      if (lastAbandonedQuest != 0 && worldTicks - lastAbandonedQuest < 82800u)
      {
        failReason = FailedActionReason.NotReady;
        return false;
      }
      failReason = FailedActionReason.None;
      return true;
    }

    /// <summary>
    /// Does nothing for a quest that is not active. It performs no permission or cooldown check of
    /// its own; those are in CanAbandonQuest. It stamps lastAbandonedQuest so the cooldown starts
    /// now.
    /// </summary>
    public void AbandonQuest(Quest quest)
    {
      if (activeQuests.Contains(quest))
      {
        Quest newQuest;
        lock (this)
        {
          if (pinnedQuest == quest)
          {
            pinnedQuest = null;
          }
          activeQuests.Remove(quest);
          newQuest = GenerateNewQuest(quest.Length);
          activeQuests.Add(newQuest);
          lastAbandonedQuest = worldTicks;
        }

        if (OnNewQuest != null)
        {
          OnNewQuest(newQuest);
        }
      }
    }

    /// <summary>
    /// Pinning needs only Full permission; it has no cooldown.
    /// </summary>
    public bool CanPinQuests(PlayerScript player, out FailedActionReason failReason)
    {
      if (!CheckPermissions(player, PlayerPermissions.Full, out failReason))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Replaces any existing pin without raising OnQuestUnpinned. Quests that are not active are
    /// ignored.
    /// </summary>
    public void PinQuest(Quest quest)
    {
      if (activeQuests.Contains(quest))
      {
        lock (this)
        {
          pinnedQuest = quest;
        }
        if (OnQuestPinned != null)
        {
          OnQuestPinned(quest);
        }
      }
    }

    /// <summary>
    /// OnQuestUnpinned is raised only when a quest was actually pinned.
    /// </summary>
    public void UnpinQuest()
    {
      if (pinnedQuest != null)
      {
        lock (this)
        {
          pinnedQuest = null;
        }
        if (OnQuestUnpinned != null)
        {
          OnQuestUnpinned();
        }
      }
    }

    /// <summary>
    /// Adds quests until the count reaches GameGlobals.QuestCount for the current farm level. Each
    /// new quest takes the first QuestLengths value not used by any active quest, and the check
    /// sees quests added earlier in the same loop. If every length is already used, VeryShort is
    /// kept. For example, with a limit of 3 and one VeryShort quest, the next two lengths in enum
    /// order are added.
    /// </summary>
    private void CheckNewQuests(uint farmLevel)
    {
      int numberOfQuests = activeQuests.Count;
      int maxQuests = GameGlobals.QuestCount(experience.Level);
      for (int i = numberOfQuests; i < maxQuests; i++)
      {
        QuestLengths questLength = QuestLengths.VeryShort;
        for (QuestLengths j = QuestLengths.VeryShort; j < QuestLengths.Count; j++)
        {
          bool found = false;
          for (int k = 0; k < activeQuests.Count; k++)
          {
            if (activeQuests[k].Length == j)
            {
              found = true;
              break;
            }
          }
          if (!found)
          {
            questLength = j;
            break;
          }
        }
        Quest quest;
        lock (this)
        {
          quest = GenerateNewQuest(questLength);
          activeQuests.Add(quest);
        }
        if (OnNewQuest != null)
        {
          OnNewQuest(quest);
        }
      }
    }

    /// <summary>
    /// Only harvest items can be quest items. Quest items that are already complete are skipped,
    /// and the match compares definitions by reference.
    /// </summary>
    public bool IsQuestItem(FarmItemDefinition item)
    {
      if (!(item is HarvestItemDefinition))
        return false;

      foreach (var quest in activeQuests)
      {
        foreach (var questItem in quest.QuestItems)
        {
          if (questItem.Complete)
            continue;

          if (questItem.ShopItem == item)
            return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Same search as the overload above, but it also returns the first matching open quest item so
    /// the caller can read RequiredAmount and Progress.
    /// </summary>
    public bool IsQuestItem(FarmItemDefinition item, out Quest.QuestItem questItem)
    {
      questItem = null;
      if (!(item is HarvestItemDefinition))
        return false;

      foreach (var quest in activeQuests)
      {
        foreach (var qi in quest.QuestItems)
        {
          if (qi.Complete)
            continue;

          if (qi.ShopItem == item)
          {
            questItem = qi;
            return true;
          }
        }
      }
      return false;
    }

    #endregion

    #region Events
    public event Action<FarmMoney, FarmMoney, bool, PlayerScript> OnMoneyChange;
    public event Action<Experience> OnLevelUp;
    public event Action<HarvestItemDefinition, Experience> OnItemLevelUp;
    public event Action<RecipeDefinition, Experience> OnRecipeLevelUp;
    public event Action<RecipeDefinition, PlayerScript> OnRecipeHarvested;
    public event Action<Experience> OnExperienceChange;
    public event Action<FarmChunk> OnChunkUnlocked;
    public event Action<BaseBuilding> OnBuildingPlaced;
    public event Action<BaseBuilding> OnBuildingRemoved;
    public event Action<AnimalField> OnAnimalFieldPlaced;
    public event Action<AnimalField> OnAnimalFieldRemoved;
    public event Action<AnimalField> OnAnimalFieldUpdated;
    public event Action<HarvestItemDefinition, int, PlayerScript> OnItemHarvested;
    public event Action<Pond> OnPondPlaced;
    public event Action<Pond> OnPondRemoved;
    public event Action<Pond> OnPondUpdated;
    public event Action<Pond, PlayerScript, int> OnPondHarvested;

    public event Action<Quest> OnQuestComplete;
    public event Action<Quest> OnNewQuest;
    public event Action<Quest> OnQuestPinned;
    public event Action OnQuestUnpinned;
    public event Action<Quest, FarmItemDefinition> OnQuestProgress;

    #endregion

    #region Welcome message

    /// <summary>
    /// A null item is ignored. The check runs outside the lock and only the write runs inside it.
    /// </summary>
    public void SetVisitedItem(ItemDefinition item)
    {
      if (item == null)
        return;

      if (!viewedItems.ContainsKey(item))
      {
        lock (this)
        {
          viewedItems[item] = true;
        }
      }
    }

    /// <summary>
    /// Marks every item whose MinLevel is at or below the given level as visited, across all shop,
    /// house item, house material and recipe categories. The loops depend on enum order; for shop
    /// items, every type from Crop up to but not including InternalBuilding is covered.
    /// InitializeFarm calls it with level 1 and FromBinary with the loaded farm level.
    /// </summary>
    void InitVisitedItems(uint level)
    {
      for (ShopItemType type = ShopItemType.Crop; type < ShopItemType.InternalBuilding; type++)
      {
        foreach (FarmItemDefinition def in ShopManager.GetItemEnum(type))
        {
          if (def.MinLevel <= level)
          {
            SetVisitedItem(def);
          }
        }
      }

      for (HouseItemType type = HouseItemType.Tools; type < HouseItemType.Count; type++)
      {
        foreach (HouseItemDefinition def in ShopManager.GetHouseItemEnum(type))
        {
          if (def.MinLevel <= level)
          {
            SetVisitedItem(def);
          }
        }
      }

      for (HouseMaterialType type = HouseMaterialType.Wall; type < HouseMaterialType.Count; type++)
      {
        foreach (HouseRoomMaterialDefinition def in ShopManager.GetHouseMaterialEnum(type))
        {
          if (def.MinLevel <= level)
          {
            SetVisitedItem(def);
          }
        }
      }

      for (RecipeTypes type = RecipeTypes.Food; type < RecipeTypes.Count; type++)
      {
        foreach (RecipeDefinition def in ShopManager.GetRecipeEnum(type))
        {
          if (def.MinLevel <= level)
          {
            SetVisitedItem(def);
          }
        }
      }
    }

    public bool IsItemVisited(ItemDefinition item)
    {
      return viewedItems.ContainsKey(item);
    }

    public WelcomeMessage WelcomeMessage
    {
      get { return welcomeMessage; }
    }

    public void SetWelcomeMessage(WelcomeMessage message)
    {
      lock (this)
      {
        welcomeMessage = message;
      }
    }
    #endregion

    #region FarmHeader

    public LocalFarmHeader LocalFarmHeader
    {
      get { return localHeader; }
    }

    public FarmHeader FarmHeader
    {
      get { return farmHeader; }
    }

    /// <summary>
    /// Sets only farmHeader; localHeader is left unchanged, so IsLocal stays as it was.
    /// </summary>
    public void SetHeader(FarmHeader header)
    {
      farmHeader = header;
    }

    #endregion

    #region Chunk

    public FarmChunk[,] Chunks
    {
      get { return chunks; }
    }

    /// <summary>
    /// Centre cell of the chunk grid, using integer division; a 5 by 5 grid gives index (2, 2).
    /// InitializeRandom gives this cell the initial chunk and unlocks it.
    /// </summary>
    public FarmChunk DefaultChunk
    {
      get { return chunks[GameGlobals.FarmChunkSize.x / 2, GameGlobals.FarmChunkSize.y / 2]; }
    }

    /// <summary>
    /// With a spawn point, the position is the spawn point's world position plus a fixed offset and
    /// a random jitter scaled by SpawnPointPositionSize. The offset is turned by Rotation quarter
    /// turns, and the returned yaw is -Rotation·π/2 radians; Rotation 1, for example, gives -π/2.
    /// Without a spawn point, the position is the default chunk's base position plus (1, 0, 1) and
    /// the rotation is 0. The jitter means repeated calls give different positions.
    /// </summary>
    public void GetDefaultStartPosition(out Vector3 position, out float rotation)
    {
      var spawnPoint = GetSpawnPoint();
      if (spawnPoint != null)
      {
        position = spawnPoint.WorldPosition;
        Vector2 offset = GameGlobals.SpawnPointPositionOffset + Vector2.Scale(GameMath.RandomVector2(-0.5f, 0.5f), GameGlobals.SpawnPointPositionSize);
        offset = GameMath.RotateVector(offset, spawnPoint.Rotation * Mathf.PI * 0.5f);
        position += GameMath._X0Y(offset);

        rotation = -spawnPoint.Rotation * Mathf.PI * 0.5f;
      }
      else
      {
        position = GameMath._X0Y(DefaultChunk.BaseChunkPosition)
          + new Vector3(1, 0, 1);
        rotation = 0;
      }
    }
    #endregion

    #region Building

    public List<BaseBuilding> Buildings
    {
      get { return buildings; }
    }

    /// <summary>
    /// Linear scan over all buildings by id.
    /// </summary>
    public BaseBuilding GetBuilding(uint id)
    {
      foreach (var building in buildings)
      {
        if (building.Id == id)
        {
          return building;
        }
      }
      return null;
    }

    /// <summary>
    /// Matches building ids first, then searches inside each house for furniture with that id. A
    /// building whose id matches but which doesn't implement IGestureLocation gives null, because
    /// of the as cast.
    /// </summary>
    public IGestureLocation GetGestureLocation(uint id)
    {
      foreach (var building in buildings)
      {
        if (building.Id == id)
          return building as IGestureLocation;

        if (building is HouseBuilding)
        {
          var house = building as HouseBuilding;
          var furniture = house.HouseData.GetFurniture(id);

          if (furniture != null)
            return furniture as IGestureLocation;
        }
      }
      return null;
    }

    /// <summary>
    /// Returns the first internal building whose definition type is SpawnPoint, or null when the
    /// farm has none.
    /// </summary>
    public InternalBuilding GetSpawnPoint()
    {
      for (int i = 0; i < buildings.Count; i++)
      {
        if (buildings[i] is InternalBuilding)
        {
          if ((buildings[i].Definition as InternalBuildingDefinition).InternalType == InternalBuildingTypes.SpawnPoint)
          {
            return buildings[i] as InternalBuilding;
          }
        }
      }
      return null;
    }

    #endregion

    #region Animal Field

    public List<AnimalField> AnimalFields
    {
      get { return animalFields; }
    }

    public AnimalField GetAnimalField(uint id)
    {
      foreach (var animal in animalFields)
      {
        if (animal.Id == id)
        {
          return animal;
        }
      }
      return null;
    }
    #endregion

    #region Pond
    public List<Pond> Ponds
    {
      get { return ponds; }
    }

    public Pond GetPond(uint id)
    {
      foreach (var pond in ponds)
      {
        if (pond.Id == id)
        {
          return pond;
        }
      }
      return null;
    }
    #endregion

    #region Tile
    /// <summary>
    /// Returns null when the tile's chunk index lies outside the grid; everything else is handled
    /// by FarmChunk.GetTile.
    /// </summary>
    public FarmTile GetTile(FarmTileId tileId)
    {
      FarmChunk chunk = GetChunk(tileId.Chunk);
      if (chunk == null)
      {
        return null;
      }
      return chunk.GetTile(tileId.ChunkTile);
    }

    /// <summary>
    /// Walks every fence in every chunk. Each irrigation fence marks the tile it is stored on and
    /// the tile across the fence, found with GetOrientationOffset. It only sets the flag and never
    /// clears it, and FromJson and FromBinary call it once after the grid is rebuilt.
    /// </summary>
    private void UpdateIrrigation()
    {
      FarmChunk chunk;
      var cs = chunks;
      for (int i = 0, width = cs.GetLength(0), height = cs.GetLength(1); i < width; i++)
      {
        for (int j = 0; j < height; j++)
        {
          chunk = cs[i, j];
          for (int x = 0; x < GameGlobals.ChunkSize.x; x++)
          {
            for (int y = 0; y < GameGlobals.ChunkSize.y; y++)
            {
              for (FenceOrientation orientation = FenceOrientation.Horizontal; orientation <= FenceOrientation.Vertical; orientation++)
              {
                var localChunktTile = new Int2(x, y);
                FarmFence fence = chunk.GetFence(localChunktTile, orientation);
                if (fence != null)
                {
                  if (fence.Definition.IsIrrigation)
                  {
                    FarmTile tile = GetTile(fence.TileId);
                    if (tile != null)
                    {
                      tile.SetIrrigated();
                    }

                    tile = GetTile(fence.TileId + BorderHelper.GetOrientationOffset(orientation));
                    if (tile != null)
                    {
                      tile.SetIrrigated();
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    public bool CheckTileIrrigation(FarmTileId tileId)
    {
      //Check all sides for an irrigation fence
      FarmFence fence;
      //Left
      fence = GetFence(tileId, FenceOrientation.Vertical);
      // Fences are stored on a tile's left (vertical) and bottom (horizontal) edges. The right and
      // top edges are read from the neighbours at tileId + Right and tileId + Up, matching
      // GetFencePos.
      if (fence != null && fence.Definition.IsIrrigation)
      {
        return true;
      }
      //Bottom
      fence = GetFence(tileId, FenceOrientation.Horizontal);
      if (fence != null && fence.Definition.IsIrrigation)
      {
        return true;
      }
      //Right
      fence = GetFence(tileId + Int2.Right, FenceOrientation.Vertical);
      if (fence != null && fence.Definition.IsIrrigation)
      {
        return true;
      }
      //Top
      fence = GetFence(tileId + Int2.Up, FenceOrientation.Horizontal);
      if (fence != null && fence.Definition.IsIrrigation)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Returns a tile that exists next to the fence. It prefers the tile the fence is stored on,
    /// reporting Left for vertical fences or Bottom for horizontal ones. When that tile is missing,
    /// as for fences stored past the last chunk, it steps to the tile on the left or below and
    /// reports Right or Top. An error is logged when both tiles are missing.
    /// </summary>
    public FarmTile GetFenceSafeTile(FarmFence fence, out Border border)
    {
      FarmTile tile = GetTile(fence.TileId);
      if (tile != null)
      {
        border = (fence.Orientation == FenceOrientation.Vertical) ? Border.Left : Border.Bottom;
        return tile;
      }
      Int2 offset;
      switch (fence.Orientation)
      {
        case FenceOrientation.Vertical:
          border = Border.Right;
          offset = Int2.Left;
          break;
        default:
          border = Border.Top;
          offset = Int2.Down;
          break;
      }
      tile = GetTile(fence.TileId + offset);
      if (tile == null)
      {
        Debug.LogError("No Safe tile found for fence!");
      }
      return tile;
    }

    /// <summary>
    /// Starts from a tile position and border rather than a fence. If pos itself exists it is
    /// returned with the same border. Otherwise, for a Left or Bottom border (fence stored at pos)
    /// it steps left or down and reports Right or Top. For a Right or Top border it moves to the
    /// neighbour holding the fence and reports the opposite border; pos missing with border Top,
    /// for example, gives pos + Up and Bottom.
    /// </summary>
    public FarmTile GetFenceSafeTile(FarmTileId pos, Border border, out Border safeBorder)
    {
      FarmTile tile = GetTile(pos);
      if (tile != null)
      {
        safeBorder = border;
        return tile;
      }
      FarmTileId fencePos;
      FenceOrientation orientation;
      bool flip;
      GetFencePos(pos, border, out fencePos, out orientation, out flip);
      if (fencePos == pos)
      {
        Int2 offset;
        switch (orientation)
        {
          case FenceOrientation.Vertical:
            border = Border.Right;
            offset = Int2.Left;
            break;
          default:
            border = Border.Top;
            offset = Int2.Down;
            break;
        }

        fencePos += offset;
      }
      else
      {
        border = BorderHelper.GetOpposite(border);
      }

      tile = GetTile(fencePos);
      safeBorder = border;
      if (tile == null)
      {
        Debug.LogError("No Safe tile found for fence!");
      }
      return tile;
    }

    /// <summary>
    /// Converts a tile edge into the single stored form: vertical fences sit on the left edge of
    /// their tile and horizontal fences on the bottom edge. Right and Top are mapped to the
    /// neighbour on that side and set flip to true so placement can keep the facing relative to the
    /// tile the fence is stored on. Any value other than the four borders is treated as Left.
    /// </summary>
    public void GetFencePos(FarmTileId tilePos, Border border, out FarmTileId fencePos, out FenceOrientation orientation, out bool flip)
    {
      switch (border)
      {
        case Border.Left:
        default:
          fencePos = tilePos;
          orientation = FenceOrientation.Vertical;
          flip = false;
          break;
        case Border.Bottom:
          fencePos = tilePos;
          orientation = FenceOrientation.Horizontal;
          flip = false;
          break;
        case Border.Right:
          fencePos = tilePos + Int2.Right;
          orientation = FenceOrientation.Vertical;
          flip = true;
          break;
        case Border.Top:
          fencePos = tilePos + Int2.Up;
          orientation = FenceOrientation.Horizontal;
          flip = true;
          break;
      }
    }

    public FarmFence GetFence(FarmTileId tileId, Border border)
    {
      FarmTileId fencePos;
      FenceOrientation orientation;
      bool flip;
      GetFencePos(tileId, border, out fencePos, out orientation, out flip);
      return GetFence(fencePos, orientation);
    }

    /// <summary>
    /// Fences on the far right or top edge of the grid have tile ids one chunk past the last one.
    /// Such ids are moved back into the last chunk, with a local index raised by ChunkSize. For
    /// example, a tile in chunk column N with local x 0, where N equals FarmChunkSize.x, becomes
    /// chunk N-1 with local x ChunkSize.x.
    /// </summary>
    public FarmFence GetFence(FarmTileId tileId, FenceOrientation orientation)
    {
      Int2 chunk = tileId.Chunk;
      Int2 chunkTile = tileId.ChunkTile;
      if (chunk.x >= GameGlobals.FarmChunkSize.x)
      {
        chunk.x--;
        chunkTile.x += GameGlobals.ChunkSize.x;
      }
      if (chunk.y >= GameGlobals.FarmChunkSize.y)
      {
        chunk.y--;
        chunkTile.y += GameGlobals.ChunkSize.y;
      }

      FarmChunk farmChunk = GetChunk(chunk);
      if (farmChunk == null)
      {
        return null;
      }
      return farmChunk.GetFence(chunkTile, orientation);
    }

    public bool HasTileDefinition(FarmTileId tileId, out TileDefinition definition)
    {
      FarmChunk chunk = GetChunk(tileId.Chunk);
      if (chunk == null)
      {
        definition = null;
        return false;
      }
      return chunk.Definition.HasTile(tileId.ChunkTile, out definition);
    }

    public float GetTileHeight(FarmTileId tileId)
    {
      FarmChunk chunk = GetChunk(tileId.Chunk);
      if (chunk == null)
      {
        return 0f;
      }
      return chunk.Definition.GetTileHeight(tileId.ChunkTile);
    }

    public TileDefinition GetTileDefinition(FarmTileId tileId)
    {
      FarmChunk chunk = GetChunk(tileId.Chunk);
      if (chunk == null)
      {
        return null;
      }
      return chunk.Definition.GetTileDefinition(tileId.ChunkTile);
    }
    #endregion

    #region Chunk
    /// <summary>
    /// Counts by scanning the whole grid on every call, and relies on every chunk cell being
    /// filled.
    /// </summary>
    public uint UnlockedChunks
    {
      get
      {
        uint unlocked = 0;
        int width = GameGlobals.FarmChunkSize.x;
        int height = GameGlobals.FarmChunkSize.y;
        for (int x = 0; x < width; x++)
        {
          for (int y = 0; y < height; y++)
          {
            if (chunks[x, y].IsUnlocked)
            {
              unlocked++;
            }
          }
        }
        return unlocked;
      }
    }
    #endregion

    #region Seasons

    public Season CurrentSeason
    {
      get { return currentSeason; }
    }

    public WeatherEffects CurrentWeather
    {
      get { return currentWeather; }
    }

    public event Action<Season, WeatherEffects> OnSeasonChange;

    public uint NextSeasonChange
    {
      get { return nextSeasonChange; }
    }

    /// <summary>
    /// Remaining ticks divided by the 1020-tick season length. A new farm starts with
    /// nextSeasonChange 510 at tick 0, which gives 1 - 510/1020 = 0.5; the subtraction is done in
    /// uint before the float division.
    /// </summary>
    public float SeasonProgress
    {
      get { return 1f - (nextSeasonChange - worldTicks) / 1020f; }
    }
    #endregion

    public uint WorldTicks
    {
      get { return worldTicks; }
    }

    public long LastTickTime
    {
      get { return lastTickTime; }
    }

    public uint LastAbandonedQuest
    {
      get { return lastAbandonedQuest; }
    }

    /// <summary>
    /// Post-increment under the lock: the first call returns 1 and later calls count upward.
    /// </summary>
    public uint GetNextBuildingId()
    {
      lock (this)
      {
        return nextBuildingId++;
      }
    }

    /// <summary>
    /// Returns the smallest non-negative index not used by any teleport building, rescanning the
    /// list for each candidate. Indices {0, 1, 3}, for example, give 2.
    /// </summary>
    public uint GetNextTeleportIndex()
    {
      uint nextIndex = 0;
      bool indexFound = false;
      do
      {
        indexFound = false;
        foreach (var building in buildings)
        {
          var bu = building as Building;
          if (bu == null)
            continue;
          if (bu.Definition.Interaction != BuildingDefinition.BuildingInteractions.Teleport)
            continue;
          if (bu.TeleportIndex == nextIndex)
          {
            indexFound = true;
            break;
          }
        }
        if (indexFound)
          nextIndex++;
      } while (indexFound);

      return nextIndex;
    }

    public List<TickSeason> TickSeasons
    {
      get { return tickSeasons; }
    }

    /// <summary>
    /// The player receives the raw xp; the farm receives it multiplied by FarmExperienceBoost when
    /// applyBoost is set. A level-up pays the LevelUpReward for the new level, tops up the quest
    /// list and raises OnLevelUp inside the lock. The return value is the amount credited to the
    /// farm; xp 10 with boost 2, for example, gives the player 10 and returns 20.
    /// </summary>
    public uint EarnXp(uint xp, PlayerScript player, bool applyBoost = true)
    {
      lock (this) {
        if (player != null) {
          player.EarnXp (xp);
          if (applyBoost) {
            xp *= player.FarmExperienceBoost;
          }
        }

        if (experience.Earn (xp)) {
          EarnMoney (GameGlobals.LevelUpReward (experience.Level), null);
          CheckNewQuests (experience.Level);
          if (OnLevelUp != null) {
            OnLevelUp (experience);
          }
        }
      }
      if (OnExperienceChange != null)
      {
        OnExperienceChange(experience);
      }
      return xp;
    }

    /// <summary>
    /// OnMoneyChange receives the new total, the added amount and true; TryBuy passes false for the
    /// same flag when spending.
    /// </summary>
    public void EarnMoney(FarmMoney money, PlayerScript player)
    {
      lock (this) {
        this.money += money;
      }
      if (OnMoneyChange != null)
      {
        OnMoneyChange(this.money, money, true, player);
      }
    }

    public void EarnResources(List<FarmResource> resources)
    {
      lock (this)
      {
        foreach (FarmResource resource in resources)
        {
          this.resources[(int)resource.Type].IncreaseAmount(resource.Amount);
        }
      }
    }

    public void EarnResources(FarmResource fr)
    {
      lock (this)
      {
        resources[(int)fr.Type].IncreaseAmount(fr.Amount);
      }
    }

    /// <summary>
    /// Succeeds as soon as one resource with a non-zero amount still has room. An empty list, or a
    /// list whose non-zero entries are all full, fails with StorageIsFull.
    /// </summary>
    public bool CanEarnResources(List<FarmResource> resources, out FailedActionReason failReason)
    {
      failReason = FailedActionReason.None;

      foreach (FarmResource resource in resources)
      {
        if (resource.Amount == 0)
          continue;

        if (!this.resources[(int)resource.Type].IsMaxedOut)
          return true;
      }

      failReason = FailedActionReason.StorageIsFull;
      return false;
    }

    /// <summary>
    /// Entries with amount 0 are skipped. DecreaseResourceCapacity mirrors this when a storage
    /// building is removed.
    /// </summary>
    public void IncreaseResourceCapacity(List<FarmResource> resources)
    {
      lock (this)
      {
        foreach (FarmResource resource in resources)
        {
          if (resource.Amount == 0)
            continue;

          this.resources[(int)resource.Type].IncreaseMaxValue(resource.Amount);
        }
      }
    }

    public void DecreaseResourceCapacity(List<FarmResource> resources)
    {
      lock (this)
      {
        foreach (FarmResource resource in resources)
        {
          if (resource.Amount == 0)
            continue;

          this.resources[(int)resource.Type].DecreaseMaxValue(resource.Amount);
        }
      }
    }

    /// <summary>
    /// Every entry must be covered by the stored amount, so an empty list always passes.
    /// </summary>
    public bool HasResources(List<FarmResource> resources, out FailedActionReason failReason)
    {
      foreach (FarmResource resource in resources)
      {
        if (this.resources[(int)resource.Type].Amount < resource.Amount)
        {
          failReason = FailedActionReason.NotEnoughResources;
          return false;
        }
      }
      failReason = FailedActionReason.None;
      return true;
    }

    public bool HasResources(FarmResource resource, out FailedActionReason failReason)
    {
      if (this.resources[(int)resource.Type].Amount < resource.Amount)
      {
        failReason = FailedActionReason.NotEnoughResources;
        return false;
      }
      failReason = FailedActionReason.None;
      return true;
    }

    public void PayResource(FarmResourceType resource, long amount)
    {
      lock (this)
      {
        resources[(int)resource].DecreaseAmount(amount);
      }
    }

    public void PayResources(FarmResource fr)
    {
      lock (this)
      {
        resources[(int)fr.Type].DecreaseAmount(fr.Amount);
      }
    }

    public void PayResources(List<FarmResource> resources)
    {
      lock (this)
      {
        foreach (FarmResource resource in resources)
        {
          this.resources[(int)resource.Type].DecreaseAmount(resource.Amount);
        }
      }
    }

    /// <summary>
    /// With performWork false this only validates. A fixed rate costs rate × numberOfItems nuggets
    /// and yields numberOfItems; a variable rate costs numberOfItems nuggets and yields rate ×
    /// numberOfItems. For example, fixed rate 4 with 3 items pays 12 nuggets for 3 units, while
    /// variable rate 5 with 3 items pays 3 nuggets for 15. For resource exchanges, the free space
    /// check uses numberOfItems for a fixed rate and (numberOfItems - 1) × rate + 1 otherwise.
    /// </summary>
    public bool PerformGoldExchange(PlayerScript player, Building building, bool performWork, GoldExchangeData exchangeData, int numberOfItems, out FailedActionReason failReason)
    {
      if (!CheckPermissions(player, PlayerPermissions.Full, out failReason))
      {
        return false;
      }

      bool fixedRate;
      int rate = exchangeData.GetExchangeRate(out fixedRate);
      long amountOfGold = GetResource(FarmResourceType.GoldNugget).Amount;
      int numberOfGold;
      if (fixedRate)
      {
        numberOfGold = rate * numberOfItems;
      }
      else
      {
        numberOfGold = numberOfItems;
      }

      if (amountOfGold < numberOfGold)
      {
        failReason = FailedActionReason.NotEnoughResources;
        return false;
      }

      if (exchangeData.ExchangeType == GoldExchangeData.ExchangeTypes.Resource)
      {
        long amountOfResources = GetResource(exchangeData.ResourceType).Amount;
        long maxValue = GetResource(exchangeData.ResourceType).MaxValue;
        long freeSpace = maxValue - amountOfResources;
        int earnedAmount = fixedRate ? numberOfItems : ((numberOfItems - 1) * rate) + 1;
        if (freeSpace < earnedAmount)
        {
          failReason = FailedActionReason.StorageIsFull;
          return false;
        }
      }

      // The payment and the credit happen under one lock. The money branch reports the spent gold
      // as a positive resource with decreaseResources true. The resource branch reports a list
      // holding the negative gold entry and the earned resource, with decreaseResources false.
      if (performWork)
      {
        lock (this)
        {
          var paidResource = new FarmResource(FarmResourceType.GoldNugget, numberOfGold);
          PayResources(paidResource);
          if (exchangeData.ExchangeType == GoldExchangeData.ExchangeTypes.Money)
          {
            var earnedItem = new FarmMoney(exchangeData.MoneyType, fixedRate ? numberOfItems : (rate * numberOfItems));
            EarnMoney(earnedItem, player);
            ActionPerformed(
              building.WorldPosition,
              0,
              earnedItem,
              new FarmResource(FarmResourceType.GoldNugget, numberOfGold),
              true);
          }
          else
          {
            var earnedItem = new FarmResource(exchangeData.ResourceType, fixedRate ? numberOfItems : (rate * numberOfItems));
            EarnResources(earnedItem);

            var resources = new List<FarmResource>(2);
            resources.Add(new FarmResource(FarmResourceType.GoldNugget, -numberOfGold));
            resources.Add(earnedItem);
            ActionPerformed(
              building.WorldPosition,
              0,
              default(FarmMoney),
              resources,
              false);
          }
        }
      }

      return true;
    }

    /// <summary>
    /// money.TryBuy both checks the balance and deducts it. OnMoneyChange is raised only when the
    /// purchase succeeded, with false marking a spend.
    /// </summary>
    public bool TryBuy(FarmMoney money, PlayerScript player)
    {
      bool result;
      lock (this) {
        result = this.money.TryBuy (money);
      }

      if (result && OnMoneyChange != null)
      {
        OnMoneyChange(this.money, money, false, player);
      }
      return result;
    }

    /// <summary>
    /// Builds a fresh farm, saves it to the header's slot and discards the object; later sessions
    /// load it from the file. The header receives the default start position with fuel 0 before the
    /// save. The save is posted without a backup, and its SaveError result is not checked.
    /// </summary>
    public static void InitializeFarm(LocalFarmHeader header)
    {
      var farmData = new FarmData();
      farmData.localHeader = header;
      farmData.farmHeader = header;
      farmData.InitializeRandom();
      farmData.InitVisitedItems(1);

      Vector3 position;
      float rotation;
      farmData.GetDefaultStartPosition(out position, out rotation);

      header.SetPlayerPosition(position, rotation, 0);
      farmData.Save(false);
    }

    /// <summary>
    /// The default chunk position receives the initial chunk. The other FarmChunkSize.x ×
    /// FarmChunkSize.y - 1 cells consume the random list in x-major order. bypassChunkUnlock is on
    /// while SetDefaultContent runs, because every chunk is still locked at that point; only the
    /// centre chunk is unlocked afterwards. The quest top-up runs last because it needs farmRandom.
    /// </summary>
    void InitializeRandom()
    {
      money.Set(MoneyTypes.Coins, 2000);
      money.Set(MoneyTypes.Bills, 10);
      money.Set(MoneyTypes.Medals, 0);
      money.Set(MoneyTypes.Tickets, 0);

      welcomeMessage = new WelcomeMessage();
      Int2 defaultChunkPosition = new Int2(GameGlobals.FarmChunkSize.x / 2, GameGlobals.FarmChunkSize.y / 2);
      ChunkDefinition defaultChunkDefinition = ShopManager.GetRandomInitialChunk();
      List<ChunkDefinition> randomChunks = ShopManager.GetRandomChunks(GameGlobals.FarmChunkSize.x * GameGlobals.FarmChunkSize.y - 1, null);
      int chunkIndex = 0;
      bypassChunkUnlock = true;
      for (int x = 0; x < GameGlobals.FarmChunkSize.x; x++)
      {
        for (int y = 0; y < GameGlobals.FarmChunkSize.y; y++)
        {
          Int2 chunkPos = new Int2(x, y);
          ChunkDefinition chunkDefinition;
          if (chunkPos == defaultChunkPosition)
          {
            chunkDefinition = defaultChunkDefinition;
          }
          else
          {
            chunkDefinition = randomChunks[chunkIndex++];
          }
          chunks[x, y] = new FarmChunk(chunkDefinition, this, new Int2(x, y));
          chunks[x, y].SetDefaultContent();
        }
      }
      bypassChunkUnlock = false;
      chunks[defaultChunkPosition.x, defaultChunkPosition.y].Unlock();

      currentSeason = (Season)Season.Spring;
      currentWeather = WeatherEffects.None;
      // The first season change comes after 510 ticks, half a 1020-tick season, so SeasonProgress
      // starts at 0.5.
      nextSeasonChange = 510u;
      lastDailyReward = 0;

      // Both generators start from the global random seed. The differing Randomize counts (20 and
      // 10) move them to different positions, so weather and farm rolls don't mirror each other.
      farmRandom = new FastRandom(GameMath.Random.CurrentSeed);
      farmRandom.Randomize(20);

      weatherRandom = new FastRandom(GameMath.Random.CurrentSeed);
      weatherRandom.Randomize(10);

      CheckNewQuests(experience.Level);
    }


    #region Buy

    /// <summary>
    /// A variable price depends on how many copies the farm already has, as counted by
    /// CheckItemCount. GetRecycleMoney uses one fewer: with 3 copies on the farm, for example,
    /// buying is priced at count 3 and recycling at count 2.
    /// </summary>
    public FarmMoney GetPrice(ShopItemDefinition definition)
    {
      var item = definition as FarmItemDefinition;
      if (item != null && item.VariablePrice)
      {
        int amount = CheckItemCount(item);
        return GameGlobals.GetVariablePrice(item.Price, item.VariablePriceItemCountFactor, amount);
      }
      return definition.Price;
    }

    public FarmMoney GetRecycleMoney(ShopItemDefinition definition)
    {
      var item = definition as FarmItemDefinition;
      if (item != null && item.VariablePrice)
      {
        int amount = CheckItemCount(item);
        return GameGlobals.GetVariablePrice(item.RecycleMoney, item.VariablePriceItemCountFactor, amount - 1);
      }

      return definition.RecycleMoney;
    }

    /// <summary>
    /// price is assigned before any check, so callers get it even when the result is false. The
    /// checks run in order: farm level, item levels, then money.
    /// </summary>
    private bool CanBuy(PlayerScript player, ShopItemDefinition definition, out FarmMoney price, out FailedActionReason failReason)
    {
      price = GetPrice(definition);
      if (experience.Level < definition.MinLevel)
      {
        failReason = FailedActionReason.XpLevelNeeded;
        return false;
      }
      if (definition.ItemLevelRequirements != null && definition.ItemLevelRequirements.Count > 0)
      {
        foreach (var requirement in definition.ItemLevelRequirements)
        {
          if (GetItemLevel(requirement.Item) < requirement.Level)
          {
            failReason = FailedActionReason.ItemLevelNeeded;
            return false;
          }
        }
      }
      if (!money.CanBuy(price))
      {
        failReason = FailedActionReason.NotEnoughMoney;
        return false;
      }
      failReason = FailedActionReason.None;
      return true;
    }

    /// <summary>
    /// Adds the per-farm count limit and a permission check that depends on the category. Crops use
    /// CheckQuestPermissions at Plant level and also require the current season to be in the crop's
    /// PlantSeasons flags. Flowers and all other categories need Build.
    /// </summary>
    public bool CanBuy(PlayerScript player, FarmItemDefinition definition, out FarmMoney price, out FailedActionReason failReason)
    {
      if (!CanBuy(player, (ShopItemDefinition)definition, out price, out failReason))
      {
        return false;
      }
      if (definition.ItemCountLimit > 0)
      {
        int numberOfItems = CheckItemCount(definition);
        if (numberOfItems >= (long)definition.ItemCountLimit)
        {
          failReason = FailedActionReason.TooManyItems;
          return false;
        }
      }

      switch (definition.Category)
      {
        default:
          if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
          {
            return false;
          }
          break;
        case ShopItemType.Crop:
          if (!CheckQuestPermissions(player, PlayerPermissions.Plant, definition, out failReason))
          {
            return false;
          }
          var crop = definition as CropDefinition;
          if ((crop.PlantSeasons & CurrentSeason) == 0)
          {
            failReason = FailedActionReason.IncorrectSeason;
            return false;
          }
          break;
        case ShopItemType.Flower:
          if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
          {
            return false;
          }
          break;
      }
      failReason = FailedActionReason.None;
      return true;
    }

    /// <summary>
    /// The count limit is checked inside the given house rather than across the farm, and every
    /// house item needs Full permission.
    /// </summary>
    public bool CanBuy(PlayerScript player, HouseItemDefinition definition, Logic.Farm.House.HouseData house, out FarmMoney price, out FailedActionReason failReason)
    {
      if (!CanBuy(player, (ShopItemDefinition)definition, out price, out failReason))
      {
        return false;
      }
      if (definition.ItemCountLimit > 0)
      {
        int numberOfItems = house.CheckItemCount(definition);
        if (numberOfItems >= (long)definition.ItemCountLimit)
        {
          failReason = FailedActionReason.TooManyItems;
          return false;
        }
      }
      switch (definition.Category)
      {
        default:
          if (!CheckPermissions(player, PlayerPermissions.Full, out failReason))
          {
            return false;
          }
          break;
      }
      failReason = FailedActionReason.None;
      return true;
    }

    /// <summary>
    /// Materials have no count limit; only the common checks and Full permission apply.
    /// </summary>
    public bool CanBuy(PlayerScript player, HouseRoomMaterialDefinition definition, out FarmMoney price, out FailedActionReason failReason)
    {
      if (!CanBuy(player, (ShopItemDefinition)definition, out price, out failReason))
      {
        return false;
      }
      switch (definition.Category)
      {
        default:
          if (!CheckPermissions(player, PlayerPermissions.Full, out failReason))
          {
            return false;
          }
          break;
      }
      failReason = FailedActionReason.None;
      return true;
    }

    /// <summary>
    /// Recipes have no shop price. The checks run in this order: Build permission, farm level,
    /// required recipe levels, InteractionPrice, and finally InteractionResources, which also sets
    /// failReason on failure.
    /// </summary>
    public bool CanBuy(PlayerScript player, RecipeDefinition definition, out FailedActionReason failReason)
    {
      if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
      {
        return false;
      }
      if (experience.Level < definition.MinLevel)
      {
       
        failReason = FailedActionReason.XpLevelNeeded;
        return false;
      }
      if (definition.RecipeLevelRequirements != null && definition.RecipeLevelRequirements.Count > 0)
      {
        foreach (var requirement in definition.RecipeLevelRequirements)
        {
          if (GetRecipeLevel(requirement.Item) < requirement.Level)
          {
            failReason = FailedActionReason.ItemLevelNeeded;
            return false;
          }
        }
      }
      if (!money.CanBuy(definition.InteractionPrice)){
        failReason = FailedActionReason.NotEnoughMoney;
        return false;
      }

      if (!HasResources(definition.InteractionResources, out failReason)){
        return false;
      }

      failReason = FailedActionReason.None;
      return true;
    }

    /// <summary>
    /// Buildings are counted across the whole building list, including those on locked chunks,
    /// while fences and tile contents are counted only on unlocked chunks. When the item has an
    /// ItemCountTag, anything sharing that tag is counted; otherwise only exact definition matches
    /// are.
    /// </summary>
    public int CheckItemCount(FarmItemDefinition item)
    {
      int count = 0;
      ItemCountTags tag = item.ItemCountTag;
      if (ShopItemTypeHelper.IsBuilding(item.Category))
      {
        foreach (var building in buildings)
        {
          if (tag != ItemCountTags.None)
          {
            if (building.Definition.ItemCountTag == tag)
            {
              count++;
            }
          }
          else if (building.Definition == item)
          {
            count++;
          }
        }
      }
      else if (item.Category == ShopItemType.Fence)
      {
        for (int x = 0; x < GameGlobals.FarmChunkSize.x; x++)
        {
          for (int y = 0; y < GameGlobals.FarmChunkSize.y; y++)
          {
            FarmChunk chunk = GetChunk(new Int2(x, y));
            if (!chunk.IsUnlocked)
              continue;
            for (int i = 0; i < GameGlobals.ChunkSize.x; i++)
            {
              for (int j = 0; j < GameGlobals.ChunkSize.y; j++)
              {
                var pos = new Int2(i, j);
                for (FenceOrientation orientation = FenceOrientation.Horizontal; orientation <= FenceOrientation.Vertical; orientation++)
                {
                  FarmFence fence = chunk.GetFence(pos, orientation);
                  if (fence != null)
                  {
                    if (tag != ItemCountTags.None)
                    {
                      if (fence.Definition.ItemCountTag == tag)
                      {
                        count++;
                      }
                    }
                    else if (fence.Definition == item)
                    {
                      count++;
                    }
                  }
                }
              }
            }
          }
        }
      }
      else
      {
        for (int x = 0; x < GameGlobals.FarmChunkSize.x; x++)
        {
          for (int y = 0; y < GameGlobals.FarmChunkSize.y; y++)
          {
            FarmChunk chunk = GetChunk(new Int2(x, y));
            if (!chunk.IsUnlocked)
              continue;
            for (int i = 0; i < GameGlobals.ChunkSize.x; i++)
            {
              for (int j = 0; j < GameGlobals.ChunkSize.y; j++)
              {
                Int2 pos = new Int2(i, j);
                FarmTile tile = chunk.GetTile(pos);
                if (tile != null)
                {
                  if (!tile.IsEmpty)
                  {
                    if (tag != ItemCountTags.None)
                    {
                      if (tile.Contents.ShopItemDefinition.ItemCountTag == tag)
                      {
                        count++;
                      }
                    }
                    else if (tile.Contents.ShopItemDefinition == item)
                    {
                      count++;
                    }
                  }
                }
              }
            }
          }
        }
      }

      return count;
    }

    /// <summary>
    /// Checks run in this order: already unlocked, chunk allowance for the current farm level, Full
    /// permission, then the price for the current number of unlocked chunks.
    /// </summary>
    public bool CanUnlockChunk(PlayerScript player, FarmChunk chunk, out FailedActionReason failReason)
    {
      if (chunk.IsUnlocked)
      {
        failReason = FailedActionReason.ChunkUnlocked;
        return false;
      }

      if (UnlockedChunks >= GameGlobals.AllowedChunks(Experience.Level))
      {
        failReason = FailedActionReason.XpLevelNeeded;
        return false;
      }

      if (!CheckPermissions(player, PlayerPermissions.Full, out failReason))
      {
        return false;
      }

      if (!CanPay(GameGlobals.ChunkPrice(UnlockedChunks), out failReason))
      {
        return false;
      }

      return true;
    }

    public bool UnlockChunk(PlayerScript player, FarmChunk chunk, out FailedActionReason failReason)
    {
      if (!CanUnlockChunk(player, chunk, out failReason))
      {
        return false;
      }

      lock (this)
      {
        // UnlockedChunks is read before chunk.Unlock, so the amount charged equals the price
        // CanUnlockChunk approved.
        TryBuy(GameGlobals.ChunkPrice(UnlockedChunks), player);
        chunk.Unlock();

        //Remove unlock chunk internal buildings towards the new chunk
        for (int i = 0; i < buildings.Count; i++)
        {
          // Unlock markers pointing at this chunk are no longer needed. Each removal shifts the
          // list, so i is stepped back to recheck the same index.
          var internalBuilding = buildings[i] as InternalBuilding;
          if (internalBuilding == null) continue;
          if (internalBuilding.InternalType != InternalBuildingTypes.UnlockChunk) continue;
          if (internalBuilding.TargetChunk == chunk.ChunkPosition)
          {
            RemoveBuilding(internalBuilding);
            i--;
          }
        }
      }

      if (OnChunkUnlocked != null)
      {
        OnChunkUnlocked(chunk);
      }

      return true;
    }

    /// <summary>
    /// Both overloads only compare money and never deduct it; this one resolves the price through
    /// GetPrice first, so variable prices apply.
    /// </summary>
    public bool CanPay(ShopItemDefinition definition, out FarmMoney price, out FailedActionReason failReason){
      price = GetPrice (definition); 
      if (money.CanBuy (price)) {
        failReason = FailedActionReason.None;
        return true;
      }
      failReason = FailedActionReason.NotEnoughMoney;
      return false;
    }

    public bool CanPay(FarmMoney price, out FailedActionReason failReason)
    {
      if (money.CanBuy(price))
      {
        failReason = FailedActionReason.None;
        return true;
      }
      failReason = FailedActionReason.NotEnoughMoney;
      return false;
    }

    /// <summary>
    /// Returns how many times the price fits into the current money, cast to uint.
    /// </summary>
    public uint HowManyCanPay(FarmMoney price)
    {
      return (uint)money.HowManyCanBuy(price);
    }
    #endregion

    /// <summary>
    /// FloorToInt keeps negative world positions on negative tiles: x = -0.1 maps to tile -1, not
    /// 0.
    /// </summary>
    public static FarmTileId GetPosToTile(Vector3 position)
    {
      return new FarmTileId(new Int2(Mathf.FloorToInt(position.x / GameGlobals.TileSize), Mathf.FloorToInt(position.z / GameGlobals.TileSize)));
    }

    public static FarmTileId GetPosToTile(Vector2 position)
    {
      return new FarmTileId(new Int2(Mathf.FloorToInt(position.x / GameGlobals.TileSize), Mathf.FloorToInt(position.y / GameGlobals.TileSize)));
    }

    /// <summary>
    /// Treats position as the footprint's centre. It turns (size - 1) by the same quarter-turn rule
    /// as GetBuildingBounds, (x, y) → (-y, x), then shifts back by half to reach the anchor tile.
    /// For a 3 by 2 building at rotation 0, for example, the shift is (TileSize, 0.5 × TileSize);
    /// at rotation 1 the turned size is (-1, 2).
    /// </summary>
    public FarmTileId GetBuildingPlacementTile(BaseBuildingDefinition definition, Vector3 position, int rotation)
    {
      Int2 size = definition.Size - Int2.One;

      for (int i = 0; i < rotation; i++)
      {
        size = new Int2(-size.y, size.x);
      }
      Vector2 offset = (Vector2)size * GameGlobals.TileSize * 0.5f;
      FarmTileId result = GetPosToTile(position - new Vector3(offset.x, 0, offset.y));
      return result;
    }

    /// <summary>
    /// Floor height comes from the min tile, or the max tile when the min tile is missing, or 0
    /// when both are. The result is the midpoint of the two corner tile positions.
    /// </summary>
    public Vector3 GetBuildingCenterPosition(BaseBuildingDefinition definition, FarmTileId tile, int rotation)
    {
      FarmTileId min, max;
      GetBuildingBounds(definition, tile, rotation, out min, out max);
      float floorHeight = 0;
      FarmTile ft = GetTile(min);
      if (ft != null)
      {
        floorHeight = ft.FloorHeight;
      }
      else
      {
        ft = GetTile(max);
        if (ft != null)
        {
          floorHeight = ft.FloorHeight;
        }
      }

      Vector3 minPos = GameGlobals.GetTilePosition(min, floorHeight);
      Vector3 maxPos = GameGlobals.GetTilePosition(max, floorHeight);
      return Vector3.Lerp(minPos, maxPos, 0.5f);
    }

    /// <summary>
    /// farmTile may be null when the anchor lies outside the grid; the overload it calls reports
    /// the failure.
    /// </summary>
    public bool CanMoveBuilding(BaseBuilding building, Vector3 position, int rotation, out FarmTile farmTile, out FailedActionReason failReason)
    {
      FarmTileId tileId = GetBuildingPlacementTile(building.Definition, position, rotation);
      farmTile = GetTile(tileId);
      return CanMoveBuilding(building, tileId, rotation, out failReason);
    }

    public bool CanMoveBuilding(BaseBuilding building, FarmTileId tile, int rotation, out FailedActionReason failReason)
    {
      FarmTileId min;
      FarmTileId max;
      float height;
      return CanMoveBuilding(building, tile, rotation, out failReason, out min, out max, out height);
    }

    public bool CanPlaceBuilding(BaseBuildingDefinition definition, Vector3 position, int rotation, out FarmTile farmTile, out FailedActionReason failReason)
    {
      FarmTileId tileId = GetBuildingPlacementTile(definition, position, rotation);
      farmTile = GetTile(tileId);
      return CanPlaceBuilding(definition, tileId, rotation, out failReason);
    }

    public bool CanPlaceBuilding(BaseBuildingDefinition definition, FarmTileId tile, int rotation, out FailedActionReason failReason)
    {
      FarmTileId min;
      FarmTileId max;
      float height;
      return CanPlaceBuilding(definition, tile, rotation, out failReason, out min, out max, out height);
    }

    /// <summary>
    /// A building someone is currently using can't be moved. Every tile in the new footprint must
    /// exist, be in an unlocked chunk (unless bypassed) and accept this building. Fences between
    /// two covered tiles also block: left edges are checked from the second column on and bottom
    /// edges from the second row on, so fences around the outside are allowed. The height comes
    /// from the anchor tile.
    /// </summary>
    public bool CanMoveBuilding(BaseBuilding building, FarmTileId tile, int rotation, out FailedActionReason failReason, out FarmTileId min, out FarmTileId max, out float height)
    {
      height = 0;
      GetBuildingBounds(building.Definition, tile, rotation, out min, out max);
      if ((building is IGestureLocation) && ((IGestureLocation)building).IsOccupied)
      {
        failReason = FailedActionReason.NotPermitted;
        return false;
      }
      failReason = FailedActionReason.NotEnoughSpace;
      for (int x = min._TileX; x <= max._TileX; x++)
      {
        for (int y = min._TileY; y <= max._TileY; y++)
        {
          FarmTileId tilePos = new FarmTileId(new Int2(x, y));
          FarmTile ft = GetTile(tilePos);
          if (ft == null)
          {
            return false;
          }
          if (!ft.Chunk.IsUnlocked && !bypassChunkUnlock)
          {
            failReason = FailedActionReason.ChunkLocked;
            return false;
          }
          if (!ft.CanMoveBuilding(building))
          {
            return false;
          }
          if (x > min._TileX)
          {
            if (GetFence(tilePos, Border.Left) != null)
            {
              return false;
            }
          }
          if (y > min._TileY)
          {
            if (GetFence(tilePos, Border.Bottom) != null)
            {
              return false;
            }
          }
        }
      }
      FarmTile topLeft = GetTile(tile);
      if (topLeft == null)
      {
        return false;
      }
      height = topLeft.FloorHeight;
      failReason = FailedActionReason.None;
      return true;
    }

    /// <summary>
    /// Same footprint walk as CanMoveBuilding, but it asks each tile whether a new building may go
    /// there and doesn't check occupancy.
    /// </summary>
    public bool CanPlaceBuilding(BaseBuildingDefinition definition, FarmTileId tile, int rotation, out FailedActionReason failReason, out FarmTileId min, out FarmTileId max, out float height)
    {
      height = 0;
      GetBuildingBounds(definition, tile, rotation, out min, out max);
      failReason = FailedActionReason.NotEnoughSpace;
      for (int x = min._TileX; x <= max._TileX; x++)
      {
        for (int y = min._TileY; y <= max._TileY; y++)
        {
          FarmTileId tilePos = new FarmTileId(new Int2(x, y));
          FarmTile ft = GetTile(tilePos);
          if (ft == null)
          {
            return false;
          }
          if (!ft.Chunk.IsUnlocked && !bypassChunkUnlock)
          {
            failReason = FailedActionReason.ChunkLocked;
            return false;
          }
          if (!ft.CanPlaceBuilding)
          {
            return false;
          }
          if (x > min._TileX)
          {
            if (GetFence(tilePos, Border.Left) != null)
            {
              return false;
            }
          }
          if (y > min._TileY)
          {
            if (GetFence(tilePos, Border.Bottom) != null)
            {
              return false;
            }
          }
        }
      }
      FarmTile topLeft = GetTile(tile);
      if (topLeft == null)
      {
        return false;
      }
      height = topLeft.FloorHeight;
      failReason = FailedActionReason.None;
      return true;
    }

    /// <summary>
    /// The anchor tile is the corner the footprint grows from. Rotation 0 grows +x by size.x and +y
    /// by size.y; 1 grows -x by size.y and +y by size.x; 2 grows -x and -y; 3 grows +x by size.y
    /// and -y by size.x. For example, size (3, 2) at (10, 10) with rotation 1 gives min (9, 10) and
    /// max (10, 12). Any other rotation leaves a single tile.
    /// </summary>
    public static void GetBuildingBounds(Int2 buildingSize, FarmTileId topLeftTile, int rotation, out FarmTileId min, out FarmTileId max)
    {
      min = max = topLeftTile;
      switch (rotation)
      {
        case 0:
          max._TileX = topLeftTile._TileX + buildingSize.x - 1;
          max._TileY = topLeftTile._TileY + buildingSize.y - 1;
          break;
        case 1:
          min._TileX = topLeftTile._TileX - (buildingSize.y - 1);
          max._TileY = topLeftTile._TileY + buildingSize.x - 1;
          break;
        case 2:
          min._TileX = topLeftTile._TileX - (buildingSize.x - 1);
          min._TileY = topLeftTile._TileY - (buildingSize.y - 1);
          break;
        case 3:
          max._TileX = topLeftTile._TileX + buildingSize.y - 1;
          min._TileY = topLeftTile._TileY - (buildingSize.x - 1);
          break;
      }
    }

    /// <summary>
    /// Same rules as the Int2 overload, taking the size from the definition. The two must stay
    /// identical, because UpgradeFromVersion50 compares their results.
    /// </summary>
    public static void GetBuildingBounds(BaseBuildingDefinition definition, FarmTileId topLeftTile, int rotation, out FarmTileId min, out FarmTileId max)
    {
      min = max = topLeftTile;
      switch (rotation)
      {
        case 0:
          max._TileX = topLeftTile._TileX + definition.Size.x - 1;
          max._TileY = topLeftTile._TileY + definition.Size.y - 1;
          break;
        case 1:
          min._TileX = topLeftTile._TileX - (definition.Size.y - 1);
          max._TileY = topLeftTile._TileY + definition.Size.x - 1;
          break;
        case 2:
          min._TileX = topLeftTile._TileX - (definition.Size.x - 1);
          min._TileY = topLeftTile._TileY - (definition.Size.y - 1);
          break;
        case 3:
          max._TileX = topLeftTile._TileX + definition.Size.y - 1;
          min._TileY = topLeftTile._TileY - (definition.Size.x - 1);
          break;
      }
    }

    /// <summary>
    /// Revalidates before creating anything, and height comes from that validation. The building
    /// joins the list and claims its tiles under one lock; OnBuildingPlaced is raised after the
    /// lock is released.
    /// </summary>
    public bool PlaceBuilding(BaseBuildingDefinition definition, FarmTileId topLeftTile, int rotation, uint buildingId, out FailedActionReason failReason)
    {
      FarmTileId min;
      FarmTileId max;
      float height; 

      if (!CanPlaceBuilding(definition, topLeftTile, rotation, out failReason, out min, out max, out height))
      {
        return false;
      }

      BaseBuilding newBuilding;
      lock (this)
      {
        newBuilding = BaseBuildingDefinition.CreateBuilding(this, definition, topLeftTile, height, rotation, buildingId);
        buildings.Add(newBuilding);
        SetBuildingTiles(newBuilding);
      }

      if (OnBuildingPlaced != null)
      {
        OnBuildingPlaced(newBuilding);
      }
      return true;
    }

    /// <summary>
    /// Every footprint tile is expected to exist, since callers validate first or are rebuilding
    /// known positions; a missing tile would throw here.
    /// </summary>
    void SetBuildingTiles(BaseBuilding building)
    {
      FarmTileId min;
      FarmTileId max;
      GetBuildingBounds(building.Definition, building.TopLeftTile, building.Rotation, out min, out max);

      for (int j = min._TileX; j <= max._TileX; j++)
      {
        for (int k = min._TileY; k <= max._TileY; k++)
        {
          FarmTile tile = GetTile(new FarmTileId(new Int2(j, k)));
          tile.SetContent(building.CreateTile(tile));
        }
      }
    }

    /// <summary>
    /// Clears only tiles whose contents belong to this building and turns them back to grass. Any
    /// other tile in the footprint is logged and left as it is.
    /// </summary>
    void ClearBuildingTiles(BaseBuilding building)
    {
      FarmTileId min;
      FarmTileId max;
      GetBuildingBounds(building.Definition, building.TopLeftTile, building.Rotation, out min, out max);

      for (int j = min._TileX; j <= max._TileX; j++)
      {
        for (int k = min._TileY; k <= max._TileY; k++)
        {
          FarmTile tile = GetTile(new FarmTileId(new Int2(j, k)));
          if (!(tile.Contents is Contents.BaseBuildingTileContents) || ((tile.Contents as Contents.BaseBuildingTileContents).BaseBuilding != building))
          {
            Debug.LogError("Trying to remove a tile which is not part of a building!");
          }
          else
          {
            tile.ClearContents();
            tile.SetGrass();
          }
        }
      }
    }

    /// <summary>
    /// Tiles are cleared and Removed is called even when the building wasn't in the list; that case
    /// is only logged. The method always returns true.
    /// </summary>
    public bool RemoveBuilding(BaseBuilding building)
    {
      lock (this)
      {
        if (!buildings.Remove(building))
        {
          Debug.LogError("Trying to remove a building which is not in the farm!");
        }

        ClearBuildingTiles(building);
        building.Removed();
      }

      if (OnBuildingRemoved != null)
      {
        OnBuildingRemoved(building);
      }
      return true;
    }

    /// <summary>
    /// Called after a fence is removed. When both tiles hold animal fields, or both hold ponds, of
    /// the same race but in different groups, the first tile's group is removed and merged into the
    /// second's. Tiles already in the same group, or with different races, are left alone.
    /// </summary>
    void CheckMerge(FarmTileId tile1, FarmTileId tile2)
    {
      FarmTile t1 = GetTile(tile1);
      if (t1 == null || t1.IsEmpty)
      {
        return;
      }
      FarmTile t2 = GetTile(tile2);
      if (t2 == null || t2.IsEmpty)
      {
        return;
      }
      if (t1.Contents.Category == t2.Contents.Category)
      {
        switch (t1.Contents.Category)
        {
          case FarmTileContentsType.Animal:
            Contents.AnimalFieldContents c1 = t1.Contents as Contents.AnimalFieldContents;
            Contents.AnimalFieldContents c2 = t2.Contents as Contents.AnimalFieldContents;
            if (c1.Field == c2.Field)
            {
              return;
            }
            if (c1.Definition.Race == c2.Definition.Race)
            {
              RemoveAnimal(c1.Field);
              c2.Field.Merge(c1.Field);
              AnimalFieldUpdated(c2.Field);
              t1.StateChanged();
              t2.StateChanged();
            }
            break;
          case FarmTileContentsType.Pond:
            Contents.PondContents p1 = t1.Contents as Contents.PondContents;
            Contents.PondContents p2 = t2.Contents as Contents.PondContents;
            if (p1.Pond == p2.Pond)
            {
              return;
            }
            if (p1.Definition.Race == p2.Definition.Race)
            {
              RemovePond(p1.Pond);
              p2.Pond.Merge(p1.Pond);
              PondUpdated(p2.Pond);
              t1.StateChanged();
              t2.StateChanged();
            }
            break;
        }
      }
    }

    /// <summary>
    /// After the chunk, tile and emptiness checks, it collects the same-race fields on all four
    /// sides that no fence separates. With none, the tile starts a new field with a fresh id.
    /// Otherwise the other neighbours are merged into the first one found, in the order top,
    /// bottom, left, right; a tile between field A above and field B to the left, for example,
    /// keeps A and absorbs B.
    /// </summary>
    public bool PlaceAnimal(AnimalDefinition definition, FarmTileId tile, out FailedActionReason failReason)
    {
      FarmChunk chunk = GetChunk(tile.Chunk);
      if (chunk == null)
      {
        failReason = FailedActionReason.NoTile;
        return false;
      }
      if (!chunk.IsUnlocked)
      {
        failReason = FailedActionReason.ChunkLocked;
        return false;
      }
      FarmTile ft = GetTile(tile);
      if (ft == null)
      {
        failReason = FailedActionReason.NoTile;
        return false;
      }
      if (!ft.CheckEmpty(out failReason))
      {
        return false;
      }

      List<AnimalField> adjacent = new List<AnimalField>();
      CheckAnimalField(tile, Border.Top, definition, adjacent);
      CheckAnimalField(tile, Border.Bottom, definition, adjacent);
      CheckAnimalField(tile, Border.Left, definition, adjacent);
      CheckAnimalField(tile, Border.Right, definition, adjacent);

      AnimalField newField;
      if (adjacent.Count == 0)
      {
        lock (this)
        {
          newField = new AnimalField(this, definition, ft, GetNextBuildingId());
          animalFields.Add(newField);
        }
        if (OnAnimalFieldPlaced != null)
        {
          OnAnimalFieldPlaced(newField);
        }
      }
      else
      {
        lock (this)
        {
          newField = adjacent[0];
          for (int i = 1; i < adjacent.Count; i++)
          {
            newField.Merge(adjacent[i]);
            animalFields.Remove(adjacent[i]);
            if (OnAnimalFieldRemoved != null)
            {
              OnAnimalFieldRemoved(adjacent[i]);
            }
          }
          newField.AddTile(definition, ft);
        }
        if (OnAnimalFieldUpdated != null)
        {
          OnAnimalFieldUpdated(newField);
        }
      }
      return true;
    }

    /// <summary>
    /// Skips a side when a fence blocks it, when the neighbour is outside the grid or isn't an
    /// animal field, when its field was already collected, or when the race differs.
    /// </summary>
    void CheckAnimalField(FarmTileId tile, Border offset, AnimalDefinition definition, List<AnimalField> fields)
    {
      if (GetFence(tile, offset) != null)
      {
        return;
      }
      FarmTile ft = GetTile(tile + (BorderHelper.GetBorderOffset(offset)));
      if (ft == null)
      {
        return;
      }
      var animalContents = ft.Contents as Contents.AnimalFieldContents;
      if (animalContents == null)
      {
        return;
      }
      if (fields.Contains(animalContents.Field))
      {
        return;
      }
      if (animalContents.Definition.Race != definition.Race)
      {
        return;
      }
      fields.Add(animalContents.Field);
    }

    /// <summary>
    /// Same flow as PlaceAnimal, for ponds: a new pond when no same-race neighbour is reachable,
    /// otherwise the neighbours are merged into the first one found and the tile is added to it.
    /// </summary>
    public bool PlacePond(PondDefinition definition, FarmTileId tile, out FailedActionReason failReason)
    {
      FarmChunk chunk = GetChunk(tile.Chunk);
      if (chunk == null)
      {
        failReason = FailedActionReason.NoTile;
        return false;
      }
      if (!chunk.IsUnlocked)
      {
        failReason = FailedActionReason.ChunkLocked;
        return false;
      }
      FarmTile ft = GetTile(tile);
      if (ft == null)
      {
        failReason = FailedActionReason.NoTile;
        return false;
      }
      if (!ft.CheckEmpty(out failReason))
      {
        return false;
      }

      List<Pond> adjacent = new List<Pond>();
      CheckPond(tile, Border.Top, definition, adjacent);
      CheckPond(tile, Border.Bottom, definition, adjacent);
      CheckPond(tile, Border.Left, definition, adjacent);
      CheckPond(tile, Border.Right, definition, adjacent);

      if (adjacent.Count == 0)
      {
        var pond = new Pond(this, definition, ft, GetNextBuildingId());
        ponds.Add(pond);
        if (OnPondPlaced != null)
        {
          OnPondPlaced(pond);
        }
      }
      else
      {
        for (int i = 1; i < adjacent.Count; i++)
        {
          adjacent[0].Merge(adjacent[i]);
          ponds.Remove(adjacent[i]);
          if (OnPondRemoved != null)
          {
            OnPondRemoved(adjacent[i]);
          }
        }
        adjacent[0].AddTile(definition, ft);
        if (OnPondUpdated != null)
        {
          OnPondUpdated(adjacent[0]);
        }
      }
      return true;
    }

    /// <summary>
    /// Removes the pond from the list and notifies; its tiles are not changed here.
    /// </summary>
    public void RemovePond(Pond pond)
    {
      ponds.Remove(pond);
      if (OnPondRemoved != null)
      {
        OnPondRemoved(pond);
      }
    }

    void CheckPond(FarmTileId tile, Border border, PondDefinition definition, List<Pond> ponds)
    {
      if (GetFence(tile, border) != null)
      {
        return;
      }
      FarmTile ft = GetTile(tile + (BorderHelper.GetBorderOffset(border)));
      if (ft == null)
      {
        return;
      }
      var pondContents = ft.Contents as Contents.PondContents;
      if (pondContents == null)
      {
        return;
      }
      if (ponds.Contains(pondContents.Pond))
      {
        return;
      }
      if (pondContents.Definition.Race != definition.Race)
      {
        return;
      }
      ponds.Add(pondContents.Pond);
    }

    /// <summary>
    /// Splits a field whose tiles are no longer connected. It grows groups from the remaining
    /// tiles, where two tiles connect when they are adjacent with no fence between them. The first
    /// group stays in the field and every other group becomes a new field with a new id. For
    /// example, tiles at x = 0, 1 and 2 with a fence between 1 and 2 give groups {0, 1} and {2}.
    /// </summary>
    public void CheckAnimalFieldAdjacency(AnimalField field)
    {
      if (field.Tiles.Count == 0)
      {
        return;
      }

      List<List<Contents.AnimalFieldContents>> groups = new List<List<Contents.AnimalFieldContents>>();
      List<Contents.AnimalFieldContents> remainingTiles = new List<Contents.AnimalFieldContents>(field.Tiles);
      do
      {
        List<Contents.AnimalFieldContents> group = new List<Contents.AnimalFieldContents>();
        group.Add(remainingTiles[0]);
        remainingTiles.RemoveAt(0);

        int count = 0;
        do
        {
          count = 0;
          //Go through all remaining to check adjacent ones
          for (int j = 0; j < remainingTiles.Count; j++)
          {
            Contents.AnimalFieldContents rt = remainingTiles[j];
            //Go through the current list to check against all current tiles (so we also check adjacent tiles)
            for (int i = 0; i < group.Count; i++)
            {
              // When BorderHelper.GetBorder returns null for the difference, no fence is checked
              // and the tiles count as connected.
              if (FarmTile.IsAdjacent(rt.Tile, group[i].Tile))
              {
                Int2 diff = group[i].Tile.TileId - rt.Tile.TileId;
                Border? border = BorderHelper.GetBorder(diff);
                if (border != null && GetFence(rt.Tile.TileId, border.Value) != null)
                {
                  //We have a fence in the way
                  continue;
                }

                group.Add(rt);
                // j-- offsets the removal. The break moves on to the next remaining tile, and the
                // outer do-while repeats because a tile skipped earlier may be adjacent to one
                // added later.
                remainingTiles.RemoveAt(j--);
                count++;
                break;
              }
            }
          }
        } while (count > 0);

        groups.Add(group);
      } while (remainingTiles.Count > 0);

      if (groups.Count > 1)
      {
        //More than one group seperated, we need to split
        for (int i = 1; i < groups.Count; i++)
        {
          //Move remaining tiles from first group into new field
          AnimalField splitField = field.Split(groups[i], GetNextBuildingId());
          // Split fields get fresh ids from GetNextBuildingId and are announced as newly placed.
          // OnAnimalFieldUpdated for the original field is raised even when nothing was split.
          animalFields.Add(splitField);
          if (OnAnimalFieldPlaced != null)
          {
            OnAnimalFieldPlaced(splitField);
          }
        }
      }
      if (OnAnimalFieldUpdated != null)
      {
        OnAnimalFieldUpdated(field);
      }
    } 

    /// <summary>
    /// Same flood-fill split as CheckAnimalFieldAdjacency, applied to a pond's tiles and the ponds
    /// list.
    /// </summary>
    public void CheckPondAdjacency(Pond field)
    {
      if (field.Tiles.Count == 0)
      {
        return;
      }

      List<List<Contents.PondContents>> groups = new List<List<Contents.PondContents>>();
      List<Contents.PondContents> remainingTiles = new List<Contents.PondContents>(field.Tiles);
      do
      {
        List<Contents.PondContents> group = new List<Contents.PondContents>();
        group.Add(remainingTiles[0]);
        remainingTiles.RemoveAt(0);

        int count = 0;
        do
        {
          count = 0;
          //Go through all remaining to check adjacent ones
          for (int j = 0; j < remainingTiles.Count; j++)
          {
            Contents.PondContents rt = remainingTiles[j];
            //Go through the current list to check against all current tiles (so we also check adjacent tiles)
            for (int i = 0; i < group.Count; i++)
            {
              if (FarmTile.IsAdjacent(rt.Tile, group[i].Tile))
              {
                Int2 diff = group[i].Tile.TileId - rt.Tile.TileId;
                Border? border = BorderHelper.GetBorder(diff);
                if (border != null && GetFence(rt.Tile.TileId, border.Value) != null)
                {
                  //We have a fence in the way
                  continue;
                }

                group.Add(rt);
                remainingTiles.RemoveAt(j--);
                count++;
                break;
              }
            }
          }
        } while (count > 0);

        groups.Add(group);
      } while (remainingTiles.Count > 0);

      if (groups.Count > 1)
      {
        //More than one group seperated, we need to split
        for (int i = 1; i < groups.Count; i++)
        {
          //Move remaining tiles from first group into new field
          var splitField = field.Split(groups[i], GetNextBuildingId());
          ponds.Add(splitField);
          if (OnPondPlaced != null)
          {
            OnPondPlaced(splitField);
          }
        }
      }
      if (OnPondUpdated != null)
      {
        OnPondUpdated(field);
      }
    }

    /// <summary>
    /// Only removes the field from the list and notifies; tiles are handled by the callers.
    /// </summary>
    public void RemoveAnimal(AnimalField field)
    {
      animalFields.Remove(field);
      if (OnAnimalFieldRemoved != null)
      {
        OnAnimalFieldRemoved(field);
      }
    }

    public void AnimalFieldUpdated(AnimalField field)
    {
      if (OnAnimalFieldUpdated != null)
      {
        OnAnimalFieldUpdated(field);
      }
    }

    public void PondUpdated(Pond pond)
    {
      if (OnPondUpdated != null)
      {
        OnPondUpdated(pond);
      }
    }

    public bool CanPlaceFence(FarmTileId tile, Border border, out FailedActionReason failReason)
    {
      return CanPlaceFence(null, tile, border, out failReason);
    }

    /// <summary>
    /// fence is the fence being moved, or null when placing a new one, so a moved fence isn't
    /// rejected for overlapping its own current edge. A fence that crosses a chunk boundary needs
    /// both chunks to exist and be unlocked. At least one of the two tiles must exist, and a fence
    /// may not cut through a single building, animal field or pond, judged by the own tile's
    /// contents.
    /// </summary>
    bool CanPlaceFence(FarmFence fence, FarmTileId tile, Border border, out FailedActionReason failReason)
    {
      FarmTile ownTile = GetTile(tile);
      FarmTileId neighbourTileId = tile;
      FarmTile neighbourTile = null;
      switch (border)
      {
        case Border.Bottom:
          neighbourTileId += Int2.Down;
          neighbourTile = GetTile(neighbourTileId);
          break;
        case Border.Top:
          neighbourTileId += Int2.Up;
          neighbourTile = GetTile(neighbourTileId);
          break;
        case Border.Left:
          neighbourTileId += Int2.Left;
          neighbourTile = GetTile(neighbourTileId);
          break;
        case Border.Right:
          neighbourTileId += Int2.Right;
          neighbourTile = GetTile(neighbourTileId);
          break;
      }

      if (neighbourTileId.Chunk != tile.Chunk)
      {
        FarmChunk ownChunk = GetChunk(tile.Chunk);
        FarmChunk neighbourChunk = GetChunk(neighbourTileId.Chunk);
        if (ownChunk == null || neighbourChunk == null)
        {
          failReason = FailedActionReason.NoTile;
          return false;
        }
        if (!ownChunk.IsUnlocked)
        {
          failReason = FailedActionReason.ChunkLocked;
          return false;
        }
        if (!neighbourChunk.IsUnlocked)
        {
          failReason = FailedActionReason.ChunkLocked;
          return false;
        }
      }

      if (ownTile == null && neighbourTile == null)
      {
        failReason = FailedActionReason.NoTile;
        return false;
      }

      if (ownTile != null && ownTile.Contents != null)
      {
        switch (ownTile.Contents.Category)
        {
          case FarmTileContentsType.Building:
          case FarmTileContentsType.House:
          case FarmTileContentsType.Decoration:
          case FarmTileContentsType.InternalBuilding:
            //No fence between tiles of the same building
            if (neighbourTile != null && neighbourTile.Contents is Contents.BaseBuildingTileContents &&
                ((Contents.BaseBuildingTileContents)neighbourTile.Contents).BaseBuilding == ((Contents.BaseBuildingTileContents)ownTile.Contents).BaseBuilding)
            {
              // NotEnoughSpace is also used when a fence would run through the inside of one
              // building.
              failReason = FailedActionReason.NotEnoughSpace;
              return false;
            }
            break;
          case FarmTileContentsType.Animal:
            //No fence between tiles of the same animal
            if (neighbourTile != null && neighbourTile.Contents is Contents.AnimalFieldContents &&
                ((Contents.AnimalFieldContents)neighbourTile.Contents).Field == ((Contents.AnimalFieldContents)ownTile.Contents).Field)
            {
              failReason = FailedActionReason.NotEnoughSpace;
              return false;
            }
            break;
          case FarmTileContentsType.Pond:
            //No fence between tiles of the same pond
            if (neighbourTile != null && neighbourTile.Contents is Contents.PondContents &&
                ((Contents.PondContents)neighbourTile.Contents).Pond == ((Contents.PondContents)ownTile.Contents).Pond)
            {
              failReason = FailedActionReason.NotEnoughSpace;
              return false;
            }
            break;
        }
      }

      FarmFence overlappingFence = GetFence(tile, border);
      if (overlappingFence != null && overlappingFence != fence)
      {
        failReason = FailedActionReason.TileNotEmpty;
        return false;
      }
      failReason = FailedActionReason.None;
      return true;
    }

    /// <summary>
    /// Flip is inverted for Right and Top borders, because the fence is stored on the neighbour
    /// tile and flip is kept relative to that tile. The chunk receives the local tile index, not
    /// the full tile id.
    /// </summary>
    public bool PlaceFence(FenceDefinition definition, FarmTileId tile, Border border, bool flip, out FailedActionReason failReason)
    {
      if (!CanPlaceFence(tile, border, out failReason))
      {
        return false;
      }

      FarmTileId fenceChunkTile;
      FenceOrientation orientation;
      bool alteredflip;
      GetFencePos(tile, border, out fenceChunkTile, out orientation, out alteredflip);
      if (alteredflip)
      {
        flip = !flip;
      }

      Int2 chunk = fenceChunkTile.Chunk;
      Int2 chunkTile = fenceChunkTile.ChunkTile;
      FarmChunk ch = GetChunk(chunk);
      if (ch == null)
      {
        failReason = FailedActionReason.NoTile;
        return false;
      }
      ch.PlaceFence(definition, chunkTile, orientation, flip);
      return true;
    }

    /// <summary>
    /// Applies every season change that falls in the span. For example, worldTicks 400,
    /// nextSeasonChange 510 and 2000 passed ticks (ending at 2400) change the season at 510 and
    /// 1530 and leave the next change at 2550. Each change rolls new weather with a 25% chance,
    /// otherwise clears it. OnSeasonChange is raised once, with the final state. Buildings, animal
    /// fields and chunks then receive the whole span in one call.
    /// </summary>
    public void Tick(uint ticksPassed = 1)
    {
      lock (this)
      {
        tickSeasons.Clear();
        tickSeasons.Add(new TickSeason(currentSeason, currentWeather, worldTicks));
        uint endTicks = worldTicks + ticksPassed;
        if (endTicks >= nextSeasonChange)
        {
          while (nextSeasonChange <= endTicks)
          {
            currentSeason = SeasonsHelper.NextSeason(currentSeason);
            if (weatherRandom.RollDice(0.25f))
            {
              currentWeather = GameGlobals.SeasonWeatherEffect(currentSeason, weatherRandom.NextUInt());
            }
            else
            {
              currentWeather = WeatherEffects.None;
            }
            tickSeasons.Add(new TickSeason(currentSeason, currentWeather, nextSeasonChange));
            nextSeasonChange += 1020u;
          }
          if (OnSeasonChange != null)
          {
            OnSeasonChange(currentSeason, currentWeather);
          }
        }
        worldTicks += ticksPassed;

        foreach (var building in buildings)
        {
          building.Tick(ticksPassed);
        }
        foreach (var animalField in animalFields)
        {
          animalField.Tick(ticksPassed);
        }

        FarmChunk chunk;
        var cs = chunks;
        for (int x = 0, width = cs.GetLength(0), height = cs.GetLength(1); x < width; x++)
        {
          for (int y = 0; y < height; y++)
          {
            chunk = cs[x, y];
            chunk.Tick(ticksPassed);
          }
        }
        lastTickTime = DateTime.Now.Ticks;
      }
    }

    /// <summary>
    /// Validation runs outside the lock; the tile contents perform the move themselves inside it.
    /// </summary>
    public bool TryMoveTile(PlayerScript player, FarmTile tileFrom, FarmTile tileTo, out FailedActionReason failReason)
    {
      if (CanMoveTile(player, tileFrom, tileTo, out failReason))
      {
        lock (this)
        {
          tileFrom.Contents.Moved(tileFrom, tileTo);
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Both tiles must exist, the source must hold something and the target must be empty; Build
    /// permission is checked last.
    /// </summary>
    public bool CanMoveTile(PlayerScript player, FarmTile tileFrom, FarmTile tileTo, out FailedActionReason failReason)
    {
      if (tileFrom == null || tileTo == null)
      {
        failReason = FailedActionReason.NoTile;
        return false;
      }
      if (tileFrom.IsEmpty)
      {
        failReason = FailedActionReason.NoTile;
        return false;
      }
      if (!tileTo.IsEmpty)
      {
        failReason = FailedActionReason.TileNotEmpty;
        return false;
      }
      if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
      {
        return false;
      }
      failReason = FailedActionReason.None;
      return true;
    }

    /// <summary>
    /// Once the fence is gone, the tiles on both sides may hold groups that can now merge.
    /// </summary>
    public void RemoveFence(FarmFence fence)
    {
      fence.Chunk.RemoveFence(fence);
      CheckMerge(fence.TileId, fence.OtherTileId);
    }

    /// <summary>
    /// The move is validated with the fence passed in, so its own current edge doesn't count as an
    /// overlap. Removal and placement then run under one lock.
    /// </summary>
    public bool TryMoveFence(PlayerScript player, FarmTile tileFrom, Border borderFrom, FarmTile tileTo, Border borderTo, bool flip, out FailedActionReason failReason)
    {
      FarmFence fence;
      if (CanMoveFence(player, tileFrom, borderFrom, tileTo, borderTo, out fence, out failReason))
      {
        lock (this)
        {
          RemoveFence(fence);
          if (!PlaceFence(fence.Definition, tileTo.TileId, borderTo, flip, out failReason))
          {
            return false;
          }
        }
        return true;
      }
      return false;
    }

    public bool CanMoveFence(PlayerScript player, FarmFence fence, FarmTileId tileTo, Border borderTo, out FailedActionReason failReason)
    {
      if (fence == null)
      {
        failReason = FailedActionReason.NoTile;
        return false;
      }
      if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
      {
        return false;
      }
      if (!CanPlaceFence(fence, tileTo, borderTo, out failReason))
      {
        return false;
      }
      failReason = FailedActionReason.None;
      return true;
    }

    /// <summary>
    /// Looks up the fence on the source edge, then applies the fence-based checks to the target
    /// edge.
    /// </summary>
    public bool CanMoveFence(PlayerScript player, FarmTile tileFrom, Border borderFrom, FarmTile tileTo, Border borderTo, out FarmFence fence, out FailedActionReason failReason)
    {
      fence = null;
      if (tileFrom == null || tileTo == null)
      {
        failReason = FailedActionReason.NoTile;
        return false;
      }
      fence = GetFence(tileFrom.TileId, borderFrom);
      if (fence == null)
      {
        failReason = FailedActionReason.NoTile;
        return false;
      }
      return CanMoveFence(player, fence, tileTo.TileId, borderTo, out failReason);
    }

    /// <summary>
    /// Checks Full permission and the new footprint, then clears the old tiles, repositions the
    /// building and claims the new tiles under one lock.
    /// </summary>
    public bool TryMoveBuilding(PlayerScript player, BaseBuilding building, FarmTile tileTo, int rotation, out FailedActionReason failReason)
    {
      if (!CheckPermissions(player, PlayerPermissions.Full, out failReason))
      {
        return false;
      }
      if (tileTo == null)
      {
        failReason = FailedActionReason.NoTile;
        return false;
      }
      if (!CanMoveBuilding(building, tileTo.TileId, rotation, out failReason))
      {
        return false;
      }
      lock (this)
      {
        ClearBuildingTiles(building);
        building.Reposition(tileTo, rotation);
        SetBuildingTiles(building);
      }
      return true;
    }

    /// <summary>
    /// Floor division by ChunkWorldSize, so negative coordinates map to negative chunk indices.
    /// </summary>
    public Int2 GetPosToChunk(Vector3 position)
    {
      Vector2 posxz = GameMath._XZ(position);
      return new Int2(Mathf.FloorToInt(posxz.x / GameGlobals.ChunkWorldSize.x),
        Mathf.FloorToInt(posxz.y / GameGlobals.ChunkWorldSize.y));
    }

    /// <summary>
    /// Returns the tile and border around the position.
    /// </summary>
    public FarmTileId GetPosToBorder(Vector3 position, int orientation, out Border fenceBorder)
    {
      // The threshold of 0 can never exceed the distance from the centre, so border always has a
      // value here.
      Border? border;
      var result = GetPosToBorder(position, orientation, 0, out border);
      fenceBorder = border.Value;
      return result;
    }

    /// <summary>
    /// Returns the tile around the position. The border is null if the position is within the threshold of the tile center.
    /// </summary>
    public FarmTileId GetPosToBorder(Vector3 position, int orientation, float threshold, out Border? fenceBorder)
    {
      // Measures the offset from the tile centre in tile units, each axis in [-0.5, 0.5). The axis
      // with the larger offset chooses Left/Right or Bottom/Top. When the two differ by no more
      // than 0.1, an even orientation chooses Left/Right. For example, fractional position (0.9,
      // 0.55) gives the offset (0.4, 0.05) and a difference of 0.35, so the result is Right.
      Vector2 posxz = GameMath._XZ(position);
      Vector2 tilexz = new Vector2(posxz.x / GameGlobals.TileSize, posxz.y / GameGlobals.TileSize);
      Int2 tilef = new Int2(Mathf.FloorToInt(tilexz.x), Mathf.FloorToInt(tilexz.y));
      Vector2 border = (tilexz - (Vector2)tilef);
      border = new Vector2(border.x - .5f, border.y - .5f);
      var distanceFromCenter = Math.Max(Math.Abs(border.x), Math.Abs(border.y));
      if (distanceFromCenter < threshold)
      {
        fenceBorder = null;
      }
      else
      {
        var diff = Math.Abs(border.x) - Math.Abs(border.y);
        bool horizontal = false;
        if (Math.Abs(diff) > 0.1f)
        {
          if (diff > 0.0f)
          {
            horizontal = true;
          }
        }
        else
        {
          if (orientation % 2 == 0)
          {
            horizontal = true;
          }
        }
        if (horizontal)
        {
          fenceBorder = Math.Sign(border.x) == 1 ? Border.Right : Border.Left;
        }
        else
        {
          fenceBorder = Math.Sign(border.y) == 1 ? Border.Top : Border.Bottom;
        }
      }
      return new FarmTileId(tilef);
    }

    /// <summary>
    /// Returns null outside the grid. This is the only bounds check most tile and fence lookups go
    /// through.
    /// </summary>
    public FarmChunk GetChunk(Int2 position)
    {
      if (position.x < 0 || position.x >= GameGlobals.FarmChunkSize.x)
      {
        return null;
      }
      if (position.y < 0 || position.y >= GameGlobals.FarmChunkSize.y)
      {
        return null;
      }
      return chunks[position.x, position.y];
    }

    /// <summary>
    /// Central action dispatcher. With performWork false it runs the same checks and returns the
    /// same result without changing anything. The tile's chunk must be unlocked for every work
    /// type.
    /// </summary>
    public bool Work(PlayerScript player, bool performWork, FarmTile farmTile, WorkType workType, out FailedActionReason failReason, FarmItemDefinition def = null, int rotation = -1)
    {
      if (!farmTile.Chunk.IsUnlocked)
      {
        failReason = FailedActionReason.ChunkLocked;
        return false;
      }
      failReason = FailedActionReason.None;
      switch (workType)
      {
        case WorkType.Plow:
          if (farmTile.Contents != null)
          {
            failReason = FailedActionReason.TileNotEmpty;
            return false;
          }

          // Plowing needs an empty tile, the matching permission, CanPlow and the plow price. On
          // success it earns 1 xp without boost and reports the negated price.
          var requiredPermission = PlayerPermissions.Build;
          bool questPlow = false;
          if (farmTile.Floor == FarmTileState.Gravel)
          {
            //Allow laying new plow over gravel only for quest
            requiredPermission = PlayerPermissions.Quests;
            questPlow = true;
          }
          // On gravel the required level changes to Quests, and a successful quest plow earns the
          // player 1 effort.
          if (!CheckPermissions(player, requiredPermission, out failReason))
          {
            return false;
          }
          if (!farmTile.CanPlow())
          {
            failReason = FailedActionReason.LandNotEmpty;
            return false;
          }
          if (!money.CanBuy(GameGlobals.PlowPrice))
          {
            failReason = FailedActionReason.NotEnoughMoney;
            return false;
          }
          if (performWork)
          {
            lock (this)
            {
              if (TryBuy(GameGlobals.PlowPrice, player))
              {
                farmTile.Plow();
                if (questPlow && player != null)
                {
                  player.EarnEffort(1);
                }

                uint xp = EarnXp(1, player, false);
                ActionPerformed(farmTile.WorldPosition, xp, -GameGlobals.PlowPrice);
              }
            }
            return true;
          }
          return true;
        case WorkType.Place:
          if (def == null)
          {
            return false;
          }
          // CanBuy has already checked level, item levels, money, the count limit and category
          // permission. The cases below add checks about the tile itself.
          FarmMoney price;
          if (!CanBuy(player, def, out price, out failReason))
          {
            return false;
          }
          switch (def.Category)
          {
            case ShopItemType.Crop:
              if (!CheckQuestPermissions(player, PlayerPermissions.Plant, def, out failReason))
              {
                return false;
              }
              // Crops also need a plantable tile. Planting something that an open quest still
              // needs earns the player 1 effort.
              var crop = def as CropDefinition;
              if (!farmTile.CanPlant(out failReason))
              {
                return false;
              }
              if (performWork)
              {
                lock (this)
                {
                  farmTile.SetContent(new Contents.FarmCrop(crop, farmTile));

                  if (TryBuy(price, player))
                  {
                    uint xp = EarnXp(crop.BuyXp, player, false);
                    if (player != null && IsQuestItem(crop))
                    {
                      player.EarnEffort(1);
                    }
                    ActionPerformed(farmTile.WorldPosition, xp, -price);
                  }
                }
                return true;
              }
              return true;
            case ShopItemType.Fence:
              if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
              {
                return false;
              }
              bool flip;
              // For fences, rotation carries the border together with the flip bit, decoded by
              // BorderHelper.DecodeBorderFlip.
              Border border = BorderHelper.DecodeBorderFlip(rotation, out flip);
              if (!CanPlaceFence(farmTile.TileId, border, out failReason))
              {
                return false;
              }
              if (performWork)
              {
                lock (this)
                {
                  PlaceFence(def as FenceDefinition, farmTile.TileId, border, flip, out failReason);

                  if (TryBuy(price, player))
                  {
                    uint xp = EarnXp(def.BuyXp, player, false);
                    ActionPerformed(farmTile.WorldPosition, xp, -price);
                  }
                }
                return true;
              }
              return true;
            case ShopItemType.Building:
            case ShopItemType.House:
            case ShopItemType.Decoration:
              if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
              {
                return false;
              }
              if (!CanPlaceBuilding(def as BaseBuildingDefinition, farmTile.TileId, rotation, out failReason))
              {
                return false;
              }
              if (performWork)
              {
                lock (this)
                {
                  // Uses nextBuildingId++ directly; this runs inside lock(this), the same lock
                  // GetNextBuildingId takes.
                  PlaceBuilding(def as BaseBuildingDefinition, farmTile.TileId, rotation, nextBuildingId++, out failReason);

                  if (TryBuy(price, player))
                  {
                    uint xp = EarnXp(def.BuyXp, player, false);
                    ActionPerformed(farmTile.WorldPosition, xp, -price);
                  }
                }
                return true;
              }
              return true;
            case ShopItemType.Tree:
              if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
              {
                return false;
              }
              var tree = def as TreeDefinition;
              if (!farmTile.CheckEmpty(out failReason))
              {
                return false;
              }
              if (performWork)
              {
                lock (this)
                {
                  farmTile.SetContent(new Contents.FarmTree(tree, farmTile));

                  if (TryBuy(price, player))
                  {
                    uint xp = EarnXp(tree.BuyXp, player, false);
                    ActionPerformed(farmTile.WorldPosition, xp, -price);
                  }
                }
                return true;
              }
              return true;
            case ShopItemType.Road:
              if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
              {
                return false;
              }
              var road = def as RoadDefinition;
              if (!farmTile.CheckEmpty(out failReason))
              {
                return false;
              }
              if (performWork)
              {
                lock (this)
                {
                  farmTile.SetContent(new Contents.FarmRoad(road, farmTile));

                  if (TryBuy(price, player))
                  {
                    uint xp = EarnXp(road.BuyXp, player, false);
                    ActionPerformed(farmTile.WorldPosition, xp, -price);
                  }
                }
                return true;
              }
              return true;
            case ShopItemType.Animal:
              if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
              {
                return false;
              }
              var animal = def as AnimalDefinition;
              if (!farmTile.CheckEmpty(out failReason))
              {
                return false;
              }
              if (performWork)
              {
                lock (this)
                {
                  // PlaceAnimal handles joining or merging with neighbouring same-race fields.
                  PlaceAnimal(animal, farmTile.TileId, out failReason);

                  if (TryBuy(price, player))
                  {
                    uint xp = EarnXp(def.BuyXp, player, false);
                    ActionPerformed(farmTile.WorldPosition, xp, -price);
                  }
                }
                return true;
              }
              return true;
            case ShopItemType.Pond:
              if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
              {
                return false;
              }
              var pond = def as PondDefinition;
              if (!farmTile.CheckEmpty(out failReason))
              {
                return false;
              }
              if (performWork)
              {
                lock (this)
                {
                  PlacePond(pond, farmTile.TileId, out failReason);

                  if (TryBuy(price, player))
                  {
                    uint xp = EarnXp(def.BuyXp, player, false);
                    ActionPerformed(farmTile.WorldPosition, xp, -price);
                  }
                }
                return true;
              }
              return true;
            case ShopItemType.Flower:
              if (!CheckPermissions(player, PlayerPermissions.Build, out failReason))
              {
                return false;
              }
              var flower = def as FlowerDefinition;
              if (!farmTile.CheckEmpty(out failReason))
              {
                return false;
              }
              if (performWork)
              {
                lock (this)
                {
                  farmTile.SetContent(new Contents.FarmFlower(flower, farmTile));

                  if (TryBuy(price, player))
                  {
                    uint xp = EarnXp(flower.BuyXp, player, false);
                    ActionPerformed(farmTile.WorldPosition, xp, -price);
                  }
                }
                return true;
              }
              return true;
          }
          // Categories without a case here can't be placed through Work.
          return false;
        case WorkType.Refill:
        case WorkType.Harvest:
          // The tile contents perform the harvest or refill; the farm only checks Harvest
          // permission and holds the lock while work is performed. An empty tile returns false
          // with failReason None.
          if (farmTile.Contents != null)
          {
            if (!CheckPermissions(player, PlayerPermissions.Harvest, out failReason))
            {
              return false;
            }
            if (performWork)
            {
              lock (this)
              {
                return farmTile.Contents.Work(player, performWork, workType, out failReason, rotation);
              }
            }
            return farmTile.Contents.Work(player, performWork, workType, out failReason, rotation);
          }
          return false;
        case WorkType.Recycle:
          // A non-negative rotation selects the fence on that border, cast to Border. Otherwise
          // the tile contents are recycled, or else the floor when CanRecycle allows it.
          if (!CheckPermissions(player, PlayerPermissions.Full, out failReason))
          {
            return false;
          }
          if (rotation >= 0)
          {
            FarmFence fence = GetFence(farmTile.TileId, (Border)rotation);
            if (fence != null)
            {
              if (performWork)
              {
                lock (this)
                {
                  fence.Recycle(player);
                }
              }
              return true;
            }
            failReason = FailedActionReason.NoTile;
            return false;
          }
          if (farmTile.Contents != null)
          {
            if (performWork)
            {
              lock (this)
              {
                return farmTile.Contents.Work(player, performWork, workType, out failReason, rotation);
              }
            }
            return farmTile.Contents.Work(player, performWork, workType, out failReason, rotation);
          }
          if (farmTile.CanRecycle())
          {
            if (performWork)
            {
              lock (this)
              {
                farmTile.Recycle(player);
              }
            }

            return true;
          }
          failReason = FailedActionReason.None;
          return false;
      }
      return false;
    }

    /// <summary>
    /// Pays only whole periods of 86400 ticks and advances lastDailyReward by exactly those
    /// periods, so the remainder counts toward the next reward. For example, last 0 and world
    /// 200000 pay 2 rewards and set last to 172800.
    /// </summary>
    public bool CheckRewards(out FarmMoney earnedMoney)
    {
      if (worldTicks >= lastDailyReward + 86400u)
      {
        uint daysWaited = worldTicks - lastDailyReward;
        //Check the potential amount of daily rewards that could be earned
        uint potentialRewards = daysWaited / 86400u;
        lock (this)
        {
          lastDailyReward += potentialRewards * 86400u;

          earnedMoney = GameGlobals.DailyReward * potentialRewards;
          EarnMoney(earnedMoney, null);
        }
        return true;
      }
      earnedMoney = new FarmMoney();
      return false;
    }

    public bool SavePending
    {
      get { return savePending; }
    }

    public long LastSave
    {
      get { return lastSave; }
    }

    /// <summary>
    /// The guards run in this order: farm is local, no save pending, the header has a manager, a
    /// storage instance exists. savePending and lastSave are set before posting so a second call
    /// can't slip in before the job starts.
    /// </summary>
    public SaveError Save(bool doBackup = false)
    {
      if (!IsLocal)
      {
        return SaveError.NotLocal;
      }
      if (savePending)
      {
        return SaveError.SavePending;
      }
      if (localHeader.Manager == null)
      {
        return SaveError.NoManager;
      }
      if (StorageManager.Instance == null)
      {
        return SaveError.NoStorage;
      }
      savePending = true;
      lastSave = System.DateTime.Now.Ticks;
      StorageManager.Instance.Post(localHeader.Manager.PlayerIndex, Save, doBackup, OnSaveComplete);
      return SaveError.None;
    }

    /// <summary>
    /// Called once the storage job ends. It clears savePending, logs the duration, raises
    /// OnSaveError when there was an exception, and always raises OnSave afterwards.
    /// </summary>
    void OnSaveComplete(object parameters, Exception exception)
    {
      savePending = false;
      long nowTicks = DateTime.Now.Ticks;
      float saveSeconds = (nowTicks - lastSave) / 10000000.0f;
      Debug.Log("Save complete. Took " + saveSeconds);
      if (saveSeconds > 5)
      {
        Debug.LogError("Save took longer than 5 seconds!");
      }
      if (exception != null)
      {
        Debug.LogError("FarmData Save error: " + exception.Message + " - " + exception.StackTrace);
        if (OnSaveError != null)
        {
          OnSaveError(exception);
        }
      }
      if (OnSave != null)
      {
        OnSave();
      }
    }

    /// <summary>
    /// Runs inside the storage job. The JSON is serialized once into the shared buffer, and the
    /// main file and the optional backup are each written as a gzip of that same buffer. The
    /// debugInfo strings mark how far the job got.
    /// </summary>
    void Save(IPlayerStorageFile container, object parameters, Future<string> debugInfo)
    {
      bool doBackup = (bool)parameters;

      debugInfo.Value = "FarmData.Save.1";
      if (container != null)
      {
        debugInfo.Value = "FarmData.Save.2";
        string savePath = FARM_SAVE_PATH + FarmManager.GetSlotPath(localHeader.Slot, false);
        lock (memoryStream)
        {
          debugInfo.Value = "FarmData.Save.3";
          try
          {
            // Truncates whatever the previous save or snapshot left in the shared buffer.
            memoryStream.SetLength(0);

            JObject json = ToJson();
            // Flushed rather than disposed, because disposing a StreamWriter also closes the
            // stream underneath, and that stream is the shared memoryStream.
            StreamWriter streamWriter = new StreamWriter(memoryStream, System.Text.Encoding.UTF8, 32768);
            debugInfo.Value = "FarmData.Save.4";
            JsonWriter writer = new JsonTextWriter(streamWriter);
            debugInfo.Value = "FarmData.Save.5";
            json.WriteTo(writer);
            debugInfo.Value = "FarmData.Save.6";
            streamWriter.Flush();

            if (!container.DirectoryExists(FARM_SAVE_PATH))
            {
              container.CreateDirectory(FARM_SAVE_PATH);
            }
          }
          catch (Exception ex)
          {
            debugInfo.Value = "FarmData.Save.Exception1";
            Debug.LogError("FarmData Save Exception:" + ex.Message + " - " + ex.StackTrace);
            // Serialization errors are logged and rethrown, so the storage job reports the
            // exception to OnSaveComplete.
            throw;
          }
          // FileMode.Create replaces any existing file at the slot path.
          using (Stream stream = container.OpenFile(savePath, FileMode.Create))
          {
            debugInfo.Value = "FarmData.Save.7";
            var steamStream = stream as SteamStream;
            if (steamStream != null)
            {
              steamStream.DebugInfo = debugInfo;
              steamStream.DebugPrefix = "FarmData_";
            }
            using (Stream compressedStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Compress))
            {
              debugInfo.Value = "FarmData.Save.8";
              // GetBuffer returns the whole backing array, which can be longer than the data;
              // passing Length writes only the bytes of this save.
              compressedStream.Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
              debugInfo.Value = "FarmData.Save.9";
              compressedStream.Close();
              debugInfo.Value = "FarmData.Save.10";
            }
            debugInfo.Value = "FarmData.Save.11";
            stream.Close();
            debugInfo.Value = "FarmData.Save.12";
          }

          if (doBackup)
          {
            string backupPath = FARM_SAVE_PATH + FarmManager.GetSlotPath(localHeader.Slot, true);
            using (Stream stream = container.OpenFile(backupPath, FileMode.Create))
            {
              debugInfo.Value = "FarmData.Save.13";
              var steamStream = stream as SteamStream;
              if (steamStream != null)
              {
                steamStream.DebugInfo = debugInfo;
                steamStream.DebugPrefix = "FarmData_Backup_";
              }
              using (Stream compressedStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Compress))
              {
                debugInfo.Value = "FarmData.Save.14";
                compressedStream.Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
                debugInfo.Value = "FarmData.Save.15";
                compressedStream.Close();
                debugInfo.Value = "FarmData.Save.16";
              }
              debugInfo.Value = "FarmData.Save.17";
              stream.Close();
              debugInfo.Value = "FarmData.Save.18";
            }
          }
        }
        debugInfo.Value = "FarmData.Save.19";
        // The header is updated after the files are written, with the current level, progress,
        // money, default start position and, when a stage with a local player exists, that
        // player's fuel. Its manager then saves it.
        localHeader.SetLevel(experience.Level, experience.Progress, money);
        debugInfo.Value = "FarmData.Save.20";
        Vector3 startPos;
        float startRot;
        GetDefaultStartPosition(out startPos, out startRot);
        debugInfo.Value = "FarmData.Save.21";
        uint fuel = 0;
        if (BaseStageScript.HasInstance && StageScript.Instance.HasLocalPlayer)
        {
          debugInfo.Value = "FarmData.Save.22";
          fuel = StageScript.Instance.LocalPlayer.Fuel;
        }
        debugInfo.Value = "FarmData.Save.23";

        localHeader.SetPlayerPosition(startPos, startRot, fuel);
        debugInfo.Value = "FarmData.Save.24";
        localHeader.Manager.Save(container, debugInfo);
        debugInfo.Value = "FarmData.Save.25";
      }
      else
      {
        throw new Exception("No save container!");
      }
    }

    /// <summary>
    /// Returns at once with a farm whose state is filled in by the asynchronous load. The callback
    /// receives the same object and whether loading succeeded. versionBeingLoaded is set first
    /// because TryLoad uses it to choose the file format.
    /// </summary>
    public static FarmData LoadFarm(LocalFarmHeader header, Action<FarmData, bool> callback)
    {
      FarmData farmData = new FarmData();
      farmData.localHeader = header;
      farmData.farmHeader = header;
      long ticks = DateTime.Now.Ticks;
      farmData.versionBeingLoaded = header.Version;
      farmData.Load(b =>
        {
          long nowTicks = DateTime.Now.Ticks;
          Debug.Log("Load complete. Took " + (nowTicks - ticks) / 10000000.0f);
          if (callback != null)
          {
            callback(farmData, b);
          }
        });
      return farmData;
    }

    /// <summary>
    /// The result travels in a Future passed as the job parameter, and the completion delegate
    /// reads it whether or not the job threw.
    /// </summary>
    void Load(Action<bool> callback)
    {
      Future<bool> loadResult = new Future<bool>(false);

      StorageManager.Instance.Post(localHeader.Manager.PlayerIndex, Load, loadResult, delegate(object o, Exception exception)
      {
        if (callback != null)
        {
          callback(loadResult.Value);
        }
      });
    }

    /// <summary>
    /// Tries the main slot file first and falls back to the backup when the main file fails to
    /// parse or throws.
    /// </summary>
    void Load(IStorageFile container, object parameters, Future<string> debugInfo)
    {
      Future<bool> loadResult = parameters as Future<bool>;
      loadResult.Value = false;
      if (container != null)
      {
        string savePath = FARM_SAVE_PATH + FarmManager.GetSlotPath(localHeader.Slot, false);
        Debug.Log(System.DateTime.Now.ToString() + " Loading Farm: " + savePath);

        try
        {
          TryLoad(container, savePath, loadResult);
        }
        catch (Exception e)
        {
          Debug.LogError("Exception loading farm!!!" + e.Message);
          Debug.LogException(e);
          loadResult.Value = false;
        }

        if (!loadResult.Value)
        {
          Debug.Log("Trying to load backup");
          string backupPath = FARM_SAVE_PATH + FarmManager.GetSlotPath(localHeader.Slot, true);
          try
          {
            TryLoad(container, backupPath, loadResult);
          }
          catch (Exception e)
          {
            Debug.LogError("Exception loading farm backup!!!" + e.Message);
            Debug.LogException(e);
            loadResult.Value = false;
          }
        }
      }
    }

    /// <summary>
    /// Holds the memoryStream lock for the whole read, so a load can't overlap a save or a
    /// snapshot. The gzip data is fully decompressed into its own stream in 1,024,000-byte reads
    /// before parsing. DateParseHandling.None stops string values from being turned into dates. The
    /// first Read positions the reader on the root token, which JToken.ReadFrom needs.
    /// </summary>
    void TryLoad(IStorageFile container, string savePath, Future<bool> loadResult)
    {
      lock (memoryStream)
      {
        using (Stream stream = container.OpenFile(savePath, FileMode.Open))
        {

          using (Stream compressedStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress))
          {
            byte[] buffer = new byte[1024000];
            MemoryStream decompressedStream = new MemoryStream(1024000);
            int numReadBytes;
            do
            {
              numReadBytes = compressedStream.Read(buffer, 0, 1024000);
              decompressedStream.Write(buffer, 0, numReadBytes);

            } while (numReadBytes > 0);

            decompressedStream.Seek(0, SeekOrigin.Begin);

            JsonReader jsonReader;
            // Files at version 54 or lower are parsed as BSON; newer ones as UTF-8 JSON text.
            if (versionBeingLoaded <= 54)
            {
              Debug.LogWarning("Loading farm using older (pre-v54) format!");
              jsonReader = new BsonReader(decompressedStream);
              jsonReader.Read();
            }
            else
            {
              StreamReader streamReader = new StreamReader(decompressedStream, System.Text.Encoding.UTF8, false , 32768);
              jsonReader = new JsonTextReader(streamReader);
              jsonReader.DateParseHandling = DateParseHandling.None;
              jsonReader.Read();
            }

            var jsonLoadSettings = new JsonLoadSettings();
            jsonLoadSettings.LineInfoHandling = LineInfoHandling.Ignore;
            jsonLoadSettings.CommentHandling = CommentHandling.Ignore;
            var json = JToken.ReadFrom(jsonReader, jsonLoadSettings);
            loadResult.Value = FromJson(json as JObject);

            decompressedStream.Close();
            compressedStream.Close();
          }
          stream.Close();
        }
      }
    }

    /// <summary>
    /// Reads only money, experience, save date and version into the header, without building a
    /// farm. It tries text JSON first, then reopens the file and tries BSON when that failed. An
    /// exception outside the inner attempt is logged and returns false.
    /// </summary>
    public static bool LoadHeader(LocalFarmHeader header, IStorageFile container, object parameters = null)
    {
      if (container != null)
      {
        string savePath = FARM_SAVE_PATH + FarmManager.GetSlotPath(header.Slot, false);
        Debug.Log(System.DateTime.Now.ToString() + " Loading Farm: " + savePath);
        bool success = false;
        try
        {
          using (Stream stream = container.OpenFile(savePath, FileMode.Open))
          {
            try
            {
              using (Stream compressedStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress))
              {
                StreamReader streamReader = new StreamReader(compressedStream, System.Text.Encoding.UTF8 , false , 32768);
                JsonReader jsonReader = new JsonTextReader(streamReader);
                jsonReader.Read();
                var json = JToken.ReadFrom(jsonReader);
                success = true;

                FarmMoney money;
                Experience experience;
                long saveDate;
                int version;
                GetHeader(json as JObject, out money, out experience, out saveDate, out version);

                header.SetLevel(experience.Level, experience.Progress, money, new DateTime(saveDate), version);

                jsonReader.Close();
                success = true;
              }
            }
            catch (Exception)
            {
              success = false;
            }
          }
          using (Stream stream = container.OpenFile(savePath, FileMode.Open))
          {
            if (!success)
            {
              using (Stream compressedStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress))
              {
                BsonReader jsonReader = new BsonReader(compressedStream);
                jsonReader.Read();
                var json = JToken.ReadFrom(jsonReader);

                FarmMoney money;
                Experience experience;
                long saveDate;
                int version;
                GetHeader(json as JObject, out money, out experience, out saveDate, out version);

                header.SetLevel(experience.Level, experience.Progress, money, new DateTime(saveDate), version);

                jsonReader.Close();
                success = true;
              }
            }
            stream.Close();
          }
        }
        catch (Exception e)
        {
          Debug.LogException(e);
          return false;
        }
        if (success)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Posts a job that removes the main slot file if it exists; errors inside the job are logged.
    /// </summary>
    public static void DeleteFarm(LocalFarmHeader header)
    {
      StorageManager.Instance.Post(header.Manager.PlayerIndex, DeleteFarm, header);
    }

    /// <summary>
    /// Runs inside the storage job; the header arrives as the job parameter.
    /// </summary>
    static void DeleteFarm(IPlayerStorageFile container, object parameters, Future<string> debugInfo)
    {
      if (container != null)
      {
        LocalFarmHeader header = parameters as LocalFarmHeader;
        string savePath = FARM_SAVE_PATH + FarmManager.GetSlotPath(header.Slot, false);
        try
        { 
          if (container.FileExists(savePath))
          {
            container.DeleteFile(savePath);
          }
        }
        catch (Exception e)
        {
          Debug.LogException(e);
        }
      }
    }

    /// <summary>
    /// Version 79 is written first, and FromJson rejects anything newer. All arrays are filled
    /// under lock(this) so the snapshot is consistent, and attached to the result afterwards.
    /// Random seeds are stored as strings and read back as long attributes. Chunks are written in
    /// x-major order, but loading places them by their own ChunkPosition.
    /// </summary>
    JObject ToJson()
    {
      JObject result = new JObject();
      result.Add(PROPERTY_VERSION, 79);

      JArray quests = new JArray();
      JArray resources = new JArray();
      JArray itemExperience = new JArray();
      JArray recipeExperience = new JArray();
      JArray buildings = new JArray();
      JArray animals = new JArray();
      JArray ponds = new JArray();
      JArray chunks = new JArray();
      JArray viewedItems = new JArray();

      lock (this)
      {
        result.Add(PROPERTY_MONEY, money.ToJson());
        result.Add(PROPERTY_EXPERIENCE, experience.ToJson());
        result.Add(PROPERTY_NEXTBUILDINGID, nextBuildingId);
        result.Add(PROPERTY_TICKS, worldTicks);
        // FromJson subtracts this platform time from its own current time to find how long to
        // simulate.
        result.Add(PROPERTY_SAVEDATE, PlatformInterface.Instance.CurrentTime.Ticks);
        result.Add(PROPERTY_NEXTSEASONCHANGE, nextSeasonChange);
        result.Add(PROPERTY_SEASON, (int)currentSeason);
        result.Add(PROPERTY_WEATHER, (int)currentWeather);
        result.Add(PROPERTY_WEATHERRANDOM, weatherRandom.CurrentSeed.ToString());
				result.Add(PROPERTY_LASTDAILYREWARD, lastDailyReward);
        result.Add(PROPERTY_LASTABANDONEDQUEST, lastAbandonedQuest);
        result.Add(PROPERTY_FARMRANDOM, farmRandom.CurrentSeed.ToString());
        result.Add(PROPERTY_WELCOMEMESSAGE, welcomeMessage.ToJson());


        foreach (var quest in activeQuests)
        {
          quests.Add(quest.ToJson(quest == pinnedQuest));
        }

        foreach (FarmResourceStorage res in this.resources)
        {
          resources.Add(res.ToJson());
        }

        foreach (var item in this.itemExperience)
        {
          JObject experienceJson = new JObject();
          experienceJson.Add(PROPERTY_ID, item.Key.FullId);
          experienceJson.Add(PROPERTY_EXPERIENCE, item.Value.ToJson());
          itemExperience.Add(experienceJson);
        }

        foreach (var item in this.recipeExperience)
        {
          JObject experienceJson = new JObject();
          experienceJson.Add(PROPERTY_ID, item.Key.FullId);
          experienceJson.Add(PROPERTY_EXPERIENCE, item.Value.ToJson());
          recipeExperience.Add(experienceJson);
        }

        foreach (var building in this.buildings)
        {
          buildings.Add(building.ToJson());
        }

        foreach (var animal in animalFields)
        {
          animals.Add(animal.ToJson());
        }

        foreach (var pond in this.ponds)
        {
          ponds.Add(pond.ToJson());
        }

        FarmChunk chunk;
        var cs = this.chunks;
        for (int x = 0, width = cs.GetLength(0), height = cs.GetLength(1); x < width; x++)
        {
          for (int y = 0; y < height; y++)
          {
            chunk = cs[x, y];
            chunks.Add(chunk.ToJson());
          }
        }

        foreach (var itemDef in this.viewedItems.Keys)
        {
          if (itemDef != null)
          {
            viewedItems.Add(itemDef.FullId);
          }
        }
      }

      result.Add(PROPERTY_QUESTS, quests);
      result.Add(PROPERTY_RESOURCES, resources);
      result.Add(PROPERTY_ITEMEXPERIENCE, itemExperience);
      result.Add(PROPERTY_RECIPEEXPERIENCE, recipeExperience);
      result.Add(PROPERTY_BUILDINGS, buildings);
      result.Add(PROPERTY_ANIMALS, animals);
      result.Add(PROPERTY_PONDS, ponds);
      result.Add(PROPERTY_CHUNKS, chunks);
      result.Add(PROPERTY_VIEWED_ITEMS, viewedItems);
      return result;
    }

    /// <summary>
    /// The field order and integer widths form the contract with FromBinary: quest count as byte,
    /// resource count as int32, experience, building, animal and pond counts as int16, chunk count
    /// as int32, DLC count as int16. Definitions are identified by FullIdHash. viewedItems are not
    /// written; FromBinary recreates them from the farm level.
    /// </summary>
    public byte[] ToBinary()
    {
      MemoryStream result;
      int uncompressedLength;
      lock (memoryStream)
      {
        memoryStream.SetLength(0);
        lock (this)
        {
          money.ToBinary(writer);
          experience.ToBinary(writer);
          writer.Write(nextBuildingId);
          writer.Write(worldTicks);
          writer.Write(lastAbandonedQuest);
          writer.Write(nextSeasonChange);
          writer.Write((byte)currentSeason);
          writer.Write((byte)currentWeather);
          writer.Write(weatherRandom.CurrentSeed);
          writer.Write(farmRandom.CurrentSeed);

          welcomeMessage.ToBinary(writer);

          writer.Write((byte)activeQuests.Count);
          foreach (var quest in activeQuests)
          {
            quest.ToBinary(writer);
          }

          if (pinnedQuest != null)
          {
            writer.Write(true);
            writer.Write((byte)pinnedQuest.Length);
          }
          else
          {
            writer.Write(false);
          }

          writer.Write(resources.Count);
          foreach (var res in resources)
          {
            res.ToBinary(writer);
          }

          writer.Write((short)itemExperience.Count);
          foreach (var item in itemExperience)
          {
            writer.Write(item.Key.FullIdHash);
            item.Value.ToBinary(writer);
          }

          writer.Write((short)recipeExperience.Count);
          foreach (var item in recipeExperience)
          {
            writer.Write(item.Key.FullIdHash);
            item.Value.ToBinary(writer);
          }

          writer.Write((short)buildings.Count);
          foreach (var building in buildings)
          {
            building.ToBinary(writer);
          }

          writer.Write((short)animalFields.Count);
          foreach (var animal in animalFields)
          {
            animal.ToBinary(writer);
          }

          writer.Write((short)ponds.Count);
          foreach (var pond in ponds)
          {
            pond.ToBinary(writer);
          }

          writer.Write(chunks.GetLength(0) * chunks.GetLength(1));
          FarmChunk chunk;
          var cs = chunks;
          for (int x = 0, width = cs.GetLength(0), height = cs.GetLength(1); x < width; x++)
          {
            for (int y = 0; y < height; y++)
            {
              chunk = cs[x, y];
              chunk.ToBinary(writer);
            }
          }

          writer.Write((short)ownerDLCs.Count);
          foreach (var dlc in ownerDLCs)
          {
            writer.Write((byte)dlc);
          }
        }
        // return array
        result = new MemoryStream((int)memoryStream.Length);
        uncompressedLength = (int)memoryStream.Length;
        // The GZipStream is closed before result.ToArray, because closing writes the gzip trailer;
        // ToArray still works on a closed MemoryStream.
        using (System.IO.Compression.GZipStream compressedStream = new System.IO.Compression.GZipStream(result, System.IO.Compression.CompressionMode.Compress))
        {
          compressedStream.Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
          compressedStream.Close();
        }
      }

      byte[] output = result.ToArray();

      Debug.Log("Uncompressed data: " + uncompressedLength + ". Compressed data: " + output.Length);
      return output;
    }

    /// <summary>
    /// Reads the fields in exactly ToBinary's order. Any exception, invalid chunk position or
    /// missing chunk returns null instead of a partial farm. The result has no localHeader, so it
    /// isn't local and can't save.
    /// </summary>
    public static FarmData FromBinary(System.IO.Stream stream)
    {
      FarmData result = new FarmData();
      using (System.IO.Compression.GZipStream compressedStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress))
      {
        using (BinaryReader reader = new BinaryReader(compressedStream))
        {
          try
          {
            result.money = FarmMoney.FromBinary(reader);
            result.experience = Logic.Farm.Experience.FromBinary(reader, GameGlobals.FarmExperienceFunction, 200u);
            result.nextBuildingId = reader.ReadUInt32();
            result.worldTicks = reader.ReadUInt32();
            result.lastAbandonedQuest = reader.ReadUInt32();
            result.nextSeasonChange = reader.ReadUInt32();
            result.currentSeason = (Season)reader.ReadByte();
            result.currentWeather = (WeatherEffects)reader.ReadByte();
            result.weatherRandom = new FastRandom(reader.ReadInt64());
            result.farmRandom = new FastRandom(reader.ReadInt64());

            result.welcomeMessage = WelcomeMessage.FromBinary(reader);

            byte numberOfQuests = reader.ReadByte();
            for (int i = 0; i < numberOfQuests; i++)
            {
              var quest = Quest.FromBinary(reader);
              result.activeQuests.Add(quest);
            }

            if (reader.ReadBoolean())
            {
              // Only the length of the pinned quest was written, so the first active quest with
              // that length becomes the pinned one.
              result.pinnedQuest = result.GetQuest((QuestLengths)reader.ReadByte());
            }
            else
            {
              result.pinnedQuest = null;
            }

            int numberOfResources = reader.ReadInt32();
            for (int i = 0; i < numberOfResources; i++)
            {
              FarmResourceStorage res = FarmResourceStorage.FromBinary(reader);
              // Each storage replaces the default at its own enum index, so the order in the
              // stream doesn't matter.
              result.resources[(int)res.Resource] = res;
            }

            numberOfResources = reader.ReadInt16();
            for (int i = 0; i < numberOfResources; i++)
            {
              int hash = reader.ReadInt32();
              HarvestItemDefinition item = ShopManager.GetFarmItemByHash<HarvestItemDefinition>(hash);
              Experience experience = Logic.Farm.Experience.FromBinary(reader, item.ExperienceFunction, item.LevelCap);
              result.itemExperience.Add(item, experience);
            }

            numberOfResources = reader.ReadInt16();
            for (int i = 0; i < numberOfResources; i++)
            {
              int hash = reader.ReadInt32();
              RecipeDefinition item = ShopManager.GetRecipeByHash(hash);
              Experience experience = Logic.Farm.Experience.FromBinary(reader, item.ExperienceFunction, item.LevelCap);
              result.recipeExperience.Add(item, experience);
            }

            numberOfResources = reader.ReadInt16();
            for (int i = 0; i < numberOfResources; i++)
            {
              BaseBuilding building = BaseBuilding.FromBinary(result, reader);
              if (building == null)
              {
                continue;
              }
              result.buildings.Add(building);
            }

            numberOfResources = reader.ReadInt16();
            for (int i = 0; i < numberOfResources; i++)
            {
              AnimalField field = AnimalField.FromBinary(result, reader);
              if (field == null)
              {
                continue;
              }
              result.animalFields.Add(field);
            }

            numberOfResources = reader.ReadInt16();
            for (int i = 0; i < numberOfResources; i++)
            {
              Pond field = Pond.FromBinary(result, reader);
              if (field == null)
              {
                continue;
              }
              result.ponds.Add(field);
            }

            numberOfResources = reader.ReadInt32();
            for (int i = 0; i < numberOfResources; i++)
            {
              FarmChunk chunk = FarmChunk.FromBinary(result, reader);
              // Each chunk must land on a valid grid cell, and the next loop requires every cell
              // to be filled.
              if (chunk == null || result.GetChunk(chunk.ChunkPosition) == null && !IsChunkPositionInRange(chunk.ChunkPosition))
              {
                Debug.LogError("FarmData.FromBinary: Invalid chunk data");
                return null;
              }
              result.chunks[chunk.ChunkPosition.x, chunk.ChunkPosition.y] = chunk;
            }

            for (int x = 0; x < GameGlobals.FarmChunkSize.x; x++)
            {
              for (int y = 0; y < GameGlobals.FarmChunkSize.y; y++)
              {
                if (result.chunks[x, y] == null)
                {
                  Debug.LogError("FarmData.FromBinary: Missing chunk data");
                  return null;
                }
              }
            }

            numberOfResources = reader.ReadInt16();
            for (int i = 0; i < numberOfResources; i++)
            {
              GameDLCs dlc = (GameDLCs)reader.ReadByte();
              // Owner DLCs come from the stream, not from UpdateOwnerDLCs, so the receiving side
              // sees what the sending farm recorded.
              result.ownerDLCs.Add(dlc);
            }
            result.LogOwnerDLCs();

            // Irrigation flags and building centres are rebuilt after the data is read, just as
            // FromJson does.
            result.UpdateIrrigation();
            foreach (var building in result.buildings)
            {
              building.UpdateCenter();
            }

            result.InitVisitedItems(result.experience.Level);

            result.PostprocessLoad();
          }
          catch (System.Exception e)
          {
            Debug.LogException(e);
            return null;
          }
        }
      }

      return result;
    }

    private static bool IsChunkPositionInRange(Int2 position)
    {
      return position.x >= 0 && position.x < GameGlobals.FarmChunkSize.x
        && position.y >= 0 && position.y < GameGlobals.FarmChunkSize.y;
    }

    /// <summary>
    /// Builds a comma-separated list with a trailing separator, or logs "None" when the farm has no
    /// owner DLCs.
    /// </summary>
    private void LogOwnerDLCs()
    {
      string dlcList = string.Empty;
      foreach (var dlc in ownerDLCs)
      {
        dlcList += dlc + ", ";
      }
      if (string.IsNullOrEmpty(dlcList))
      {
        dlcList = "None";
      }
      Debug.Log("Owner DLCs: " + dlcList);
    }

    /// <summary>
    /// A missing save date defaults to the current platform time and a missing version to 0.
    /// </summary>
    static void GetHeader(JObject json, out FarmMoney money, out Experience experience, out long saveDate, out int version)
    {
      money = FarmMoney.FromJson(json.GetValue(PROPERTY_MONEY) as JObject);
      experience = Logic.Farm.Experience.FromJson(json.GetValue(PROPERTY_EXPERIENCE) as JObject, GameGlobals.FarmExperienceFunction, 200u);
      saveDate = JsonHelper.ParseLongAttribute(json, PROPERTY_SAVEDATE, PlatformInterface.Instance.CurrentTime.Ticks);
      version = JsonHelper.ParseIntAttribute(json, PROPERTY_VERSION, 0);
    }

    /// <summary>
    /// Rejects files newer than version 79, then resets every collection to its empty or default
    /// state before parsing. Optional sections may be missing; the chunk array may not. Missing
    /// chunks are generated, buildings are checked against their tiles, version upgrades run in
    /// ascending order, the offline time is simulated, and owner DLCs are refreshed last.
    /// </summary>
    bool FromJson(JObject json)
    {
      int version = JsonHelper.ParseIntAttribute(json, PROPERTY_VERSION, 0);
      if (version > 79)
      {
        Debug.LogError("FarmData.FromJson: Version > DataVersion");
        return false;
      }
      activeQuests.Clear();
      for (int i = 0; i < (int)FarmResourceType.Count; i++)
      {
        this.resources[i] = new FarmResourceStorage((FarmResourceType)i, 0, 20);
      }
      itemExperience.Clear();
      recipeExperience.Clear();
      this.buildings.Clear();
      animalFields.Clear();
      this.ponds.Clear();
      for (int x = 0; x < GameGlobals.FarmChunkSize.x; x++)
      {
        for (int y = 0; y < GameGlobals.FarmChunkSize.y; y++)
        {
          this.chunks[x, y] = null;
        }
      }
      this.viewedItems.Clear();

      versionBeingLoaded = version;

      money = FarmMoney.FromJson(json.GetValue(PROPERTY_MONEY) as JObject);

      // Negative money values in the file are logged and clamped to 0, one money type at a time.
      for (MoneyTypes type = MoneyTypes.Coins; type < MoneyTypes.Count; type++)
      {
        if (money.Get(type) < 0)
        {
          Debug.LogError("Money type " + type + " was negative, setting to 0");
          money.Set(type, 0);
        }
      }

      // Saves at version 72 or lower are converted from the old experience function to the current
      // one, with the same level cap.
      if (versionBeingLoaded <= 72)
      {
        //Only when changing the experience function!
        experience = Logic.Farm.Experience.FromJson_ReadaptLevelCap(json.GetValue(PROPERTY_EXPERIENCE) as JObject, GameGlobals.FarmExperienceFunction_Old, GameGlobals.FarmExperienceFunction, 200u);
      }
      else
      {
        experience = Logic.Farm.Experience.FromJson(json.GetValue(PROPERTY_EXPERIENCE) as JObject, GameGlobals.FarmExperienceFunction, 200u);
      }

      nextBuildingId = JsonHelper.ParseUIntAttribute(json, PROPERTY_NEXTBUILDINGID, 1);
      worldTicks = JsonHelper.ParseUIntAttribute(json, PROPERTY_TICKS, 0);
      nextSeasonChange = JsonHelper.ParseUIntAttribute(json, PROPERTY_NEXTSEASONCHANGE, 0);
      currentSeason = (Season)JsonHelper.ParseIntAttribute(json, PROPERTY_SEASON, 0);
      currentWeather = (WeatherEffects)JsonHelper.ParseIntAttribute(json, PROPERTY_WEATHER, 0);
			long saveDate = JsonHelper.ParseLongAttribute(json, PROPERTY_SAVEDATE, PlatformInterface.Instance.CurrentTime.Ticks);
      lastDailyReward = JsonHelper.ParseUIntAttribute(json, PROPERTY_LASTDAILYREWARD, 0);

      lastAbandonedQuest = JsonHelper.ParseUIntAttribute(json, PROPERTY_LASTABANDONEDQUEST, 0);

      long weatherRandomSeed = JsonHelper.ParseLongAttribute(json, PROPERTY_WEATHERRANDOM, 0);
      // A seed of 0 means the field was missing or unreadable, so a fresh global seed is used.
      if (weatherRandomSeed == 0)
      {
        weatherRandomSeed = GameMath.Random.CurrentSeed;
      }
      weatherRandom = new FastRandom(weatherRandomSeed);

      long farmRandomSeed;
      if (version <= 23)
      {
        farmRandomSeed = JsonHelper.ParseLongAttribute(json, PROPERTY_QUESTRANDOM_V23, 0);
      }
      else
      {
        farmRandomSeed = JsonHelper.ParseLongAttribute(json, PROPERTY_FARMRANDOM, 0);
      }
      if (farmRandomSeed == 0)
      {
        farmRandomSeed = GameMath.Random.CurrentSeed;
      }
      farmRandom = new FastRandom(farmRandomSeed);

      welcomeMessage = WelcomeMessage.FromJson(json.GetValue(PROPERTY_WELCOMEMESSAGE) as JObject);

      // Files at version 15 or lower held a single quest object. When it can't be parsed, a
      // VeryShort quest is generated in its place.
      if (version <= 15)
      {
        bool pinned;
        Quest quest = Quest.FromJson(json.GetValue(PROPERTY_QUEST_V15) as JObject, this, out pinned);
        if (quest == null)
        {
          quest = GenerateNewQuest(QuestLengths.VeryShort);
        }
        if (quest != null)
        {
          activeQuests.Add(quest);
        }
      }
      else
      {
        JArray quests = json.GetValue(PROPERTY_QUESTS) as JArray;
        if (quests != null)
        {
          bool newQuests = false;
          for (int i = 0; i < quests.Count; i++)
          {
            bool pinned;
            Quest quest = Quest.FromJson(quests[i] as JObject, this, out pinned);
            // A quest that no longer parses is dropped, and the list is topped up after the loop.
            if (quest == null)
            {
              //New quest needed
              newQuests = true;
              continue;
            }
            else activeQuests.Add(quest);

            if (pinned)
            {
              pinnedQuest = quest;
            }
          }

          // CheckNewQuests fills the free slots with lengths the surviving quests don't use.
          if (newQuests)
          {
            //New quests needed after game version changed
            CheckNewQuests(experience.Level);
          }
        }
      }


      JArray resources = json.GetValue(PROPERTY_RESOURCES) as JArray;
      if (resources != null)
      {
        for (int i = 0; i < resources.Count; i++)
        {
          FarmResourceStorage r = FarmResourceStorage.FromJson(resources[i] as JObject);
          // Each storage goes to its own enum index; types missing from the file keep the defaults
          // set above.
          this.resources[(int)r.Resource] = r;
        }
      }

      JArray experiences = json.GetValue(PROPERTY_ITEMEXPERIENCE) as JArray;
      if (experiences != null)
      {
        for (int i = 0; i < experiences.Count; i++)
        {
          JObject itemExperience = experiences[i] as JObject;
          if (itemExperience != null)
          {
            JObject experience = itemExperience.GetValue(PROPERTY_EXPERIENCE) as JObject;
            HarvestItemDefinition item = ShopManager.GetFarmItem<HarvestItemDefinition>(JsonHelper.GetAttribute(itemExperience, PROPERTY_ID, string.Empty));
            // Entries whose definition no longer exists are skipped, so their progress is lost.
            if (experience != null && item != null)
            {
              this.itemExperience.Add(item, Logic.Farm.Experience.FromJson(experience, item.ExperienceFunction, item.LevelCap));
            }
          }
        }
      }

      experiences = json.GetValue(PROPERTY_RECIPEEXPERIENCE) as JArray;
      if (experiences != null)
      {
        for (int i = 0; i < experiences.Count; i++)
        {
          JObject itemExperience = experiences[i] as JObject;
          if (itemExperience != null)
          {
            JObject experience = itemExperience.GetValue(PROPERTY_EXPERIENCE) as JObject;
            RecipeDefinition item = ShopManager.GetRecipe(JsonHelper.GetAttribute(itemExperience, PROPERTY_ID, string.Empty));
            if (experience != null && item != null)
            {
              this.recipeExperience.Add(item, Logic.Farm.Experience.FromJson(experience, item.ExperienceFunction, item.LevelCap));
            }
          }
        }
      }

      JArray buildings = json.GetValue(PROPERTY_BUILDINGS) as JArray;
      if (buildings != null)
      {
        for (int i = 0; i < buildings.Count; i++)
        {
          // Buildings, animal fields and ponds that can't be rebuilt are skipped instead of
          // failing the load.
          BaseBuilding building = BaseBuilding.FromJson(this, buildings[i] as JObject);
          if (building == null)
          {
            continue;
          }
          this.buildings.Add(building);
        }
      }

      JArray animals = json.GetValue(PROPERTY_ANIMALS) as JArray;
      if (animals != null)
      {
        for (int i = 0; i < animals.Count; i++)
        {
          AnimalField field = AnimalField.FromJson(this, animals[i] as JObject);
          if (field == null)
          {
            continue;
          }
          animalFields.Add(field);
        }
      }

      JArray ponds = json.GetValue(PROPERTY_PONDS) as JArray;
      if (ponds != null)
      {
        for (int i = 0; i < ponds.Count; i++)
        {
          Pond pond = Pond.FromJson(this, ponds[i] as JObject);
          if (pond == null)
          {
            continue;
          }
          this.ponds.Add(pond);
        }
      }

      JArray chunks = json.GetValue(PROPERTY_CHUNKS) as JArray;
      for (int i = 0; i < chunks.Count; i++)
      {
        FarmChunk chunk = FarmChunk.FromJson(this, chunks[i] as JObject);
        if (chunk == null)
        {
          // A chunk that can't be parsed fails the whole load, and Load then tries the backup
          // file.
          return false;
        }
        this.chunks[chunk.ChunkPosition.x, chunk.ChunkPosition.y] = chunk;
      }
      // When the file has fewer chunks than the grid needs, new random chunks are drawn that avoid
      // definitions already in use. Each new chunk next to an unlocked chunk either gets an unlock
      // marker or is unlocked directly.
      if (chunks.Count < GameGlobals.FarmChunkSize.x * GameGlobals.FarmChunkSize.y)
      {
        //Missing chunks, fill them with new ones
        List<ChunkDefinition> existingChunkDefinitions = new List<ChunkDefinition>();
        for (int x = 0; x < GameGlobals.FarmChunkSize.x; x++)
        {
          for (int y = 0; y < GameGlobals.FarmChunkSize.y; y++)
          {
            if (this.chunks[x, y] != null)
            {
              existingChunkDefinitions.Add(this.chunks[x, y].Definition);
            }
          }
        }
        List<ChunkDefinition> randomChunks = ShopManager.GetRandomChunks(
          GameGlobals.FarmChunkSize.x * GameGlobals.FarmChunkSize.y - chunks.Count, 
          existingChunkDefinitions);

        int chunkIndex = 0;

        for (int x = 0; x < GameGlobals.FarmChunkSize.x; x++)
        {
          for (int y = 0; y < GameGlobals.FarmChunkSize.y; y++)
          {
            // The index check leaves a cell empty when GetRandomChunks returns fewer definitions
            // than requested.
            if(this.chunks[x, y] == null && chunkIndex < randomChunks.Count)
            {
              var newChunk = new FarmChunk(randomChunks[chunkIndex++], this, new Int2(x, y));
              this.chunks[x, y] = newChunk;
              newChunk.SetDefaultContent();

              bool unlock = false;
              CheckUnlockBuildings(newChunk, Int2.Left, ref unlock);
              CheckUnlockBuildings(newChunk, Int2.Right, ref unlock);
              CheckUnlockBuildings(newChunk, Int2.Up, ref unlock);
              CheckUnlockBuildings(newChunk, Int2.Down, ref unlock);

              if (unlock)
              {
                newChunk.Unlock();
              }
            }
          }
        }
      }

      // Each building's footprint is compared with its tiles. Empty tiles get the building's
      // contents restored, and tiles that are missing or hold other contents are only logged.
      UpdateIrrigation();
      foreach (var building in this.buildings)
      {
        building.UpdateCenter();


        FarmTileId min;
        FarmTileId max;
        GetBuildingBounds(building.Definition, building.TopLeftTile, building.Rotation, out min, out max);

        for (int k = min._TileX; k <= max._TileX; k++)
        {
          for (int j = min._TileY; j <= max._TileY; j++)
          {
            FarmTileId tilepos = new FarmTileId(new Int2(k, j));
            FarmTile tile = GetTile(tilepos);
            if (tile == null)
            {
              Debug.LogError("Building set on invalid tiles!" + building.Definition.FullId + " " + tilepos.WorldTile);
            }
            else if (tile.IsEmpty)
            {
              Debug.LogError("Building set on empty tiles! Fixing");
              tile.SetContent(building.CreateTile(tile));
            }
            else if (!tile.Contents.IsBaseBuilding || (tile.Contents as Contents.BaseBuildingTileContents).BaseBuilding != building)
            {
              Debug.LogError("Building set on invalid tile content!" + building.Definition.FullId + " " + tilepos.WorldTile);
            }
          }
        }
      }

      JArray viewedItems = json.GetValue(PROPERTY_VIEWED_ITEMS) as JArray;
      if (viewedItems != null)
      {
        for (int i = 0; i < viewedItems.Count; i++)
        {
          string itemId = viewedItems[i].Value<string>();
          if (!string.IsNullOrEmpty(itemId))
          {
            // Ids whose item no longer exists resolve to null, and SetVisitedItem ignores null.
            SetVisitedItem(ShopManager.GetItem(itemId));
          }
        }
      }

      // Each upgrade covers every save at or below its version, so an old file runs through every
      // later step in order.
      if (version <= 8)
      {
        UpgradeFromVersion8();
      }
      if (version <= 9)
      {
        UpgradeFromVersion9();
      }
      if (version <= 12)
      {
        UpgradeFromVersion12();
      }
      if (version <= 13)
      {
        UpgradeFromVersion13();
      }
      if (version <= 15)
      {
        UpgradeFromVersion15();
      }
      if (version <= 22)
      {
        UpgradeFromVersion22();
      }
      if (version <= 35)
      {
        UpgradeFromVersion35();
      }
      if (version <= 50)
      {
        UpgradeFromVersion50();
      }
      if (version <= 51)
      {
        UpgradeFromVersion51();
      }
      if (version <= 57)
      {
        UpgradeFromVersion57();
      }
      if (version <= 66)
      {
        UpgradeFromVersion66();
      }
      PostprocessLoad();

      // A negative gap, from a clock set earlier than the save date, counts as 0. The gap in
      // DateTime ticks becomes world ticks at one per second and is then scaled by the simulation
      // speed; 7200 seconds at Half, for example, becomes 3600 ticks.
      long timeOffset = PlatformInterface.Instance.CurrentTime.Ticks - saveDate;
      if (timeOffset < 0)
      {
        timeOffset = 0;
      }
      uint timePassedTicks = (uint)(timeOffset / 10000000L);
      if (timePassedTicks > 0)
      {
        switch (localHeader.SimulationSpeed)
        {
          case SimulationSpeeds.Half:
            timePassedTicks /= 2;
            break;
          case SimulationSpeeds.Quarter:
            timePassedTicks /= 4;
            break;
          case SimulationSpeeds.ThreeQuarters:
            timePassedTicks = timePassedTicks * 3 / 4;
            break;
          case SimulationSpeeds.Stop:
            timePassedTicks = 0;
            break;
          default:
          case SimulationSpeeds.Normal:
            break;
        }

        Debug.Log("Time passed since last save: " + timePassedTicks + " ticks");
        // With 3,000,000 ticks, for example, worldTicks first jumps by 408,000 and only 2,592,000
        // ticks are simulated.
        if (timePassedTicks >= 2592000u)
        {
          //Avoid simulating a difference bigger than 30 days
          Debug.Log("Skipping simulation for " + (timePassedTicks - 2592000u) + " ticks");
          worldTicks += timePassedTicks - 2592000u;
          timePassedTicks = 2592000u;
        }

        // Afterwards nextSeasonChange is kept at most 1020 ticks ahead of the world.
        Tick(timePassedTicks);

        //Recalculate stuff that Tick() might have altered
        nextSeasonChange = System.Math.Min(nextSeasonChange, worldTicks + 1020u);
        // Stored stamps are kept from lying after worldTicks, so the later differences in
        // CheckRewards and CanAbandonQuest stay non-negative.
        lastDailyReward = System.Math.Min(lastDailyReward, worldTicks);
        lastAbandonedQuest = System.Math.Min(lastAbandonedQuest, worldTicks);
        // Quests completed during the simulated time are rewarded and replaced.
        CheckQuestProgress();
      }
      UpdateOwnerDLCs(localHeader.Manager);
      return true;
    }

    /// <summary>
    /// Rebuilds the list from what the manager owns now.
    /// </summary>
    private void UpdateOwnerDLCs(FarmManager manager)
    {
      ownerDLCs.Clear();
      foreach (var dlc in DLCManager.DLCList)
      {
        if (manager.OwnsDLC(dlc))
        {
          ownerDLCs.Add(dlc.Dlc);
        }
      }
    }

    #region Postprocess

    void PostprocessLoad()
    {
    }

    #endregion

    #region Upgrades
    /// <summary>
    /// Rebuilds capacities from the base storage plus the storage of every Building, and ignores
    /// the stored capacities. The old amounts are added only after the capacities are raised.
    /// </summary>
    void RecalculateStorage()
    {
      List<FarmResourceStorage> newResources = new List<FarmResourceStorage>((int)FarmResourceType.Count);
      for (int i = 0; i < (int)FarmResourceType.Count; i++)
      {
        newResources.Add(new FarmResourceStorage((FarmResourceType)i, 0, 20));
      }

      foreach (BaseBuilding building in buildings)
      {
        Building fb = building as Building;
        if (fb == null)
        {
          continue;
        }

        foreach (FarmResource res in fb.Definition.Storage)
        {
          newResources[(int)res.Type].IncreaseMaxValue(res.Amount);
        }
      }

      for (int i = 0; i < (int)FarmResourceType.Count; i++)
      {
        newResources[i].IncreaseAmount(resources[i].Amount);
      }
      resources = newResources;
    }

    void UpgradeFromVersion8()
    {
      Debug.Log("Upgrading farm from version 8");
      RecalculateStorage();
    }

    void UpgradeFromVersion9()
    {
      Debug.Log("Upgrading farm from version 9");
      RecalculateStorage();
    }

    /// <summary>
    /// For a newly generated chunk next to the unlocked chunk at newChunk's position plus offset,
    /// it first looks for an existing unlock marker at rotation 1 that targets the new chunk. If
    /// none is found, it tries to place one in that neighbouring chunk, at local x = ChunkSize.x -
    /// 1, on rows 1 through ChunkSize.y - 2, with locks bypassed. When no row fits, shouldUnlock is
    /// set so the caller unlocks the chunk directly.
    /// </summary>
    void CheckUnlockBuildings(FarmChunk newChunk, Int2 offset, ref bool shouldUnlock)
    {
      FarmChunk chunk = GetChunk(newChunk.ChunkPosition + offset);
      if (chunk == null || !chunk.IsUnlocked)
      {
        return;
      }
      bool found = false;
      foreach (BaseBuilding building in buildings)
      {
        var internalBuilding = building as InternalBuilding;
        if (internalBuilding == null) continue;
        if (internalBuilding.InternalType != InternalBuildingTypes.UnlockChunk) continue;
        if (internalBuilding.Rotation != 1) continue;
        if (internalBuilding.TargetChunk == newChunk.ChunkPosition)
        {
          found = true;
          break;
        }
      }

      if (found) return;

      bypassChunkUnlock = true;
      var unlockChunkInternalBuildingDef = ShopManager.GetFarmItem<InternalBuildingDefinition>("InternalBuildingUnlockChunk");
      bool placed = false;
      for (int i = 1; i < GameGlobals.ChunkSize.y - 1; i++)
      {
        FarmTileId tileId = new FarmTileId(newChunk.ChunkPosition + offset, new Int2(GameGlobals.ChunkSize.x - 1, i));
        FailedActionReason failReason;
        if (CanPlaceBuilding(unlockChunkInternalBuildingDef, tileId, 1, out failReason))
        {
          PlaceBuilding(unlockChunkInternalBuildingDef, tileId, 1, GetNextBuildingId(), out failReason);
          placed = true;
          break;
        }
      }
      bypassChunkUnlock = false;

      if (!placed)
      {
        shouldUnlock = true;
      }
    }

    void UpgradeFromVersion12()
    {
      Debug.Log("Upgrading farm from version 12");
      RecalculateStorage();
    }

    /// <summary>
    /// Applies the pond waited times collected during parsing through
    /// Upgrade_V13_PondWaitedTime_Set. A pond with no recorded time gets 0 from TryGetValue.
    /// </summary>
    void UpgradeFromVersion13()
    {
      Debug.Log("Upgrading farm from version 13");

      if (upgrade_v13_pondWaitedTime == null)
      {
        return;
      }

      foreach (var pond in ponds)
      {
        uint waitedTime;
        upgrade_v13_pondWaitedTime.TryGetValue(pond.Id, out waitedTime);
        foreach (Contents.PondContents tile in pond.Tiles)
        {
          tile.SetWaitedTime(waitedTime);
        }
      }
    }

    Dictionary<uint, uint> upgrade_v13_pondWaitedTime = null;

    public void Upgrade_V13_PondWaitedTime_Set(uint id, uint waitedTime)
    {
      if (upgrade_v13_pondWaitedTime == null)
      {
        upgrade_v13_pondWaitedTime = new Dictionary<uint, uint>();
      }
      // A later call with the same id overwrites the stored time.
      upgrade_v13_pondWaitedTime[id] = waitedTime;
    }

    void UpgradeFromVersion15()
    {
      Debug.Log("Upgrading farm from version 15");
      CheckNewQuests(Experience.Level);
    }

    /// <summary>
    /// Works on a copy of the list because CheckQuestProgress replaces completed quests. Quest
    /// items whose shop item is disabled receive their full required amount, which completes them.
    /// </summary>
    void UpgradeFromVersion22()
    {
      Debug.Log("Upgrading farm from version 22");
      List<Quest> quests = new List<Quest>(activeQuests);
      foreach (var quest in quests)
      {
        foreach (var questItem in quest.QuestItems)
        {
          if (!questItem.ShopItem.Enabled)
          {
            CheckQuestProgress(null, questItem.ShopItem, questItem.RequiredAmount);
          }
        }
      }
    }

    void UpgradeFromVersion35()
    {
      Debug.Log("Upgrading farm from version 35");
      CheckNewQuests(Experience.Level);
    }

    /// <summary>
    /// Compares the old 2 by 2 footprint with the current one. Tiles inside the old footprint but
    /// outside the new one, and still owned by this building, go back to grass. A tile that is
    /// missing, isn't building content or belongs to another building makes the method return at
    /// once.
    /// </summary>
    void UpgradeFromVersion50()
    {
      Debug.Log("Upgrading farm from version 50");
      // Clear tiles left over from a greenhouse of size 2x2 that lie outside its current bounds
      foreach (var building in buildings)
      {
        if (!(building.Definition is BuildingDefinition))
          continue;

        if (building.Definition.FullId != "BuildingGreenhouse")
          continue;

        FarmTileId tileMin;
        FarmTileId tileMax;
        GetBuildingBounds(new Int2(2, 2), building.TopLeftTile, building.Rotation, out tileMin, out tileMax);

        FarmTileId min;
        FarmTileId max;
        GetBuildingBounds(building.Definition, building.TopLeftTile, building.Rotation, out min, out max);

        for (int x = tileMin._TileX; x <= tileMax._TileX; x++)
        {
          for (int y = tileMin._TileY; y <= tileMax._TileY; y++)
          {
            FarmTileId id = new FarmTileId(new Int2(x, y));
            if (GameMath.Between(min._TileX, max._TileX, x) && GameMath.Between(min._TileY, max._TileY, y))
              continue;

            FarmTile tile = GetTile(id);
            if (tile == null)
              return;

            var tileBuilding = tile.Contents as Contents.BaseBuildingTileContents;
            if (tileBuilding == null)
              return;

            if (tileBuilding.BaseBuilding != building)
              return;

            tile.ClearContents();
            tile.SetGrass();
          }
        }
      }
    }

    void UpgradeFromVersion51()
    {
      RecalculateStorage();
    }

    void UpgradeFromVersion57()
    {
      RecalculateStorage();
    }

    /// <summary>
    /// Counts farmhands, then sums their prices at factor 1.2 and at the current factor for indices
    /// 0 to count - 1. The difference is refunded only when the current-factor medal total is
    /// lower. With no farmhands both sums stay empty, and farmhandDef is never read.
    /// </summary>
    void UpgradeFromVersion66()
    {
      Debug.Log("Upgrading from Version 66");
      BuildingDefinition farmhandDef = null;
      int numberOfFarmhands = 0;

      //Farmhands can no longer have variable prices.
      //We need to recover the medals spent buying them one by one.
      foreach (BaseBuilding building in buildings)
      {
        if (!(building is Building))
        {
          continue;
        }

        Building fb = building as Building;

        if (fb.Definition.Interaction != BuildingDefinition.BuildingInteractions.Farmhand)
        {
          continue;
        }

        farmhandDef = fb.Definition;
        numberOfFarmhands++;
      }

      FarmMoney originalPrice = new FarmMoney();
      FarmMoney paidPrice = new FarmMoney();

      for (int i = 0; i < numberOfFarmhands; i++)
      {
        originalPrice += GameGlobals.GetVariablePrice(farmhandDef.Price, 1.2f, i);
        paidPrice += GameGlobals.GetVariablePrice(farmhandDef.Price, farmhandDef.VariablePriceItemCountFactor, i);
      }

      if (paidPrice.Medals < originalPrice.Medals)
      {
        FarmMoney refund = originalPrice - paidPrice;
        Debug.Log("Recovered " + refund.ToString() + " medals from farmhands");
        EarnMoney(refund, null);
      }
    }

    /// <summary>
    /// Filled while older ponds are parsed and read back through Upgrade_V17_PondDefinitions_Get;
    /// the getter returns null when nothing was stored.
    /// </summary>
    Dictionary<uint, PondDefinition> upgrade_v17_pondDefinitions = null;

    public void Upgrade_V17_PondDefinitions_Set(uint id, PondDefinition def)
    {
      if (upgrade_v17_pondDefinitions == null)
      {
        upgrade_v17_pondDefinitions = new Dictionary<uint, PondDefinition>();
      }
      upgrade_v17_pondDefinitions[id] = def;
    }
    public PondDefinition Upgrade_V17_PondDefinitions_Get(uint id)
    {
      if (upgrade_v17_pondDefinitions == null)
      {
        return null;
      }
      PondDefinition def;
      upgrade_v17_pondDefinitions.TryGetValue(id, out def);
      return def;
    }
    #endregion

    #region Empty Farm
    /// <summary>
    /// Takes the lock only when work is performed. A dry run returns the total refund without
    /// removing anything.
    /// </summary>
    public bool EmptyFarm(PlayerScript player, bool performWork, out FarmMoney money, out FailedActionReason failReason)
    {
      if (performWork)
      {
        lock (this)
        {
          return _EmptyFarm(player, performWork, out money, out failReason);
        }
      }
      return _EmptyFarm(player, performWork, out money, out failReason);
    }


    /// <summary>
    /// Only the farm owner may empty the farm. Buildings other than houses and internal buildings,
    /// on unlocked chunks, are collected first and removed afterwards, so the building list isn't
    /// changed while it is being iterated. Every tile of the grid is then visited for its left and
    /// top fences, its floor and its contents.
    /// </summary>
    bool _EmptyFarm(PlayerScript player, bool performWork, out FarmMoney money, out FailedActionReason failReason)
    {
      money = new FarmMoney();
      if (!player.IsFarmOwner)
      {
        failReason = FailedActionReason.NotPermitted;
        return false;
      }

      List<BaseBuilding> removedBuildings = new List<BaseBuilding>();
      //First remove all buildings, since fences and tiles depend on that
      foreach (var building in buildings)
      {
        switch (building.Definition.Category)
        {
          case ShopItemType.InternalBuilding:
          case ShopItemType.House:
            continue;
        }
        FarmTile tile = GetTile(building.TopLeftTile);
        if (tile == null)
          continue;
        if (!tile.Chunk.IsUnlocked)
          continue;

        removedBuildings.Add(building);
      }

      Dictionary<FarmItemDefinition, int> counters = new Dictionary<FarmItemDefinition, int>();
      foreach (var building in removedBuildings)
      {
        FarmMoney price = building.Definition.Price;
        if (building.Definition.VariablePrice)
        {
          //Get the actual price
          int amount;
          // Variable-price refunds count down per definition. With 3 copies, for example, the
          // first removal is priced at count 2, then 1, then 0, because counters keeps the reduced
          // count between items.
          if (!counters.TryGetValue(building.Definition, out amount))
          {
            amount = CheckItemCount(building.Definition);
          }
          amount--;//CheckItemCount counts also the item that will be removed.
          price = GameGlobals.GetVariablePrice(building.Definition.Price, building.Definition.VariablePriceItemCountFactor, amount);
          counters[building.Definition] = amount;
        }
        money = money + price;
        if (performWork)
        {
          if (building is Building)
          {
            Building buildingfb = building as Building;
            // Storage capacity from the building is taken back before removal.
            DecreaseResourceCapacity(buildingfb.Definition.Storage);
          }
          RemoveBuilding(building);
        }
      }

      Int2 size = GameGlobals.FarmChunkSize * GameGlobals.ChunkSize;
      for (int x = 0; x < size.x; x++)
      {
        for (int y = 0; y < size.y; y++)
        {
          FarmTileId tileId = new FarmTileId(new Int2(x, y));
          FarmTile tile = GetTile(tileId);

          for (int i = 0; i < 2; i++)
          {
            FarmFence fence = GetFence(tileId, (i == 0) ? Border.Left : Border.Top); 
            if (fence != null)
            {
              if (!fence.Chunk.IsUnlocked)
                continue;
              FarmMoney price = fence.Definition.Price;
              if (fence.Definition.VariablePrice)
              {
                //Get the actual price
                int amount;
                if (!counters.TryGetValue(fence.Definition, out amount))
                {
                  amount = CheckItemCount(fence.Definition);
                }
                amount--;//CheckItemCount counts also the item that will be removed.
                price = GameGlobals.GetVariablePrice(fence.Definition.Price, fence.Definition.VariablePriceItemCountFactor, amount);
                counters[fence.Definition] = amount;
              }
              money = money + price;
              if (performWork)
              {
                // Removing a fence may merge the animal fields or ponds on either side, which is
                // why fences go before contents.
                RemoveFence(fence);
              }
            }
          }

          if (tile == null)
            continue;
          if (!tile.Chunk.IsUnlocked)
            continue;

          if (tile.IsEmpty)
          {
            // Plowed ground refunds the plow price; gravel is reset without a refund.
            if (tile.Floor == FarmTileState.Plow)
            {
              money = money + GameGlobals.PlowPrice;
              if (performWork)
              {
                tile.SetGrass();
              }
            }
            else if (tile.Floor == FarmTileState.Gravel)
            {
              if (performWork)
              {
                tile.SetGrass();
              }
            }
          }
          else
          {
            switch (tile.Contents.Category)
            {
              default:
                break;
              case FarmTileContentsType.Crop:
              case FarmTileContentsType.Tree:
              case FarmTileContentsType.Animal:
              case FarmTileContentsType.Pond:
              case FarmTileContentsType.Road:
              case FarmTileContentsType.Flower:
                FarmMoney price = tile.Contents.ShopItemDefinition.Price;
                if (tile.Contents.ShopItemDefinition.VariablePrice)
                {
                  //Get the actual price
                  int amount;
                  if (!counters.TryGetValue(tile.Contents.ShopItemDefinition, out amount))
                  {
                    amount = CheckItemCount(tile.Contents.ShopItemDefinition);
                  }
                  amount--;//CheckItemCount counts also the item that will be removed.
                  price = GameGlobals.GetVariablePrice(tile.Contents.ShopItemDefinition.Price, tile.Contents.ShopItemDefinition.VariablePriceItemCountFactor, amount);
                  counters[tile.Contents.ShopItemDefinition] = amount;
                }
                money = money + price;
                if (performWork)
                {
                  var animal = tile.Contents as Contents.AnimalFieldContents;
                  if (animal != null)
                  {
                    // Animal and pond tiles leave their group before the tile is cleared.
                    animal.Field.RemoveTile(animal);
                  }
                  var pond = tile.Contents as Contents.PondContents;
                  if (pond != null)
                  {
                    pond.Pond.RemoveTile(pond);
                  }
                  tile.ClearContents();
                  tile.SetGrass();
                }
                break;
            }
          }
        }
      }

      if (performWork)
      {
        // The whole refund is paid in one EarnMoney call at the end.
        EarnMoney(money, player);
      }
      failReason = FailedActionReason.None;
      return true;
    }
    #endregion



    #region Events
    /// <summary>
    /// One static list reused by both single-resource overloads, so listeners must not keep the
    /// list after the event returns.
    /// </summary>
    private static List<FarmResource> tempResourceList = new List<FarmResource>();
    public void ActionPerformed(Vector3 worldPosition, uint xp, FarmMoney money, FarmResource resource, bool decreaseResources = false)
    {
      tempResourceList.Clear();
      tempResourceList.Add(resource);
      if (OnActionPerformed != null)
      {
        OnActionPerformed(worldPosition, xp, money, tempResourceList, decreaseResources);
      }
    }

    /// <summary>
    /// Passes the caller's list straight through; money defaults to an empty FarmMoney.
    /// </summary>
    public void ActionPerformed(Vector3 worldPosition, uint xp, FarmMoney money = new FarmMoney(), List<FarmResource> resources = null, bool decreaseResources = false)
    {
      if (OnActionPerformed != null)
      {
        OnActionPerformed(worldPosition, xp, money, resources, decreaseResources);
      }
    }

    public void HouseActionPerformed(Logic.Farm.House.HouseData houseData, Vector3 worldPosition, uint xp, FarmMoney money, FarmResource resource, bool decreaseResources = false)
    {
      tempResourceList.Clear();
      tempResourceList.Add(resource);
      if (OnHouseActionPerformed != null)
      {
        OnHouseActionPerformed(houseData, worldPosition, xp, money, tempResourceList, decreaseResources);
      }
    }

    public void HouseActionPerformed(Logic.Farm.House.HouseData houseData, Vector3 worldPosition, uint xp, FarmMoney money = new FarmMoney(), List<FarmResource> resources = null, bool decreaseResources = false)
    {
      if (OnHouseActionPerformed != null)
      {
        OnHouseActionPerformed(houseData, worldPosition, xp, money, resources, decreaseResources);
      }
    }

    public void PondHarvested(Pond pond, PlayerScript player, int tileCount)
    {
      if (OnPondHarvested != null)
      {
        OnPondHarvested(pond, player, tileCount);
      }
    }
    #endregion

    #region Permission
    /// <summary>
    /// A null player, as used for farm-side rewards, is treated as having Plant permissions. The
    /// check compares permission levels by their enum order.
    /// </summary>
    public bool CheckPermissions(PlayerScript player, PlayerPermissions desiredLevel, out FailedActionReason failReason)
    {
      PlayerPermissions permissions = player != null ? player.Permissions : PlayerPermissions.Plant;

      if (permissions >= desiredLevel)
      {
        failReason = FailedActionReason.None;
        return true;
      }
      failReason = FailedActionReason.NotPermitted;
      return false;
    }

    /// <summary>
    /// When the item is an open quest item and fewer copies are placed than the quest still needs,
    /// the required level becomes Quests. For example, RequiredAmount 10 with Progress 4 needs 6
    /// more; with 2 placed, Quests is required.
    /// </summary>
    public bool CheckQuestPermissions(PlayerScript player, PlayerPermissions desiredLevel, FarmItemDefinition item, out FailedActionReason failReason)
    {
      Quest.QuestItem qi;
      if (IsQuestItem(item, out qi))
      {
        uint neededAmount = qi.RequiredAmount - qi.Progress;
        int numberOfItems = CheckItemCount(item);
        if (numberOfItems < neededAmount)
        {
          desiredLevel = PlayerPermissions.Quests;
        }
      }
      return CheckPermissions(player, desiredLevel, out failReason);
    }

    /// <summary>
    /// Only local farms hold permissions; on other farms this call does nothing.
    /// </summary>
    public void SetPermissions(PlayerPermissions friendsPermissions, PlayerPermissions publicPermissions)
    {
      if (IsLocal)
      {
        localHeader.SetPermissions(friendsPermissions, publicPermissions);

        if (OnPermissionsChanged != null)
        {
          OnPermissionsChanged();
        }
      }
    }

    /// <summary>
    /// Farms that aren't local always report None and specific false.
    /// </summary>
    public PlayerPermissions GetPermissionsForPlayer(IGamer gamer, out bool specific)
    {
      specific = false;
      if (IsLocal)
      {
        return localHeader.GetPermissionsForPlayer(gamer, out specific);
      }
      return PlayerPermissions.None;
    }

    public PlayerPermissions GetPermissionsForPlayer(IGamer gamer)
    {
      if (IsLocal)
      {
        return localHeader.GetPermissionsForPlayer(gamer);
      }
      return PlayerPermissions.None;
    }

    /// <summary>
    /// Listeners receive the effective permissions read back after the change. The overload without
    /// a slot stores the change without raising the event.
    /// </summary>
    public void SetPermissionsForPlayer(IGamer gamer, byte slot, PlayerPermissions permissions)
    {
      if (IsLocal)
      {
        localHeader.SetUserPermissions(gamer, permissions);
        if (OnPlayerPermissionsChanged != null)
        {
          OnPlayerPermissionsChanged(slot, GetPermissionsForPlayer(gamer));
        }
      }
    }

    public void SetPermissionsForPlayer(IGamer gamer, PlayerPermissions permissions)
    {
      if (IsLocal)
      {
        localHeader.SetUserPermissions(gamer, permissions);
      }
    }

    public void ClearPermissionsForPlayer(IGamer gamer)
    {
      if (IsLocal)
      {
        localHeader.ClearUserPermissions(gamer);
      }
    }

    /// <summary>
    /// Clears the stored permissions, then reports the player's effective permissions for that
    /// slot.
    /// </summary>
    public void ClearPermissionsForPlayer(IGamer gamer, byte slot)
    {
      if (IsLocal)
      {
        localHeader.ClearUserPermissions(gamer);
        if (OnPlayerPermissionsChanged != null)
        {
          OnPlayerPermissionsChanged(slot, GetPermissionsForPlayer(gamer));
        }
      }
    }
    #endregion

    #region Network

    /// <summary>
    /// Writes the encoded level and progress into property 1, and reduced coin, bill and medal
    /// amounts into properties 3, 4 and 5.
    /// </summary>
    public void FillSessionProperties(ISessionProperties properties)
    {
      properties[1] = FarmHelper.EncodeExperience(experience.Level, experience.Progress);
      properties[3] = money.ToReducedInt(MoneyTypes.Coins);
      properties[4] = money.ToReducedInt(MoneyTypes.Bills);
      properties[5] = money.ToReducedInt(MoneyTypes.Medals);
    }
    #endregion
  }
}
