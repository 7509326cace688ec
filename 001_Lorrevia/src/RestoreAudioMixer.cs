/*
 * Moves AudioSources whose output group belongs to another AudioMixer onto the same-named group in
 * the shared static Mixer. The component version does this for its own source in Awake and then
 * removes itself. RestoreMixer does it for every source under a GameObject, inactive ones
 * included, and also gives sources with no group the Effects group. Mixer must be assigned before
 * either one runs.
 */
using UnityEngine;
using UnityEngine.Audio;
using Lorrevia.Utils;

// On Awake, sets an audiosource's output to the passed Audiomixer
[RequireComponent(typeof(AudioSource))]
public class RestoreAudioMixer : MonoBehaviour {
	/// <summary>
	/// Shared by every instance and by RestoreMixer; it is set only through the Mixer property.
	/// </summary>
	private static AudioMixer mixer;
	public static AudioMixer Mixer
	{
		get {return mixer; }
		set { mixer = value; }
	}

	void Awake () {
		// With no mixer, the method returns before Destroy, so the component stays on the object.
		if (mixer == null)
		{
			Debug.LogWarning ("Mixer not set! " + this.gameObject.GetHierarchy ());
			return;
		}
		var audioSource = GetComponent<AudioSource> ();
		if(audioSource != null) {
			var mixerGroup = audioSource.outputAudioMixerGroup;
			// Sources already routed to this mixer, or with no group at all, are left unchanged.
			if(mixerGroup != null && mixerGroup.audioMixer != mixer) {
				var matchingGroups = mixer.FindMatchingGroups (mixerGroup.name);
				// When more than one group matches, the first is used after a warning.
				if (matchingGroups.Length > 1)
				{
					Debug.LogWarning ("Found more than one matching mixer group! " + this.gameObject.GetHierarchy ());
				}
				if (matchingGroups.Length > 0)
				{
					audioSource.outputAudioMixerGroup = matchingGroups [0];
				} 
				else
				{
					Debug.LogWarning ("Couldn't find a matching mixer group! " + this.gameObject.GetHierarchy ());
				}
			}
		}
		// Removes only this component, leaving the AudioSource in place whether or not any
		// remapping happened.
		Destroy (this);
	}

	public static void RestoreMixer(GameObject gameObject)
	{
		// Passing true includes sources on inactive children.
		AudioSource[] audio = gameObject.GetComponentsInChildren<AudioSource> (true);

		foreach (AudioSource a in audio)
		{
            AudioMixerGroup mixerGroup = a.outputAudioMixerGroup;

            if (mixerGroup == null)
            {
                Debug.LogWarning("Audiosource doesn't have a mixer group! " + a.gameObject.GetHierarchy());

                // Ungrouped sources get the first Effects match, or stay unrouted when there is
                // none.
                var effects = mixer.FindMatchingGroups("Effects");

                if (effects.Length > 0)
                {
                    a.outputAudioMixerGroup = effects[0];
                }
                continue;
            }

            // Groups already on the shared mixer are skipped; all others are matched by name.
            if (mixerGroup.audioMixer != mixer)
			{
				var matchingGroups = mixer.FindMatchingGroups (mixerGroup.name);
				if (matchingGroups.Length > 1)
				{
					Debug.LogWarning ("Found more than one matching mixer group! " + a.gameObject.GetHierarchy ());
				}
				if (matchingGroups.Length > 0)
				{
					a.outputAudioMixerGroup = matchingGroups [0];
				} 
				else
				{
					Debug.LogWarning ("Couldn't find a matching mixer group! " + a.gameObject.GetHierarchy () + " " + mixerGroup.name);
				}
			}
		}
	}
}
