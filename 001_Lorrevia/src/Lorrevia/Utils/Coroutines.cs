/*
 * Coroutine helpers for Unity: waits in scaled or real time, delayed callbacks, enumerators run
 * one after another or side by side, and easing curves that animate a float over time. Sequence
 * and DelayTask yield nested enumerators, which Unity runs to completion, and StepCoroutine
 * follows the same nesting when Multiplex advances two enumerators by hand. LerpValue passes
 * elapsed time through the easing functions to drive a callback each frame.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Lorrevia.Utils {
  public static class Coroutines {
    /// <summary>
    /// Steps the innermost nested enumerator first: if the outer one last yielded an IEnumerator
    /// that still has steps, only that one moves. Returns false once the outer one is done; yields
    /// that are not enumerators count as a single step.
    /// </summary>
    public static bool StepCoroutine(IEnumerator coroutine) {
      if (coroutine == null)
        return false;
      var nested = coroutine.Current as IEnumerator;
      if (nested != null && StepCoroutine(nested))
        return true;
      return coroutine.MoveNext();
    }

    [Obsolete("Use UnityEngine.WaitForSecondsRealtime")]
    public static IEnumerator WaitForRealSeconds(float time) {
      float start = Time.realtimeSinceStartup;
      while (Time.realtimeSinceStartup < start + time) {
        yield return null;
      }
    }

    public static IEnumerator DelayUntilTrue(Func<bool> condition) {
      // Checked once per frame; a condition that is already true ends the enumerator without a
      // yield.
      while (!condition.Invoke()) {
        yield return null;
      }
    }

    public static IEnumerator WaitForSeconds(float time) {
      float start = Time.time;
      // Uses scaled time, so it pauses while Time.timeScale is 0; because it is an IEnumerator,
      // StepCoroutine follows it.
      while (Time.time < start + time) {
        yield return null;
      }
    }

    public enum LerpType {
      Linear,
      Square,
      SquareRoot,
      Sinerp,
      Coserp,
      SmoothStep,
      Bounce,
      Elastic
    }

    /// <summary>
    /// Four parabola segments split at 1/2.75, 2/2.75 and 2.5/2.75; the first scales by c, the rest
    /// offset from c by a. Example: t = 0.2 falls in the first segment and gives 7.5625 * 0.04 =
    /// 0.3025 with c = 1.
    /// </summary>
    public static float easeOutBounceHelper(float t, float c, float a) {
      if (t == 1)
        return (c);
      if (t < (1 / 2.75f)) {
        return (c * (7.5625f * t * t));
      } else if (t < (2 / 2.75f)) {
        t -= (1.5f / 2.75f);
        return -a * (1f - (7.5625f * t * t + .75f)) + c;
      } else if (t < (2.5f / 2.75f)) {
        t -= (2.25f / 2.75f);
        return -a * (1f - (7.5625f * t * t + .9375f)) + c;
      } else {
        t -= (2.625f / 2.75f);
        return -a * (1f - (7.5625f * t * t + .984375f)) + c;
      }
    }
    public static float easeOutBounce(float t, float a = 1.40158f) {
      return easeOutBounceHelper(t, 1, a);
    }

    public static float easeOutElasticHelper(float t, float c, float a, float p) {
      float s;
      if (t == 0)
        return 0;
      if (t == 1)
        return (c);
      // easeOutElastic passes a = 0.4 and c = 1, so this branch runs, giving amplitude 1 and s =
      // 0.075; at t = 0.5 that is 2^-5 * sin(0.425 * 2π / 0.3) + 1 = 0.03125 * 0.5 + 1 ≈ 1.016.
      if (a < c) {
        a = c;
        s = p / 4;
      } else {
        s = p / (2 * Mathf.PI) * Mathf.Asin(c / a);
      }

      return a * Mathf.Pow(2, -10 * t) * Mathf.Sin((t - s) * (2 * Mathf.PI) / p) + c;
    }

    public static float easeOutElastic(float t) {
      return easeOutElasticHelper(t, 1, 0.4f, 0.3f);
    }

    public static IEnumerator LerpValue(float from, float to, Action<float> action, LerpType lerpType, float timeSeconds, bool useUnscaled = false) {
      if (action == null) {
        yield break;
      }

      // Elapsed time is 0 on the first pass, so every curve starts at progress 0, which is the
      // value from.
      float startTime = useUnscaled ? Time.unscaledTime : Time.time;
      float diff;

      // A zero or negative timeSeconds skips the loop, leaving only the final callback with to.
      while ((diff = (useUnscaled ? Time.unscaledTime : Time.time) - startTime) < timeSeconds) {
        float progress = diff / timeSeconds;

        switch (lerpType) {
          case LerpType.Square:
            progress = progress * progress;
            break;

          case LerpType.SquareRoot:
            progress = Mathf.Sqrt(progress);
            break;

          case LerpType.Sinerp:
            progress = Mathf.Sin(progress * Mathf.PI * 0.5f);
            break;

          case LerpType.Coserp:
            progress = 1.0f - Mathf.Cos(progress * Mathf.PI * 0.5f);
            break;

          case LerpType.SmoothStep:
            progress = progress * progress * progress * (progress * (6.0f * progress - 15.0f) + 10.0f);
            break;

          case LerpType.Bounce:
            progress = easeOutBounce(progress);
            break;

          case LerpType.Elastic:
            progress = easeOutElastic(progress);
            break;
        }

        var value = Mathf.Lerp(from, to, progress);
        action.Invoke(value);

        yield return null;
      }

      // Runs once after the loop, so the last value is exactly to whatever the curve gave on the
      // last frame.
      action.Invoke(to);
    }

    public static IEnumerator DelayTask(float time, Action action, bool realtime = false) {
      if (!realtime) {
        // Unity's scaled WaitForSeconds; the IEnumerator overload below uses this class's own
        // WaitForSeconds.
        yield return new WaitForSeconds(time);
      } else {
        yield return new WaitForSecondsRealtime(time);
      }

      action.Invoke();
    }

    public static IEnumerator DelayOneFrame(Action action, bool untilEnd = false) {
      yield return null;
      
      if (untilEnd) {
        // Waits for the end of the following frame, not the current one.
        yield return new WaitForEndOfFrame();
      }

      action.Invoke();
    }

    public static IEnumerator DelayUntilEndOfFrame(Action action) {
      yield return new WaitForEndOfFrame();
      action.Invoke();
    }

    public static IEnumerator DelayTask(float time, IEnumerator action, bool realtime = false) {
      if (!realtime) {
        yield return WaitForSeconds(time);
      } else {
        yield return new WaitForSecondsRealtime(time);
      }

      // The action runs nested and finishes before this enumerator ends.
      yield return action;
    }

    public static IEnumerator Sequence(params IEnumerator[] actions) {
      foreach (var e in actions) {
        yield return e;
      }
    }

    public static IEnumerator Multiplex(IEnumerator action1, IEnumerator action2) {
      bool action1Running = true;
      bool action2Running = true;

      // An empty pair still takes one frame. A finished enumerator is not stepped again, and
      // values the two yield are not passed on to Unity; each step takes one frame.
      do {
        action1Running = action1Running && StepCoroutine(action1);
        action2Running = action2Running && StepCoroutine(action2);

        yield return null;
      } while (action1Running || action2Running);
    }

    /// <summary>
    /// Stops the coroutine held in stored before starting task, so one field tracks at most one
    /// running coroutine.
    /// </summary>
    public static void StartCoroutine(this MonoBehaviour behaviour, ref Coroutine stored, IEnumerator task) {
      if (stored != null) {
        behaviour.StopCoroutine(stored);
      }

      stored = behaviour.StartCoroutine(task);
    }
  }
}
