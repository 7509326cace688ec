using System;
using System.IO;
using System.Xml.Linq;
using Logic.Farm;
using Logic.Mode;
using Lorrevia.Game.Tasks;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using SDL2;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Lorrevia.Tests
{
	// A booted game (PlayerRun) in its MainMenu scene. The scene's root objects are made as the scene holds them
	// (Menu); the panels come from their shipped views (Resources/UI/Menu), and the tests click their buttons.
	public abstract class MenuTest : IDisposable
	{
		internal readonly PlayerRun run = new PlayerRun();

		protected MenuTest()
		{
			run.BootToMainMenu();
			// Not the first run, and no start panel asked for (a static of a process): the menu opens on the title
			// rather than the auto config (AutoConfig has its own test).
			Config.GlobalConfig.Instance.DoInitialConfig = false;
			MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.Default;
		}

		public virtual void Dispose()
		{
			WaitForStorage();
			run.Dispose();
		}

		// The MainMenu scene's camera, jukebox, event system and menu object (PanelManager and MenuScreenScript with
		// its Canvas and UI camera), run until its start panel is pushed and started.
		internal static GameObject Menu()
		{
			GameObject menu = MenuScene();
			EngineLoop.Run(2);
			return menu;
		}

		// The MainMenu scene's root objects, as its load wakes them.
		internal static GameObject MenuScene()
		{
			PlayerRun.AddCameraAndJukebox();
			new GameObject("EventSystem", typeof(EventSystem), typeof(MilkInputModule));
			GameObject menu = new GameObject("Menu");
			menu.SetActive(false);
			new GameObject("Canvas", typeof(Canvas)).transform.SetParent(menu.transform);
			new GameObject("UICamera", typeof(Camera)).transform.SetParent(menu.transform);
			menu.AddComponent<PanelManager>();
			menu.AddComponent<MenuScreenScript>();
			menu.SetActive(true);
			return menu;
		}

		// The top panel, as the type it must be.
		internal static T Top<T>() where T : MilkPanel
		{
			return Assert.IsAssignableFrom<T>(PanelManager.Instance.CurrentPanel);
		}

		// A shown widget of the top panel, by the suffix of its name (null while it is hidden).
		internal static T Widget<T>(string suffix) where T : Component
		{
			return PanelManager.Instance.CurrentPanel.gameObject.GetComponentInChildWithSuffix<T>(suffix);
		}

		// Clicks the top panel's button with that suffix, as a player does, and runs the frame.
		internal static void Click(string button)
		{
			Widget<Button>(button).onClick.Invoke();
			EngineLoop.Step();
		}

		internal static void WaitForStorage()
		{
			PlayerRun.RunUntil(() => TaskManager.Instance.PendingTaskCount == 0);
			EngineLoop.Step();
		}

		// The title screen: clicking it signs in the main player and opens their config.xml and farms.xml, and the
		// main menu follows.
		internal static void PressStart()
		{
			Click("Start");
			PlayerRun.RunUntil(() => PanelManager.Instance.CurrentPanel is MainScreen);
		}

		// A farm played from the main menu: the Loading panel loads the Stage scene, whose root object the test makes
		// as the scene would; the stage comes up until it plays, and the menu scene is let go.
		internal static StageScript PlayFarm(LocalFarmHeader farm)
		{
			WaitForStorage();
			return PlayStage(() => MainScreen.PlayFarm(farm));
		}

		// A new local farm played from the main menu.
		internal static StageScript PlayNewFarm()
		{
			Assert.True(FarmManager.Instance.CreateFarm("Meadow", out LocalFarmHeader farm));
			farm.SetPlayMode(PlayMode.Local);
			return PlayFarm(farm);
		}

		// The stage that play (a farm played from the menu) loads, once it plays and the menu scene is let go.
		internal static StageScript PlayStage(Action play)
		{
			StageScript script = null;
			void Wake(Scene scene, LoadSceneMode mode)
			{
				if (scene.name == "Stage")
				{
					script = AddStage();
				}
			}
			SceneManager.sceneLoaded += Wake;
			try
			{
				play();
				PlayerRun.RunUntil(() => script != null && script.BaseState == BaseStageScript.BaseStageState.Playing && SceneManager.sceneCount == 1);
			}
			finally
			{
				SceneManager.sceneLoaded -= Wake;
			}
			return script;
		}

		// The farm's stage object, woken as the Stage scene wakes it (its mixer is an asset of the "Audio" bundle), and the
		// scene's event system with the input module, as the MainMenu scene's has.
		internal static StageScript AddStage()
		{
			new GameObject("EventSystem", typeof(EventSystem), typeof(MilkInputModule));
			GameObject stage = new GameObject("Stage");
			stage.SetActive(false);
			StageScript script = stage.AddComponent<StageScript>();
			script.MixerAssetBundleId = "Audio";
			script.MixerId = "MainMixer";
			stage.SetActive(true);
			return script;
		}
	}

	// A MenuTest with one pad plugged in through the SDL2 stand-in, whose table holds the one pad that each test plugs
	// in; the test presses its controls between frames, as a player does.
	public abstract class PadTest : MenuTest
	{
		internal readonly SDLStandInPad pad;
		// The frames run after a button is let go.
		readonly int settle;

		protected PadTest(SDL.SDL_GameControllerType type, int settle)
		{
			pad = SDLStandIn.AttachPad(type);
			this.settle = settle;
		}

		public override void Dispose()
		{
			try
			{
				base.Dispose();
			}
			finally
			{
				pad.Detach();
			}
		}

		// Held for a frame, then let go.
		internal void Press(SDL.SDL_GameControllerButton button)
		{
			pad.SetButton(button, true);
			EngineLoop.Step();
			pad.SetButton(button, false);
			EngineLoop.Run(settle);
		}

		// The title, answered with the pad's A (the prompts switch to a pad at most every half second from the start).
		internal void PressAOnTheTitle()
		{
			EngineLoop.Run(30);
			Press(SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_A);
			PlayerRun.RunUntil(() => PanelManager.Instance.CurrentPanel is MainScreen);
		}
	}

	// A PadTest on a new local farm, played by the player who signed in on the title with the pad's A.
	public abstract class PadFarmTest : PadTest
	{
		internal readonly StageScript stage;
		internal readonly LocalPlayerScript player;
		internal readonly FarmData farm;
		// The tile of the spawn point, where the player starts.
		internal readonly Int2 start;

		protected PadFarmTest() : base(SDL.SDL_GameControllerType.SDL_CONTROLLER_TYPE_XBOXONE, 5)
		{
			Menu();
			PressAOnTheTitle();
			stage = PlayNewFarm();
			player = stage.LocalPlayer;
			farm = stage.FarmData;
			start = player.CurrentTile.TileId.WorldTile;
		}

		// A confirmation takes answers half a second after it shows.
		internal static void Answer(string button)
		{
			EngineLoop.Run(31);
			Click(button);
		}

		// The player put on the tile (x, y) from the start (near its left edge with edge), and a frame run.
		internal FarmTile StandOn(int x, int y, bool edge = false)
		{
			FarmTile tile = farm.GetTile(new FarmTileId(start + new Int2(x, y)));
			player.Controller.SetPosition(tile.WorldPosition + (edge ? new Vector3(-0.8f, 0, 0) : Vector3.zero), false);
			EngineLoop.Step();
			return tile;
		}
	}

	// The menu screens on a booted game, in the
	// MainMenu scene as Menu makes it.
	public class ScreenTests : MenuTest
	{
		public ScreenTests()
		{
			Menu();
		}

		[Fact]
		public void TitleSignsInTheMainPlayerAndLoadsTheirFiles()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(run.CloudFile("config.xml")));
			File.WriteAllText(run.CloudFile("config.xml"), "<Config><Game><InvertY>true</InvertY></Game></Config>");
			File.WriteAllText(run.CloudFile("farms.xml"), "<Farms><BannedPlayers><Player id=\"76561190000000099\" /></BannedPlayers></Farms>");
			PressStart();
			Top<MainScreen>();
			Assert.Equal(Lorrevia.PlayerIndex.One, GameManager.MainPlayerIndex);
			Assert.True(Config.GameConfig.GameConfigSection.InvertY);
			Assert.True(FarmManager.Instance.BannedPlayers.ContainsKey("76561190000000099"));
		}

		[Fact]
		public void PlayFarmSetsUpTheGameAndRoundOfALocalFarm()
		{
			PressStart();
			Assert.True(FarmManager.Instance.CreateFarm("Meadow", out LocalFarmHeader farm));
			farm.SetPlayMode(PlayMode.Local);
			WaitForStorage();
			MainScreen.PlayFarm(farm);
			FarmWithFriendsGameData data = GameManager.GetGameData<FarmWithFriendsGameData>();
			Assert.Same(farm, data.Farm);
			Assert.False(data.IsOnline);
			StageParameters stage = GameManager.GetCurrentRound<FarmWithFriendsGameRound>().StageParameters;
			Assert.Same(farm, stage.Farm);
			LocalPlayerSelection player = Assert.IsType<LocalPlayerSelection>(Assert.Single(stage.Players));
			Assert.Equal(Lorrevia.PlayerIndex.One, player.PlayerIndex);
			Assert.Equal(PlayerPermissions.Owner, player.Permissions);
			Assert.Equal(StageLoader.Sections.Stage, StageLoader.LoadSection);
		}

		// Every menu screen opens from the title by clicking the buttons of the screens before it, each from the main
		// menu.
		[Fact]
		public void EveryMenuScreenOpensByItsButtonsFromTheTitle()
		{
			PressStart();
			foreach ((Type screen, string[] buttons) in new (Type, string[])[]
			{
				(typeof(FarmListScreen), new[] { "Farms" }),
				(typeof(UITextInputContainer), new[] { "Farms", "Create" }),
				(typeof(FarmDetailsScreen), new[] { "Farms", "Create", "OK", "Details" }),
				(typeof(SettingsGameScreen), new[] { "Settings", "Game" }),
				(typeof(SettingsAudioScreen), new[] { "Settings", "Audio" }),
				(typeof(SettingsVideoScreen), new[] { "Settings", "Video" }),
				(typeof(SettingsVideoAdvancedScreen), new[] { "Settings", "VideoAdvanced" }),
				(typeof(InputMapDialog), new[] { "Settings", "Controls", "CustomizeKeyboard", "InputMapButton(Clone)" }),
				(typeof(CustomizeAvatarScreen), new[] { "Customize", "Avatar" }),
				(typeof(CustomizePetScreen), new[] { "Customize", "Pet" }),
				(typeof(CustomizeVehicleScreen), new[] { "Customize", "Vehicle" }),
				(typeof(CustomizeFarmhandScreen), new[] { "Customize", "Farmhand" }),
				(typeof(MilkCreditsPanel), new[] { "Extras", "Credits" }),
				(typeof(DLCListScreen), new[] { "Extras", "DLC" }),
				(typeof(TitleScreen), new[] { "Extras", "Title" }),
				(typeof(UIMessageBoxContainer), new[] { "Exit" }),
				(typeof(NetworkMenuScript), new[] { "Resume" }),
				(typeof(CustomizeEmoteSelectionScreen), new[] { "Customize", "Emotes" }),
			})
			{
				while (PanelManager.Instance.PanelCount > 1)
					PanelManager.Instance.Pop();
				EngineLoop.Step();
				foreach (string button in buttons)
				{
					Click(button);
					EngineLoop.Run(3);
				}
				Assert.IsType(screen, PanelManager.Instance.CurrentPanel);
			}
		}

		// The audio settings keep the sliders' volumes on Back and show them again.
		[Fact]
		public void AudioSettingsAreSavedOnBackAndReadBack()
		{
			PressStart();
			Click("Settings");
			Click("Audio");
			Widget<Slider>("Sound").value = 0.25f;
			Click("Back");
			WaitForStorage();
			XElement sound = XDocument.Load(run.CloudFile("config.xml")).Root.Element("Sound");
			Assert.Equal(0.25f, float.Parse(sound.Element("Sound").Value, System.Globalization.CultureInfo.InvariantCulture));
			Top<SettingsScreen>();
			Click("Audio");
			Assert.Equal(0.25f, Widget<Slider>("Sound").value);
		}

		// A customization screen's change is applied to the avatar and saved to farms.xml, and applying the
		// tractor grants its award.
		[Fact]
		public void VehicleColorAppliedIsSavedWithTheAward()
		{
			PressStart();
			Click("Customize");
			Click("Vehicle");
			CustomizeVehicleScreen screen = Top<CustomizeVehicleScreen>();
			screen.ActionCategoryNext();
			screen.ActionCategoryNext();
			Widget<MilkUISelectorColor>("PrimaryColor").Value = 4;
			screen.ActionSetPrimaryColor();
			screen.ActionApply();
			WaitForStorage();
			XElement vehicle = XDocument.Load(run.CloudFile("farms.xml")).Root.Element("Avatar").Element("Vehicle");
			Assert.Equal("4", (string)vehicle.Attribute("color"));
			Steamworks.SteamUserStats.GetAchievement("customize_tractor", out bool unlocked);
			Assert.True(unlocked);
		}
	}
}
