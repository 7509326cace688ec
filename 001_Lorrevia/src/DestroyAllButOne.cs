/*
 * At Start, keeps one randomly chosen child active and deactivates every other child; none are
 * destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class DestroyAllButOne : MonoBehaviour {

	// Use this for initialization
	void Start () {
		if (transform.childCount < 2)
			return;
		// Maps Random.value onto a child index. For example, with 3 children a value of 0.3 lerps
		// to 0.6 and rounds to index 1.
		var keepIndex = Mathf.RoundToInt (Mathf.Lerp(0, transform.childCount - 1, Random.value));
		var toDestory = new List<Transform> (transform.childCount - 1);
		for (int i = 0; i < transform.childCount; i++) {
			if (i == keepIndex)
				continue;
			toDestory.Add (transform.GetChild (i));
		}
		for (int i = 0; i < toDestory.Count; i++) {
			toDestory [i].gameObject.SetActive (false);
		}
	}
}
