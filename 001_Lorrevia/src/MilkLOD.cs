using System;
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class MilkLOD : MonoBehaviour
{
	private Vector3 boundingOffset;
	#region Member Fields

	/// <summary>
	/// Each group's objects are active only while the computed distance is below that group's
	/// Distance; groups are checked independently.
	/// </summary>
	public List<MilkLODGroup> Groups;
	public float UpdateFPS = 15f;
	public float BackDistanceFactor = 0.3f;
	public bool UseLODBias = true;
	[Range(0f, 1f), Tooltip("Amount of LOD Bias applied (To ensure some items still appear even with heavy LOD biases)")]
	public float LODBiasFactor = 1f;
	[Range(1f, 10f), Tooltip("Update FPS can be lowered if the object is far. This value tells the maximum reduction. A value of 4 means the minimum FPS will be 4 times lower than default")]
	public float MaxExtraWait = 1.5f;
	[Tooltip("Calculates the center of the LOD according to the averaged bounds of the meshes")]
	public bool AlwaysCenterOnPivot = false;
	private float boundingDistance;
	#endregion

	#region Constructors

	#endregion

	#region Properties

	/// <summary>
	/// Radius of the renderer bounds in local units; CalculateDistance scales it by the transform's
	/// lossy scale.
	/// </summary>
	public float BoundingDistance
	{
		get
		{
			return boundingDistance;
		}
	}

	#endregion

	#region ClassPrivates

	private void Awake()
	{
	}

	private void Start()
	{
		// Inactive children are included so objects switched off by this component still count
		// toward the bounds.
		Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
		if (!AlwaysCenterOnPivot)
		{
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			bool foundRenderer = false;
			for (int i = 0; i < renderers.Length; i++)
			{
				Renderer renderer = renderers[i];
				// Particle renderers are skipped, so spread-out particle bounds do not enlarge the
				// LOD radius.
				if (renderer is ParticleSystemRenderer)
				{
					continue;
				}
				foundRenderer = true;
				Bounds bounds = renderer.bounds;
				min = Vector3.Min(min, bounds.min);
				max = Vector3.Max(max, bounds.max);
			}
			Vector3 extents = (max - min) * 0.5f;
			Vector3 center = min + extents;
			// With no mesh renderer the min/max stay at the float extremes, so a unit radius on
			// the pivot is used instead.
			if (foundRenderer)
			{
				boundingDistance = extents.magnitude / Math.Max(1E-07f, transform.lossyScale.magnitude / SquareRoot3);
				boundingOffset = center - transform.position;
			}
			else
			{
				boundingOffset = Vector3.zero;
				boundingDistance = 1f;
			}
		}
		else
		{
			Bounds combinedBounds = new Bounds(transform.position, new Vector3(0.001f, 0.001f, 0.001f));
			for (int j = 0; j < renderers.Length; j++)
			{
				Renderer renderer = renderers[j];
				if (renderer is ParticleSystemRenderer)
				{
					continue;
				}
				combinedBounds.Encapsulate(renderer.bounds);
			}
			// Radius reaches the far corner of the bounds as seen from the pivot, so the pivot
			// sphere covers every renderer.
			boundingDistance = Vector3.Magnitude(GameMath.VectorAbs(combinedBounds.center - transform.position) + combinedBounds.extents) / Math.Max(1E-07f, transform.lossyScale.magnitude / SquareRoot3);
		}
	}

	private void OnEnable()
	{
		StartCoroutine(UpdateCullLOD());
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}

	public static void ForceUpdateLODs()
	{
		SceneUtils.BroadcastAll("OnForceUpdateLOD");
	}

	public void OnForceUpdateLOD()
	{
		Transform camera = null;
		float distanceFactor;
		UpdateLOD(ref camera, out distanceFactor);
	}

	/// <summary>
	/// Returns false only when every group has been removed, which ends the update coroutine.
	/// </summary>
	private bool UpdateLOD(ref Transform camera, out float distanceFactor)
	{
		bool noCamera = camera == null;
		if (noCamera && Camera.main != null)
		{
			camera = Camera.main.transform;
			noCamera = (camera == null);
		}
		distanceFactor = 1f;
		if (!noCamera)
		{
			float lodDistance = CalculateDistance(camera);
			distanceFactor = MaxExtraWait;
			int count = Groups.Count;
			for (int i = 0; i < count; i++)
			{
				MilkLODGroup milkLODGroup = Groups[i];
				bool inRange = lodDistance < milkLODGroup.Distance;
				// Ratio of distance to the nearest group threshold; e.g. 40 against a Distance of
				// 10 gives 4, clamped to MaxExtraWait.
				distanceFactor = Math.Min(distanceFactor, lodDistance / milkLODGroup.Distance);
				int objectCount = milkLODGroup.gameObjects.Count;
				for (int j = 0; j < objectCount; j++)
				{
					GameObject gameObject = milkLODGroup.gameObjects[j];
					if (gameObject == null)
					{
						// Destroyed objects are dropped, and the index and count step back so the
						// next entry is not skipped.
						milkLODGroup.gameObjects.RemoveAt(j--);
						objectCount--;
						if (milkLODGroup.gameObjects.Count == 0)
						{
							Groups.RemoveAt(i--);
							count--;
							if (Groups.Count == 0)
							{
								return false;
							}
						}
					}
					else if (gameObject.activeSelf != inRange)
					{
						gameObject.SetActive(inRange);
					}
				}
			}
			// Nearby objects never wait less than the base interval.
			distanceFactor = Math.Max(distanceFactor, 1f);
		}
		return true;
	}

	private IEnumerator UpdateCullLOD()
	{
		// The first check waits for end of frame so Start has set the bounding values.
		yield return SceneUtils.WaitForEndOfFrame;
		Transform camera = null;
		for (; ; )
		{
			float distanceFactor;
			if (!UpdateLOD(ref camera, out distanceFactor))
			{
				break;
			}
			// The random factor of ±10% spreads many instances over different frames.
			float time = Random.Range(0.9f, 1.1f) * distanceFactor / UpdateFPS;
			yield return new WaitForSeconds(time);
		}
		yield break;
	}

	public float CalculateDistance(Transform camera)
	{
		Transform transform = base.transform;
		Vector3 position = camera.position;
		Vector3 objectCenter = transform.position + boundingOffset;
		Vector3 toObject = objectCenter - position;
		float cameraDistance = toObject.magnitude;
		// Dividing by sqrt(3) makes a unit scale (magnitude sqrt(3)) count as 1; the floor
		// prevents division by zero.
		float scale = Math.Max(1E-07f, transform.lossyScale.magnitude / SquareRoot3);
		cameraDistance -= boundingDistance * scale;
		if (cameraDistance <= 0f)
		{
			return 0f;
		}
		// Objects up to slightly behind the view direction count as in front; others appear
		// farther by dividing by BackDistanceFactor, e.g. 3 / 0.3 = 10.
		bool inCameraFront = Vector3.Dot(camera.forward, toObject.normalized) >= -0.3f;
		float lodDistance = inCameraFront ? cameraDistance : (cameraDistance / BackDistanceFactor);
		if (UseLODBias)
		{
			// Full bias divides the distance by lodBias; LODBiasFactor 0 ignores it.
			lodDistance = Mathf.Lerp(lodDistance, lodDistance / QualitySettings.lodBias, LODBiasFactor);
		}
		// The distance is returned in local units so it compares with unscaled group Distances.
		lodDistance /= scale;
		return lodDistance;
	}

	private static float SquareRoot3 = (float)Math.Sqrt(3.0);
	#endregion

	[Serializable]
	public class MilkLODGroup
	{
		public List<GameObject> gameObjects;
		public float Distance = 10f;
	}
}
