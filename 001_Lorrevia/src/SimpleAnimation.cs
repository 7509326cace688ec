using System;
using System.Collections;
using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Helper for simple display animations
/// </summary>
public partial class SimpleAnimation : MonoBehaviour {

    public enum LerpType
    { 
        Linear,
        Square,
        SquareRoot,
        Sinerp,
        Coserp,
        SmoothStep,

        Bounce,
        Elastic,
        InOutQuad,
        InOutSine
    }

    public bool RandomizeStartDelay;
    [Range(0f, 1f)]
    public float RandomizationRange = 0.5f;
    public float StartDelay;
    public bool RandomizeLength;
    [Range(0f, 1f)]
    public float RandomizationLengthRange = 0.25f;
    public float Length = 5f;
    public float EndDelay;
    public Vector3 StartPosition;
    public Vector3 StartRotation;
    public Vector3 StartScale = Vector3.one;
    public Vector3 EndPosition;
    public Vector3 EndRotation;
    public Vector3 EndScale = Vector3.one;
    /// <summary>
    /// Start delay, length and end delay of one pass, before any randomising.
    /// </summary>
    public float FullLength {
        get { return StartDelay + Length + EndDelay; }
    }
    [Range(0f, 1f)]
    public float Progress = 1f;
    private float progressLerped = 0f;
    public bool Reverse;
    public bool ResetAtEnd;
    public bool Loop;
    public bool PingPong;
    public bool PlayOnStart;
    public bool PlayOnEnable;
    public LerpType Interpolation;
    public bool ClampPosition = true;
    public GameObject StartEffect;
    public GameObject LoopEffect;
    public GameObject EndEffect;

    public event Action<bool> OnAnimationBegin;
    public event Action<bool> OnAnimationEnd;

    private float animationStart;

    // Use this for initialization
    void Start()
    {
        if (PlayOnStart)
            Play();
    }

    void OnEnable()
    {
        if (PlayOnEnable)
            Play();
    }

    public void Play(bool reverse = false, bool applyDelay = true)
    {
        Reverse = reverse;

        StopAllCoroutines();

        // Negative lengths are taken as positive.
        Length = Mathf.Abs(Length);

        float startDelay = applyDelay ? StartDelay : 0f;
        float length = Length;

        if(RandomizeLength)
        {
            // Random length within ±range, e.g. 5 s at 0.25 gives 3.75..6.25 s.
            length = GameMath.Random.NextFloat(length * (1f - RandomizationLengthRange), length * (1f + RandomizationLengthRange));
        }

        if(applyDelay && RandomizeStartDelay)
        {
            // Randomised only when the delay is applied, so loops and ping-pong repeats start with
            // no delay.
            startDelay = GameMath.Random.NextFloat(startDelay * (1f - RandomizationRange), startDelay * (1f + RandomizationRange));
        }

        StartCoroutine(AnimationUpdate(startDelay, length));
    }

    public void Reset(bool reverse = false)
    {
        Reverse = reverse;

        ApplyAnimation(0f);

        if (reverse)
            PlayEffects(EndEffect);
    }

    void OnDisable()
    {
        StopAllCoroutines();   
    }

    /// <summary>
    /// Piecewise bounce over t in 0..1; a sets how far past the target the overshoot goes.
    /// </summary>
    public static float easeOutBounceHelper(float t, float c, float a)
    {
        if (t == 1.0f) return c;
        else if (t < (4 / 11.0f))
        {
            return c * (7.5625f * t * t);
        }
        else if (t < (8 / 11.0f))
        {
            t -= (6 / 11.0f);
            return -a * (1.0f - (7.5625f * t * t + .75f)) + c;
        }
        else if (t < (10 / 11.0f))
        {
            t -= (9 / 11.0f);
            return -a * (1.0f - (7.5625f * t * t + .9375f)) + c;
        }
        else
        {
            t -= (21 / 22.0f);
            return -a * (1.0f - (7.5625f * t * t + .984375f)) + c;
        }
    }
    public static float easeOutBounce(float t, float a = 1.40158f)
    {
        return easeOutBounceHelper(t, 1, a);
    }
    public static float easeOutElasticHelper(float t, float c, float a, float p)
    {
        // Elastic ease that springs past 1 and settles; the ends are pinned to exactly 0 and c.
        if (t == 0.0f) return 0.0f;
        if (t == 1.0f) return c;
        float s;
        if (a < c)
        {
            a = c;
            s = p / 4;
        }
        else
        {
            s = p / (2 * Mathf.PI) * Mathf.Asin(c / a);
        }
        return a * Mathf.Pow(2, -10 * t) * Mathf.Sin((t - s) * (2 * Mathf.PI) / p) + c;   
    }
    public static float easeOutElastic(float t)
    {
        return easeOutElasticHelper(t, 1, 0.4f, 0.3f);
    }
    public static float easeInOutSine(float value, float start = 0f, float end = 1f)
    {
        end -= start;
        return -end / 2 * (Mathf.Cos(Mathf.PI * value / 1) - 1) + start;
    }
    public static float easeInOutQuad(float value, float start = 0f, float end = 1f)
    {
        // Doubles t so each half of the curve uses 0..1.
        value /= 1f/2f;
        end -= start;
        if (value < 1) return end/2 * value * value + start;
        value--;
        return -end/2 * (value*(value-2) - 1) + start;
    }

    public void ApplyAnimation(float progress)
    {
        Progress = progress;
        progressLerped = progress;

        //Iterpolation to the progress (non-linear lerp)
        switch (Interpolation)
        {
            case LerpType.Square:
                progressLerped *= progressLerped;
                break;
            case LerpType.SquareRoot:
                progressLerped = (float)Math.Sqrt(progressLerped);
                break;
            case LerpType.Sinerp:
                progressLerped = (float)Math.Sin(progressLerped * Mathf.PI * 0.5f);
                break;
            case LerpType.Coserp:
                progressLerped = 1f - (float)Math.Cos(progressLerped * Mathf.PI * 0.5f);
                break;
            case LerpType.SmoothStep:
                progressLerped = progressLerped * progressLerped * progressLerped * (progressLerped * (6f * progressLerped - 15f) + 10f);
                break;
            case LerpType.InOutQuad:
                progressLerped = easeInOutQuad(progressLerped);
                break;
            case LerpType.InOutSine:
                progressLerped = easeInOutSine(progressLerped);
                break;
            case LerpType.Bounce:
                progressLerped = easeOutBounce(progressLerped);
                break;
            case LerpType.Elastic:
                progressLerped = easeOutElastic(progressLerped);
                break;
        }

        float lerp = progressLerped;

        // Eases that overshoot past 1 are mirrored back, e.g. 1.1 becomes 0.9, for scale, rotation
        // and unclamped position.
        if (lerp > 1f)
            lerp = 2f - lerp;

        if (Reverse)
        {
            // Despite the name, ClampPosition passes the raw eased value, so Vector3.Lerp's own
            // 0..1 clamp holds position at the end.
            if (ClampPosition)
                transform.localPosition = Vector3.Lerp(EndPosition, StartPosition, progressLerped);
            else
                transform.localPosition = Vector3.Lerp(EndPosition, StartPosition, lerp);
            transform.localScale = Vector3.Lerp(EndScale, StartScale, lerp);
            transform.localRotation = Quaternion.Lerp(Quaternion.Euler(EndRotation), Quaternion.Euler(StartRotation), lerp);
        }
        else
        {
            if (ClampPosition)
                transform.localPosition = Vector3.Lerp(StartPosition, EndPosition, progressLerped);
            else
                transform.localPosition = Vector3.Lerp(StartPosition, EndPosition, lerp);
            transform.localScale = Vector3.Lerp(StartScale, EndScale, lerp);
            transform.localRotation = Quaternion.Lerp(Quaternion.Euler(StartRotation), Quaternion.Euler(EndRotation), lerp);
        }
    }

    private void PlayEffects(GameObject go, bool play = true)
    {
        if (go == null) return;

        // The effect object is activated before it plays.
        if (!go.activeSelf)
            go.SetActive(true);

        ParticleGroup particleGroup = go.GetComponent<ParticleGroup>();
        if (particleGroup != null)
        {
            if (play)
                particleGroup.Play();
            else
                particleGroup.Stop();
            return;
        }
        else
        {
            ParticleSystem particle = go.GetComponent<ParticleSystem>();
            if (particle != null)
            {
                if (play)
                    particle.Play();
                else
                    particle.Stop();
            }
        }

        AudioGroup audioGroup = go.GetComponent<AudioGroup>();
        if (audioGroup != null)
        {
            if(play)
                audioGroup.Play();
        }
        else
        {
            AudioSource sound = go.GetComponent<AudioSource>();
            if (sound != null)
            {
                if (play)
                    sound.Play();
                else
                {
                    // Only looping sounds are stopped; one-shots finish on their own.
                    if (sound.loop)
                        sound.Stop();
                }
            }
        }
    }

    IEnumerator AnimationUpdate(float startDelay, float length)
    {
        // Snaps to the start pose during the start delay.
        ApplyAnimation(0f);

        if (startDelay > 0f)
            yield return new WaitForSeconds(startDelay);

        animationStart = Time.time;

        if (Reverse) PlayEffects(EndEffect);
        else PlayEffects(StartEffect);

        if (OnAnimationBegin != null)
            OnAnimationBegin(Reverse);

        // Local copy shadows the Progress field, which ApplyAnimation updates.
        float Progress = 0f;
        PlayEffects(LoopEffect);
        do
        {
            // Time since the delay ended divided by the length, held at 0..1; a length of 0
            // finishes on the first frame.
            Progress = Mathf.Clamp01((Time.time - animationStart) / length);
            ApplyAnimation(Progress);
            yield return null;
        }
        while (Progress < 1f);
        // Lands exactly on the final pose whatever the last frame time was.
        ApplyAnimation(1f);
        PlayEffects(LoopEffect, false);

        if (Reverse)
        {
            if (StartEffect != null)
                PlayEffects(StartEffect);
        }
        else
        {
            if (EndEffect != null)
                PlayEffects(EndEffect);
        }

        if (OnAnimationEnd != null)
            OnAnimationEnd(Reverse);

        if (EndDelay > 0f)
            yield return new WaitForSeconds(EndDelay);

        // ResetAtEnd wins over Loop, and Loop wins over PingPong.
        if (ResetAtEnd)
            ApplyAnimation(0f);
        else if (Loop)
            Play(Reverse, false);
        else if (PingPong)
            Play(!Reverse, false);
    }

    /// <summary>
    /// Stores the current local transform as the start pose; SnapshotEnd does the same for the end
    /// pose.
    /// </summary>
    public void SnapshotStart()
    {
        StartPosition = transform.localPosition;
        StartRotation = transform.localRotation.eulerAngles;
        StartScale = transform.localScale;
    }

    public void SnapshotEnd()
    {
        EndPosition = transform.localPosition;
        EndRotation = transform.localRotation.eulerAngles;
        EndScale = transform.localScale;
    }
}
