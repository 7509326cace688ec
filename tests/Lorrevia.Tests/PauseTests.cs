using System.IO;
using Logic.Farm;
using Logic.Farm.Contents;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using SDL2;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Button = UnityEngine.UI.Button;
using Pad = SDL2.SDL.SDL_GameControllerButton;

namespace Lorrevia.Tests
{
	// The pause panel that the pad's Start opens on a new local farm leaves the farm and
	// starts and ends photo mode, by its buttons.
	public class PauseTests : PadFarmTest
	{
		// The pad's Start pauses.
		void Pause()
		{
			Press(Pad.SDL_CONTROLLER_BUTTON_START);
		}

		// Leave farm asks first; No keeps the farm playing under the pause, Yes saves it and goes back to the main
		// menu, whose Continue plays it again with the changes made before leaving: the plowed tile's crop, a tree and a
		// flower, whose views show their growth, nothing logged.
		[Fact]
		public void LeaveFarmAsksThenSavesTheFarmForContinue()
		{
			FarmTileId tile = new FarmTileId(player.CurrentTile.TileId.WorldTile + new Lorrevia.Utils.Int2(0, 2));
			player.StartWorking(WorkType.Plow, stage.FarmData.GetTile(tile));
			PlayerRun.RunUntil(() => player.State == PlayerScript.PlayerState.Idle);
			foreach ((FarmTileId at, string item) in new[] { (tile, "CropBroccoli"), (new FarmTileId(start + new Int2(2, 0)), "TreeApple"), (new FarmTileId(start + new Int2(2, 5)), "FlowerTulip") })
				Assert.True(farm.Work(player, true, farm.GetTile(at), WorkType.Place, out FailedActionReason reason, ShopManager.GetFarmItem<FarmItemDefinition>(item), 0), reason.ToString());
			farm.Tick(100);

			Pause();
			Click("LeaveFarm");
			Answer("No");
			Top<PausePanel>();
			Assert.Same(stage, StageScript.Instance);
			Assert.Equal(BaseStageScript.BaseStageState.Playing, stage.BaseState);

			SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "MainMenu") MenuScene(); };
			Click("LeaveFarm");
			Answer("Yes");
			PlayerRun.RunUntil(() => PanelManager.Instance != null && PanelManager.Instance.CurrentPanel is MainScreen);
			Assert.False(StageScript.HasInstance);
			WaitForStorage();

			StringWriter errors = new StringWriter();
			TextWriter console = System.Console.Error;
			System.Console.SetError(errors);
			StageScript again;
			try
			{
				again = PlayStage(() => Click("Resume"));
				EngineLoop.Run(61);
			}
			finally
			{
				System.Console.SetError(console);
			}
			Assert.Equal("", errors.ToString());
			Assert.Equal(FarmTileState.Plow, again.FarmData.GetTile(tile).Floor);
			FarmCropView crop = Assert.Single(Object.FindObjectsOfType<FarmCropView>());
			Assert.Equal(Mathf.Lerp(0.5f, 1f, ((FarmCrop)crop.Content).GrowthProgress), ItemViewTests.Alpha(crop), 3);
			FarmFlowerView flower = Assert.Single(Object.FindObjectsOfType<FarmFlowerView>());
			Assert.Equal(Mathf.Lerp(0.5f, 1f, ((FarmFlower)flower.Content).GrowthProgress), ItemViewTests.Alpha(flower), 3);
			TreeView tree = Assert.Single(Object.FindObjectsOfType<TreeView>());
			Assert.Equal(1f - ((FarmTree)tree.Content).TimeUntilNextFruit / 480f, ItemViewTests.Alpha(tree), 3);
		}

		// On a plowed tile, A on the pause's Resume opens no shop. Photo mode closes the pause and turns the
		// third-person camera off. A hides and shows the UI and does none of the player's own actions (no shop, the tile
		// unchanged), and the left stick moves the camera, not the player; Start with the UI hidden opens a pause that
		// shows, and B gives the UI back hidden; A on Resume keeps a shown UI shown. The pause offers to end photo mode,
		// which gives the camera and the UI back.
		[Fact]
		public void PhotoModeStartsAndEndsFromThePause()
		{
			MilkThirdPersonCamera camera = stage.LocalPlayer.Controller.ThirdPersonCamera;
			FarmTile tile = StandOn(0, 2);
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			PlayerRun.RunUntil(() => player.State == PlayerScript.PlayerState.Idle);
			FarmTileState floor = tile.Floor;
			Assert.Equal(FarmTileState.Plow, floor);
			Pause();
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			Assert.Equal("UI/Game/GameHud", PanelManager.Instance.CurrentPanel.name);
			Assert.False(player.IsBusy);
			Pause();
			Assert.Null(Widget<Button>("EndPhotoMode"));
			Click("PhotoMode");
			EngineLoop.Step();
			Assert.Equal("UI/Game/GameHud", PanelManager.Instance.CurrentPanel.name);
			Assert.True(stage.PhotoMode);
			Assert.False(camera.enabled);
			foreach (bool shown in new[] { false, true, false })
			{
				Press(Pad.SDL_CONTROLLER_BUTTON_A);
				Assert.Equal(shown, PanelManager.Instance.UICamera.enabled);
			}
			EngineLoop.Run(30);
			Assert.Equal("UI/Game/GameHud", PanelManager.Instance.CurrentPanel.name);
			Assert.Equal(floor, tile.Floor);
			Assert.False(player.IsBusy);

			Vector3 at = player.transform.position, center = stage.PhotoModeBehaviour.CenterPosition;
			pad.SetAxis(SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTY, -30000);
			EngineLoop.Run(30);
			pad.SetAxis(SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTY, 0);
			Assert.NotEqual(center, stage.PhotoModeBehaviour.CenterPosition);
			Assert.Equal(at, player.transform.position);

			Pause();
			Top<PausePanel>();
			Assert.True(PanelManager.Instance.UICamera.enabled);
			Press(Pad.SDL_CONTROLLER_BUTTON_B);
			Assert.False(PanelManager.Instance.UICamera.enabled);
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			Pause();
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			Assert.Equal("UI/Game/GameHud", PanelManager.Instance.CurrentPanel.name);
			Assert.True(PanelManager.Instance.UICamera.enabled);
			Pause();
			Assert.Null(Widget<Button>("PhotoMode"));
			Click("EndPhotoMode");
			EngineLoop.Step();
			Assert.False(stage.PhotoMode);
			Assert.True(camera.enabled);
			Assert.True(PanelManager.Instance.UICamera.enabled);
			Assert.False(stage.LocalPlayer.IsBusy);
		}
	}
}
