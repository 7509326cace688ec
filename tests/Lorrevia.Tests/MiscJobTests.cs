using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Config;
using Logic.Farm;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.Game.Steam;
using UnityEngine;
using Xunit;

namespace Lorrevia.Tests
{
	// The jobs on the platform as BaseGameInit starts it, with the catalogs loaded as GameInit.Preload loads
	// them and the profile opened as PressAToStart.PlayerChosen opens it.
	public class MiscJobTests : ProfileTest
	{
		public MiscJobTests()
		{
			GameConfig.InitInstance(PlayerIndex.One);
			OpenProfile();
		}

		// The part of the autosave that runs: FarmScript's autosave timer stops at StageScript.Instance (null on the stand-ins,
		// see MiscStageJobTests), so this is the explicit FarmData.Save it calls: a save while one is pending is
		// refused, and a write that fails raises OnSaveError (the route to the SaveError menu) and frees the farm
		// for the next save.
		[Fact]
		public void SaveIsRefusedWhilePendingAndAFailedWriteRaisesTheSaveError()
		{
			Assert.True(FarmManager.Instance.CreateFarm("Sunny Acres", out LocalFarmHeader header));
			WaitForStorage();
			FarmData farm = null;
			header.LoadFarm((data, ok) => farm = ok ? data : null);
			RunUntil(() => farm != null);
			var errors = new List<Exception>();
			farm.OnSaveError += errors.Add;

			Assert.Equal(FarmData.SaveError.None, farm.Save());
			Assert.Equal(FarmData.SaveError.SavePending, farm.Save());
			RunUntil(() => !farm.SavePending);
			Assert.Empty(errors);

			// The farm file's place is taken by a folder: the storage cannot write it.
			string file = StoredFile("farm_0.data");
			File.Delete(file);
			Directory.CreateDirectory(file);
			Assert.Equal(FarmData.SaveError.None, farm.Save());
			RunUntil(() => !farm.SavePending);
			Assert.Single(errors);
			Assert.Equal(FarmData.SaveError.None, farm.Save());
			RunUntil(() => !farm.SavePending);
			Assert.Equal(2, errors.Count);
			Directory.Delete(file);
		}

		// The contextual action, as far as it runs without the stage: the tile under the player comes from StageScript.Instance
		// (LocalPlayerScript.UpdateFarmTiles), which stays null on the stand-ins, so the choice is the no-tile one:
		// the shop for a player allowed to buy, a refusal (reported once per 0.6 s) for one who is not.
		[Fact]
		public void ContextualActionWithNoTileOffersTheShopByPermission()
		{
			// Past the first 0.6 s of the run (the rate limit counts from time 0).
			EngineLoop.Run(60);
			LocalPlayerScript owner = Player(PlayerPermissions.Owner, true);
			Assert.True(owner.ContextualAction(false, false));
			Assert.Equal(PlayerAvailableAction.Shop, owner.AvailableAction);

			LocalPlayerScript guest = Player(PlayerPermissions.Harvest, false);
			var failures = new List<FailedActionReason>();
			guest.OnFailedAction += failures.Add;
			Assert.False(guest.ContextualAction(false, false));
			Assert.Equal(PlayerAvailableAction.BuyShopItemDenied, guest.AvailableAction);
			Assert.Empty(failures);
			Assert.False(guest.ContextualAction(true, false));
			Assert.False(guest.ContextualAction(true, false));
			Assert.Equal(new[] { FailedActionReason.NotPermitted }, failures);
			EngineLoop.Run(40);
			Assert.False(guest.ContextualAction(true, false));
			Assert.Equal(2, failures.Count);
		}
	}

	// The jobs on a booted game (PlayerRun) with the MainMenu scene's menu object, as ScreenTests sets it up.
	public class MiscStageJobTests : MenuTest
	{
		public MiscStageJobTests()
		{
			Menu();
			// The title screen signs in the main player and opens their config.xml and farms.xml.
			PressStart();
		}

		LocalFarmHeader CreateFarm()
		{
			Assert.True(FarmManager.Instance.CreateFarm("Meadow", out LocalFarmHeader header));
			WaitForStorage();
			return header;
		}

		// Voice chat, as far as it runs on the stand-ins (no microphone, so SteamSession never has voice to send, and one
		// signed-in user, so no second peer to mute): the voice mode chosen in the audio settings switches Steam voice
		// on or off (GameConfigSection.Apply) and reaches the network manager (its OnSettingsChanged, by broadcast).
		[Fact]
		public void VoiceChatModeReachesSteamAndTheNetworkManager()
		{
			MilkNetworkManager manager = new GameObject("MilkNetworkManager").AddComponent<MilkNetworkManager>();
			EngineLoop.Step();
			foreach (var mode in new[] { GameConfigSection.VoiceChatSettingsValues.Disabled, GameConfigSection.VoiceChatSettingsValues.PushToTalk })
			{
				PanelManager.Instance.Push("UI/Menu/SettingsAudioScreen");
				EngineLoop.Step();
				Widget<MilkUISelector>("ChatSettings").Value = (int)mode;
				Click("Back");
				WaitForStorage();
				Assert.Equal(mode, GameConfig.GameConfigSection.VoiceChatSettings);
				Assert.Equal(mode, manager.VoiceSettings);
				Assert.Equal(mode != GameConfigSection.VoiceChatSettingsValues.Disabled, NetworkInterface.Instance.VoiceEnabled);
			}
		}
	}
}
