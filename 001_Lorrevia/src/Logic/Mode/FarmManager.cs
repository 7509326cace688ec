/*
 * Keeps one player's list of local farm saves along with their profile data: experience and
 * effort, avatar, farmhand choice, event progress, earned rewards, banned, recent and favorite
 * players, and items already viewed. All of it is stored in a single XML file in the player's
 * storage container. The constructor posts Init to StorageManager. Init either loads that file
 * through TryLoad or, when loading fails, resets to defaults and scans for slot files with
 * TryAutoRecovery. CreateFarm, DeleteFarm, BanPlayer and ClearBannedPlayers call Save, which first
 * reconciles events and then posts the serializing Save to StorageManager. One static instance is
 * created by Initialize and released by ClearInstance, which saves it before dropping it.
 */
using Config;
using Logic.Environment;
using Lorrevia;
using Lorrevia.Network.TCP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using Logic.Events;
using System.Xml.Linq;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.Game.Steam.Storage;
using Logic.World;
using Lorrevia.Game.Storage;
using Logic.Farm;
using Logic.Business;
using Logic.Production;
using Lorrevia.Utils;
using Lorrevia.Game.DLC;

namespace Logic.Mode
{
    /// <summary>
    /// Initialized turns true only after Init has run. Until then the lists are empty, and Avatar
    /// and Farmhand are null.
    /// </summary>
    public class FarmManager
    {
		/// <summary>
		/// CreateFarm cuts longer names down to this many characters instead of rejecting them.
		/// </summary>
		private const int FarmNameLengthLimit = 40;
		/// <summary>
		/// Once AddRecentPlayer goes past this cap, the oldest ids are dropped from the front of
		/// the list.
		/// </summary>
		private const int MaxRecentPlayers = 25;
		/// <summary>
		/// Once ToggleFavorite goes past this cap, the oldest favorites are dropped from the front
		/// of the list.
		/// </summary>
		private const int MaxFavorites = 25;

		/// <summary>
		/// Holds only the headers and profile data; each farm's own data lives under "Farms/" with
		/// a name built by GetSlotPath.
		/// </summary>
		public const string SAVE_FILE = "farms.xml";

		/// <summary>
		/// Set by Initialize and reset to null by ClearInstance.
		/// </summary>
		private static FarmManager instance = null;
		/// <summary>
		/// TryLoad replaces this object rather than updating it when the save has a Player element,
		/// and it rebuilds playerEffort from the new one so the two stay paired.
		/// </summary>
		private Logic.Farm.Experience playerExperience;
		private Logic.Farm.Effort playerEffort;

		private PlayerIndex playerIndex;

		private PlayerAvatar avatar;
		private FarmhandSelection farmhandSelection;
		        
		/// <summary>
		/// Maps a slot number to the same header objects held in farms. Both collections are
		/// changed together under lock(farms) in CreateFarm and DeleteFarm.
		/// </summary>
		private Dictionary<int, LocalFarmHeader> slots;
        /// <summary>
        /// Kept sorted newest save first by SortFarms after every add or remove.
        /// </summary>
        private List<LocalFarmHeader> farms;

        private List<EventProgress> activeEvents;
		/// <summary>
		/// Event reward items show as unlocked in IsLockedEvent only once they are in this list;
		/// CheckRewards adds each item at most once.
		/// </summary>
		private List<ItemDefinition> obtainedRewards;
		/// <summary>
		/// Reused by CheckEventProgress(item, amount): it is cleared at the start of each call and
		/// filled by each event's CheckProgress.
		/// </summary>
		private List<ItemDefinition> rewardList = new List<ItemDefinition>();
		/// <summary>
		/// Shared with OnEventProgressChange handlers and cleared after the loop, so a handler that
		/// needs the tiers later must copy them.
		/// </summary>
		private List<EventProgress.EventTierProgress> updatedTiers = new List<EventProgress.EventTierProgress>();
		/// <summary>
		/// Players banned in this farm (unique-id, banned)
		/// </summary>
		private Dictionary<string, bool> bannedPlayers;
		/// <summary>
		/// Recent players visited (unique-ids, oldest first)
		/// </summary>
		private List<string> recentPlayers;
		/// <summary>
		/// Favorite players
		/// </summary>
		private List<Favorite> favorites;

		/// <summary>
		/// Set at the end of Init on both the loaded path and the default path.
		/// </summary>
		private bool initialized = false;
		/// <summary>
		/// Empty string means success; OnLoaded logs any other value.
		/// </summary>
		private string loadResult;
		/// <summary>
		/// Empty string means success; OnSaved logs any other value.
		/// </summary>
		private string saveResult;

		/// <summary>
		/// Stores the gamertag next to the id so favorites can be listed without a lookup.
		/// </summary>
		public class Favorite
		{
			public string UniqueId;
			public string Gamertag;

			public Favorite(string uniqueId, string gamertag)
			{
				UniqueId = uniqueId;
				Gamertag = gamertag;
			}
		}

        /// <summary>
        /// Sets up empty collections and default experience so the members work before loading.
        /// Post receives Init to fill in the real state and OnLoaded to report the result.
        /// </summary>
        public FarmManager(PlayerIndex playerIndex)
		{
			this.playerIndex = playerIndex;
            playerExperience = new Logic.Farm.Experience(GameGlobals.PlayerExperienceFunction, 100);
			playerEffort = new Logic.Farm.Effort(playerExperience);
            slots = new Dictionary<int, LocalFarmHeader>();
            farms = new List<LocalFarmHeader>();
			activeEvents = new List<EventProgress>();
			obtainedRewards = new List<ItemDefinition>();
			bannedPlayers = new Dictionary<string, bool>();
			recentPlayers = new List<string>();
			favorites = new List<Favorite>();

			StorageManager.Instance.Post(playerIndex, Init, null, OnLoaded);
		}

		public static FarmManager Instance
		{
			get { return instance; }
		}

		public static bool HasInstance
		{
			get { return instance != null; }
		}

		/// <summary>
		/// Saves the current instance before dropping it, so state changed since the last Save is
		/// persisted.
		/// </summary>
		public static void ClearInstance()
		{
			if (instance != null)
			{
				instance.Save();
			}
			instance = null;
		}

		/// <summary>
		/// Replaces any existing instance without saving it, unlike ClearInstance.
		/// </summary>
		public static void Initialize(PlayerIndex playerIndex)
		{
			instance = new FarmManager(playerIndex);
		}

		public Logic.Farm.Experience PlayerExperience
		{
			get { return playerExperience; }
		}
		public Logic.Farm.Effort PlayerEffort
		{
			get { return playerEffort; }
		}
		public PlayerIndex PlayerIndex
		{
			get { return this.playerIndex; }
		}

		public List<LocalFarmHeader> Farms
		{
			get { return farms; }
		}


		public List<EventProgress> ActiveEvents
		{
			get { return activeEvents; }
		}

		public event Action<ItemDefinition> OnRewardUnlocked;
        public event Action<EventProgress, List<EventProgress.EventTierProgress>> OnEventProgressChange;

        public PlayerAvatar Avatar { get { return avatar; } }
		public FarmhandSelection Farmhand { get { return farmhandSelection; } }
		public Dictionary<string, bool> BannedPlayers { get { return bannedPlayers; } }
		public List<string> RecentPlayers { get { return recentPlayers; } }
		public List<Favorite> Favorites { get { return favorites; } }
		/// <summary>
		/// Builds a new list on each access, so changing the result does not change favorites.
		/// </summary>
		public List<string> FavoriteUniqueIds { get {
			List<string> results = new List<string>(favorites.Count);
			foreach (var f in favorites)
				results.Add(f.UniqueId);
			return results;
		} }

		public bool Initialized { get { return initialized; } }

		/// <summary>
		/// Ignores the exception argument and relies on loadResult, which Init and TryLoad fill in.
		/// </summary>
		private void OnLoaded(object parameters, Exception e)
		{
			if (!String.IsNullOrEmpty(this.loadResult))
			{
				Debug.LogError("FarmManager Load error: " + loadResult);
			}
		}

		/// <summary>
		/// Checks run in this order: DLC ownership, then event lock, then a level check that
		/// depends on the definition type. Other types pass when they are not DLC- or event-locked.
		/// For a FarmItemDefinition with MinLevel 5 and a farm at level 3 the result is
		/// Locked_Level, or Locked_Secret if IsSecret is set. A null farmData always gives
		/// Locked_Level for farm items.
		/// </summary>
		public UnlockState IsUnlocked(ItemDefinition definition, FarmData farmData = null)
		{
			if (definition.RequiresDLC && !OwnsDLC(definition.RequiredDLC))
			{
				return UnlockState.Locked_DLC;
			}
			else if (IsLockedEvent(definition))
				return UnlockState.Locked_Event;
			else if (definition is CharacterItemDefinition)
			{
				var ci = definition as CharacterItemDefinition;
				if (playerExperience.Level < ci.RequiredLevel)
				{
					return UnlockState.Locked_Level;
				}
			}
			else if (definition is VehicleItemDefinition)
			{
				var vi = definition as VehicleItemDefinition;
				if (playerExperience.Level < vi.RequiredLevel)
				{
					return UnlockState.Locked_Level;
				}
			}
			else if (definition is PetItemDefinition)
			{
				var pi = definition as PetItemDefinition;
				if (playerExperience.Level < pi.RequiredLevel)
				{
					return UnlockState.Locked_Level;
				}
			}
			else if (definition is FarmItemDefinition)
			{
				var fi = definition as FarmItemDefinition;
				if (farmData == null)
					return (UnlockState.Locked_Level);
				if (farmData.Experience.Level < fi.MinLevel)
					return (fi.IsSecret) ? UnlockState.Locked_Secret : UnlockState.Locked_Level;
				if (fi.ItemLevelRequirements != null)
				{
					if (fi.ItemLevelRequirements.Count > 0)
					{
						// The first unmet item level wins. For example, requiring item X at level
						// 2 when the farm has it at 1 returns Locked_ItemLevel, or Locked_Secret
						// for secret items.
						foreach (ShopItemDefinition.ItemLevelRequirement lr in fi.ItemLevelRequirements)
						{
							if (farmData.GetItemLevel(lr.Item) < lr.Level)
								return (fi.IsSecret) ? UnlockState.Locked_Secret : UnlockState.Locked_ItemLevel;
						}
					}
				}
			}
			return UnlockState.Unlocked;
		}

		/// <summary>
		/// Turns the enum into a DLC entry and delegates; an unknown entry resolves through the
		/// null check below to false.
		/// </summary>
		public bool OwnsDLC(GameDLCs dlc)
		{
			return OwnsDLC(DLCManager.GetDLC(dlc));
		}

		public bool OwnsDLC(DLC dlc)
		{
			if (dlc == null)
				return false;
			return Lorrevia.Game.DLC.DLCManager.Instance.OwnsDLC(playerIndex, dlc.DlcId);
		}

		/// <summary>
		/// A null DLC is ignored, so no purchase screen is opened.
		/// </summary>
		public void TryPurchaseDLC(DLC dlc)
		{
			if (dlc == null)
				return;
			Lorrevia.Game.DLC.DLCManager.Instance.OpenPurchaseDLC(playerIndex, dlc.DlcId);
		}

        /// <summary>
        /// An event item is unlocked only while at least one active event lists it. An event reward
        /// is unlocked only after it has been obtained. Any other item is never event-locked.
        /// </summary>
        public bool IsLockedEvent(ItemDefinition item)
        {
            if (item.IsEventItem)
            {
                foreach (EventProgress progress in activeEvents)
                {
                    if (progress.Event.AvailableItems.Contains(item))
                    {
                        return false;
                    }
                }
                return true;
            }
            else if (item.IsEventReward)
            {
                if (obtainedRewards.Contains(item))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

		/// <summary>
		/// Returns the lowest slot number not in use. With slots 0, 1 and 3 taken it returns 2;
		/// with none taken it returns 0.
		/// </summary>
		private int GetFreeSlot()
		{
			int i = 0;
			while (slots.ContainsKey(i)) i++;
			return i;
		}

		/// <summary>
		/// Returns null when the slot is empty.
		/// </summary>
		public LocalFarmHeader GetSlot(int slot)
		{
			LocalFarmHeader header;
			slots.TryGetValue(slot, out header);
			return header;
		}

		public void SortFarms()
		{
			lock (farms)
			{
				farms.Sort(CompareFarms);
			}
		}
		/// <summary>
		/// The arguments are compared in reverse so the sort is descending: the most recent
		/// LastSave comes first.
		/// </summary>
		private int CompareFarms(LocalFarmHeader h1, LocalFarmHeader h2)
		{
			return h2.LastSave.CompareTo(h1.LastSave);
		}

		public string GetDefaultFarmName()
		{
			return "My Farm";
		}

		/// <summary>
		/// The default name "Farm" is never empty after trimming, so CreateFarm always succeeds
		/// here.
		/// </summary>
		public LocalFarmHeader GetOrCreateFarm(int slot)
		{
			var header = GetSlot(slot);
			if (header != null)
				return header;
			CreateFarm("Farm", slot, out header);
			return header;
		}


		public bool CreateFarm(string name, out LocalFarmHeader result)
		{
			int newslot = GetFreeSlot();
			return CreateFarm(name, newslot, out result);
		}

		/// <summary>
		/// Precondition: the slot is free, because slots.Add throws on a duplicate key. The name is
		/// trimmed, cut to 40 characters, and rejected only when empty, giving a null result and
		/// false.
		/// </summary>
		private bool CreateFarm(string name, int slot, out LocalFarmHeader result)
		{
			name = name.Trim();
			if (name.Length > FarmNameLengthLimit)
				name = name.Remove(FarmNameLengthLimit);
			if (name.Length == 0)
			{
				result = null;
				return false;
			}

			// A farm starts Online only when the gamer allows online sessions and a
			// NetworkInterface exists; otherwise it is Local.
			bool online = false;
			var gamer = PlatformInterface.Instance.GetGamer(this.playerIndex);
			if (gamer != null) online = gamer.AllowOnlineSessions;
			if(NetworkInterface.Instance == null) online = false;

			// The tutorial flag is read for this farm and then turned off in the config, so only
			// the first farm created while it is set gets the tutorial.
			bool showTutorial = GameConfig.GameConfigSection.ShowTutorial;

			result = new LocalFarmHeader(slot, name, online ? PlayMode.Online : PlayMode.Local, this, showTutorial);
			lock (farms)
			{
				farms.Add(result);
				slots.Add(slot, result);
			}
			SortFarms();
			Save();

			GameConfig.GameConfigSection.ShowTutorial = false;
			GameConfig.SaveConfig();

			return true;
		}

		
		/// <summary>
		/// For example, slot 3 gives "farm_3.data", or "farm_3.bak" with forBackup. TryAutoRecovery
		/// adds the "Farms/" folder in front.
		/// </summary>
		public static string GetSlotPath(int slot, bool forBackup = false)
		{
			if (forBackup)
				return "farm_" + slot + ".bak";
			return "farm_" + slot + ".data";
		}

		/// <summary>
		/// Returns false without changes for a header that is not in the list. Otherwise
		/// header.Delete runs before the header leaves both collections, and the list is saved.
		/// </summary>
		public bool DeleteFarm(LocalFarmHeader header)
		{
			if (farms.Contains(header))
			{
				header.Delete();
				lock (farms)
				{
					farms.Remove(header);
					slots.Remove(header.Slot);
				}
				SortFarms();
				Save();
				return true;
			}
			return false;
		}



        /// <summary>
        /// Syncs activeEvents with EventManager's current events. Progress is kept for events still
        /// running and dropped for those that ended. Any event left in the list afterwards gets new
        /// progress. Rewards of completed tiers are then applied again.
        /// </summary>
        private void updateEvents()
        {
            List<EventDefinition> events = EventManager.GetCurrentEvents();
            for (int i = 0; i < activeEvents.Count; i++)
            {
                EventProgress progress = activeEvents[i];
                if (events.Contains(progress.Event))
                {
                    events.Remove(progress.Event); //Ya existe
                }
                else
                {
                    // The index is decremented after the removal so the element that moves into
                    // this position is not skipped.
                    activeEvents.RemoveAt(i--); //Event termino
                }
            }
            foreach (EventDefinition progress in events) //Nuevos eventos
            {
                EventProgress newProgress = new EventProgress(progress);
                activeEvents.Add(newProgress);
            }
            CheckEventProgress();
        }


        /// <summary>
        /// Grants rewards for every completed tier. CheckRewards ignores rewards already obtained,
        /// so calling this again fires OnRewardUnlocked only for items not yet held.
        /// </summary>
        private void CheckEventProgress()
        {
            for (int i = 0; i < activeEvents.Count; i++)
            {
                EventProgress eventt = activeEvents[i];
                foreach(EventProgress.EventTierProgress tp in eventt.TierProgress)
                {
                    if (tp.Complete)
                    {
                        CheckRewards(tp.Tier.Rewards);
                    }
                }
            }
        }

        /// <summary>
        /// Passes one harvest of item and amount to each active event. Updated raises
        /// OnEventProgressChange with the shared updatedTiers list. FinishTrigger grants whatever
        /// CheckProgress put into rewardList. Other states do nothing here.
        /// </summary>
        public void CheckEventProgress(HarvestItemDefinition item, uint amount)
        {
            rewardList.Clear();
            for (int i = 0; i < activeEvents.Count; i++)
            {
                EventProgress eventt = activeEvents[i];
                EventProgress.EventProgressState state = eventt.CheckProgress(item, amount, updatedTiers, rewardList);
                switch (state)
                {
                    case EventProgress.EventProgressState.Updated:
                        {
                            if (OnEventProgressChange != null)
                                OnEventProgressChange(eventt, updatedTiers);
                            break;
                        }
                    case EventProgress.EventProgressState.FinishTrigger:
                        {
                            //Earn reward!!
                            CheckRewards(rewardList);
                            break;
                        }
                }
            }
            updatedTiers.Clear();
        }

		/// <summary>
		/// Public entry point for granting rewards from outside event tracking; duplicates are
		/// ignored in the same way.
		/// </summary>
		public void EarnRewards(List<ItemDefinition> rewards)
		{
			CheckRewards(rewards);
		}

		/// <summary>
		/// Logs every reward passed in, even ones already held, but adds each new item only once
		/// and raises OnRewardUnlocked only for new items.
		/// </summary>
		private void CheckRewards(List<ItemDefinition> rewards)
        {
            for (int i = 0; i < rewards.Count; i++)
            {
                ItemDefinition item = rewards[i];
                Debug.Log("Reward obtained! " + item.FullId);
                if (!obtainedRewards.Contains(item))
                {
                    obtainedRewards.Add(item);
                    if (OnRewardUnlocked != null)
                        OnRewardUnlocked(item);
                }
            }
        }

		/// <summary>
		/// Searches in a fixed order: shop, character, vehicle, pet, farmhand body, then DLC. The
		/// first match wins, and null means no catalog knows the id. Load uses this to turn stored
		/// FullIds back into definitions.
		/// </summary>
		public static ItemDefinition GetItem(string id)
		{
			ItemDefinition item = ShopManager.GetItem(id);
			if (item != null) return item;
			item = CharacterManager.GetCharacterItem(id);
			if (item != null) return item;
			item = VehicleManager.GetVehicleItem(id);
			if (item != null) return item;
			item = PetManager.GetPetItem(id);
			if (item != null) return item;
			item = CharacterManager.GetFarmhandBody(id);
			if (item != null) return item;
			item = DLCManager.GetDLC(id);
			return item;
		}

        /// <summary>
        /// Farm items always return ShopManager's answer, even when that is null. Other items try
        /// character resources and then vehicle resources. A non-vehicle item reaches
        /// VehicleManager as null through the as-cast.
        /// </summary>
        public static ResourceDefinition GetItemResource(ItemDefinition item)
        {
            var fi = item as FarmItemDefinition;
            if (fi != null)
                return ShopManager.GetResources(fi);
            var cr = CharacterManager.GetResources(item);
            if (cr != null)
                return cr;
            cr = VehicleManager.GetResources(item as VehicleItemDefinition);
            if (cr != null)
                return cr;
            return null;
        }
		#region Visited Items

		/// <summary>
		/// Only the keys matter; the value stored is always true.
		/// </summary>
		private Dictionary<ItemDefinition, bool> viewedItems = new Dictionary<ItemDefinition, bool>();

		public void SetVisitedItem(ItemDefinition item)
		{
			viewedItems[item] = true;
		}
		/// <summary>
		/// Marks as visited every avatar item for both body types from Male to Female, in
		/// categories from Body up to the value 6, and every vehicle item in categories from Body
		/// up to the value 3, whose RequiredLevel is at or below the given level. With level 1,
		/// items needing level 1 or less count as visited.
		/// </summary>
		private void InitVisitedItems(uint level)
		{
			for (AvatarCustomizationCategory cat = AvatarCustomizationCategory.Body; cat < (AvatarCustomizationCategory)6;cat++)
			{
				for (BodyTypes bt = BodyTypes.Male; bt <= BodyTypes.Female; bt++)
				{
					var items = CharacterManager.GetItemEnum(cat, bt);
					foreach (var item in items)
					{
						if (item.RequiredLevel <= level)
							SetVisitedItem(item);
					}
				}
			}
			for (VehicleCustomizationCategory cat = VehicleCustomizationCategory.Body; cat < (VehicleCustomizationCategory) 3; cat++)
			{
				var items = VehicleManager.GetItemEnum(cat);
				foreach (var item in items)
				{
					if (item.RequiredLevel <= level)
						SetVisitedItem(item);
				}
			}
		}

		/// <summary>
		/// True only for items marked through SetVisitedItem, including those marked by
		/// InitVisitedItems or restored from the save.
		/// </summary>
		public bool IsItemVisited(ItemDefinition item)
		{
			return viewedItems.ContainsKey(item);
		}


		#endregion

		/// <summary>
		/// The loaded path returns early. If the file is missing, unreadable, or the container is
		/// null, state is reset to defaults and the slot scan runs. A null container also sets
		/// loadResult. Initialized becomes true either way.
		/// </summary>
		private void Init(IPlayerStorageFile container, object parameters, Lorrevia.Utils.Future<string> debugInfo)
		{
			loadResult = string.Empty;
			if(container != null && container.FileExists(SAVE_FILE))
			if (TryLoad(container, SAVE_FILE))
			{
				initialized = true;
				return;
			}
			if (container == null) loadResult = "Container not found!";
			Debug.Log("Initializing Farm Manager");
			Init(container);
			initialized = true;
		}
		/// <summary>
		/// Has the same signature as Init, so it can be posted to StorageManager; it forwards to
		/// the slot scan.
		/// </summary>
		private void TryAutoRecovery(IPlayerStorageFile container, object parameters, Lorrevia.Utils.Future<string> debugInfo)
		{
			Debug.Log("Patata");
			TryAutoRecovery(container);
		}

		/// <summary>
		/// Finds slot files that have no header in the list and adds headers named "Recover_N" for
		/// them. Slots 0 to 4 are always checked. Past 4 the scan continues while the last slot
		/// checked was in use or recovered. With slots 0 to 5 present it checks up to 6 and stops
		/// after 6 is empty. Recovered headers are added without saving.
		/// </summary>
		private void TryAutoRecovery(IPlayerStorageFile container)
		{
			if (container == null) return;
			bool recovered = false;
			int i = 0;
			do
			{
				// An occupied slot counts as found, so a run of existing farms keeps the scan
				// going past slot 4. The continue jumps to the loop condition.
				if (GetSlot(i) != null)
				{
					recovered = true;
					i++;
					continue;
				}
				recovered = false;
				string path = "Farms/" + GetSlotPath(i);

				//check recovery
				if (container.FileExists(path))
				{
					Debug.Log("Recovering farm with slot "+i);
					//recover
					LocalFarmHeader header = LocalFarmHeader.CreateRecovery(i, "Recover_" + i, PlayMode.Local, this);
					if (FarmData.LoadHeader(header, container))
					{
						farms.Add(header);
						slots.Add(i, header);
						recovered = true;
					}
				}

				i++;
			}
			while (i < 5 || recovered);
			if(recovered)
			{
				Debug.LogError("AutoRecovery found some farms (Not an error)!");
			}

			SortFarms();

		}

		/// <summary>
		/// Returns true only when the file existed and parsed without an exception. An exception
		/// stores its message and stack trace in loadResult. Because the collections are cleared
		/// first, a failure part-way through leaves them partly filled until Init resets them.
		/// </summary>
		private bool TryLoad(IPlayerStorageFile container, string fileName)
		{
			loadResult = string.Empty;
			if (container == null)
			{
				loadResult = "Container not found!";
				return false;
			}
			try
			{
				if (container.FileExists(fileName))
				{
					using (Stream s = container.OpenFile(fileName, FileMode.Open))
					{
						XDocument doc = XDocument.Load(s);
						farms.Clear();
						slots.Clear();
						activeEvents.Clear();
						obtainedRewards.Clear();

						string avatarType = XDocHelper.GetAttribute(doc.Root, "avatar");

						// If the Player element is missing, the experience and effort already in
						// memory stay as they are.
						var playerEle = doc.Root.Element("Player");
						if (playerEle != null)
						{
							playerExperience = Logic.Farm.Experience.FromXml(playerEle, GameGlobals.PlayerExperienceFunction,100);
							playerEffort = Logic.Farm.Effort.FromXml(playerEle, playerExperience);
						}

						var farmsElement = doc.Root.Element("Farms");
						if (farmsElement != null)
						{
							foreach (var farmEle in farmsElement.Elements())
							{
								LocalFarmHeader farm = LocalFarmHeader.Parse(farmEle, this);
								if (farm != null)
								{
									farms.Add(farm);
									// Uses the indexer rather than Add, so a later farm with a
									// repeated slot number replaces the earlier one in slots while
									// both stay in farms.
									slots[farm.Slot] = farm;
								}
							}
						}

						var avatarsElement = doc.Root.Element("Avatar");
						if (avatarsElement != null)
						{
							PlayerAvatar tmpAvatar = PlayerAvatar.Parse(avatarsElement);
							// An avatar that is missing or cannot be parsed becomes a default
							// PlayerAvatar, so Save never serializes null. The farmhand selection
							// below follows the same rule.
							if (tmpAvatar != null) avatar = tmpAvatar;
							else avatar = new PlayerAvatar();

						}
						else
							avatar = new PlayerAvatar();

						var farmhandElement = doc.Root.Element("Farmhand");
						if (farmhandElement != null)
						{
							FarmhandSelection tmpFarmhandSel = FarmhandSelection.FromXml(farmhandElement);
							if (tmpFarmhandSel != null) farmhandSelection = tmpFarmhandSel;
							else farmhandSelection = new FarmhandSelection();
						}
						else farmhandSelection = new FarmhandSelection();

						XElement events = doc.Root.Element("Events");
						if (events != null)
						{
							var eventProgress = events.Elements();
							foreach (var e in eventProgress)
							{
								EventProgress p = EventProgress.FromXml(e);
								if (p == null)
									continue;
								activeEvents.Add(p);
							}
						}

						XElement rewards = doc.Root.Element("Rewards");
						if (rewards != null)
						{
							var rewardsElements = rewards.Elements();
							foreach (var r in rewardsElements)
							{
								// Ids that GetItem cannot resolve are dropped, so rewards from
								// catalogs no longer present disappear on the next Save.
								ItemDefinition item = GetItem(XDocHelper.GetAttribute(r, "id"));
								if (item != null)
									obtainedRewards.Add(item);
							}
						}

						var bannedPlayersEle = doc.Root.Element("BannedPlayers");
						if (bannedPlayersEle != null)
						{
							var players = bannedPlayersEle.Elements();
							foreach (var player in players)
							{
								string playerId = XDocHelper.GetAttribute(player, "id");
								bannedPlayers[playerId] = true;
							}
						}

						var visitedItemsEle = doc.Root.Element("VisitedItems");
						if (visitedItemsEle != null)
						{
							var players = visitedItemsEle.Elements();
							foreach (var player in players)
							{
								string playerId = XDocHelper.GetAttribute(player, "id");
								var item = GetItem(playerId);
								if (item != null)
									SetVisitedItem(item);
							}
						}
						else
						{
							// Older saves without this element get the level-1 defaults, the same
							// as a new profile.
							InitVisitedItems(1);
						}
						var recentPlayersEle = doc.Root.Element("RecentPlayers");
						if (recentPlayersEle != null)
						{
							var players = recentPlayersEle.Elements();
							foreach (var player in players)
							{
								string id = XDocHelper.GetAttribute(player, "id");
								recentPlayers.Add(id);
							}
						}

						var favoritesEle = doc.Root.Element("Favorites");
						if (favoritesEle != null)
						{
							var favorites = favoritesEle.Elements();
							foreach (var favorite in favorites)
							{
								Favorite save = new Favorite(XDocHelper.GetAttribute(favorite, "id"), XDocHelper.GetAttribute(favorite, "gamertag"));
								this.favorites.Add(save);
							}
						}
						s.Close();
					}
					// Sorting restores the newest-first order. updateEvents then drops events that
					// ended since the save and adds ones that started.
					SortFarms();
					updateEvents();
                    Debug.Log("Active events: "+activeEvents.Count);
					return true;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				loadResult = "Exception: " + e.Message + " - " + e.StackTrace;
				return false;
			}
			return false;
		}

		/// <summary>
		/// Syncs events before posting, so the file holds progress only for events that are
		/// current.
		/// </summary>
		public void Save()
		{
			updateEvents();
			StorageManager.Instance.Post(playerIndex, Save,null, OnSaved);
		}

		/// <summary>
		/// Like OnLoaded, it reports saveResult and ignores the exception argument.
		/// </summary>
		private void OnSaved(object parameters, Exception e)
		{
			if (!String.IsNullOrEmpty(this.saveResult))
			{
				Debug.LogError("FarmManager Save error:" + saveResult);
			}
		}

		public void Save(IPlayerStorageFile container, Lorrevia.Utils.Future<string> debugInfo)
		{
			Save(container, null, debugInfo);
		}

		/// <summary>
		/// debugInfo is set as each step completes, so its last value shows where a failed save
		/// stopped. Exceptions are caught and stored in saveResult rather than thrown. The element
		/// names written here match the ones TryLoad reads.
		/// </summary>
		private void Save(IPlayerStorageFile container, object parameters, Lorrevia.Utils.Future<string> debugInfo)
		{
			debugInfo.Value = "FarmManager.Save.1";
			saveResult = string.Empty;
			if (container != null)
			{
				debugInfo.Value = "FarmManager.Save.2";
				string fileName = SAVE_FILE;
				try
				{
					debugInfo.Value = "FarmManager.Save.3";
					XDocument doc = new XDocument();

					XElement save = new XElement("Farms");
					XElement player = new XElement("Player");
					playerExperience.ToXml(player);
					playerEffort.ToXml(player);
					save.Add(player);

					debugInfo.Value = "FarmManager.Save.4";
					XElement farmsEle = new XElement("Farms");
					// The lock keeps farms from changing through CreateFarm or DeleteFarm while it
					// is being serialized.
					lock (farms)
					{
						debugInfo.Value = "FarmManager.Save.5";
						foreach (var farm in farms)
						{
							XElement farmEle = new XElement("Farm");
							farm.ToXml(farmEle);
							farmsEle.Add(farmEle);
						}
						debugInfo.Value = "FarmManager.Save.6";
					}
					save.Add(farmsEle);


					//Events
					XElement eventsEle = new XElement("Events");
					debugInfo.Value = "FarmManager.Save.7";
					foreach (var p in activeEvents)
					{
						XElement pEle = new XElement("Events");
						p.ToXml(pEle);
						eventsEle.Add(pEle);
					}
					save.Add(eventsEle);

					//Rewards
					XElement rewardsEle = new XElement("Rewards");
					foreach (var r in obtainedRewards)
					{
						XElement rewardEle = new XElement("Reward");
						XDocHelper.SetAttribute(rewardEle, "id", r.FullId);
						rewardsEle.Add(rewardEle);
					}
					save.Add(rewardsEle);

					debugInfo.Value = "FarmManager.Save.8";
					XElement avatarEle = new XElement("Avatar");
					avatar.ToXml(avatarEle);
					save.Add(avatarEle);
					XElement farmhandEle = new XElement("Farmhand");
					farmhandSelection.ToXml(farmhandEle);
					save.Add(farmhandEle);

					XElement bannedPlayersEle = new XElement("BannedPlayers");
					foreach (KeyValuePair<string, bool> pair in bannedPlayers)
					{
						XElement playerEle = new XElement("Player");
						XDocHelper.SetAttribute(playerEle, "id", pair.Key);
						bannedPlayersEle.Add(playerEle);
					}
					save.Add(bannedPlayersEle);

					debugInfo.Value = "FarmManager.Save.9";
					XElement viewedItemsEle = new XElement("VisitedItems");
					foreach (ItemDefinition item in viewedItems.Keys)
					{
						XElement itemEle = new XElement("Item");
						XDocHelper.SetAttribute(itemEle, "id", item.FullId);
						viewedItemsEle.Add(itemEle);
					}
					save.Add(viewedItemsEle);

					debugInfo.Value = "FarmManager.Save.10";
					XElement recentPlayersEle = new XElement("RecentPlayers");
					foreach (string id in recentPlayers)
					{
						XElement playerEle = new XElement("Player");
						XDocHelper.SetAttribute(playerEle, "id", id);
						recentPlayersEle.Add(playerEle);
					}
					save.Add(recentPlayersEle);

					debugInfo.Value = "FarmManager.Save.11";
					XElement favoritesEle = new XElement("Favorites");
					foreach (Favorite favorite in favorites)
					{
						XElement ele = new XElement("Favorite");
						XDocHelper.SetAttribute(ele, "id", favorite.UniqueId);
						XDocHelper.SetAttribute(ele, "gamertag", favorite.Gamertag);
						favoritesEle.Add(ele);
					}
					save.Add(favoritesEle);

					doc.Add(save);

					debugInfo.Value = "FarmManager.Save.12";
					// FileMode.Create overwrites the existing file. A SteamStream also gets
					// debugInfo and a prefix so it can report its own progress.
					using (Stream s = container.OpenFile(fileName, FileMode.Create))
					{
						debugInfo.Value = "FarmManager.Save.13";
						if (s is SteamStream)
						{
							((SteamStream)s).DebugInfo = debugInfo;
							((SteamStream)s).DebugPrefix = "FarmManager.Save_";
						}
						// The file is written without an XML declaration and with indentation.
						XmlWriterSettings ws = new XmlWriterSettings();
						ws.OmitXmlDeclaration = true;
						ws.Indent = true;
						debugInfo.Value = "FarmManager.Save.14";
						using (XmlWriter writer = XmlWriter.Create(s, ws))
						{
							debugInfo.Value = "FarmManager.Save.15";
							doc.Save(writer);
							debugInfo.Value = "FarmManager.Save.16";
							writer.Close();
							debugInfo.Value = "FarmManager.Save.17";
						}
						debugInfo.Value = "FarmManager.Save.18";
						s.Close();
						debugInfo.Value = "FarmManager.Save.19";
					}

				}
				catch (Exception e)
				{
					debugInfo.Value = "FarmManager.Save.Exception";
					Debug.LogException(e);
					saveResult = "Exception: " + e.Message + " - " + e.StackTrace;
				}
			}
			else
			{
				saveResult = "Container is null!";
			}
			debugInfo.Value = "FarmManager.Save.20";
		}

		/// <summary>
		/// Resets the profile to defaults, marks level-1 items as visited, creates progress for
		/// current events, and then rebuilds the farm list from the slot files found by
		/// TryAutoRecovery.
		/// </summary>
		private void Init(IPlayerStorageFile container)
		{
			farms.Clear();
			activeEvents.Clear();
			obtainedRewards.Clear();
			avatar = new PlayerAvatar();
			farmhandSelection = new FarmhandSelection();
			bannedPlayers.Clear();
			viewedItems.Clear();
			InitVisitedItems(1);

			updateEvents();
			TryAutoRecovery(container);
			
		}

		/// <summary>
		/// Precondition: the gamer is not already banned, since Dictionary.Add throws on a
		/// duplicate key. The ban is saved immediately.
		/// </summary>
		public void BanPlayer(IGamer gamer)
		{
			bannedPlayers.Add(gamer.UniqueId, true);
			Save();
		}
		/// <summary>
		/// A null gamer counts as not banned.
		/// </summary>
		public bool IsBannedPlayer(IGamer gamer)
		{
			if (gamer == null)
				return false;
			if (bannedPlayers.ContainsKey(gamer.UniqueId))
				return true;
			return false;
		}
		public void ClearBannedPlayers()
		{
			bannedPlayers.Clear();
			Save();
		}

		/// <summary>
		/// Compares ids with a linear scan using string equality.
		/// </summary>
		public bool IsFavorite(string uniqueId)
		{
			foreach (Favorite n in favorites)
			{
				if (n.UniqueId == uniqueId)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Removes the id if it is a favorite, otherwise appends it. If the list now holds 26
		/// entries, RemoveRange(0, 1) drops the oldest. A null or empty id is ignored. Nothing is
		/// saved here; the change is written on the next Save.
		/// </summary>
		public void ToggleFavorite(string uniqueId, string gamertag)
		{
			if (String.IsNullOrEmpty(uniqueId)) return;

			for (int i = 0; i < favorites.Count;i++)
			{
				if (favorites[i].UniqueId == uniqueId)
				{
					favorites.RemoveAt(i);
					return;
				}
			}
			favorites.Add(new Favorite(uniqueId, gamertag));
			// Limit
			if(favorites.Count > MaxFavorites)
			{
				favorites.RemoveRange(0, favorites.Count - MaxFavorites);
			}
		}

		/// <summary>
		/// Moves an id already in the list to the end, so each id appears at most once and the
		/// newest is last. With 26 entries the first one is removed. Nothing is saved here.
		/// </summary>
		public void AddRecentPlayer(string uniqueId)
		{
			int existing = recentPlayers.IndexOf(uniqueId);
			if (existing >= 0) recentPlayers.RemoveAt(existing);
			recentPlayers.Add(uniqueId);
			// Limit
			if (recentPlayers.Count > MaxRecentPlayers)
			{
				recentPlayers.RemoveRange(0, recentPlayers.Count - MaxRecentPlayers);
			}
		}
	}
}
