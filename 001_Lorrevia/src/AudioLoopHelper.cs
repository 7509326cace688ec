/*
 * Keeps a looping AudioSource playing only while the listener is within the source's maxDistance
 * and its volume is above zero, and fades the volume toward BackFactor when the listener faces
 * away. Awake forces looping, picks a pitch and records the starting volume; Start finds the
 * listener transform for the base class; doUpdate, the base update override, adjusts volume and
 * then starts or stops the source through CheckLoopConditions.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioLoopHelper : DistanceBasedUpdate {

	[Range(0f, 0.5f)]
	public float PitchVariation;
	
	private AudioSource audioSource;
	protected static Vector3 ForwardVector = new Vector3(0f, 0f, 1f);
	
	private float startVolume;

	[Range(0f, 1f)]
	public float BackFactor = 1f;
	
	public AudioSource Audio {
		get { return audioSource; }
	}
	
	public float Volume {
		get { return startVolume; }
		set { startVolume = value; }
	}

	protected override float MaxDistance {
		get { return audioSource.maxDistance; }
	}

	private void Awake () {
		audioSource = GetComponent<AudioSource>();

		if (audioSource.enabled) {
			audioSource.Play ();
		}
		startVolume = audioSource.volume;

		audioSource.loop = true;
		audioSource.playOnAwake = false;
		// Pitch is picked once per instance; PitchVariation 0.1 gives a value from 0.9 to 1.1.
		audioSource.pitch = UnityEngine.Random.Range(1f-PitchVariation, 1f+PitchVariation);
		
		FastUpdateRate = 1f/15f;
		SlowUpdateRate = 0.2f;
	}

	protected virtual void Start() {
		UpdateListener();
	}

	public void UpdateListener() {
		// Find Audio Listener.
		foreach (Camera cam in Camera.allCameras) {
			AudioListener listener = cam.GetComponentInChildren<AudioListener> ();
			if (listener != null) {
				RefTransform = listener.transform;
				break;
			}
		}
	}
	
	protected override void OnEnable() {
		if (!audioSource.isPlaying) {
			audioSource.UnPause();
			// Distance-based updates are switched on only for sources with some 3D blend.
			EnableDistanceBasedUpdate = audioSource.spatialBlend > 0f;
		}

		base.OnEnable();
	}

	protected override void OnDisable() {
		audioSource.Pause();
		audioSource.Stop();
		
		base.OnDisable();
	}

	public static void CheckLoopConditions(AudioSource source, bool enable) {
		if (!source.loop)
			return;

		if (enable && !source.isPlaying) {
			if (source.clip != null) {
				// Starts at a random sample so copies of one loop are out of phase; a roll of 0.5
				// on a 44100-sample clip starts at sample 22050.
				source.timeSamples = Mathf.FloorToInt (UnityEngine.Random.value * source.clip.samples);
			}
			source.Play ();
		}
		else if (!enable && source.isPlaying) {
			source.Stop();
		}
	}
	
	protected override void doUpdate() {
		if (BackFactor < 1f && RefTransform != null) {
			Vector3 dir = RefTransform.position - transform.position;
			dir.Normalize ();
			// dir points from source to listener, so w is 1 when the listener faces away and 0
			// when facing the source; the target is then startVolume times BackFactor or times 1,
			// eased over time.
			var w = (Vector3.Dot (dir, RefTransform.rotation * ForwardVector) + 1f) / 2f;
			audioSource.volume = Mathf.Lerp (audioSource.volume, startVolume * Mathf.Lerp (1f, BackFactor, w), Time.unscaledDeltaTime * 8f);
		}
		else {
			// Snaps back without easing, so the Volume setter takes effect on the next update.
			audioSource.volume = startVolume;
		}

		CheckLoopConditions(audioSource,  CurrentDist<MaxDistance && audioSource.volume > 0f);
	}
}
