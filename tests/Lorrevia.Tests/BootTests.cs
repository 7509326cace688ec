using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Lorrevia.Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Lorrevia.Tests
{
	// One run of the player on the stand-ins, as the start does it: temp Steam and data folders, the boot scene
	// (camera, jukebox, GameInit with GameInitScript), frames, and Application.Quit at the end (OnApplicationQuit
	// saves and shuts the platform down).
	internal sealed class PlayerRun : IDisposable
	{
		// Unity sets BaseGameInit's once-per-process flag once per player; every test is a new player run, with no
		// stage singleton left from an earlier one.
		sealed class NewProcess : GameInit
		{
			internal static void Clear()
			{
				initialized = false;
				typeof(StageScript).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			}
		}

		public const string UserId = "76561190000000077";
		public readonly string SteamDir = Directory.CreateTempSubdirectory("lorrevia-steam").FullName;
		readonly string dataDir = Directory.CreateTempSubdirectory("lorrevia-data").FullName;
		readonly Dictionary<string, string> saved = new Dictionary<string, string>();

		public PlayerRun(string appId = null)
		{
			Set("LORREVIA_STEAM_DIR", SteamDir);
			Set("LORREVIA_DATA_DIR", dataDir);
			Set("LORREVIA_STEAM_APPID", appId);
			Set("LORREVIA_STEAM_USER_ID", UserId);
			Set("LORREVIA_STEAM_USER_NAME", "Tester");
			Set("LORREVIA_EXTERNAL_IP_URL", "http://localhost:9/");
			EngineLoop.Reset();
			NewProcess.Clear();
		}

		void Set(string name, string value)
		{
			saved[name] = Environment.GetEnvironmentVariable(name);
			Environment.SetEnvironmentVariable(name, value);
		}

		// A file in the user's Steam Cloud folder (where the game's storage keeps config.xml, farms.xml, ...).
		public string CloudFile(string name)
		{
			return Path.Combine(SteamDir, "0", UserId, "remote", name);
		}

		// The boot scene, loaded by the start's own code; its GameInitScript holds the error panel and text.
		public GameInitScript Boot()
		{
			return Lorrevia.Start.Program.LoadBootScene();
		}

		// The main camera and the jukebox, as the start's boot scene has them.
		public static void AddCameraAndJukebox()
		{
			Lorrevia.Start.Program.AddCameraAndJukebox();
		}

		public void BootToMainMenu()
		{
			Boot();
			RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu" && Config.GlobalConfig.Instance.ConfigLoaded);
		}

		// Runs frames until done holds; storage work runs on the task worker, so this also waits on the clock.
		public static void RunUntil(Func<bool> done)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out");
				EngineLoop.Step();
				Thread.Sleep(1);
			}
		}

		// Runs routine as a coroutine of runner, and frames until it has ended.
		public static void RunCoroutine(MonoBehaviour runner, IEnumerator routine)
		{
			bool finished = false;
			runner.StartCoroutine(Wrap(routine, () => finished = true));
			RunUntil(() => finished);
		}

		static IEnumerator Wrap(IEnumerator routine, Action finished)
		{
			yield return routine;
			finished();
		}

		public void Dispose()
		{
			// Statics outlive a run in one test process: the player's config and farm index are let go (saved into
			// this run's folders) before the quit, so the next run starts without them, as a new process does.
			Config.GameConfig.ClearInstance();
			global::Logic.Mode.FarmManager.ClearInstance();
			Application.Quit();
			EngineLoop.Reset();
			foreach (KeyValuePair<string, string> setting in saved)
				Environment.SetEnvironmentVariable(setting.Key, setting.Value);
			Directory.Delete(SteamDir, true);
			Directory.Delete(dataDir, true);
		}
	}

	// GameInit boots the game on the stand-ins and switches to the MainMenu scene.
	public class BootTests
	{
		[Fact]
		public void GameInitBootsToTheMainMenu()
		{
			using (PlayerRun run = new PlayerRun())
			{
				run.Boot();
				Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(GoogleAnalyticsV4)));
				PlayerRun.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu" && Config.GlobalConfig.Instance.ConfigLoaded);
				Assert.False(GameInit.Instance.InitializationError);
				Assert.False(GameInit.Instance.DedicatedServer);
				Assert.Equal("Tester", PlatformInterface.Instance.GetGamer(PlayerIndex.One).Gamertag);
				Assert.True(ShopManager.GetItemCount(ShopItemType.Crop) > 0);
				Assert.Equal(Localization.GetSpriteText("Game_Coins"), Localization.GetSnippet("{Coins}"));
				Assert.True(GameInit.Instance != null, "GameInit survives the scene switch");
			}
		}

		// The app id check stays in force: a client that runs another app id fails the boot and shows the error.
		[Fact]
		public void AnotherAppIdShowsTheInitializationError()
		{
			using (PlayerRun run = new PlayerRun("480"))
			{
				GameInitScript boot = run.Boot();
				EngineLoop.Step();
				Assert.True(GameInit.Instance.InitializationError);
				Assert.True(boot.ErrorObject.activeSelf);
				Assert.Contains("Error initializing Steam", boot.Text.text);
			}
		}
	}
}
