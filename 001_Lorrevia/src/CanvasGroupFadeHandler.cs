/*
 * Fades the CanvasGroup found under the current intro slide's scene. A fade value of 0 shows it
 * fully and 1 hides it. The target is refreshed through the intro's slide-change event.
 */
using UnityEngine;

public class CanvasGroupFadeHandler : IntroFadeHandler
{
    private CanvasGroup canvas;

    public override void SetFade(float value)
    {
        if (canvas != null)
        {
            canvas.alpha = 1 - value;
        }
    }

    void Awake()
    {
        var intro = GetComponent<IntroScript>();
        intro.OnSlideChange += Intro_OnSlideChange;
    }

    private void Intro_OnSlideChange(IntroSlideScript slide)
    {
        // A slide without a Scene keeps the previously found canvas, so fades keep applying to it.
        if (slide.Scene != null)
        {
            canvas = slide.Scene.GetComponentInChildren<CanvasGroup>();
        }
    }
}
