using System;
using System.IO;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using SDL2;
using UnityEngine;
using Xunit;

namespace Lorrevia.Tests
{
	// Jobs 7, 64 and 2 with a pad (issue 19): the booted game finds its pads through the SDL2 stand-in, whose table
	// holds the one pad that each test plugs in; the test presses its controls between frames, as a player does.
	public class GamepadTests : MenuTest
	{
		readonly SDLStandInPad pad = SDLStandIn.AttachPad(SDL.SDL_GameControllerType.SDL_CONTROLLER_TYPE_PS4);

		public GamepadTests()
		{
			Menu();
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
		void Press(SDL.SDL_GameControllerButton button)
		{
			pad.SetButton(button, true);
			EngineLoop.Step();
			pad.SetButton(button, false);
			EngineLoop.Step();
		}

		// The title, answered with the pad's A (the prompts switch to a pad at most every half second from the start).
		void PressAOnTheTitle()
		{
			Push<PressAToStart>("UI/Menu/Title");
			EngineLoop.Run(30);
			Press(SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_A);
			PlayerRun.RunUntil(() => Config.GameConfig.Initialized && FarmManager.Instance.Initialized);
		}

		[Fact]
		public void PadPressingAOnTheTitleBecomesThePlayersPad()
		{
			PressAOnTheTitle();
			Assert.Equal(GamepadIndex.One, PlatformInterface.Instance.GetGamer(PlayerIndex.One).MainGamepad);
			Assert.Equal(new[] { GamepadIndex.One, GamepadIndex.None }, InputManager.PlayerIndices);
			// BaseGameInit's service switched the prompts to the pad's own icons.
			Assert.Equal(GamepadTypes.PS4, GameInit.Instance.GamepadType);
			Assert.Contains("PS4_Gamepad_A", Localization.Get("{Interact}"));
		}

		[Fact]
		public void RemapDialogBindsAPadButtonAndClearsTheConflictingBind()
		{
			PressAOnTheTitle();
			GameController controller = GameControllerManager.Instance.GetPlayerController(PlayerIndex.One);
			GameControllerBinds interact = controller.GetBinds((int)CharacterInput.InputActions.Interact);
			GameControllerBinds recycle = controller.GetBinds((int)CharacterInput.InputActions.Recycle);
			InputMappings mappings = InputTests.OpenControlsScreen(Controller.Gamepad);
			// What InputMappings.OnInputControl does with the dialog that it pushes.
			InputMapDialog dialog = InputTests.OpenDialog(mappings, interact);
			PanelManager.Instance.Push(dialog.gameObject);
			dialog.OnGamepadInteraction += (InputMapDialog.GamepadInteractionHandler)Delegate.CreateDelegate(
				typeof(InputMapDialog.GamepadInteractionHandler), mappings, "controlDialog_OnGamepadInteraction");

			Press(SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_X);
			EngineLoop.Run(2);

			Assert.Equal((int)Buttons.X, Assert.Single(interact.GetBindList(Controller.Gamepad)).Id);
			Assert.Empty(recycle.GetBindList(Controller.Gamepad));
			// The new bind reads the player's pad.
			pad.SetButton(SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_X, true);
			EngineLoop.Step();
			Assert.Equal(1f, Assert.Single(interact.GetInputs(), input => input.Gamepad == GamepadIndex.One).Read().x);
		}

		// The panel's prefab does not ship yet: the service asks PanelManager for it, which finds none to push.
		[Fact]
		public void UnpluggingThePlayersPadAsksForTheGamepadDisconnectedPanel()
		{
			PressAOnTheTitle();
			StringWriter log = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(log);
			try
			{
				EngineLoop.Step();
				Assert.DoesNotContain("GamepadDisconnected", log.ToString());
				pad.Detach();
				EngineLoop.Step();
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("Loading Gamepad disconnected panel", log.ToString());
			Assert.Contains("Panel not found: UI/Menu/GamepadDisconnected", log.ToString());
		}
	}
}
