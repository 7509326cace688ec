/*
 * Game-specific startup and shutdown hooks. Preload refreshes shop, character, vehicle, pet,
 * event, DLC and welcome-message data, registers the sprite tokens used in localized text, and
 * schedules shop chunk preloading before handing over to the base class. A -dedicated command-line
 * argument switches startup to dedicated mode, which mutes audio and reopens the main menu on its
 * dedicated panel. On quit, the stage, the farm save and networking are wound down in a fixed
 * order.
 */
using System.Collections;
using System.Linq;
using Config;
using Logic.Mode;
using Lorrevia;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class GameInit : BaseGameInit
{
	/// <summary>
	/// Set only by StartDedicated and read through DedicatedServer.
	/// </summary>
	private bool dedicatedServer;

	public override string GameName => "FarmTogether";

	public override int SteamAppId => 0;

	public static GameInit Instance
	{
		get
		{
			return instance as GameInit;
		}
	}

	public override bool EnableGoogleAnalytics => true;

	protected override void Preload()
	{
		ShopManager.RefreshCollection();
		CharacterManager.RefreshCollection();
		VehicleManager.RefreshCollection();
		PetManager.RefreshCollection();
		Logic.Events.EventManager.RefreshCollection();
		QuestLoreData.Preload();
		DLCManager.RefreshCollection();
		WelcomeMessageManager.Preload();
		// Each alias maps a token such as {Coins} in localized text to the sprite name it renders
		// as.
		Localization.SetSpriteAlias("{Coins}", "Game_Coins");
		Localization.SetSpriteAlias("{Bills}", "Game_Bills");
		Localization.SetSpriteAlias("{Medals}", "Game_Medals");
		Localization.SetSpriteAlias("{Tickets}", "Game_Tickets");
		Localization.SetSpriteAlias("{Clock}", "Game_Clock");
		Localization.SetSpriteAlias("{Feed}", "Game_Feed");
		Localization.SetSpriteAlias("{Harvest}", "Game_Harvest");
		Localization.SetSpriteAlias("{XP}", "Game_XP");
		Localization.SetSpriteAlias("{Level}", "Game_Level");
		Localization.SetSpriteAlias("{Favorite}", "Game_Favorite");
		Localization.SetSpriteAlias("{Effort}", "Game_Effort");
		Localization.SetSpriteAlias("{Bus}", "Game_Bus");
		Localization.SetSpriteAlias("{Locked}", "Game_Locked");
		Localization.SetSpriteAlias("{PlayerLevel}", "Game_PlayerLevel");
		Localization.SetSpriteAlias("{Fuel}", "Game_Fuel");
		Localization.SetSpriteAlias("{Water}", "Game_Water");
		Localization.SetSpriteAlias("{Spring}", "Game_SeasonSpring");
		Localization.SetSpriteAlias("{Summer}", "Game_SeasonSummer");
		Localization.SetSpriteAlias("{Fall}", "Game_SeasonAutumn");
		Localization.SetSpriteAlias("{Winter}", "Game_SeasonWinter");
		Localization.SetSpriteAlias("{Animal}", "Game_ShopAnimal");
		Localization.SetSpriteAlias("{Building}", "Game_ShopBuilding");
		Localization.SetSpriteAlias("{Decoration}", "Game_ShopDecoration");
		Localization.SetSpriteAlias("{Fence}", "Game_ShopFence");
		Localization.SetSpriteAlias("{Pond}", "Game_ShopPond");
		Localization.SetSpriteAlias("{FlowerCat}", "Game_ShopFlower");
		Localization.SetSpriteAlias("{Crop}", "Game_ShopCrop");
		Localization.SetSpriteAlias("{Tree}", "Game_ShopTree");
		Localization.SetSpriteAlias("{Wonder}", "Game_ShopWonder");
		Localization.SetSpriteAlias("{Road}", "Game_ShopRoad");
		Localization.SetSpriteAlias("{HouseTool}", "Game_HouseTool");
		Localization.SetSpriteAlias("{HouseWall}", "Game_HouseWall");
		Localization.SetSpriteAlias("{HouseFloor}", "Game_HouseFloor");
		Localization.SetSpriteAlias("{HouseDoor}", "Game_HouseDoor");
		Localization.SetSpriteAlias("{HouseStorage}", "Game_HouseStorage");
		Localization.SetSpriteAlias("{HouseDecoration}", "Game_HouseDecoration");
		Localization.SetSpriteAlias("{HouseAccessory}", "Game_HouseAccessory");
		Localization.SetSpriteAlias("{HouseAppliance}", "Game_HouseAppliance");
		Localization.SetSpriteAlias("{HouseFurniture}", "Game_HouseFurniture");
		Localization.SetSpriteAlias("{QuestEvent}", "Game_QuestEvent");
		Localization.SetSpriteAlias("{QuestVeryShort}", "Game_QuestVeryShort");
		Localization.SetSpriteAlias("{QuestShort}", "Game_QuestShort");
		Localization.SetSpriteAlias("{QuestMedium}", "Game_QuestMedium");
		Localization.SetSpriteAlias("{QuestLong}", "Game_QuestLong");
		Localization.SetSpriteAlias("{Local}", "Game_VisibilityLocal");
		Localization.SetSpriteAlias("{Private}", "Game_VisibilityPrivate");
		Localization.SetSpriteAlias("{Public}", "Game_VisibilityPublic");
		Localization.SetSpriteAlias("{PingGood}", "Game_ConnectionGood");
		Localization.SetSpriteAlias("{PingMedium}", "Game_ConnectionMedium");
		Localization.SetSpriteAlias("{PingBad}", "Game_ConnectionBad");
		Localization.SetSpriteAlias("{Mute}", "Game_Mute");
		Localization.SetSpriteAlias("{Talk}", "Game_Talk");
		Localization.SetSpriteAlias("{Host}", "Game_Host");
		// Registers one alias for each resource type value from 0 to 15, naming both the token and
		// the sprite after the enum value's name. Any value past 15 gets no alias.
		for (int i = 0; i < 16; i++)
		{
			Localization.SetSpriteAlias("{" + (FarmResourceType)i + "}", "Game_Resource" + (FarmResourceType)i);
		}
		Localization.SetSpriteAlias("{GoldNugget}", "Game_Gold");
		// Shop chunk preloading is started as a coroutine delayed by 0.5 seconds; base.Preload
		// runs right after it is scheduled, without waiting.
		StartCoroutine(Coroutines.DelayTask(0.5f, ShopManager.PreloadChunks(), true));
		base.Preload();
	}

	protected override void OnApplicationQuit()
	{
		// The stage is exited and the farm saved first, while the online session and network are
		// still running. Each step is guarded, so quitting works whichever of these exist.
		if (StageScript.HasInstance)
		{
			StageScript.Instance.ExitGame(false);
		}
		if (FarmManager.HasInstance)
		{
			FarmManager.Instance.Save();
		}
		FarmWithFriendsGameData gameData = GameManager.GetGameData<FarmWithFriendsGameData>();
		if (gameData != null && gameData.IsOnline)
		{
			gameData.StopOnline();
		}
		// Server and client are shut down only if active, but NetworkServer.Reset runs
		// unconditionally before the base quit handler.
		if (NetworkServer.active)
		{
			NetworkServer.Shutdown();
		}
		if (NetworkClient.active)
		{
			NetworkClient.ShutdownAll();
		}
		NetworkServer.Reset();
		base.OnApplicationQuit();
	}

	protected override void Initialized()
	{
		string[] commandLineArgs = System.Environment.GetCommandLineArgs();
		// Dedicated mode is triggered only by an exact -dedicated argument.
		if (commandLineArgs.Contains("-dedicated"))
		{
			StartDedicated();
		}
	}

	public void StartDedicated()
	{
		dedicatedServer = true;
		// Mutes all audio through the global listener volume before the scene switch.
		AudioListener.volume = 0f;
		StartCoroutine(_StartDedicated());
	}

	public bool DedicatedServer => dedicatedServer;

	private IEnumerator _StartDedicated()
	{
		// Waits one frame, so the scene change happens after the current call chain has returned.
		yield return null;
		// The start panel is set before loading, so the value is already in place when MainMenu
		// loads.
		MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.Dedicated;
		SceneManager.LoadScene("MainMenu");
	}

	protected override void UpdateFonts()
	{
		base.UpdateFonts();
		// Bind hint text is refreshed after the base font update.
		ControllerBindsText.RefreshIfNeeded();
	}
}
