using Logic.Farm;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using SDL2;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Button = UnityEngine.UI.Button;
using Pad = SDL2.SDL.SDL_GameControllerButton;

namespace Lorrevia.Tests
{
	// Jobs 14, 15 and 54 (issue 25): the pause panel that the pad's Start opens on a new local farm leaves the farm and
	// starts and ends photo mode, by its buttons.
	public class PauseTests : PadFarmTest
	{
		// The pad's Start pauses.
		void Pause()
		{
			Press(Pad.SDL_CONTROLLER_BUTTON_START);
		}

		// Job 14: Leave farm asks first; No keeps the farm playing under the pause, Yes saves it and goes back to the main
		// menu, whose Continue plays it again with the change made before leaving.
		[Fact]
		public void LeaveFarmAsksThenSavesTheFarmForContinue()
		{
			FarmTileId tile = new FarmTileId(player.CurrentTile.TileId.WorldTile + new Lorrevia.Utils.Int2(0, 2));
			player.StartWorking(WorkType.Plow, stage.FarmData.GetTile(tile));
			PlayerRun.RunUntil(() => player.State == PlayerScript.PlayerState.Idle);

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

			StageScript again = PlayStage(() => Click("Resume"));
			Assert.Equal(FarmTileState.Plow, again.FarmData.GetTile(tile).Floor);
		}

		// Job 54: Photo mode closes the pause and turns the third-person camera off; paused again, the panel offers to end
		// it, which gives the camera back.
		[Fact]
		public void PhotoModeStartsAndEndsFromThePause()
		{
			MilkThirdPersonCamera camera = stage.LocalPlayer.Controller.ThirdPersonCamera;
			Pause();
			Assert.Null(Widget<Button>("EndPhotoMode"));
			Click("PhotoMode");
			EngineLoop.Step();
			Assert.Equal("UI/Game/GameHud", PanelManager.Instance.CurrentPanel.name);
			Assert.True(stage.PhotoMode);
			Assert.False(camera.enabled);

			Pause();
			Assert.Null(Widget<Button>("PhotoMode"));
			Click("EndPhotoMode");
			EngineLoop.Step();
			Assert.False(stage.PhotoMode);
			Assert.True(camera.enabled);
			Assert.False(stage.LocalPlayer.IsBusy);
		}
	}
}
