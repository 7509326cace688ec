using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Lorrevia.Tests
{
	// The game's UI components driven through the UI stand-in's Slider and Image on the frame loop.
	public class UiTests
	{
		public UiTests()
		{
			EngineLoop.Reset();
		}

		[Fact]
		public void SteppedSliderLabelShowsTheRealValueWhenTheSliderMoves()
		{
			TextMeshProUGUI label = new GameObject("Label").AddComponent<TextMeshProUGUI>();
			GameObject holder = new GameObject("Volume");
			holder.SetActive(false);
			UISliderEx slider = holder.AddComponent<UISliderEx>();
			slider.step = 0.1f;
			slider.minValue = 0f;
			slider.maxValue = 1f;
			slider.Label = label;
			holder.SetActive(true);
			EngineLoop.Step();

			slider.Slider.value = 3;
			Assert.Equal("0.3", label.text);

			// A value between steps snaps to the nearest step.
			slider.value = 0.46f;
			Assert.Equal(5f, slider.Slider.value);
			Assert.Equal("0.5", label.text);
		}

		// A grid counts its shown items alone, as when a shop category hides a locked item between shown ones.
		[Fact]
		public void GridNavigationStepsOverHiddenItems()
		{
			EventSystem events = new GameObject("EventSystem").AddComponent<EventSystem>();
			GameObject grid = new GameObject("Grid");
			grid.AddComponent<GridLayoutGroup>().constraintCount = 2;
			GameObject[] items = new GameObject[4];
			for (int i = 0; i < items.Length; i++)
			{
				items[i] = new GameObject("Item" + i);
				items[i].transform.SetParent(grid.transform);
			}
			items[1].SetActive(false);
			grid.AddComponent<UIGridGroupNavigation>().Refresh();
			EngineLoop.Run(2);

			items[0].GetComponent<UIGridGroupNavigator>().OnMove(new AxisEventData(events) { moveDir = MoveDirection.Right });
			Assert.Same(items[2], events.currentSelectedGameObject);
			items[3].GetComponent<UIGridGroupNavigator>().OnMove(new AxisEventData(events) { moveDir = MoveDirection.Right });
			Assert.Same(items[0], events.currentSelectedGameObject);
		}

		[Fact]
		public void ProgressBarTooThinForItsSlicedSpriteSwitchesToAPartlyFilledImage()
		{
			GameObject bar = new GameObject("Bar");
			bar.SetActive(false);
			UIProgressBar progressBar = bar.AddComponent<UIProgressBar>();
			bar.GetComponent<RectTransform>().sizeDelta = new Vector2(300f, 20f);
			Image filler = new GameObject("Filler").AddComponent<Image>();
			filler.transform.SetParent(bar.transform);
			progressBar.filler = filler;
			bar.SetActive(true);

			// 5% of 300 is 15 units, under the 20-unit sprite: a 20-unit fill, three quarters filled.
			progressBar.progress = 0.05f;
			EngineLoop.Step();
			Assert.Equal(Image.Type.Filled, filler.type);
			Assert.Equal(0.75f, filler.fillAmount, 3);

			progressBar.progress = 0.5f;
			EngineLoop.Step();
			Assert.Equal(Image.Type.Sliced, filler.type);
			Assert.Equal(0.5f, filler.GetComponent<Slider>().value, 3);
		}
	}
}
