/*
 * Plays a ClipGroup through the sibling AudioSource, using the source's own inspector volume, read
 * once in Awake, as the base volume for every play.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioGroup : MonoBehaviour {
	
	public ClipGroup Clips;
	
	protected AudioSource audio = null;
	
	public AudioSource Audio {
		get { return audio; }
	}
	
	private float baseVolume = 1f;

	public virtual void Awake () {
		if (audio == null) {
			audio = GetComponent<AudioSource>();
			baseVolume = audio.volume;
		}
	}
	
	public virtual void Start () {
		// Reuses the source's playOnAwake flag to play a group clip at Start.
		if (audio != null && audio.playOnAwake && Clips != null)
			Play();
	}
	
	public void Play() {
		if (Clips != null)
			Clips.Play(audio, 1f, baseVolume);
	}
}
