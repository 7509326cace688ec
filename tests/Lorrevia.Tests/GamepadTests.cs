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
	// The menus and the stage with a pad: the booted game finds its pads through the SDL2 stand-in, whose table
	// holds the one pad that each test plugs in; the test presses its controls between frames, as a player does.
	public class GamepadTests : PadTest
	{
		public GamepadTests() : base(SDL.SDL_GameControllerType.SDL_CONTROLLER_TYPE_PS4, 1)
		{
			Menu();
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

			// The pad alone makes a farm: the stick down to Farms, A on Create (the list's start selection), and A on the
			// name prompt, whose field keeps the pad's moves, takes the offered name.
			pad.SetAxis(SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTY, 30000);
			EngineLoop.Step();
			pad.SetAxis(SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTY, 0);
			EngineLoop.Step();
			Press(SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_A);
			Top<FarmListScreen>();
			Press(SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_A);
			EngineLoop.Run(2);
			string offered = Top<UITextInputContainer>().InputField.text;
			Press(SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_A);
			WaitForStorage();
			Top<FarmListScreen>();
			Assert.Equal(offered, Assert.Single(FarmManager.Instance.Farms).Name);
		}

		// The pad's controls screen, and the rebind dialog that clicking one of its actions opens.
		static void OpenRemapDialog(GameControllerBinds binds)
		{
			InputTests.OpenDialog(InputTests.OpenControlsScreen(Controller.Gamepad), binds);
		}

		static GameControllerBinds Binds(CharacterInput.InputActions action)
		{
			return GameControllerManager.Instance.GetPlayerController(PlayerIndex.One).GetBinds((int)action);
		}

		[Fact]
		public void RemapDialogBindsAPadButtonAndClearsTheConflictingBind()
		{
			PressAOnTheTitle();
			GameControllerBinds interact = Binds(CharacterInput.InputActions.Interact);
			OpenRemapDialog(interact);

			Press(SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_X);
			EngineLoop.Run(2);

			Assert.Equal((int)Buttons.X, Assert.Single(interact.GetBindList(Controller.Gamepad)).Id);
			Assert.Empty(Binds(CharacterInput.InputActions.Recycle).GetBindList(Controller.Gamepad));
			// The new bind reads the player's pad.
			pad.SetButton(SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_X, true);
			EngineLoop.Step();
			Assert.Equal(1f, Assert.Single(interact.GetInputs(), input => input.Gamepad == GamepadIndex.One).Read().x);
		}

		// A stick binds the way it is pushed once it leaves the dead zone (SDL's y runs down), and takes that direction
		// from the action that held the whole stick.
		[Fact]
		public void RemapDialogBindsAStickDirectionPastTheDeadZone()
		{
			PressAOnTheTitle();
			GameControllerBinds interact = Binds(CharacterInput.InputActions.Interact);
			OpenRemapDialog(interact);

			pad.SetAxis(SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTY, -8000);
			EngineLoop.Run(3);
			Assert.Equal((int)Buttons.A, Assert.Single(interact.GetBindList(Controller.Gamepad)).Id);
			pad.SetAxis(SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTY, -30000);
			EngineLoop.Run(3);
			pad.SetAxis(SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTY, 0);

			GameControllerBind bind = Assert.Single(interact.GetBindList(Controller.Gamepad));
			Assert.Equal(GameControllerBind.InputCodeTypes.digital2DPad, bind.InputCodeType);
			Assert.Equal((int)Stick.Left, bind.IdDown);
			Assert.Equal((int)StickDirection.YPlus, bind.IdUp);
			Assert.EndsWith("<color=#ffdc7f>Y+</color>", ControllerBindsText.GetInputText(interact, Controller.Gamepad));
			Assert.Empty(Binds(CharacterInput.InputActions.Move).GetBindList(Controller.Gamepad));
		}

		// Unplugging the player's pad during a farm pauses the player under the GamepadDisconnected panel.
		[Fact]
		public void UnpluggingThePlayersPadInAFarmOpensTheGamepadDisconnectedPanel()
		{
			PressAOnTheTitle();
			StageScript stage = PlayNewFarm();
			pad.Detach();
			EngineLoop.Step();
			Assert.IsType<GamepadDisconnectedScript>(PanelManager.Instance.CurrentPanel);
			Assert.Equal(LocalPlayerScript.BusyStates.Pause, stage.LocalPlayer.BusyState);
		}
	}
}
