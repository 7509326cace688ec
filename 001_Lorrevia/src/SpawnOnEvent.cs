/*
 * Instantiates one randomly picked prefab at this object's position on each lifecycle event whose
 * flag is set.
 */
using UnityEngine;

public class SpawnOnEvent : MonoBehaviour
{
	#region SPAWN CONDITIONS
	public bool AwakeEvent;
	public bool StartEvent;
	public bool EnableEvent;
	public bool DisableEvent;
	public bool DestroyEvent;
	#endregion

	
	#region PREFAB POOL
	public GameObject[] Prefabs;
	#endregion

	
	#region UNITY METHODS
	private void Awake()
	{
		if(AwakeEvent)
		{
			spawnPrefab();
		}
	}
	private void OnEnable()
	{
		if(EnableEvent)
		{
			spawnPrefab();
		}
	}
	private void OnDisable()
	{
		if(DisableEvent)
		{
			spawnPrefab();
		}
	}
	private void OnDestroy()
	{
		// The quit flag stops spawning during application shutdown, when `OnDestroy` also runs.
		if(DestroyEvent && !quitting)
		{
			spawnPrefab();
		}
	}
	private void Start()
	{
		if(StartEvent)
		{
			spawnPrefab();
		}
	}
	bool quitting = false;
	private void OnApplicationQuit()
	{
		quitting = true;
	}
	#endregion

	
	#region SPAWN PREFAB
	private void spawnPrefab()
	{
		if(Prefabs == null || Prefabs.Length <= 0)
		{
			return;
		}
		// The picked entry may be null, and that case is skipped.
		GameObject selected = Lorrevia.Utils.GameMath.PickOne(Prefabs);
		if(selected == null)
		{
			return;
		}
		GameObject spawn = Instantiate(selected);
		spawn.transform.position = transform.position;
	}
	#endregion
}
