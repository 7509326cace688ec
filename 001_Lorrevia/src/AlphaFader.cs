using UnityEngine;
using System.Collections;

/// <summary>
/// Applies material color fading
/// </summary>
[RequireComponent(typeof(Renderer))]
public class AlphaFader : MonoBehaviour
{
    private Material mat;
    private Coroutine fadeCoroutine;

    /// <summary>
    /// Interpolates the color's alpha value from a to b for a certain amount of time
    /// </summary>
    /// <param name="time"></param>
    /// <param name="startValue"></param>
    /// <param name="endValue"></param>
    public void Fade(float time, float startValue = 0f, float endValue = 1f)
    {
        // Takes an instanced material each call, so fading never changes the shared asset.
        Renderer rend = GetComponent<Renderer>();
        this.mat = rend.material;

        if (this.mat == null)
        {
            return;
        }

        // A running fade is stopped first so two coroutines never write alpha at once.
        if (this.fadeCoroutine != null)
            base.StopCoroutine(this.fadeCoroutine);

        // Alpha is set to the start value immediately, before the first coroutine frame.
        var c = mat.color;
        c.a = startValue;
        mat.color = c;
        this.fadeCoroutine = StartCoroutine(
            doFade(time, startValue, endValue)
        );
    }

    /// <summary>
    /// Interpolates color's alpha value over a certain amount of time
    /// </summary>
    /// <param name="time"></param>
    /// <param name="startValue"></param>
    /// <param name="endValue"></param>
    IEnumerator doFade(float time, float startValue = 0f, float endValue = 1f)
    {
        //starting time
        var startTime = Time.time;

        //while the time has not yet elapsed
        while (Time.time - startTime < time)
        {
            var c = mat.color;
            // Time 0 or less skips the loop and jumps straight to the end value.
            c.a = Mathf.Lerp(startValue, endValue, Mathf.Clamp01((Time.time - startTime) / time));
            mat.color = c;

            yield return null;
        }

        // Sets the exact end value, since the last loop frame can stop short of it.
        var last = mat.color;
        last.a = endValue;
        mat.color = last;

        fadeCoroutine = null;
        mat = null;
    }
}
