using System;
using System.Linq;
using System.Reflection;
using Logic.Mode;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Lorrevia.Tests
{
	// The stage's player-side audio and cheats, from the shipped base/StageItems, on a new local farm played from
	// the main menu; the jukeboxes of the start and the menu play on the same main mixer as the stage.
	public class StageAudioTests : MenuTest
	{
		public StageAudioTests()
		{
			Menu();
			PressStart();
		}

		// The clip on the stage jukebox's main channel.
		static AudioClip Ambience()
		{
			return JukeboxScript.Instance.GetComponentsInChildren<AudioSource>().Single(channel => channel.isPlaying && channel.volume > 0f).clip;
		}

		// The radio plays a clip of its list for the season within 15 s; the ambience plays on the stage's jukebox, and a
		// season change that brings rain turns it to a rain clip.
		[Fact]
		public void RadioPlaysTheSeasonsMoodAndAmbienceFollowsTheRain()
		{
			StageScript stage = PlayNewFarm();
			MusicScript radio = stage.GetComponentInChildren<MusicScript>();
			AmbienceScript ambience = stage.GetComponentInChildren<AmbienceScript>();
			Assert.Same(stage.GetComponentInChildren<JukeboxScript>(), JukeboxScript.Instance);

			EngineLoop.Run(15 * 60 + 1);
			Season season = stage.FarmData.CurrentSeason;
			Assert.Contains(radio.GetComponent<AudioSource>().clip, season == Season.Fall || season == Season.Winter ? radio.SadMood : radio.HappyMood);
			Assert.Contains(Ambience(), stage.FarmData.CurrentWeather == WeatherEffects.None ? ambience.Day.Concat(ambience.Night) : ambience.Rain.Concat(ambience.Heat));

			for (int i = 0; i < 100 && stage.FarmData.CurrentWeather != WeatherEffects.Rain; i++)
				stage.FarmData.Tick(stage.FarmData.NextSeasonChange - stage.FarmData.WorldTicks);
			EngineLoop.Run(3 * 60);
			Assert.Contains(Ambience(), ambience.Rain);
		}

		// The menu's jukebox plays on the stage's mixer, so the volumes set in the menu hold on the stage, and the stage's
		// radio plays on it too.
		[Fact]
		public void MenuJukeboxPlaysOnTheStagesMixer()
		{
			AudioMixer menu = JukeboxScript.MainMixer;
			Assert.NotNull(menu);
			StageScript stage = PlayNewFarm();
			Assert.Same(menu, stage.Mixer);
			Assert.Same(menu, stage.GetComponentInChildren<MusicScript>().GetComponent<AudioSource>().outputAudioMixerGroup.audioMixer);
		}

		// Typing "ravpic" on the stage hides the UI camera and the tile icons when the game was started with
		// -cheats2; without it the stage has no cheats.
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void RavpicHidesTheUIAndTheTileIconsOnlyWithCheats2(bool cheats)
		{
			// CheatsScript reads Environment.GetCommandLineArgs(), the test host's own arguments, which the runtime keeps
			// in a private field and offers no public way to set in-process: the flag is put there, then taken out.
			FieldInfo commandLine = typeof(Environment).GetField("s_commandLineArgs", BindingFlags.NonPublic | BindingFlags.Static);
			string[] args = Environment.GetCommandLineArgs();
			StageScript stage;
			try
			{
				commandLine.SetValue(null, cheats ? args.Append("-cheats2").ToArray() : args);
				stage = PlayNewFarm();
			}
			finally
			{
				commandLine.SetValue(null, args);
			}
			FarmTileIconDisplayer icons = stage.GetComponentInChildren<FarmTileIconDisplayer>();
			Assert.Equal(cheats, stage.GetComponentInChildren<CheatsScript>() != null);

			InputStandIn.Type("ravpic");
			EngineLoop.Step();
			Assert.Equal(!cheats, PanelManager.Instance.UICamera.enabled);
			Assert.Equal(!cheats, icons.gameObject.activeSelf);
		}
	}
}
