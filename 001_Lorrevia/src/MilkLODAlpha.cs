using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class MilkLODAlpha : MonoBehaviour
{
	#region Member Fields
	private float alpha;
	private Renderer renderer;
	private float initialAlpha;
	private Material material;
	private IEnumerator fadeCoroutine;
	private bool enable;
	private float currentValue;

	[Tooltip("Distance calculation")]
	public float CullRange = 8f;
	public float UpdateFPS = 10f;
	public float BackDistanceFactor = 0.3f;
	public bool UseLODBias = true;
	[Range(0f, 1f), Tooltip("Amount of LOD Bias applied (To ensure some items still appear even with heavy LOD biases)")]
	public float LODBiasFactor = 1f;
	public bool FadeAlpha = true;
	#endregion

	#region Constructors

	#endregion

	#region Properties

	#endregion

	#region ClassPrivates

	private void Awake()
	{
		renderer = GetComponent<Renderer>();
		// renderer.material gives this object its own material instance, so fading does not change
		// shared materials.
		material = renderer.material;
		this.alpha = this.initialAlpha = material.color.a;
	}

	private void OnEnable()
	{
		StartCoroutine(UpdateCull());
	}

	private IEnumerator UpdateCull()
	{
		for (; ; )
		{
			Camera camera = null;
			if (camera == null)
			{
				camera = Camera.main;
			}
			if (camera != null)
			{
				Vector3 cameraPosition = camera.transform.position;
				Vector3 objectPosition = transform.position;
				float distance = Vector3.Distance(objectPosition, cameraPosition);
				bool inCameraFront = Vector3.Dot(camera.transform.forward, objectPosition - cameraPosition) >= 0f;
				float lodDistance = inCameraFront ? distance : (distance / BackDistanceFactor);
				if (UseLODBias)
				{
					lodDistance = Mathf.Lerp(lodDistance, lodDistance / QualitySettings.lodBias, LODBiasFactor);
				}
				enable = (lodDistance < CullRange);
				// Once fully faded out the renderer is hidden, so the enabled state no longer
				// matches and a fade in can start.
				if (alpha <= 0f)
				{
					renderer.enabled = false;
				}
				if (renderer.enabled != enable)
				{
					if (FadeAlpha)
					{
						// Only one fade runs at a time; a new one continues from the current
						// alpha.
						if (fadeCoroutine != null)
						{
							StopCoroutine(fadeCoroutine);
						}
						fadeCoroutine = DoFade();
						StartCoroutine(fadeCoroutine);
					}
					else
					{
						renderer.enabled = enable;
					}
				}
			}
			yield return new WaitForSeconds(Random.Range(0.9f, 1.1f) / UpdateFPS);
	    }
	}

	private IEnumerator DoFade()
	{
		float lerpSpeed = 0f;
		float targetValue = enable ? 1 : 0;
		// Progress is stored as a fraction of the initial alpha, so the target is 0 or 1.
		currentValue = this.alpha / initialAlpha;

		while (Mathf.Abs(currentValue - targetValue) > 0.01f)
		{
			currentValue = Mathf.SmoothDamp(currentValue, targetValue, ref lerpSpeed, 0.2f);
			alpha = currentValue * initialAlpha;

			Color newColor = material.color;
			newColor.a = alpha;
			material.color = newColor;
            // The renderer is hidden whenever alpha reaches zero and shown as soon as it rises.
            renderer.enabled = alpha > 0;

			yield return null;
		}

		// The last step snaps to the exact target, because the loop ends within 0.01 of it.
		alpha = targetValue * initialAlpha;
		Color finalColor = material.color;
		finalColor.a = alpha;
		material.color = finalColor;

		fadeCoroutine = null;
	}
	#endregion
}
