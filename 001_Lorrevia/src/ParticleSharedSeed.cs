/*
 * Gives every child particle system one shared random seed at Start, clearing and restarting each
 * so they emit the same random pattern. It replays them on each later enable.
 */
using UnityEngine;

public class ParticleSharedSeed : MonoBehaviour
{
	private ParticleSystem[] psList;

	void Start()
	{
		psList = GetComponentsInChildren<ParticleSystem>();
		if (psList == null || psList.Length <= 0)
			return;
		
		uint seed = (uint) Mathf.FloorToInt(UnityEngine.Random.value * 10000f);
        
		foreach (ParticleSystem ps in psList)
		{
			ps.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
			ps.randomSeed = seed;
			ps.Simulate(0, false, true);
			ps.Play(false);
		}
	}
	
	void OnEnable()
	{
		if (psList == null || psList.Length <= 0)
			return;

        foreach (ParticleSystem ps in psList)
        {
            ps.Play();
        }
	}
}
