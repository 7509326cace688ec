/*
 * Destroys its own GameObject in Awake when a random float falls below Probability.
 */
using UnityEngine;
using Lorrevia.Utils;

public class DestroyOnAwake : MonoBehaviour {
	[Range(0,1)]
	public float Probability = 0.5f;
	void Awake()
	{
		if (GameMath.Random.NextFloat () < Probability)
			Destroy (gameObject);
	}
}
