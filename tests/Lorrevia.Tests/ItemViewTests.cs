using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Farm.Contents;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using SDL2;
using UnityEngine;
using Xunit;
using Pad = SDL2.SDL.SDL_GameControllerButton;

namespace Lorrevia.Tests
{
	// The items placed on a new local farm get the views that their shipped prefabs carry
	// (Resources/ShopResources), and the player's pad drives them as in GamePanelTests.
	public class ItemViewTests : PadFarmTest
	{
		void Work()
		{
			PlayerRun.RunUntil(() => player.State == PlayerScript.PlayerState.Idle && !player.IsBusy);
		}

		// The fence on the edge where the player stands.
		FarmFence FenceAtPlayer()
		{
			FarmTileId id = farm.GetPosToBorder(player.transform.position, player.OrientationRotation, out Border border);
			return farm.GetFence(id, border);
		}

		// A wood fence on the left edge of (x, y), placed as the player's planting does.
		FarmFence Fence(int x, int y)
		{
			FarmTile tile = StandOn(x, y, true);
			farm.GetPosToBorder(player.transform.position, player.OrientationRotation, out Border border);
			Assert.True(farm.Work(player, true, tile, WorkType.Place, out FailedActionReason reason, ShopManager.GetFarmItem<FenceDefinition>("FenceWood"), BorderHelper.EncodeBorderFlip(border, false)), reason.ToString());
			return FenceAtPlayer();
		}

		// The fences that have a view on the stage.
		static List<FarmFence> Fences()
		{
			return Object.FindObjectsOfType<FarmFenceView>().Select(v => v.Fence).ToList();
		}

		// LB takes the fence at the player's edge, A puts it at the edge where they stand next, and X recycles it there
		// (after Yes to the confirmation) and refunds it; its view follows it and goes with it.
		[Fact]
		public void FenceIsMovedAndRecycled()
		{
			FarmFence fence = Fence(-3, 3);
			Assert.Equal(new[] { fence }, Fences());
			Press(Pad.SDL_CONTROLLER_BUTTON_LEFTSHOULDER);
			Assert.Equal(LocalPlayerScript.ControlStates.Moving, player.ControlState);
			StandOn(1, 3, true);
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			Work();
			FarmFence moved = Assert.IsType<FarmFence>(FenceAtPlayer());
			Assert.Equal(new[] { moved }, Fences());

			long coins = farm.Money.Coins;
			Press(Pad.SDL_CONTROLLER_BUTTON_X);
			EngineLoop.Run(31);
			Click("Yes");
			Work();
			Assert.Null(FenceAtPlayer());
			Assert.Empty(Fences());
			Assert.Equal(coins + moved.Definition.RecycleMoney.Coins, farm.Money.Coins);
		}

		// A broccoli fades in as it grows: its renderer's alpha follows the crop's growth.
		[Fact]
		public void CropViewFollowsTheCropsGrowth()
		{
			FarmTile tile = farm.GetTile(new FarmTileId(start + new Int2(0, 2)));
			Assert.True(farm.Work(player, true, tile, WorkType.Plow, out FailedActionReason reason), reason.ToString());
			Assert.True(farm.Work(player, true, tile, WorkType.Place, out reason, ShopManager.GetFarmItem<CropDefinition>("CropBroccoli"), 0), reason.ToString());
			EngineLoop.Step();
			FarmCrop crop = Assert.IsType<FarmCrop>(tile.Contents);
			FarmCropView view = Assert.Single(Object.FindObjectsOfType<FarmCropView>());
			Assert.Equal(0.5f, Alpha(view), 3);

			farm.Tick(crop.Definition.GrowTime / 2);
			EngineLoop.Run(61);
			Assert.InRange(crop.GrowthProgress, 0.1f, 0.99f);
			Assert.Equal(Mathf.Lerp(0.5f, 1f, crop.GrowthProgress), Alpha(view), 3);
		}

		// The alpha of the albedo colour that a crop's, flower's or tree's view puts in its renderer's property block.
		internal static float Alpha(Component view)
		{
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			view.GetComponentInChildren<MeshRenderer>().GetPropertyBlock(block);
			var properties = (Dictionary<int, object>)typeof(MaterialPropertyBlock).GetField("properties", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(block);
			return ((Color)properties[FarmCropView.AlbedoHash]).a;
		}

		// A at the ball decoration puts its ball back on its spot, through the decoration's view.
		[Fact]
		public void BallInteractionResetsTheBallOnItsView()
		{
			FarmTile tile = farm.GetTile(new FarmTileId(start + new Int2(-3, 3)));
			Assert.True(farm.Work(player, true, tile, WorkType.Place, out FailedActionReason reason, ShopManager.GetFarmItem<DecorationDefinition>("DecorationBall"), 0), reason.ToString());
			Decoration ball = farm.Buildings.OfType<Decoration>().Last();
			StandOn(-3, 3);
			EngineLoop.Run(60);
			var view = (DecorationViewBall)StageScript.Instance.FarmScript.FarmDataView.GetBuildingView(ball);
			SoccerBall soccer = view.GetComponentInChildren<SoccerBall>();
			Vector3 spot = soccer.transform.localPosition;
			soccer.transform.localPosition = spot + new Vector3(3, 0, 1);

			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			Work();
			Assert.Equal(spot, soccer.transform.localPosition);
		}
	}
}
