/*
 * Replays the sibling AudioGroup at random intervals between TimeMin and TimeMax seconds while
 * enabled, skipping a play when the main camera is beyond the source's maxDistance. A single
 * coroutine handle stops Start and OnEnable from both starting it, and OnDisable stops and clears
 * it.
 */
using UnityEngine;
using System.Collections;
using Lorrevia.Utils;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(AudioGroup))]
public class AudioGroupRandom : MonoBehaviour {
	
	public float TimeMin = 4f;
	public float TimeMax = 6f;
	
	private AudioGroup aGroup;
	private float distSq;
	
	private Coroutine coroutine;
	
	private void Awake() {
		aGroup = GetComponent<AudioGroup>();
		coroutine = null;
	}
	
	private void Start() {
		// Start runs after every Awake, so the group's audio source is set by now.
		OnEnable();
	}
	
	private void OnEnable() {
		if (aGroup != null && aGroup.Audio != null && coroutine == null ) {
			// Squared once so the loop compares with sqrMagnitude; maxDistance changes after
			// enabling are not picked up.
			distSq = aGroup.Audio.maxDistance;
			distSq *= distSq;

			coroutine = StartCoroutine(RandomPlay());
		}
	}
	
	private void OnDisable() {
		if (coroutine != null)
			StopCoroutine(coroutine);
		coroutine = null;
	}
	
	IEnumerator RandomPlay() 
	{ 		
		Camera cam = null;
		while (true) 
		{
			// The camera is looked up only after this check, so the first sound comes after one
			// full wait.
			if (cam != null) 
			{
				// If too far from camera don't play. 
				if ((transform.position - cam.transform.position).sqrMagnitude < distSq)
					aGroup.Play();
			}
			
			// Clamped in place each pass; TimeMin 0 and TimeMax -1 become 0.1 and 0.1.
			TimeMin = Mathf.Max(0.1f, TimeMin);
			TimeMax = Mathf.Max(TimeMin, TimeMax);
			
			if (cam == null)
				cam = Camera.main;
			yield return new WaitForSeconds(GameMath.Random.NextFloat(TimeMin,TimeMax));
		}
	}
}
