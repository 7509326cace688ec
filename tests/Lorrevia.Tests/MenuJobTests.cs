using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Game.Steam;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Lorrevia.Tests
{
	// The boot object's frame service, quitting, signing out and
	// the menu screens on a booted game, in the MainMenu scene as MenuTest.Menu makes it, through the shipped views.
	public class MenuJobTests : MenuTest
	{
		static string StoredFile(string root, string name)
		{
			return Assert.Single(Directory.GetFiles(root, name, SearchOption.AllDirectories));
		}

		// BaseGameInit.Update keeps the game running in the background; focus and settings changes reach
		// input, frame rate and cursor lock. (The switch to a pad's glyphs is in GamepadTests.)
		[Fact]
		public void FrameServiceFollowsFocusAndSettings()
		{
			Application.runInBackground = false;
			EngineLoop.Step();
			Assert.True(Application.runInBackground);

			Config.GlobalConfig.Instance.TargetFramerate = 75;
			Config.GlobalConfig.Instance.LockCursor = false;
			Lorrevia.Utils.SceneUtils.BroadcastAll("OnSettingsChanged");
			Assert.Equal(75, Application.targetFrameRate);
			GameInit.Instance.CursorLockMode = CursorLockMode.Confined;
			Assert.Equal(CursorLockMode.None, GameInit.Instance.CursorLockMode);
			// Turned on again, the setting confines the cursor as asked.
			Config.GlobalConfig.Instance.LockCursor = true;
			Lorrevia.Utils.SceneUtils.BroadcastAll("OnSettingsChanged");
			Assert.Equal(CursorLockMode.Confined, GameInit.Instance.CursorLockMode);

			GameInit.Instance.gameObject.SendMessage("OnApplicationFocus", false, SendMessageOptions.RequireReceiver);
			Assert.False(InputManager.Instance.Enabled);
			GameInit.Instance.gameObject.SendMessage("OnApplicationFocus", true, SendMessageOptions.RequireReceiver);
			Assert.True(InputManager.Instance.Enabled);
		}

		// The main player's pad going missing opens the GamepadDisconnected panel, once: that panel does not
		// give way to another.
		[Fact]
		public void AMissingPadOpensTheGamepadDisconnectedPanelOnce()
		{
			Menu();
			PressStart();
			PlatformInterface.Instance.GetGamer(Lorrevia.PlayerIndex.One).SetMainGamepad(GamepadIndex.One);
			EngineLoop.Run(3);
			Assert.True(Top<GamepadDisconnectedScript>().WasPaused);
			Assert.Equal(2, PanelManager.Instance.PanelCount);
		}

		// Quitting (the main menu's Exit, confirmed) saves the farm index and shuts the gamepads and storage down.
		[Fact]
		public void QuitSavesTheFarmIndexAndShutsDown()
		{
			Menu();
			PressStart();
			Assert.True(FarmManager.Instance.CreateFarm("Meadow", out LocalFarmHeader farm));
			// The player's config is let go first, as PlayerRun.Dispose does before its quit.
			Config.GameConfig.ClearInstance();
			WaitForStorage();
			File.Delete(run.CloudFile("farms.xml"));
			// Exit asks first; Yes quits.
			Click("Exit");
			Click("Yes");
			XElement saved = XDocument.Load(run.CloudFile("farms.xml")).Root.Element("Farms").Element("Farm");
			Assert.Equal("Meadow", (string)saved.Attribute("name"));
			Assert.Null(GamepadManager.Instance);
			Assert.Null(Lorrevia.Game.Storage.StorageManager.Instance);
			// The farm index is still held: it is let go on a platform started again, as the next run starts it.
			SteamPlatformInterface.Init(GameInit.Instance, 0);
			Lorrevia.Game.Storage.StorageManager.Instance.AskForStorageDevice(Lorrevia.PlayerIndex.One, (device, who) => { });
			FarmManager.ClearInstance();
			WaitForStorage();
			PlatformInterface.Instance.Dispose();
			Lorrevia.Game.Storage.StorageManager.Instance.Dispose();
		}

		// The main player signing out clears the game and reloads the MainMenu scene, which tells them so.
		[Fact]
		public void SignOutClearsTheGameAndReloadsTheMenu()
		{
			GameObject menu = Menu();
			PressStart();
			Time.timeScale = 0;
			SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "MainMenu") MenuScene(); };
			((SteamPlatformInterface)PlatformInterface.Instance).SignOut(Lorrevia.PlayerIndex.One);
			PlayerRun.RunUntil(() => menu == null && PanelManager.Instance.CurrentPanel is UIMessageBoxContainer);
			Assert.Equal(Localization.Get("SignedOutTitle").ToUpper(), Top<UIMessageBoxContainer>().Title.text);
			Assert.False(GameManager.MainPlayerIndex.HasValue);
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		}

		// Switching the profile on the main menu signs the player in again through the title, which is let go in
		// the frame it opens, and comes back to the main menu with their profile.
		[Fact]
		public void ChangeUserComesBackToTheMainMenuWithTheProfile()
		{
			Menu();
			PressStart();
			MainScreen before = Top<MainScreen>();
			before.ActionSwitchProfile();
			PlayerRun.RunUntil(() => PanelManager.Instance.CurrentPanel is MainScreen);
			EngineLoop.Run(3);
			Assert.NotSame(before, Top<MainScreen>());
			Assert.True(GameManager.MainPlayerIndex.HasValue);
			Assert.True(FarmManager.HasInstance && Config.GameConfig.Initialized);
		}

		// The first run's auto config measures the frame rate (60 fps on the stand-in's clock, under the
		// 62 fps floor), steps each tier down to its lowest, then saves the config with the initial config done and
		// opens the title.
		[Fact]
		public void AutoConfigStepsTheTiersDownAndSaves()
		{
			Config.GlobalConfig.Instance.DoInitialConfig = true;
			Menu();
			Top<AutoConfig>();
			PlayerRun.RunUntil(() => !Config.GlobalConfig.Instance.DoInitialConfig);
			Assert.Equal(0.5f, Config.GlobalConfig.Instance.RenderSize);
			Assert.Equal(0, Config.GlobalConfig.GraphicsConfig.Quality);
			Assert.Equal((Config.AntiAliasQuality)0, Config.GlobalConfig.Instance.Antialiasing);
			Assert.Equal((Config.AmbientOcclusionLevel)0, Config.GlobalConfig.Instance.AmbientOcclusion);
			Assert.True(Config.GlobalConfig.GraphicsConfig.VSync);
			Assert.Equal(-1, Application.targetFrameRate);
			WaitForStorage();
			Assert.Contains("<InitialConfig>false</InitialConfig>", File.ReadAllText(StoredFile(run.SteamDir, "global_config.xml")));
			EngineLoop.Step();
			Top<PressAToStart>();
		}

		// A start panel request is read once: a disconnect clears the game and opens the main menu with the
		// Disconnected box over it (OK selected, Escape closes it), and the next menu load falls back to the title.
		[Fact]
		public void MenuRoutesADisconnectToTheMainMenuOnce()
		{
			Config.GlobalConfig.Instance.DoInitialConfig = false;
			GameManager.SetSetup(new FarmWithFriendsGameSetup(Lorrevia.PlayerIndex.One));
			GameManager.StartGame();
			Time.timeScale = 0;
			MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.Disconnected;
			GameObject menu = Menu();
			Assert.Equal("UI/Menu/MainMenu", PanelManager.Instance.StartPanel);
			Assert.Equal(MenuScreenScript.MainMenuStartPanels.Disconnected, MenuScreenScript.PreviousStartPanel);
			Assert.Null(GameManager.GetGameData<FarmWithFriendsGameData>());
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(Localization.Get("DisconnectedTitle", true), Top<UIMessageBoxContainer>().Title.text);
			Assert.Same(Widget<Button>("OK").gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
			KeyboardTests.Press(KeyCode.Escape);
			Top<MainScreen>();
			UnityEngine.Object.DestroyImmediate(menu);
			Menu();
			Assert.Equal("UI/Menu/Title", PanelManager.Instance.StartPanel);
		}

		// Without farms the main menu offers New Farm rather than Continue; its name prompt creates the
		// farm under the entered name and plays it (a new farm is online: the network status panel opens). Exit asks
		// first, and No stays.
		[Fact]
		public void MainMenuCreatesAndPlaysANewFarm()
		{
			Menu();
			PressStart();
			Assert.Null(Widget<Button>("Resume"));
			Click("Exit");
			Click("No");
			Top<MainScreen>();
			Click("NewFarm");
			Top<UITextInputContainer>().InputField.text = "Meadow";
			Click("OK");
			LocalFarmHeader farm = Assert.Single(FarmManager.Instance.Farms);
			Assert.Equal("Meadow", farm.Name);
			Assert.Same(farm, GameManager.GetGameData<FarmWithFriendsGameData>().Farm);
			Top<NetworkMenuScript>();
		}

		// The farm list creates a farm through the name prompt (an empty name is refused with a message) and
		// opens the selected farm's details, which rename it, keep the chosen visibility and permissions in farms.xml
		// on Back, and delete it after two confirmations (No keeps it).
		[Fact]
		public void FarmListCreatesAndDetailsRenameSaveAndDeleteAFarm()
		{
			Menu();
			PressStart();
			Click("Farms");
			Click("Create");
			Top<UITextInputContainer>().InputField.text = " ";
			Click("OK");
			Assert.Equal(Localization.Get("CreateFarmErrorTitle"), Top<UIMessageBoxContainer>().Title.text);
			Click("OK");
			Click("Create");
			Top<UITextInputContainer>().InputField.text = "Meadow";
			Click("OK");
			LocalFarmHeader farm = Assert.Single(FarmManager.Instance.Farms);
			EngineLoop.Run(3);
			Click("Details");
			Assert.Equal("Meadow", Top<FarmDetailsScreen>().TitleLabel.text);
			Click("Rename");
			Top<UITextInputContainer>().InputField.text = "Brook";
			Click("OK");
			Assert.Equal("Brook", Top<FarmDetailsScreen>().TitleLabel.text);
			Widget<MilkUISelector>("Visibility").Value = (int)PlayMode.Public;
			Widget<MilkUISelector>("FriendPermissions").Value = (int)PlayerPermissions.Build;
			Widget<MilkUISelector>("GuestPermissions").Value = (int)PlayerPermissions.Plant;
			Click("Back");
			WaitForStorage();
			Assert.Equal(PlayMode.Public, farm.PlayMode);
			XElement saved = XDocument.Load(run.CloudFile("farms.xml")).Root.Element("Farms").Element("Farm");
			Assert.Equal("Brook", (string)saved.Attribute("name"));
			Assert.Equal("Build", (string)saved.Attribute("friendPermissions"));
			Assert.Equal("Plant", (string)saved.Attribute("publicPermissions"));

			// The delete boxes take no answer in their first half second.
			Click("Details");
			Click("Delete");
			EngineLoop.Run(31);
			Click("No");
			Assert.Single(FarmManager.Instance.Farms);
			Click("Delete");
			EngineLoop.Run(31);
			Click("Yes");
			EngineLoop.Run(31);
			Click("Yes");
			Assert.Empty(FarmManager.Instance.Farms);
			Top<FarmListScreen>();
		}

		// Leaving the farm (here after a disconnect) disables the stage, saves the config and routes the
		// menu to the Disconnected box; a second exit does nothing. (The farm itself never loaded: see the stage above.)
		[Fact]
		public void LeavingTheFarmRoutesToTheMenu()
		{
			Menu();
			PressStart();
			StageScript stage = PlayNewFarm();
			WaitForStorage();
			File.Delete(run.CloudFile("config.xml"));
			StageLoader.LoadSection = StageLoader.Sections.Stage;
			Time.timeScale = 0.5f;
			stage.ExitGame(true);
			Assert.Equal(1f, Time.timeScale);
			Assert.True(stage.IsDisabled);
			Assert.False(stage.gameObject.activeSelf);
			Assert.Equal(StageLoader.Sections.MainMenu, StageLoader.LoadSection);
			Assert.Equal(MenuScreenScript.MainMenuStartPanels.Disconnected, MenuScreenScript.StartPanel);
			WaitForStorage();
			Assert.True(File.Exists(run.CloudFile("config.xml")));
			MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.Default;
			stage.ExitGame(false);
			Assert.Equal(MenuScreenScript.MainMenuStartPanels.Default, MenuScreenScript.StartPanel);
			UnityEngine.Object.DestroyImmediate(stage.gameObject);
		}

		// The game settings screen shows the player's settings, saves the changed ones on Back and shows them
		// again, each selector in its caption.
		[Fact]
		public void GameSettingsAreSavedOnBackAndReadBack()
		{
			Menu();
			PressStart();
			Click("Settings");
			Click("Game");
			MilkUISelector tutorial = Widget<MilkUISelector>("Tutorial");
			Assert.Equal(Config.GameConfig.GameConfigSection.ShowTutorial, tutorial.AsToggle);
			bool showTutorial = !tutorial.AsToggle;
			tutorial.Toggle = showTutorial;
			Widget<MilkUISelector>("Show3DIcons").Value = (int)Config.GameConfigSection.IconSize.EnabledSmall;
			Click("Back");
			WaitForStorage();
			Assert.Equal(showTutorial, Config.GameConfig.GameConfigSection.ShowTutorial);
			string config = File.ReadAllText(run.CloudFile("config.xml"));
			Assert.Contains("<ShowTutorial>" + showTutorial.ToString().ToLowerInvariant() + "</ShowTutorial>", config);
			Assert.Contains("<Show3DIcons>1</Show3DIcons>", config);
			Click("Game");
			Assert.Equal(showTutorial, Widget<MilkUISelector>("Tutorial").AsToggle);
			Assert.Equal(Localization.Get(showTutorial ? "Yes" : "No"), Widget<MilkUISelector>("Tutorial").caption.text);
			Assert.Equal((int)Config.GameConfigSection.IconSize.EnabledSmall, Widget<MilkUISelector>("Show3DIcons").Value);
		}

		// The video settings screen applies the chosen quality and fullscreen and saves them; a change left
		// unapplied asks before Back discards it (No stays). The advanced screen applies and saves its own.
		[Fact]
		public void VideoSettingsApplyAndSave()
		{
			Menu();
			PressStart();
			Screen.fullScreen = false;
			Click("Settings");
			Click("Video");
			MilkUISelector fullscreen = Widget<MilkUISelector>("Fullscreen");
			Assert.False(fullscreen.AsToggle);
			fullscreen.Toggle = true;
			Widget<MilkUISelector>("Quality").Value = 2;
			Click("Apply");
			Assert.Equal(2, QualitySettings.GetQualityLevel());
			Assert.True(Screen.fullScreen);
			Widget<MilkUISelector>("Quality").Value = 1;
			Click("Back");
			Click("No");
			Click("Back");
			Click("Yes");
			Assert.Equal(2, QualitySettings.GetQualityLevel());
			Click("VideoAdvanced");
			Widget<MilkUISelector>("LockCursor").Toggle = !Config.GlobalConfig.Instance.LockCursor;
			bool lockCursor = !Config.GlobalConfig.Instance.LockCursor;
			Click("Apply");
			Assert.Equal(lockCursor, Config.GlobalConfig.Instance.LockCursor);
			Click("Back");
			Top<SettingsScreen>();
			WaitForStorage();
			string config = File.ReadAllText(StoredFile(run.SteamDir, "global_config.xml"));
			Assert.Contains("<Quality>2</Quality>", config);
			Assert.Contains("<LockCursor>" + lockCursor.ToString().ToLowerInvariant() + "</LockCursor>", config);
		}

		// The controls screen saves the inverted look on Back and shows it again; its keyboard button opens the
		// remap screen with a row per bind.
		[Fact]
		public void ControlsSettingsAreSavedOnBackAndOpenTheRemapScreen()
		{
			Menu();
			PressStart();
			Click("Settings");
			Click("Controls");
			bool invertY = !Config.GameConfig.GameConfigSection.InvertY;
			Widget<MilkUISelector>("InvertY").Toggle = invertY;
			Click("Back");
			WaitForStorage();
			Assert.Contains("<InvertY>" + invertY.ToString().ToLowerInvariant() + "</InvertY>", File.ReadAllText(run.CloudFile("config.xml")));
			Click("Controls");
			Assert.Equal(invertY, Widget<MilkUISelector>("InvertY").AsToggle);
			Click("CustomizeKeyboard");
			EngineLoop.Run(3);
			Assert.Equal(Controller.Keyboard, Top<InputMappings>().Controller);
			Assert.NotEqual(0, Widget<UICenterOnSelected>("List").transform.GetChild(0).childCount);
		}

		// The emote slots screen labels each slot's button with its key and shows its emote's icon (from the
		// SpriteLibrary), and a slot's button picks that slot for the emote screen.
		[Fact]
		public void EmoteSlotButtonPicksItsSlot()
		{
			Menu();
			PressStart();
			CustomizeEmoteScreen.SelectedEmoteSlot = 0;
			Click("Customize");
			Click("Emotes");
			Transform grid = Widget<GridLayoutGroup>("Grid").transform;
			Assert.Equal(4, grid.childCount);
			for (int i = 0; i < 4; i++)
			{
				Assert.Equal(ControllerBindsText.Get(CharacterInput.InputActions.Gesture1 + i), grid.GetChild(i).GetComponentInChildren<TextMeshProUGUI>().text);
				Assert.Equal(FarmManager.Instance.Avatar.Selection.EmoteList[i].SpriteId, grid.GetChild(i).Find("Icon").GetComponent<Image>().sprite.name);
			}
			grid.GetChild(2).GetComponent<Button>().onClick.Invoke();
			Assert.Equal(2, CustomizeEmoteScreen.SelectedEmoteSlot);
		}

		// The credits show each enabled section of the shipped credits in turn (title, then content) and go
		// back after the last.
		[Fact]
		public void CreditsShowTheEnabledSectionsThenGoBack()
		{
			Menu();
			PressStart();
			Click("Extras");
			Click("Credits");
			MilkCreditsPanel panel = Top<MilkCreditsPanel>();
			List<string> shown = new List<string>();
			PlayerRun.RunUntil(() =>
			{
				string text = panel == null ? null : panel.CreditsLabel.text;
				if (!string.IsNullOrEmpty(text) && (shown.Count == 0 || shown[shown.Count - 1] != text))
					shown.Add(text);
				return panel == null;
			});
			Assert.Contains("Thanks", Assert.Single(shown));
			Assert.EndsWith("Thank you for playing Lorrevia!", shown[0]);
			Top<ExtrasScreen>();
		}

		// The main menu's news panel shows the running event (or the news text), and the loading panel's tip
		// shows one of the shipped tips.
		[Fact]
		public void NewsShowTheRunningEventAndALoadingTipShowsATip()
		{
			Menu();
			PressStart();
			UI.Menu.NewsPanel news = Top<MainScreen>().GetComponentInChildren<UI.Menu.NewsPanel>();
			List<global::Logic.Events.EventProgress> events = FarmManager.Instance.ActiveEvents;
			bool running = events != null && events.Count > 0;
			Assert.Equal(running, news.EventGroup.activeSelf);
			if (running)
			{
				Assert.Equal(QuestLogScreen.GetEventTitle(events[0]), news.EventTitle.text);
				Assert.False(string.IsNullOrEmpty(news.EventClock.Label.text));
			}
			else
				Assert.StartsWith(Localization.Get("NewsPC", false), news.NewsLabel.text);
			Assert.EndsWith(Localization.Get("NewsPCFooter", false), news.NewsLabel.text);

			LoadingTip tip = PanelManager.Instance.Push("UI/Menu/Loading").GetComponentInChildren<LoadingTip>();
			EngineLoop.Step();
			List<GameTips.Tip> tips = Resources.Load<GameTips>("GameTips").Tips;
			Assert.Contains(tip.TipLabel.text, tips.Select(t => Localization.Get(t.Message)));
			Assert.DoesNotContain(tip.TipLabel.text, tips.Select(t => t.Message));
		}

		// The jukebox fades a new song in on its main channel and the previous one out, then stops it.
		[Fact]
		public void JukeboxCrossfadesToTheNextSong()
		{
			PlayerRun.AddCameraAndJukebox();
			JukeboxScript jukebox = JukeboxScript.Instance;
			AudioClip first = AudioClip.Create("First", 44100 * 60, 2, 44100, false, false);
			AudioClip second = AudioClip.Create("Second", 44100 * 60, 2, 44100, false, false);
			AudioSource[] channels = jukebox.GetComponentsInChildren<AudioSource>();
			jukebox.Play(first);
			EngineLoop.Run((int)(jukebox.FadeTime * 60) + 2);
			AudioSource one = channels.Single(c => c.clip == first);
			Assert.True(one.isPlaying);
			Assert.Equal(1f, one.volume);
			jukebox.Play(second);
			EngineLoop.Run((int)(jukebox.FadeTime * 30));
			AudioSource two = channels.Single(c => c.clip == second);
			Assert.True(two.volume > 0f && two.volume < 1f);
			Assert.Equal(1f, one.volume + two.volume, 3);
			EngineLoop.Run((int)(jukebox.FadeTime * 30) + 4);
			Assert.Equal(1f, two.volume);
			Assert.False(one.isPlaying);
		}

		// Panels stack: a push makes the panel below non-interactable, a pop gives it back, a switch
		// replaces the stack, and listeners hear each change.
		[Fact]
		public void PanelsStackPopAndSwitch()
		{
			Menu();
			List<MilkPanel> changes = new List<MilkPanel>();
			PanelManager.Instance.OnPanelChange += changes.Add;
			MilkPanel first = Top<PressAToStart>();
			MilkPanel second = PanelManager.Instance.Push("UI/Menu/SettingsScreen").GetComponent<MilkPanel>();
			Assert.Equal(2, PanelManager.Instance.PanelCount);
			Assert.False(first.Interactable);
			Assert.True(second.Interactable);
			Click("Back");
			EngineLoop.Step();
			Assert.Same(first, PanelManager.Instance.CurrentPanel);
			Assert.True(first.Interactable);
			Assert.True(second == null);
			PanelManager.Instance.Switch("UI/Menu/ExtrasScreen");
			EngineLoop.Step();
			Assert.Equal(1, PanelManager.Instance.PanelCount);
			Assert.True(first == null);
			Assert.Equal(new[] { "UI/Menu/SettingsScreen", "UI/Menu/Title", "UI/Menu/ExtrasScreen" }, changes.Select(p => p.name));
		}
	}
}
