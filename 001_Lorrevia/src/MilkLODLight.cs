using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Light))]
public partial class MilkLODLight : MonoBehaviour
{
	public Vector3 ForwardVector = Vector3.forward;
	#region Member Fields
	private Light light;
	private float initialIntensity;
	private IEnumerator fadeCoroutine;
	private bool enable;
	private float currentValue;

	[Tooltip("Factor for distance calculation (Multiplied by the light range)")]
	public float CullRange = 8f;
	public float UpdateFPS = 10f;
	public float BackDistanceFactor = 0.3f;
	public bool UseLODBias = true;
	[Range(0f, 1f), Tooltip("Amount of LOD Bias applied (To ensure some items still appear even with heavy LOD biases)")]
	public float LODBiasFactor = 1f;
	public bool FadeLight = true;
	#endregion

	#region Constructors

	#endregion

	#region Properties

	#endregion

	#region ClassPrivates

	private void Awake()
	{
		light = GetComponent<Light>();
		initialIntensity = light.intensity;
	}

	private void OnEnable()
	{
		StartCoroutine(UpdateCullLight());
	}

	private IEnumerator UpdateCullLight()
	{
		for (; ; )
		{
			Transform camera = null;
			bool noCamera = camera == null;
			if (noCamera && Camera.main != null)
			{
				camera = Camera.main.transform;
				noCamera = (camera == null);
			}
			float distanceFactor = 0;
			if (!noCamera)
			{
				Vector3 cameraPosition = camera.position;
				Vector3 lightPosition = transform.position;
				float distance = Vector3.Distance(lightPosition, cameraPosition);
				bool inCameraFront = Vector3.Dot(camera.rotation * ForwardVector, lightPosition - cameraPosition) >= 0f;
				float lodDistance = inCameraFront ? distance : (distance / BackDistanceFactor);
				if (UseLODBias)
				{
					lodDistance = Mathf.Lerp(lodDistance, lodDistance / QualitySettings.lodBias, LODBiasFactor);
				}
				// The culling distance scales with the light range; e.g. range 5 times 8 gives 40.
				float cullRange = light.range * CullRange;
				enable = (lodDistance < cullRange);
				distanceFactor = lodDistance / cullRange;
				// A light faded to zero intensity is disabled, so a later fade in is detected.
				if (light.intensity <= 0f)
				{
					light.enabled = false;
				}
				if (light.enabled != enable)
				{
					if (FadeLight)
					{
						if (fadeCoroutine != null)
						{
							StopCoroutine(fadeCoroutine);
						}
						fadeCoroutine = DoFade();
						StartCoroutine(fadeCoroutine);
					}
					else
					{
						light.enabled = enable;
					}
				}
			}
			float time = Random.Range(0.9f, 1.1f) / UpdateFPS;
			// Enabled lights are checked ten times less often; disabled ones more than 2 or 4
			// times beyond the range wait 1.5 or 3 times longer.
			if(enable)
			{
				time *= 10;
			}
			else if(distanceFactor > 4)
			{
				time *= 3;
			}
			else if(distanceFactor > 2)
			{
				time *= 1.5f;
			}
			yield return new WaitForSeconds(time);
		}
	}

	private IEnumerator DoFade()
	{
		float lerpSpeed = 0f;
		float targetValue = enable ? 1 : 0;
		// Fade progress is a fraction of the intensity read in Awake, so the fade always returns
		// to that value.
		currentValue = light.intensity / initialIntensity;

		while (Mathf.Abs(currentValue - targetValue) > 0.01f)
		{
			currentValue = Mathf.SmoothDamp(currentValue, targetValue, ref lerpSpeed, 0.2f);
			light.intensity = currentValue * initialIntensity;
			light.enabled = light.intensity > 0;

			yield return null;
		}

		light.intensity = targetValue * initialIntensity;

		fadeCoroutine = null;
	}
	#endregion
}
