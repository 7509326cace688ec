/*
 * Holds a set of clips and plays a random one on a given AudioSource, either as a one-shot layered
 * over current sound or by replacing the source's clip, pitch and volume. RandomClip avoids
 * picking the same clip twice in a row, and Pitch gives a varied pitch for callers that play clips
 * through other means.
 */
using UnityEngine;
using Lorrevia.Utils;

/// <summary>
/// Asset should be use with pitch shifter component.
/// </summary>
[CreateAssetMenu(menuName = "Definitions/Lorrevia/Clip Group")]
public class ClipGroup : ScriptableObject {
    public AudioClip[] Clips;
    public bool AsOneShot;
    public bool ApplyPitchVariation = true;

    [Range(0f,1f)]
    public float Volume = 1f;

    /// <summary>
    /// Shared by every user of this asset, so repeat avoidance spans all sources playing it.
    /// </summary>
    private int lastIndex = -1;

    public static float PitchVariation {
        get {
            // Skewed upward: offsets run from -0.06 to +0.10, a fresh roll on each read.
            return Random.Range(-0.06f,0.10f);
        }
    }

    public bool HasClips {
        get {
            return Clips != null && Clips.Length > 0;
        }
    }
    public float MaxLength {
        get {
            float maxLength = 0f;
            // Returns 0 for an empty array.
            foreach (var clip in Clips) {
                maxLength = Mathf.Max(clip.length, maxLength);
            }
            return maxLength;
        }
    }
    public AudioClip RandomClip {
        get {
            if (!HasClips) return null;

            int index = GameMath.Random.Next(Clips.Length);
            // A repeat moves to the next index, wrapping; with three clips and last index 2, a
            // roll of 2 becomes 0. With one clip that clip is always returned.
            if (index == lastIndex) {
                index++;
                if (index >= Clips.Length) index = 0;
            }
            lastIndex = index;
            return Clips[index];
        }
    }

    public void Play(AudioSource source, float basePitch = 1f, float baseVolume = 1f) {
        if (!HasClips)
            return;
        // A zero or near-zero base volume plays nothing.
        if (baseVolume < 0.0001f)
            return;
        // A busy source gets a one-shot so its clip isn't cut off; this path adds no pitch
        // variation and leaves source.volume unchanged.
        if (AsOneShot || source.isPlaying) {
            source.pitch = basePitch;
            source.PlayOneShot(RandomClip, Volume * baseVolume);
        } else {
            source.clip = RandomClip; 
            if (ApplyPitchVariation) {
                source.pitch = basePitch + PitchVariation;
            } else {
                source.pitch = basePitch;
            }
            source.volume = Volume * baseVolume;
            source.Play();    
        }
    }

    public float Pitch {
        get { 
            if (ApplyPitchVariation) {
                return 1f + PitchVariation;
            }
            return 1f;
        }
    }
}
