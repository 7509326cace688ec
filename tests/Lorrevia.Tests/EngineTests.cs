using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Lorrevia.Tests
{
	// The game's own MonoBehaviours and ScriptableObjects running on the engine stand-in's frame loop.
	public class EngineTests
	{
		/// <summary>
		/// xUnit builds a new instance per test, so every test starts on a reset loop.
		/// </summary>
		public EngineTests()
		{
			EngineLoop.Reset();
		}

		[Fact]
		public void DestroyAllButOneKeepsOneVariantActiveOnStart()
		{
			GameObject root = new GameObject("Variants");
			for (int i = 0; i < 3; i++)
				new GameObject("Variant" + i).transform.SetParent(root.transform);
			root.AddComponent<DestroyAllButOne>();
			// One frame runs Start, after which only one variant is active.
			EngineLoop.Step();
			int active = Enumerable.Range(0, root.transform.childCount).Count(i => root.transform.GetChild(i).gameObject.activeSelf);
			Assert.Equal(1, active);
		}

		[Fact]
		public void SwitchActiveFlipsItsObjectsAfterTheDelay()
		{
			GameObject lamp = new GameObject("Lamp");
			GameObject holder = new GameObject("Switch");
			holder.SetActive(false);
			// Set before activation, so the switch's first callbacks see them.
			SwitchActive switcher = holder.AddComponent<SwitchActive>();
			switcher.Objects = new[] { lamp };
			switcher.DelayTime = 0.5f;
			holder.SetActive(true);
			EngineLoop.Run(20);
			Assert.True(lamp.activeSelf);
			Assert.True(EngineLoop.RunUntil(() => !lamp.activeSelf, 30));
			// The lamp goes off at DelayTime or at most 0.05 s later.
			Assert.InRange(Time.time, 0.5f, 0.55f);
		}

		[Fact]
		public void IntroFinishedLoadsTheNextSceneInPlaceOfTheIntro()
		{
			GameObject intro = new GameObject("Intro");
			IntroLoadScript script = intro.AddComponent<IntroLoadScript>();
			script.SceneName = "MainMenu";
			script.OnIntroFinished();
			Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 10));
			Assert.Equal(1, SceneManager.sceneCount);
			// The single-mode load destroys the intro's object, which then compares equal to null.
			Assert.True(intro == null);
		}

		[Fact]
		public void GameTipsHandsOutEveryTipOncePerPass()
		{
			// A fresh session: GameTips keeps its loaded asset (and its place in the pass) in a static.
			typeof(GameTips).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			HashSet<string> seen = new HashSet<string>();
			for (int i = 0; i < 3; i++)
			{
				GameTips.Tip tip = GameTips.GetTip();
				Assert.NotNull(tip.Texture);
				seen.Add(tip.Message);
			}
			Assert.Equal(new[] { "Tip_Animals", "Tip_Seasons", "Tip_Watering" }, seen.OrderBy(m => m).ToArray());
		}
	}
}
