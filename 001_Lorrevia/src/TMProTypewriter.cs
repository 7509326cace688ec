/*
 * Animates a TextMeshPro text as a typewriter. Play stops any running pass and starts a coroutine
 * that waits for the text mesh, then reveals characters one at a time. Each revealed character
 * plays its own curve-driven fade, scale, rotation and offset. The same coroutine pauses after
 * full stops, mutes the AudioSource during those pauses, and fades in a CanvasGroup. When not
 * looping, it ends once the last character finishes animating and raises OnTypewriterFinish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TMP_Text))]
public class TMProTypewriter : MonoBehaviour
{
    [Range(0.016f, 0.5f), Header("Typewriter Properties")]
    public float TimePerChar = 0.02f;
    [Range(0, 1f)]
    public float TimerPerFullStop = 0.75f;
    public bool PlayOnEnable;
    public bool Loop;
    private CanvasGroup canvas;
    private TextMeshProUGUI textComponent;
    /// <summary>
    /// Life is seconds since the character was revealed; Rotation is its random starting z-angle,
    /// which eases to zero.
    /// </summary>
    private struct CharAnimState
    {
        public float Life;
        public float Rotation;
    }
    private CharAnimState[] charState;
    public event System.Action OnTypewriterFinish;

    [Range(0.016f, 0.5f), Header("Animation Properties")]
    public float AnimationPerChar = 0.2f;
    [Range(0, 180)]
    public float RotationVariation = 25f;
    public AnimationCurve Transparency = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    public AnimationCurve Scale = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
    public float ScaleIntensity = 1f;
    public AnimationCurve HorizontalOffset = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
    public AnimationCurve VerticalOffset = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
    public float HorizontalIntensity;
    public float VerticalIntensity;

    private AudioSource aSource;
    /// <summary>
    /// Volume captured in Awake, which the coroutine restores between full-stop pauses because it
    /// sets the source to 0 at start and during pauses.
    /// </summary>
    private float volume;
    
    Coroutine coroutine;

    void OnEnable()
    {
        if (PlayOnEnable)
            Play();
    }

    void Awake()
    {
        textComponent = GetComponent<TextMeshProUGUI>();
        aSource = GetComponent<AudioSource>();
        if (aSource != null)
            volume = aSource.volume;
        // The CanvasGroup fades the whole text in and must not catch pointer or navigation events.
        canvas = SceneUtils.AddMissingComponent<CanvasGroup>(gameObject);
        canvas.blocksRaycasts = false;
        canvas.interactable = false;
    }

    //resets of component, removing animations without triggering hierarchy changes
    public void Reset()
    {
        init();
        if (textComponent != null)
        {
            textComponent.ClearMesh();
            textComponent.ForceMeshUpdate();
        }
    }

    void init()
    {
        if (canvas != null)
            canvas.alpha = 1;

        if (aSource != null)
            aSource.Stop();

        // Stopping the previous coroutine keeps two passes from writing the same mesh at once.
        if (coroutine != null)
            StopCoroutine(coroutine);
    }

    [ContextMenu("Play")]
    public void Play()
    {
        init();

        // Hidden until the first character appears; the coroutine raises the group alpha again.
        if (!Loop)
            canvas.alpha = 0;
  
        coroutine = StartCoroutine(AnimateText());
    }

    IEnumerator AnimateText()
    {
        do
        {
            // Waits a frame so TextMeshPro has generated textInfo for the current text before it
            // is read.
            yield return null;

            TMP_TextInfo info = textComponent.textInfo;
            // Untouched copy of the vertices, so each frame's transform starts from it and offsets
            // and rotations never accumulate.
            TMP_MeshInfo[] origVertexInfo = info.CopyMeshInfoVertexData();

            int count = info.characterCount;
            // The array only grows; just the first count entries are reset and used.
            if (charState == null || count > charState.Length)
                charState = new CharAnimState[count];
            for (int i = 0; i < count; ++i)
            {
                charState[i].Life = 0.0f;
                charState[i].Rotation = UnityEngine.Random.Range(-RotationVariation, RotationVariation);
            }

            yield return null;

            float timeA = Time.time;
            float time = Time.time;
            bool isFullStop = false;

            float calcdTimeToNextChar = TimePerChar;
            byte nextAlpha = 0;
            int charCount = 0;
            if (aSource != null)
            {
                this.aSource.pitch = 1 + UnityEngine.Random.Range(-0.15f,0.15f);
                aSource.volume = 0;
                aSource.Play();
            }

            // Runs until the last character's Life passes AnimationPerChar; an empty text skips
            // the loop entirely.
            while (charState.Length > 0 && count > 0 && count <= charState.Length && charState[count - 1].Life <= AnimationPerChar)
            {
                timeA = Time.time;
                yield return null;

                float deltaTime = Time.time - timeA;
                calcdTimeToNextChar = TimePerChar;
                // After a '.' the next reveal waits TimePerChar + TimerPerFullStop, e.g. 0.02 +
                // 0.75 = 0.77 s, with the sound muted meanwhile.
                if (isFullStop)
                    calcdTimeToNextChar += TimerPerFullStop;
                if (aSource != null)
                    aSource.volume = isFullStop ? 0f : volume;

                if (Time.time - time > calcdTimeToNextChar)
                {
                    // At most one character is revealed per frame, so the reveal rate cannot
                    // exceed the frame rate whatever TimePerChar is.
                    charCount = Mathf.Min(count, charCount + 1);
                    time = Time.time;
                    isFullStop = info.characterInfo[charCount - 1].character == '.';
                }

                for (int i = 0; i < count; ++i)
                {
                    // Life advances before the visibility check, so an invisible last character
                    // such as a space still ends the loop.
                    if (i < charCount)
                        charState[i].Life += deltaTime;

                    int meshIndex = info.characterInfo[i].materialReferenceIndex;
                    int vertexIndex = info.characterInfo[i].vertexIndex;
                    
                    if (!info.characterInfo[i].isVisible)
                        continue;

                    // Normalised progress: with AnimationPerChar 0.2, a Life of 0.1 gives 0.5,
                    // which drives every curve below.
                    float life = Mathf.Clamp01(charState[i].Life / AnimationPerChar);
                    var cols = info.meshInfo[meshIndex].colors32;

                    nextAlpha = (byte)Mathf.Lerp(0, 255, Transparency.Evaluate(life));

                    // Each character is a quad of four vertices starting at vertexIndex, so all
                    // four get the same alpha.
                    cols[vertexIndex].a = nextAlpha;
                    cols[vertexIndex + 1].a = nextAlpha;
                    cols[vertexIndex + 2].a = nextAlpha;
                    cols[vertexIndex + 3].a = nextAlpha;

                    var srcVerts = origVertexInfo[meshIndex].vertices;
                    var dstVerts = info.meshInfo[meshIndex].vertices;

                    // Vertices 0 and 2 are opposite corners, so their average is the character's
                    // centre, used as the pivot.
                    Vector2 charMid = (srcVerts[vertexIndex] + srcVerts[vertexIndex + 2]) / 2.0f;

                    Vector3 charOffset = charMid;

                    dstVerts[vertexIndex] = srcVerts[vertexIndex] - charOffset;
                    dstVerts[vertexIndex + 1] = srcVerts[vertexIndex + 1] - charOffset;
                    dstVerts[vertexIndex + 2] = srcVerts[vertexIndex + 2] - charOffset;
                    dstVerts[vertexIndex + 3] = srcVerts[vertexIndex + 3] - charOffset;

                    // With the default Scale curve and intensity 1, a character starts at 2x size
                    // and shrinks to 1x.
                    var scaleFactor = Scale.Evaluate(life) * ScaleIntensity + 1;
                    var rot = Mathf.Lerp(charState[i].Rotation, 0, life);
                    var offset = new Vector3(HorizontalOffset.Evaluate(life) * HorizontalIntensity, VerticalOffset.Evaluate(life) * VerticalIntensity, 0);
                    
                    // TRS scales, then rotates about z, then translates, all around the pivot
                    // removed above and added back below.
                    var transform = Matrix4x4.TRS(offset, Quaternion.Euler(0, 0, rot), Vector3.one * scaleFactor);

                    dstVerts[vertexIndex] = transform.MultiplyPoint3x4(dstVerts[vertexIndex]);
                    dstVerts[vertexIndex + 1] = transform.MultiplyPoint3x4(dstVerts[vertexIndex + 1]);
                    dstVerts[vertexIndex + 2] = transform.MultiplyPoint3x4(dstVerts[vertexIndex + 2]);
                    dstVerts[vertexIndex + 3] = transform.MultiplyPoint3x4(dstVerts[vertexIndex + 3]);

                    dstVerts[vertexIndex] += charOffset;
                    dstVerts[vertexIndex + 1] += charOffset;
                    dstVerts[vertexIndex + 2] += charOffset;
                    dstVerts[vertexIndex + 3] += charOffset;
                }

                // Update vertex data
                for (int i = 0; i < info.meshInfo.Length && i < info.materialCount; i++)
                {
                    info.meshInfo[i].mesh.vertices = info.meshInfo[i].vertices;
                    textComponent.UpdateGeometry(info.meshInfo[i].mesh, i);
                }

                if (!Loop)
                    canvas.alpha = Mathf.Clamp01(charState[0].Life / TimePerChar);

                textComponent.UpdateVertexData();
            }

            // The pause before looping or finishing is skipped when the last revealed character
            // was a full stop.
            if (!isFullStop)
                yield return new WaitForSeconds(TimerPerFullStop);
        }
        while (Loop);

        if (aSource != null)
            aSource.Stop();
        canvas.alpha = 1;
        coroutine = null;
        
        if (OnTypewriterFinish != null)
            OnTypewriterFinish();
    }
}
