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
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Lorrevia.Tests
{
	// Jobs 2-6, 14, 60, 61, 63, 90-92, 94, 95: the boot object's frame service, quitting, signing out and the
	// menu screens on a booted game, with the MainMenu scene's menu object built as MenuTest.Menu builds it and
	// panels built as their prefabs are (MenuTest.Push / Child).
	public class MenuJobTests : MenuTest
	{
		static MilkUISelector Selector(GameObject parent, string name)
		{
			MilkUISelector selector = Child<MilkUISelector>(parent, name);
			selector.onValueChanged = new MilkUISelectorEvent();
			return selector;
		}

		static string StoredFile(string root, string name)
		{
			return Assert.Single(Directory.GetFiles(root, name, SearchOption.AllDirectories));
		}

		// A local farm played from the main menu.
		static StageScript Stage()
		{
			Assert.True(FarmManager.Instance.CreateFarm("Meadow", out LocalFarmHeader farm));
			farm.SetPlayMode(PlayMode.Local);
			return PlayFarm(farm);
		}

		// Job 2: BaseGameInit.Update keeps the game running in the background; focus and settings changes reach
		// input, frame rate and cursor lock. (No pad ever connects on these machines: the glyph switch does not run.)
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

			GameInit.Instance.gameObject.SendMessage("OnApplicationFocus", false, SendMessageOptions.RequireReceiver);
			Assert.False(InputManager.Instance.Enabled);
			GameInit.Instance.gameObject.SendMessage("OnApplicationFocus", true, SendMessageOptions.RequireReceiver);
			Assert.True(InputManager.Instance.Enabled);
		}

		// Job 3: quitting saves the farm index and shuts the gamepads and storage down.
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
			Application.Quit();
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

		// Job 4: the main player signing out clears the game and reloads the MainMenu scene. (Its "SignedOut" box is
		// a dialog prefab, which Resources does not have.)
		[Fact]
		public void SignOutClearsTheGameAndReloadsTheMenu()
		{
			GameObject menu = Menu();
			PressStart();
			Time.timeScale = 0;
			((SteamPlatformInterface)PlatformInterface.Instance).SignOut(Lorrevia.PlayerIndex.One);
			PlayerRun.RunUntil(() => menu == null);
			Assert.False(GameManager.MainPlayerIndex.HasValue);
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		}

		// Job 5: the first run's auto config measures the frame rate (60 fps on the stand-in's clock, under the
		// 62 fps floor), steps each tier down to its lowest, then saves the config with the initial config done.
		[Fact]
		public void AutoConfigStepsTheTiersDownAndSaves()
		{
			Config.GlobalConfig.Instance.DoInitialConfig = true;
			Menu();
			Assert.Equal("UI/Menu/AutoConfig", PanelManager.Instance.StartPanel);
			Push<AutoConfig>("UI/Menu/AutoConfig");
			PlayerRun.RunUntil(() => !Config.GlobalConfig.Instance.DoInitialConfig);
			Assert.Equal(0.5f, Config.GlobalConfig.Instance.RenderSize);
			Assert.Equal(0, Config.GlobalConfig.GraphicsConfig.Quality);
			Assert.Equal((Config.AntiAliasQuality)0, Config.GlobalConfig.Instance.Antialiasing);
			Assert.Equal((Config.AmbientOcclusionLevel)0, Config.GlobalConfig.Instance.AmbientOcclusion);
			Assert.True(Config.GlobalConfig.GraphicsConfig.VSync);
			Assert.Equal(-1, Application.targetFrameRate);
			WaitForStorage();
			Assert.Contains("<InitialConfig>false</InitialConfig>", File.ReadAllText(StoredFile(run.SteamDir, "global_config.xml")));
		}

		// Job 6: a start panel request is read once: a disconnect clears the game and opens the main menu, and the
		// next menu load falls back to the title.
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
			UnityEngine.Object.DestroyImmediate(menu);
			Menu();
			Assert.Equal("UI/Menu/Title", PanelManager.Instance.StartPanel);
		}

		// Job 14: leaving the farm (here after a disconnect) disables the stage, saves the config and routes the
		// menu to the Disconnected box; a second exit does nothing. (The farm itself never loaded: see the stage above.)
		[Fact]
		public void LeavingTheFarmRoutesToTheMenu()
		{
			Menu();
			PressStart();
			StageScript stage = Stage();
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

		// Job 61: the game settings screen shows the player's settings and saves the changed ones on Back.
		[Fact]
		public void GameSettingsAreSavedOnBack()
		{
			Menu();
			PressStart();
			SettingsGameScreen screen = Push<SettingsGameScreen>("UI/Menu/SettingsGame", go =>
			{
				foreach (string name in new[] { "Language", "Tutorial", "RecycleConfirm", "ExpertMode", "Show3DIcons" })
					Selector(go, "Selector|" + name);
				Child<TextMeshProUGUI>(Child<Button>(go, "Button|ClearBans").gameObject, "Text");
			});
			MilkUISelector tutorial = GameObject.Find("Selector|Tutorial").GetComponent<MilkUISelector>();
			Assert.Equal(Config.GameConfig.GameConfigSection.ShowTutorial, tutorial.AsToggle);
			tutorial.Toggle = !tutorial.AsToggle;
			GameObject.Find("Selector|Show3DIcons").GetComponent<MilkUISelector>().Value = (int)Config.GameConfigSection.IconSize.EnabledSmall;
			bool showTutorial = tutorial.AsToggle;
			screen.ActionBack();
			WaitForStorage();
			Assert.Equal(showTutorial, Config.GameConfig.GameConfigSection.ShowTutorial);
			string config = File.ReadAllText(run.CloudFile("config.xml"));
			Assert.Contains("<ShowTutorial>" + showTutorial.ToString().ToLowerInvariant() + "</ShowTutorial>", config);
			Assert.Contains("<Show3DIcons>1</Show3DIcons>", config);
		}

		// Job 63: the video settings screen applies the chosen quality and fullscreen and saves them.
		[Fact]
		public void VideoSettingsApplyAndSave()
		{
			Menu();
			Screen.fullScreen = false;
			SettingsVideoScreen screen = Push<SettingsVideoScreen>("UI/Menu/SettingsVideo", go =>
			{
				SettingsVideoScreen panel = go.GetComponent<SettingsVideoScreen>();
				panel.ResolutionSelectorTag = "Resolution";
				panel.FullscreenCheckboxTag = "Fullscreen";
				panel.QualitySelectorTag = "Quality";
				panel.VSyncTag = "VSync";
				foreach (string name in new[] { "Resolution", "Fullscreen", "Quality", "VSync" })
					Selector(go, "Selector|" + name);
			});
			MilkUISelector fullscreen = GameObject.Find("Selector|Fullscreen").GetComponent<MilkUISelector>();
			Assert.False(fullscreen.AsToggle);
			fullscreen.Toggle = true;
			GameObject.Find("Selector|Quality").GetComponent<MilkUISelector>().Value = 2;
			screen.ActionApply();
			Assert.Equal(2, QualitySettings.GetQualityLevel());
			Assert.True(Screen.fullScreen);
			WaitForStorage();
			string config = File.ReadAllText(StoredFile(run.SteamDir, "global_config.xml"));
			Assert.Contains("<Quality>2</Quality>", config);
			// Nothing is pending after Apply: Back leaves without the discard dialog.
			screen.ActionBack();
			Assert.Null(PanelManager.Instance.CurrentPanel);
		}

		// Job 60: the emote slots screen labels each slot's button with its key and shows its emote's icon (from the
		// SpriteLibrary), and a slot's button picks that slot for the emote screen. (The emote screen's prefab and
		// preview model are not shipped.)
		[Fact]
		public void EmoteSlotButtonPicksItsSlot()
		{
			Menu();
			PressStart();
			CustomizeEmoteScreen.SelectedEmoteSlot = 0;
			Push<CustomizeEmoteSelectionScreen>("UI/Menu/CustomizeEmote", go =>
			{
				GameObject holder = new GameObject("Prefabs");
				holder.SetActive(false);
				GameObject button = new GameObject("EmoteButton", typeof(Button));
				button.transform.SetParent(holder.transform);
				Child<Image>(button, "Icon");
				Child<TextMeshProUGUI>(button, "Key");
				go.GetComponent<CustomizeEmoteSelectionScreen>().ButtonPrefab = button;
				Child<GridLayoutGroup>(go, "Grid");
			});
			Transform grid = GameObject.Find("Grid").transform;
			Assert.Equal(4, grid.childCount);
			for (int i = 0; i < 4; i++)
			{
				Assert.Equal(ControllerBindsText.Get(CharacterInput.InputActions.Gesture1 + i), grid.GetChild(i).GetComponentInChildren<TextMeshProUGUI>().text);
				Assert.Equal(FarmManager.Instance.Avatar.Selection.EmoteList[i].SpriteId, grid.GetChild(i).Find("Icon").GetComponent<Image>().sprite.name);
			}
			grid.GetChild(2).GetComponent<Button>().onClick.Invoke();
			Assert.Equal(2, CustomizeEmoteScreen.SelectedEmoteSlot);
		}

		// Job 90: the credits show each enabled section of the shipped credits in turn (title, then content) and go
		// back after the last.
		[Fact]
		public void CreditsShowTheEnabledSectionsThenGoBack()
		{
			Menu();
			CreditsDefinition credits = Resources.Load<CreditsDefinition>("Credits");
			MilkCreditsPanel panel = Push<MilkCreditsPanel>("UI/Menu/Credits", go =>
			{
				MilkCreditsPanel credit = go.GetComponent<MilkCreditsPanel>();
				credit.Credits = credits;
				credit.Fader = go.AddComponent<CanvasGroup>();
				credit.CreditsLabel = Child<TextMeshProUGUI>(go, "Label");
				credit.CreditsLabel.gameObject.AddComponent<TMProTypewriter>();
			});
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
			Assert.Null(PanelManager.Instance.CurrentPanel);
		}

		// Job 91: the menu's news panel shows the running event (or the news text), and a loading tip shows one of
		// the shipped tips.
		[Fact]
		public void NewsShowTheRunningEventAndALoadingTipShowsATip()
		{
			Menu();
			PressStart();
			GameObject holder = new GameObject("News");
			holder.SetActive(false);
			UI.Menu.NewsPanel news = holder.AddComponent<UI.Menu.NewsPanel>();
			news.NewsLabel = Child<TextMeshProUGUI>(holder, "Text");
			news.EventGroup = new GameObject("Event");
			news.EventGroup.transform.SetParent(holder.transform);
			news.EventTitle = Child<TextMeshProUGUI>(news.EventGroup, "Title");
			news.EventImage = Child<Image>(news.EventGroup, "Image");
			news.EventClock = Child<HudRoundProgress>(news.EventGroup, "Clock");
			news.EventClock.Label = Child<TextMeshProUGUI>(news.EventClock.gameObject, "Label");
			news.UpcomingEventsGroup = new GameObject("Upcoming");
			news.UpcomingEventsGroup.transform.SetParent(holder.transform);
			news.EventCountdown = Child<TextMeshProUGUI>(news.UpcomingEventsGroup, "Countdown");
			holder.SetActive(true);
			EngineLoop.Step();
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

			GameObject loading = new GameObject("Loading");
			loading.SetActive(false);
			LoadingTip tip = loading.AddComponent<LoadingTip>();
			tip.TipImage = Child<Image>(loading, "Image");
			tip.TipLabel = Child<TextMeshProUGUI>(loading, "Label");
			loading.SetActive(true);
			EngineLoop.Step();
			List<GameTips.Tip> tips = Resources.Load<GameTips>("GameTips").Tips;
			Assert.Contains(tip.TipLabel.text, tips.Select(t => Localization.Get(t.Message)));
			Assert.DoesNotContain(tip.TipLabel.text, tips.Select(t => t.Message));
		}

		// Job 92: the cheats stay off unless the game was started with -cheats2 (the test host is not).
		[Fact]
		public void CheatsNeedTheirCommandLineFlag()
		{
			GameObject go = new GameObject("Cheats");
			go.AddComponent<CheatsScript>();
			Assert.Null(go.GetComponent<CheatsScript>());
		}

		// Job 94: the jukebox fades a new song in on its main channel and the previous one out, then stops it.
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

		// Job 95: panels stack: a push makes the panel below non-interactable, a pop gives it back, a switch
		// replaces the stack, and listeners hear each change.
		[Fact]
		public void PanelsStackPopAndSwitch()
		{
			Menu();
			List<MilkPanel> changes = new List<MilkPanel>();
			PanelManager.Instance.OnPanelChange += changes.Add;
			MilkPanel first = Push<MilkPanel>("First");
			MilkPanel second = Push<MilkPanel>("Second");
			Assert.Equal(2, PanelManager.Instance.PanelCount);
			Assert.False(first.Interactable);
			Assert.True(second.Interactable);
			second.ActionBack();
			EngineLoop.Step();
			Assert.Same(first, PanelManager.Instance.CurrentPanel);
			Assert.True(first.Interactable);
			Assert.True(second == null);
			GameObject third = new GameObject("Third");
			third.SetActive(false);
			third.AddComponent<MilkPanel>().QuickActions = new ActionData[0];
			PanelManager.Instance.Switch(third);
			EngineLoop.Step();
			Assert.Equal(1, PanelManager.Instance.PanelCount);
			Assert.True(first == null);
			Assert.Equal(new[] { "First", "Second", "First", "Third" }, changes.Select(p => p.name));
		}
	}
}
