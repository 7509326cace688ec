using System;
using System.IO;
using Config;
using Lorrevia.Game;
using Lorrevia.Game.Steam;
using Lorrevia.Game.Steam.Network;
using Lorrevia.Game.Storage;
using Lorrevia.Utils;
using UnityEngine;
using Xunit;

namespace Lorrevia.Tests
{
	// Pumps the platform's callbacks every frame, as BaseGameInit.Update does.
	internal sealed class PlatformPump : MonoBehaviour
	{
		void Update()
		{
			if (PlatformInterface.Instance != null)
				PlatformInterface.Instance.Update();
		}
	}

	// The platform as BaseGameInit.InitializePlatform starts it (Steam stand-in, SteamStorageManager), with the
	// storage folders in temp folders; frames run through EngineLoop.
	public abstract class SteamStorageTest : IDisposable
	{
		protected readonly string steamDir = Directory.CreateTempSubdirectory("lorrevia-steam").FullName;
		readonly string dataDir = Directory.CreateTempSubdirectory("lorrevia-data").FullName;

		protected SteamStorageTest()
		{
			Environment.SetEnvironmentVariable("LORREVIA_STEAM_DIR", steamDir);
			Environment.SetEnvironmentVariable("LORREVIA_DATA_DIR", dataDir);
			Environment.SetEnvironmentVariable("LORREVIA_STEAM_APPID", null);
			Environment.SetEnvironmentVariable("LORREVIA_STEAM_USER_ID", "76561190000000044");
			Environment.SetEnvironmentVariable("LORREVIA_STEAM_USER_NAME", "Owner");
			EngineLoop.Reset();
			PlatformPump pump = new GameObject("GameInit").AddComponent<PlatformPump>();
			Assert.Equal(SteamPlatformInterface.InitResult.Correct, SteamPlatformInterface.Init(pump, 0));
			SteamNetworkInterface.Init();
			PlatformInterface.Instance.InitDLCManager();
			StorageManager.Instance.AskForStorageDevice(PlayerIndex.One, (device, who) => { });
		}

		public virtual void Dispose()
		{
			WaitForStorage();
			GameConfig.ClearInstance();
			WaitForStorage();
			PlatformInterface.Instance.Dispose();
			StorageManager.Instance?.Dispose();
			EngineLoop.Reset();
			Directory.Delete(steamDir, true);
			Directory.Delete(dataDir, true);
		}

		// Runs frames until done holds (storage work runs on the task worker, so this waits on the clock too).
		protected static void RunUntil(Func<bool> done)
		{
			PlayerRun.RunUntil(done);
		}

		protected static void WaitForStorage()
		{
			RunUntil(() => Lorrevia.Game.Tasks.TaskManager.Instance.PendingTaskCount == 0);
		}

		protected string StoredFile(string name)
		{
			return Assert.Single(Directory.GetFiles(steamDir, name, SearchOption.AllDirectories));
		}
	}

	// The files global_config.xml and config.xml, written through StorageManager and read back.
	public class ConfigTests : SteamStorageTest
	{
		[Fact]
		public void GlobalConfigIsSavedAndLoadedBack()
		{
			GlobalConfig config = GlobalConfig.Instance;
			config.RenderSize = 0.7f;
			config.TargetFramerate = 90;
			config.Antialiasing = AntiAliasQuality.High;
			config.DoInitialConfig = false;
			GlobalConfig.GraphicsConfig.Resolution = new Int2(1280, 720);
			GlobalConfig.SaveConfig();
			// The file is written from the items when the storage task runs, and Load resets them first.
			WaitForStorage();

			bool loaded = false;
			GlobalConfig.LoadConfig(() => loaded = true);
			RunUntil(() => loaded);
			Assert.Equal(0.7f, config.RenderSize);
			Assert.Equal(90, config.TargetFramerate);
			Assert.Equal(AntiAliasQuality.High, config.Antialiasing);
			Assert.False(config.DoInitialConfig);
			Assert.Equal(new Int2(1280, 720), GlobalConfig.GraphicsConfig.Resolution);
			Assert.Contains("<TargetFramerate>90</TargetFramerate>", File.ReadAllText(StoredFile("global_config.xml")));
		}

		[Fact]
		public void PlayerConfigIsSavedAndLoadedBack()
		{
			GameConfig.InitInstance(PlayerIndex.One);
			RunUntil(() => GameConfig.Initialized);
			GameConfig.GameConfigSection.MouseSensitivity = 2.5f;
			GameConfig.GameConfigSection.InvertY = true;
			GameConfig.GameConfigSection.ShowTutorial = false;
			GameConfig.ClearInstance();

			GameConfig.InitInstance(PlayerIndex.One);
			RunUntil(() => GameConfig.Initialized);
			Assert.Equal(2.5f, GameConfig.GameConfigSection.MouseSensitivity);
			Assert.True(GameConfig.GameConfigSection.InvertY);
			Assert.False(GameConfig.GameConfigSection.ShowTutorial);
			StoredFile("config.xml");
		}

		// ConfigSection.FromXml: a section missing from the file puts its items back to their defaults.
		[Fact]
		public void MissingSectionLoadsDefaults()
		{
			GameConfig.InitInstance(PlayerIndex.One);
			RunUntil(() => GameConfig.Initialized);
			GameConfig.GameConfigSection.MouseSensitivity = 2.5f;
			GameConfig.ClearInstance();
			WaitForStorage();
			string path = StoredFile("config.xml");
			File.WriteAllText(path, File.ReadAllText(path).Replace("<Game>", "<Other>").Replace("</Game>", "</Other>"));

			GameConfig.InitInstance(PlayerIndex.One);
			RunUntil(() => GameConfig.Initialized);
			Assert.Equal(4f, GameConfig.GameConfigSection.MouseSensitivity);
		}
	}
}
