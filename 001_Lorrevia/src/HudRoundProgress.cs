using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A round HUD gauge: Foreground is the filled image, with a Background, an Icon and a Label in
/// the middle. A higher value fills smoothly (when SmoothWhenHigherValue), a lower one at once.
/// </summary>
public class HudRoundProgress : MonoBehaviour
{
	public Image Foreground;
	public Image Background;
	public Image Icon;
	public TextMeshProUGUI Label;
	public bool Reverse;
	public bool SmoothWhenHigherValue = true;
	public float SmoothTime = 0.3f;

	float target;
	float shown;
	float velocity;

	public float value
	{
		get { return target; }
		set { SetProgress(value, false); }
	}

	public bool ShowProgress
	{
		get { return Foreground != null && Foreground.enabled; }
		set
		{
			if (Foreground != null)
			{
				Foreground.enabled = value;
			}
		}
	}

	public Color BackgroundColor
	{
		get { return Background != null ? Background.color : Color.clear; }
		set
		{
			if (Background != null)
			{
				Background.color = value;
			}
		}
	}

	/// <summary>Sets the fill (0 to 1); immediate skips the smoothing.</summary>
	public void SetProgress(float progress, bool immediate = false)
	{
		target = Mathf.Clamp01(progress);
		if (immediate || !SmoothWhenHigherValue || target < shown)
		{
			shown = target;
			velocity = 0f;
			Apply();
		}
	}

	void Update()
	{
		if (shown != target)
		{
			shown = Mathf.SmoothDamp(shown, target, ref velocity, SmoothTime);
			if (Mathf.Abs(target - shown) < 0.001f)
			{
				shown = target;
			}
			Apply();
		}
	}

	void Apply()
	{
		if (Foreground != null)
		{
			Foreground.fillAmount = shown;
		}
	}
}
