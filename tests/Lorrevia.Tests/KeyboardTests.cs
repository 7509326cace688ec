using Logic.Mode;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Lorrevia.Tests
{
	// The keyboard through the keyboard and mouse stand-in (Input), which holds what the test presses or types
	// between frames, as a player does: the remap dialog, the player's keys on the stage, and the text chat of an online
	// farm.
	public class KeyboardTests : MenuTest
	{
		public KeyboardTests()
		{
			Menu();
			PressStart();
		}

		// Held for a frame, then let go.
		internal static void Press(KeyCode key)
		{
			InputStandIn.SetKey(key, true);
			EngineLoop.Step();
			InputStandIn.SetKey(key, false);
			EngineLoop.Step();
		}

		// The menus by keys: Down moves from the start button (New farm, with no farm yet) to Farms, whose screen Return
		// opens and Escape leaves; on the farm list, Return presses Create (its start selection), whose prompt takes the
		// typed name in place of the offered one, and Return makes the farm.
		[Fact]
		public void KeysMoveThroughTheMenusAndNameANewFarm()
		{
			Press(KeyCode.DownArrow);
			Press(KeyCode.Return);
			Top<FarmListScreen>();
			Press(KeyCode.Escape);
			Top<MainScreen>();

			Press(KeyCode.Return);
			Press(KeyCode.Return);
			EngineLoop.Run(2);
			InputStandIn.Type("Meadow");
			Press(KeyCode.Return);
			WaitForStorage();
			Top<FarmListScreen>();
			Assert.Equal("Meadow", Assert.Single(FarmManager.Instance.Farms).Name);
		}

		// The name of the selected control.
		static string Selected()
		{
			return EventSystem.current.currentSelectedGameObject.name;
		}

		// Every control by keys: each screen opens on a selection. Settings > Audio opens on the sound volume, which Right
		// raises by a tenth; on the farm list of two farms, Right leaves the first farm's row for the buttons beside the
		// list, Details opens that farm's details, whose Delete asks twice, Yes (each box's start selection) deleting it.
		[Fact]
		public void KeysReachSlidersListButtonsAndDialogs()
		{
			for (int i = 0; i < 4; i++)
				Press(KeyCode.DownArrow);
			Assert.Equal("Button|Settings", Selected());
			Press(KeyCode.Return);
			Top<SettingsScreen>();
			Press(KeyCode.DownArrow);
			Press(KeyCode.Return);
			Top<SettingsAudioScreen>();
			Assert.Equal("Slider|Sound", Selected());
			Press(KeyCode.RightArrow);
			Assert.Equal(0.9f, Config.GameConfig.SoundVolume, 3);
			Press(KeyCode.Escape);
			Press(KeyCode.Escape);
			Top<MainScreen>();

			Assert.True(FarmManager.Instance.CreateFarm("Meadow", out _));
			Assert.True(FarmManager.Instance.CreateFarm("Brook", out _));
			WaitForStorage();
			for (int i = 0; i < 3; i++)
				Press(KeyCode.UpArrow);
			Assert.Equal("Button|Farms", Selected());
			Press(KeyCode.Return);
			EngineLoop.Run(2);
			GameObject row = EventSystem.current.currentSelectedGameObject;
			Assert.Equal(0, row.transform.GetSiblingIndex());
			string first = row.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Name").text;
			Press(KeyCode.RightArrow);
			Assert.Equal("Button|Create", Selected());
			Press(KeyCode.RightArrow);
			Assert.Equal("Button|Details", Selected());
			Press(KeyCode.Return);
			Top<FarmDetailsScreen>();
			for (int i = 0; i < 4; i++)
				Press(KeyCode.DownArrow);
			Assert.Equal("Button|Delete", Selected());
			Press(KeyCode.Return);
			for (int i = 0; i < 2; i++)
			{
				EngineLoop.Run(31);
				Assert.Equal("Button|Yes", Selected());
				Press(KeyCode.Return);
			}
			WaitForStorage();
			Top<FarmListScreen>();
			Assert.NotEqual(first, Assert.Single(FarmManager.Instance.Farms).Name);
		}

		// The remap dialog, opened from the Controls screen, takes the key let go (its OnGUI key event); the player on the
		// stage then opens the quest log with that key, and no longer with the old one.
		[Fact]
		public void RemappedKeyOpensTheQuestLogOnTheStage()
		{
			GameControllerBinds questLog = GameControllerManager.Instance.GetPlayerController(PlayerIndex.One).GetBinds((int)CharacterInput.InputActions.QuestLog);
			InputTests.OpenDialog(InputTests.OpenControlsScreen(), questLog);
			Press(KeyCode.K);
			EngineLoop.Run(2);
			Assert.Equal((int)KeyCode.K, Assert.Single(questLog.GetBindList(Controller.Keyboard)).Id);
			Click("Back");

			StageScript stage = PlayNewFarm();
			Press(KeyCode.J);
			EngineLoop.Run(2);
			Assert.False(stage.LocalPlayer.IsBusy);
			Press(KeyCode.K);
			EngineLoop.Run(2);
			Top<QuestLogScreen>();
			Assert.Equal(LocalPlayerScript.BusyStates.Dialog, stage.LocalPlayer.BusyState);
		}

		// On a hosted farm T opens the HUD's chat; the player is busy chatting while its input is selected, which keeps the
		// typed line and the selection when Up is pressed. Escape throws the typed line away and frees the player (no pause
		// opens); the line typed and sent with Return comes back through the network into the chat, which frees the player.
		[Fact]
		public void HostTypesALineInTheTextChat()
		{
			Assert.True(FarmManager.Instance.CreateFarm("Meadow", out LocalFarmHeader farm));
			farm.SetPermissions(PlayMode.Public, PlayerPermissions.Plant, PlayerPermissions.Quests);
			StageScript stage = PlayFarm(farm);
			MilkUIChat chat = PanelManager.Instance.CurrentPanel.GetComponentInChildren<MilkUIChat>();
			TMP_InputField input = chat.GetComponentInChildren<TMP_InputField>();

			Press(KeyCode.T);
			InputStandIn.Type("Never mind");
			EngineLoop.Step();
			Press(KeyCode.Escape);
			EngineLoop.Run(2);
			Assert.Null(EventSystem.current.currentSelectedGameObject);
			Assert.False(stage.LocalPlayer.IsBusy);
			Assert.Equal("UI/Game/GameHud", PanelManager.Instance.CurrentPanel.name);

			Press(KeyCode.T);
			Assert.Same(input.gameObject, EventSystem.current.currentSelectedGameObject);
			Assert.True(stage.LocalPlayer.IsBusy);
			Assert.Equal(LocalPlayerScript.BusyStates.Chat, stage.LocalPlayer.BusyState);

			InputStandIn.Type("Hello farm");
			EngineLoop.Step();
			Press(KeyCode.UpArrow);
			Assert.Equal("Hello farm", input.text);
			Assert.Same(input.gameObject, EventSystem.current.currentSelectedGameObject);
			Press(KeyCode.Return);
			EngineLoop.Run(2);

			Assert.Contains("Tester</color>: Hello farm", chat.Text.text);
			Assert.DoesNotContain("Never mind", chat.Text.text);
			Assert.Null(EventSystem.current.currentSelectedGameObject);
			Assert.False(stage.LocalPlayer.IsBusy);
		}
	}
}
