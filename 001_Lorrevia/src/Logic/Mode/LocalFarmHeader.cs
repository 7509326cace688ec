using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Logic.Farm;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.Game.Steam;
using Lorrevia.Utils;
using UnityEngine;

namespace Logic.Mode
{
	/// <summary>
	/// A farm in this player's storage, one Farm element of farms.xml. It keeps what the farm list
	/// shows (name, level, money, dates), where the player stands, and who may do what on the farm;
	/// the farm itself lives in its slot's file and is read by LoadFarm.
	/// </summary>
	public class LocalFarmHeader : FarmHeader
	{
		/// <summary>
		/// The version FarmData writes; a header saved with this version is read as JSON.
		/// </summary>
		public const int DataVersion = 79;

		private const int NameLengthLimit = 40;

		/// <summary>
		/// Permissions given to one player; GamerData is the platform's text form of the gamer.
		/// </summary>
		public class UserPermission
		{
			public string GamerData;
			public PlayerPermissions Permissions;
		}

		private int slot;
		private string name;
		private int version;
		private PlayMode playMode;
		private SimulationSpeeds simulationSpeed = SimulationSpeeds.Normal;
		private DateTime creationTime;
		private DateTime lastSave;
		private float progress;
		private FarmManager manager;
		private bool showTutorial;
		private PlayerPermissions friendPermissions = PlayerPermissions.Build;
		private PlayerPermissions publicPermissions = PlayerPermissions.Harvest;
		private Dictionary<string, UserPermission> userPermissions = new Dictionary<string, UserPermission>();
		private PlayerSpawnInfo spawnInfo = new PlayerSpawnInfo();

		/// <summary>
		/// A new farm: it is built and written to its slot right away (which also saves the farm
		/// index), so a listed farm always has a file to load.
		/// </summary>
		public LocalFarmHeader(int slot, string name, PlayMode playMode, FarmManager manager, bool showTutorial)
			: this(slot, name, playMode, manager)
		{
			this.showTutorial = showTutorial;
			this.version = DataVersion;
			FarmData.InitializeFarm(this);
		}

		private LocalFarmHeader(int slot, string name, PlayMode playMode, FarmManager manager)
		{
			this.slot = slot;
			this.name = name;
			this.playMode = playMode;
			this.manager = manager;
			this.level = 1;
			this.creationTime = PlatformInterface.Instance.CurrentTime;
			this.lastSave = this.creationTime;
		}

		/// <summary>
		/// A header for a farm file found without an entry in farms.xml. Level, money, save date
		/// and version stay unset until FarmData.LoadHeader reads them from the file.
		/// </summary>
		public static LocalFarmHeader CreateRecovery(int slot, string name, PlayMode playMode, FarmManager manager)
		{
			return new LocalFarmHeader(slot, name, playMode, manager);
		}

		public int Slot
		{
			get { return slot; }
		}

		public string Name
		{
			get { return name; }
		}

		public int Version
		{
			get { return version; }
		}

		public PlayMode PlayMode
		{
			get { return playMode; }
		}

		public SimulationSpeeds SimulationSpeed
		{
			get { return simulationSpeed; }
		}

		public DateTime CreationTime
		{
			get { return creationTime; }
		}

		public DateTime LastSave
		{
			get { return lastSave; }
		}

		public FarmManager Manager
		{
			get { return manager; }
		}

		public PlayerPermissions FriendPermissions
		{
			get { return friendPermissions; }
		}

		public PlayerPermissions PublicPermissions
		{
			get { return publicPermissions; }
		}

		/// <summary>
		/// Per-player permissions by the gamer's unique id.
		/// </summary>
		public Dictionary<string, UserPermission> UserPermissions
		{
			get { return userPermissions; }
		}

		/// <summary>
		/// The owner's farmhand, kept in the farm index rather than per farm.
		/// </summary>
		public override FarmhandSelection FarmhandSelection
		{
			get { return manager != null ? manager.Farmhand : null; }
		}

		public override FarmData LoadFarm(Action<FarmData, bool> onFarmLoaded)
		{
			return FarmData.LoadFarm(this, onFarmLoaded);
		}

		public void Delete()
		{
			FarmData.DeleteFarm(this);
		}

		/// <summary>
		/// Spaces around the name are dropped and it is cut to 40 characters; an empty name keeps
		/// the old one.
		/// </summary>
		public void SetName(string name)
		{
			name = (name ?? string.Empty).Trim();
			if (name.Length > NameLengthLimit)
			{
				name = name.Remove(NameLengthLimit);
			}
			if (name.Length > 0)
			{
				this.name = name;
			}
		}

		/// <summary>
		/// Called when the farm has been saved: the file now holds the current version.
		/// </summary>
		public void SetLevel(uint level, float progress, FarmMoney money)
		{
			SetLevel(level, progress, money, PlatformInterface.Instance.CurrentTime, DataVersion);
		}

		public void SetLevel(uint level, float progress, FarmMoney money, DateTime saveDate, int version)
		{
			this.level = level;
			this.progress = progress;
			this.money = money;
			this.lastSave = saveDate;
			this.version = version;
		}

		public void SetPlayMode(PlayMode playMode)
		{
			this.playMode = playMode;
		}

		public void SetPermissions(PlayerPermissions friendPermissions, PlayerPermissions publicPermissions)
		{
			this.friendPermissions = friendPermissions;
			this.publicPermissions = publicPermissions;
		}

		public void SetPermissions(PlayMode playMode, PlayerPermissions friendPermissions, PlayerPermissions publicPermissions)
		{
			this.playMode = playMode;
			SetPermissions(friendPermissions, publicPermissions);
		}

		public void SetUserPermissions(IGamer gamer, PlayerPermissions permissions)
		{
			UserPermission user;
			if (!userPermissions.TryGetValue(gamer.UniqueId, out user))
			{
				user = new UserPermission();
				userPermissions.Add(gamer.UniqueId, user);
			}
			user.GamerData = PlatformInterface.Instance.WriteGamer(gamer);
			user.Permissions = permissions;
		}

		public void ClearUserPermissions(IGamer gamer)
		{
			userPermissions.Remove(gamer.UniqueId);
		}

		public PlayerPermissions GetPermissionsForPlayer(IGamer gamer)
		{
			bool specific;
			return GetPermissionsForPlayer(gamer, out specific);
		}

		/// <summary>
		/// The owner (this profile's gamer) may do anything. Otherwise a player's own permissions
		/// win (specific is then true), then the friends' level, then the public one.
		/// </summary>
		public PlayerPermissions GetPermissionsForPlayer(IGamer gamer, out bool specific)
		{
			specific = false;
			if (gamer == null)
			{
				return publicPermissions;
			}
			ISignedInGamer owner = manager != null ? PlatformInterface.Instance.GetGamer(manager.PlayerIndex) : null;
			if (owner != null && owner.UniqueId == gamer.UniqueId)
			{
				return PlayerPermissions.Owner;
			}
			UserPermission user;
			if (userPermissions.TryGetValue(gamer.UniqueId, out user))
			{
				specific = true;
				return user.Permissions;
			}
			SteamSignedInGamer steamOwner = owner as SteamSignedInGamer;
			if (steamOwner != null && steamOwner.IsFriend(gamer))
			{
				return friendPermissions;
			}
			return publicPermissions;
		}

		/// <summary>
		/// Where the owner starts next time; written on every save.
		/// </summary>
		public void SetPlayerPosition(Vector3 position, float rotation, uint fuel)
		{
			spawnInfo.SetPosition(position, rotation, fuel);
		}

		public PlayerSpawnInfo GetLocalPlayerSpawnInfo()
		{
			return spawnInfo;
		}

		/// <summary>
		/// What players searching for sessions see; slot 0 (the network version) is the caller's.
		/// </summary>
		public void FillSessionProperties(ISessionProperties properties)
		{
			properties[(int)SessionProperties.Level] = FarmHelper.EncodeExperience(level, progress);
			properties[(int)SessionProperties.PublicPermissions] = (int)publicPermissions;
			properties[(int)SessionProperties.Money1] = money.ToReducedInt(MoneyTypes.Coins);
			properties[(int)SessionProperties.Money2] = money.ToReducedInt(MoneyTypes.Bills);
			properties[(int)SessionProperties.Money3] = money.ToReducedInt(MoneyTypes.Medals);
		}

		public void ToXml(XElement xe)
		{
			xe.SetIntAttribute("slot", slot);
			xe.SetAttribute("name", name);
			xe.SetIntAttribute("version", version);
			xe.SetEnumAttribute("playMode", playMode);
			xe.SetEnumAttribute("simulationSpeed", simulationSpeed);
			xe.SetLongAttribute("creationTime", creationTime.Ticks);
			xe.SetLongAttribute("lastSave", lastSave.Ticks);
			xe.SetUIntAttribute("level", level);
			xe.SetFloatAttribute("progress", progress);
			xe.SetEnumAttribute("friendPermissions", friendPermissions);
			xe.SetEnumAttribute("publicPermissions", publicPermissions);
			xe.SetAttribute("tutorial", GameMath.BoolToString(showTutorial));
			spawnInfo.ToXml(xe);

			XElement moneyEle = new XElement("Money");
			money.ToXml(moneyEle);
			xe.Add(moneyEle);

			foreach (KeyValuePair<string, UserPermission> user in userPermissions)
			{
				XElement userEle = new XElement("User");
				userEle.SetAttribute("id", user.Key);
				userEle.SetAttribute("gamer", user.Value.GamerData);
				userEle.SetEnumAttribute("permissions", user.Value.Permissions);
				xe.Add(userEle);
			}
		}

		/// <summary>
		/// Reads what ToXml writes; an element without a slot gives null.
		/// </summary>
		public static LocalFarmHeader Parse(XElement xe, FarmManager manager)
		{
			string slotText = xe.GetAttribute("slot", null);
			if (slotText == null)
			{
				return null;
			}
			LocalFarmHeader header = new LocalFarmHeader(GameMath.ParseInt(slotText), xe.GetAttribute("name"), xe.ParseEnumAttribute("playMode", PlayMode.Local), manager);
			header.version = xe.ParseIntAttribute("version", DataVersion);
			header.simulationSpeed = xe.ParseEnumAttribute("simulationSpeed", SimulationSpeeds.Normal);
			header.creationTime = new DateTime(xe.ParseLongAttribute("creationTime", header.creationTime.Ticks));
			header.lastSave = new DateTime(xe.ParseLongAttribute("lastSave", header.lastSave.Ticks));
			header.level = xe.ParseUIntAttribute("level", 1);
			header.progress = xe.ParseFloatAttribute("progress");
			header.friendPermissions = xe.ParseEnumAttribute("friendPermissions", header.friendPermissions);
			header.publicPermissions = xe.ParseEnumAttribute("publicPermissions", header.publicPermissions);
			header.showTutorial = GameMath.ParseBool(xe.GetAttribute("tutorial", null));
			header.spawnInfo = PlayerSpawnInfo.FromXml(xe);

			XElement moneyEle = xe.Element("Money");
			if (moneyEle != null)
			{
				header.money = FarmMoney.FromXml(moneyEle);
			}

			foreach (XElement userEle in xe.Elements("User"))
			{
				UserPermission user = new UserPermission();
				user.GamerData = userEle.GetAttribute("gamer");
				user.Permissions = userEle.ParseEnumAttribute("permissions", PlayerPermissions.None);
				header.userPermissions[userEle.GetAttribute("id")] = user;
			}
			return header;
		}
	}
}
