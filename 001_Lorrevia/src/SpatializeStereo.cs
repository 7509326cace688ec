/*
 * Gives its AudioSource the jukebox's shared audio settings in Awake. Each LateUpdate it moves the
 * object onto the main camera's AudioListener, matching position and rotation.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SpatializeStereo : MonoBehaviour {
	
	private AudioListener listener;

	void Awake()
	{
		var audio = GetComponent<AudioSource> ();
		JukeboxScript.ApplyAudioSettings (audio);
	}

	void LateUpdate () {
		if (listener == null) listener = Camera.main.GetComponentInChildren<AudioListener>();
		if (listener != null) {
			transform.position = listener.transform.position;
			transform.rotation = listener.transform.rotation;//for SpatializeStereo
		}
	}
}
