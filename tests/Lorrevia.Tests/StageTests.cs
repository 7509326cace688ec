using System.IO;
using Logic.Farm;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Lorrevia.Tests
{
	// A new local farm played from the main menu, on the shipped stage assets and bundles.
	public class StageTests : MenuTest
	{
		readonly StageScript stage;

		public StageTests()
		{
			Menu();
			PressStart();
			Assert.True(FarmManager.Instance.CreateFarm("Meadow", out LocalFarmHeader farm));
			farm.SetPlayMode(PlayMode.Local);
			FarmManager.Instance.Avatar.PetSelection.Body = PetManager.GetPetItem<PetBodyDefinition>("PetDog");
			stage = PlayFarm(farm);
		}

		// The farm comes up with its local player and pet, the stage camera and the HUD's panel manager; the
		// menu scene is let go and the presence says the player is on a farm.
		[Fact]
		public void PlayedFarmReachesPlayingWithItsPlayer()
		{
			Assert.Same(stage, StageScript.Instance);
			Assert.True(stage.HasLocalPlayer);
			Assert.Same(stage.Player, stage.LocalPlayer.gameObject);
			Assert.NotNull(stage.LocalPlayer.Pet.Body.BodyInstance);
			Assert.NotNull(stage.LocalPlayer.Controller.ThirdPersonCamera);
			Assert.NotNull(PanelManager.Instance);
			Assert.Equal("Stage", SceneManager.GetActiveScene().name);
			Assert.Equal("Playing on a farm", SteamFriends.GetFriendRichPresence(SteamUser.GetSteamID(), "status"));
		}

		// FarmScript ticks the farm once a second and saves it once a minute.
		[Fact]
		public void FarmScriptTicksAndAutosavesTheFarm()
		{
			WaitForStorage();
			string file = run.CloudFile("Farms/farm_0.data");
			File.Delete(file);
			uint ticks = stage.FarmData.WorldTicks;
			EngineLoop.Run(150);
			Assert.Equal(ticks + 2, stage.FarmData.WorldTicks);
			Assert.False(File.Exists(file));
			EngineLoop.Run(60 * 60);
			WaitForStorage();
			Assert.True(File.Exists(file));
		}

		// The contextual action on the grass under the player plows it and pays for it; with no money left the
		// same action on the next tile changes nothing.
		[Fact]
		public void ContextualActionPlowsTheGrassUnderThePlayer()
		{
			LocalPlayerScript player = stage.LocalPlayer;
			FarmData farm = stage.FarmData;
			FarmTile tile = farm.GetTile(new FarmTileId(player.CurrentTile.TileId.WorldTile + new Lorrevia.Utils.Int2(0, 2)));
			Assert.True(tile.IsEmpty && tile.Floor == FarmTileState.Grass);
			player.Controller.SetPosition(tile.WorldPosition, false);
			EngineLoop.Step();
			Assert.Same(tile, player.CurrentTile);
			long coins = farm.Money.Coins;
			Assert.True(player.ContextualAction(true, false));
			PlayerRun.RunUntil(() => player.State == PlayerScript.PlayerState.Idle);
			Assert.Equal(FarmTileState.Plow, tile.Floor);
			Assert.Equal(coins - GameGlobals.PlowPrice.Coins, farm.Money.Coins);

			Assert.True(farm.TryBuy(farm.Money, null));
			FarmTile next = farm.GetTile(new FarmTileId(tile.TileId.WorldTile + new Lorrevia.Utils.Int2(1, 0)));
			player.Controller.SetPosition(next.WorldPosition, false);
			EngineLoop.Step();
			Assert.Same(next, player.CurrentTile);
			player.ContextualAction(true, false);
			PlayerRun.RunUntil(() => player.State == PlayerScript.PlayerState.Idle);
			Assert.Equal(FarmTileState.Grass, next.Floor);
			Assert.Equal(0, farm.Money.Coins);
		}
	}
}
