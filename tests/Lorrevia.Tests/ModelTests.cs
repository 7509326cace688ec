using System;
using System.IO;
using System.Linq;
using Logic.Farm;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using UnityEngine;
using Xunit;
using Pad = SDL2.SDL.SDL_GameControllerButton;

namespace Lorrevia.Tests
{
	// The models that the customize previews and the stage build from the shipped prefabs and resources.
	public class ModelTests : MenuTest
	{
		// An eye colour chosen on the avatar screen by a click right of the selector's centre shows on its preview
		// and reaches the preview's eyes as that colour's ramp, and the preview runs without an error.
		[Fact]
		public void ChosenEyeColourReachesThePreviewModel()
		{
			Menu();
			PressStart();
			StringWriter errors = new StringWriter();
			TextWriter console = Console.Error;
			Console.SetError(errors);
			int colour;
			try
			{
				Click("Customize");
				Click("Avatar");
				MilkUISelectorColor selector = Widget<MilkUISelectorColor>("EyeColor");
				colour = (selector.Value + 1) % CharacterManager.EyesColorList.Count;
				InputStandIn.MousePosition = new Vector3(Screen.width, 0f, 0f);
				EngineLoop.Step();
				selector.OnPointerClick(null);
				EngineLoop.Run(5);
				Assert.Equal(colour, selector.Value);
				Assert.Equal(CharacterManager.EyesColorList[colour].PreviewColor, selector.ColorPreview.color);
			}
			finally
			{
				Console.SetError(console);
			}
			Assert.Equal("", errors.ToString());
			Texture ramp = CharacterManager.GetResources<ResourceTextureDefinition>(CharacterManager.EyesColorList[colour]).Texture;
			Assert.NotNull(ramp);
			Renderer eyes = GameObject.Find("AvatarPreview").GetComponentsInChildren<SkinnedMeshRenderer>().Single(r => r.name == "Eyes");
			Assert.Same(ramp, eyes.material.GetTexture("_RampTex"));
		}
	}

	public class ModelStageTests : PadFarmTest
	{

		// The jobs on a pad (signed in with its A), with the vehicle and the second gesture on their default keys,
		// which a pad player may use too: the second emote plays, then the tractor is mounted and plows, all without an
		// error.
		[Fact]
		public void SecondGestureAndTractorWorkPlayWithoutErrors()
		{
			StringWriter errors = new StringWriter();
			TextWriter console = Console.Error;
			Console.SetError(errors);
			try
			{
				void Key(KeyCode key)
				{
					InputStandIn.SetKey(key, true);
					EngineLoop.Step();
					InputStandIn.SetKey(key, false);
					EngineLoop.Run(5);
				}

				Key(KeyCode.Alpha2);
				Assert.Equal(GestureIndex.Two, player.GestureIndex);
				Assert.Same(CharacterManager.GetResources<ResourceEmoteDefinition>(FarmManager.Instance.Avatar.Selection.EmoteList[1]), player.CurrentGesture);
				PlayerRun.RunUntil(() => player.State == PlayerScript.PlayerState.Idle);

				// Fuel from a depot beside the start, then the tractor, which plows the grass.
				farm.EarnMoney(new FarmMoney(coins: 5000), null);
				FarmTile depot = farm.GetTile(new FarmTileId(start + new Int2(3, 0)));
				Assert.True(farm.Work(player, true, depot, WorkType.Place, out FailedActionReason reason, ShopManager.GetFarmItem<FarmItemDefinition>("BuildingFuelDepot"), 0), reason.ToString());
				StandOn(3, 0);
				Press(Pad.SDL_CONTROLLER_BUTTON_A);
				PlayerRun.RunUntil(() => player.State == PlayerScript.PlayerState.Idle);
				Assert.True(player.CanSwitchVehicle);
				Key(KeyCode.V);
				Assert.True(player.UsingVehicle);
				PlayerRun.RunUntil(() => player.State == PlayerScript.PlayerState.Idle);
				FarmTile grass = StandOn(0, 2);
				Assert.Equal(FarmTileState.Grass, grass.Floor);
				Press(Pad.SDL_CONTROLLER_BUTTON_A);
				PlayerRun.RunUntil(() => player.State == PlayerScript.PlayerState.Idle);
				Assert.Equal(FarmTileState.Plow, grass.Floor);
			}
			finally
			{
				Console.SetError(console);
			}
			Assert.Equal("", errors.ToString());
		}
	}
}
