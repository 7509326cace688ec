using System;
using System.IO;
using System.Xml.Linq;
using Logic.Mode;
using Lorrevia.Game.Tasks;
using Lorrevia.GameUtils.Mode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Lorrevia.Tests
{
	// A booted game (PlayerRun) in its MainMenu scene. Panels are prefabs that Resources does not have, so a test
	// builds each panel as its prefab is built and pushes it, as PanelManager.Push does after instantiating it.
	public abstract class MenuTest : IDisposable
	{
		internal readonly PlayerRun run = new PlayerRun();

		protected MenuTest()
		{
			run.BootToMainMenu();
		}

		public virtual void Dispose()
		{
			WaitForStorage();
			run.Dispose();
		}

		// The MainMenu scene's camera, jukebox and menu object (PanelManager and MenuScreenScript with its Canvas).
		internal static GameObject Menu()
		{
			PlayerRun.AddCameraAndJukebox();
			GameObject menu = new GameObject("Menu");
			menu.SetActive(false);
			new GameObject("Canvas", typeof(Canvas)).transform.SetParent(menu.transform);
			menu.AddComponent<PanelManager>();
			menu.AddComponent<MenuScreenScript>();
			new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
			menu.SetActive(true);
			EngineLoop.Step();
			return menu;
		}

		internal static T Push<T>(string name, Action<GameObject> content = null) where T : MilkPanel
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			T panel = go.AddComponent<T>();
			panel.QuickActions = new ActionData[0];
			content?.Invoke(go);
			PanelManager.Instance.Push(go);
			EngineLoop.Step();
			return panel;
		}

		internal static T Child<T>(GameObject parent, string name) where T : Component
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform);
			return go.AddComponent<T>();
		}

		internal static void WaitForStorage()
		{
			PlayerRun.RunUntil(() => TaskManager.Instance.PendingTaskCount == 0);
			EngineLoop.Step();
		}

		// The title screen: clicking it signs in the main player and opens their config.xml and farms.xml.
		internal static void PressStart()
		{
			Push<PressAToStart>("UI/Menu/Title").ActionClick();
			PlayerRun.RunUntil(() => Config.GameConfig.Initialized && FarmManager.Instance.Initialized);
		}

		// A farm played from the main menu: the Loading panel loads the Stage scene, whose root object the test makes
		// as the scene would; the stage comes up until it plays, and the menu scene is let go.
		internal static StageScript PlayFarm(LocalFarmHeader farm)
		{
			WaitForStorage();
			StageScript script = null;
			SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "Stage") script = AddStage(); };
			MainScreen.PlayFarm(farm);
			PlayerRun.RunUntil(() => script != null && script.BaseState == BaseStageScript.BaseStageState.Playing && SceneManager.sceneCount == 1);
			return script;
		}

		// The farm's stage object, woken as the Stage scene wakes it (its mixer is an asset of the "Audio" bundle).
		internal static StageScript AddStage()
		{
			GameObject stage = new GameObject("Stage");
			stage.SetActive(false);
			StageScript script = stage.AddComponent<StageScript>();
			script.MixerAssetBundleId = "Audio";
			script.MixerId = "MainMixer";
			stage.SetActive(true);
			return script;
		}
	}

	// Jobs 7, 11, 58, 62 and the stage of job 11 (issue 10): the menu screens and the stage on a booted game. The MainMenu scene holds what the code
	// expects of it (the menu object with PanelManager, MenuScreenScript and its Canvas; the camera and jukebox);
	// panels are prefabs that Resources does not have, so each test builds the panel as its prefab is built and
	// pushes it, as PanelManager.Push does after instantiating it.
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

		[Fact]
		public void AudioSettingsApplySavesTheConfig()
		{
			PressStart();
			SettingsAudioScreen screen = Push<SettingsAudioScreen>("UI/Menu/SettingsAudio", go =>
			{
				foreach (string name in new[] { "Sound", "Music", "Menu", "Chat" })
					Child<Slider>(go, "Slider|" + name);
				Child<MilkUISelector>(go, "Selector|ChatSettings").onValueChanged = new MilkUISelectorEvent();
			});
			GameObject.Find("Slider|Sound").GetComponent<Slider>().value = 0.25f;
			screen.ActionBack();
			WaitForStorage();
			XElement sound = XDocument.Load(run.CloudFile("config.xml")).Root.Element("Sound");
			Assert.Equal(0.25f, float.Parse(sound.Element("Sound").Value, System.Globalization.CultureInfo.InvariantCulture));
			Assert.IsType<PressAToStart>(PanelManager.Instance.CurrentPanel);
		}
	}
}
