using System;
using System.Diagnostics;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace Lorrevia.Start
{
	/// <summary>
	/// Does the Unity player's part and no more: loads the boot scene and runs frames until the application quits.
	/// The command line reaches the game through Environment.GetCommandLineArgs(), as in a player
	/// (-dedicated, -slot N, -nostats, -disableController ...).
	/// </summary>
	internal static class Program
	{
		private static volatile bool cancelRequested;

		private static int Main()
		{
			// Ctrl+C quits the way closing the player window does, so OnApplicationQuit runs (saves, shutdown).
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				cancelRequested = true;
			};

			LoadBootScene();

			// The stand-in advances Time by 1/60 s per frame; frames are paced to match real time.
			long frameTicks = Stopwatch.Frequency / 60;
			Stopwatch clock = Stopwatch.StartNew();
			long next = 0;
			string scene = null;
			while (EngineLoop.Running)
			{
				if (cancelRequested)
				{
					Application.Quit();
					break;
				}
				EngineLoop.Step();
				if (SceneManager.GetActiveScene().name != scene)
				{
					scene = SceneManager.GetActiveScene().name;
					Console.WriteLine("[start] Active scene: " + scene + " (menu start panel: " + MenuScreenScript.StartPanel + ")");
				}
				next += frameTicks;
				long wait = (next - clock.ElapsedTicks) * 1000 / Stopwatch.Frequency;
				if (wait > 0)
					Thread.Sleep((int)wait);
				else
					next = clock.ElapsedTicks;
			}
			return 0;
		}

		/// <summary>
		/// The boot scene: the main camera and the jukebox (AddCameraAndJukebox); GameInit; GameInitScript
		/// (NextScene "MainMenu", an inactive error panel with its text) on an object of its own, since GameInit's
		/// object survives the scene switch and GameInitScript loads NextScene until the switch destroys it. Like a
		/// scene load, every field is set before the objects wake up.
		/// </summary>
		internal static GameInitScript LoadBootScene()
		{
			AddCameraAndJukebox();

			GameObject init = new GameObject("GameInit");
			init.SetActive(false);
			init.AddComponent<GameInit>();

			GameObject boot = new GameObject("Boot");
			boot.SetActive(false);
			GameObject error = new GameObject("Error");
			error.transform.SetParent(boot.transform);
			error.SetActive(false);
			TextMeshProUGUI text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
			text.transform.SetParent(error.transform);
			GameInitScript script = boot.AddComponent<GameInitScript>();
			script.NextScene = "MainMenu";
			script.ErrorObject = error;
			script.Text = text;

			init.SetActive(true);
			boot.SetActive(true);
			return script;
		}

		/// <summary>
		/// The main camera with its listener, and the jukebox whose mixer group gives OnConfigLoaded the mixer it sets
		/// the volumes on (JukeboxScript.MainMixer before a stage exists; the jukebox follows the main camera's
		/// listener): the game's one main mixer, the "audio" bundle's MainMixer, which the stage plays on too.
		/// </summary>
		internal static void AddCameraAndJukebox()
		{
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			camera.AddComponent<AudioListener>();

			GameObject jukebox = new GameObject("Jukebox");
			jukebox.SetActive(false);
			jukebox.AddComponent<JukeboxScript>().MixerGroup = AssetBundleManager.LoadAsset<AudioMixer>("audio", "MainMixer").FindMatchingGroups("Master")[0];
			jukebox.SetActive(true);
		}
	}
}
