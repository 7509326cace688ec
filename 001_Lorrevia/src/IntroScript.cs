using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the intro slides in order, fading each in and out through the IntroFadeHandler beside it
/// (1 is faded out), and then sends OnIntroFinished (IntroLoadScript loads the next scene).
/// </summary>
public class IntroScript : MonoBehaviour
{
	public IntroSlideScript[] Slides;
	public float FadeTime = 0.5f;

	public event Action<IntroSlideScript> OnSlideChange;

	IEnumerator Start()
	{
		IntroFadeHandler fade = GetComponent<IntroFadeHandler>();
		foreach (IntroSlideScript slide in Slides)
		{
			if (slide.Scene != null)
			{
				slide.Scene.SetActive(true);
			}
			if (OnSlideChange != null)
			{
				OnSlideChange(slide);
			}
			yield return Fade(fade, 1f, 0f);
			yield return new WaitForSeconds(slide.Duration);
			yield return Fade(fade, 0f, 1f);
			if (slide.Scene != null)
			{
				slide.Scene.SetActive(false);
			}
		}
		SendMessage("OnIntroFinished", SendMessageOptions.DontRequireReceiver);
	}

	IEnumerator Fade(IntroFadeHandler fade, float from, float to)
	{
		for (float t = 0f; t < FadeTime; t += Time.deltaTime)
		{
			if (fade != null)
			{
				fade.SetFade(Mathf.Lerp(from, to, t / FadeTime));
			}
			yield return null;
		}
		if (fade != null)
		{
			fade.SetFade(to);
		}
	}
}
