/*
 * Fades a set of lights, emissive materials and particle systems between day and night, driven by
 * WeatherScript. Awake records full colors, prepares per-object emission overrides and switches
 * everything off. Start applies the current IsNight value and listens to OnSpotChange. Each change
 * runs a coroutine that waits a random delay and then interpolates an intensity between 0 and 1,
 * which setLights uses to scale every stored color. Disabling snaps to the target state, and
 * destroying unsubscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NightLightsView : MonoBehaviour
{
	[Header("Night Lights Properties")]
	public Light[] NightLights;
	/// <summary>
	/// These are full-intensity colors captured in Awake, and setLights lerps from black toward
	/// them, so they must be read before any dimming.
	/// </summary>
	private Color[] lightColors;
	public Material[] NightEmissiveMaterials;
	private Material[] emissiveMaterials;
	private MaterialPropertyBlock[] emissiveBlocks;
	private Color[] emissiveColors;
	public ParticleSystem[] NightParticles;
	public bool IsWall;
	public bool UseMaterialPropertyBlock;

	private float lightIntensity;
	/// <summary>
	/// This field is shared by all instances, and every Awake assigns it the same property ID.
	/// </summary>
	private static int emissionHash;
	private MeshRenderer[] renderers;
	private Coroutine lightSmoothCoroutine;

	protected virtual void Awake()
	{
		if (NightLights != null && NightLights.Length > 0)
		{
			lightColors = new Color[NightLights.Length];
			for (int i = 0; i < NightLights.Length; i++)
			{
				lightColors[i] = NightLights[i].color;
			}
		}

		if (NightEmissiveMaterials != null && NightEmissiveMaterials.Length > 0)
		{
			emissionHash = Shader.PropertyToID("_EmissionColor");
			if (UseMaterialPropertyBlock) {
				// Property blocks leave renderers on the shared material asset, so setLights can
				// still find those renderers by sharedMaterial.
				emissiveBlocks = new MaterialPropertyBlock[NightEmissiveMaterials.Length];
			} else {
				emissiveMaterials = new Material[NightEmissiveMaterials.Length];
			}
			emissiveColors = new Color[NightEmissiveMaterials.Length];
			for (int i = 0; i < NightEmissiveMaterials.Length; i++)
			{
				emissiveColors[i] = NightEmissiveMaterials[i].GetColor(emissionHash);
				if (UseMaterialPropertyBlock) {
					emissiveBlocks[i] = new MaterialPropertyBlock();
				} else {
					// The copy lets emission change without altering the shared asset or other
					// objects that use it.
					emissiveMaterials[i] = new Material(NightEmissiveMaterials[i]);
					if (IsWall) {
						emissiveMaterials[i].EnableKeyword("_FARM_WALL");
					}
				}
			}

			renderers = GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer renderer in renderers)
			{
				for (int i = 0; i < NightEmissiveMaterials.Length; i++)
				{
					// Renderers are switched to the copy only in copy mode; in block mode they
					// keep the original shared material.
					if (renderer.sharedMaterial == NightEmissiveMaterials[i] && !UseMaterialPropertyBlock) {
						renderer.material = emissiveMaterials[i];
					}
				}
			}
		}

		setLights(0);
	}

	protected virtual void OnDestroy()
	{
		UnsubscribeWeather();
	}

	protected virtual void Start()
	{
		SubscribeWeather();
	}

	private void setLights(float intensity)
	{
		// Lights
		lightIntensity = intensity;
		if (NightLights != null)
		{
			for (int i = 0; i < NightLights.Length; i++)
			{
				NightLights[i].color = Color.Lerp(Color.black, lightColors[i], intensity);
				// Lights near zero are switched off entirely; at intensity 0.005, for example, the
				// light is off rather than left on with a black color.
				NightLights[i].gameObject.SetActive(intensity > 0.01f);
			}
		}

		// Emissive Materials Property Block
		if (emissiveBlocks != null) {
			foreach (Renderer renderer in renderers)
			{
				for (int i = 0; i < NightEmissiveMaterials.Length; i++)
				{
					if (renderer.sharedMaterial == NightEmissiveMaterials[i])
					{
						renderer.GetPropertyBlock(emissiveBlocks[i]);
						emissiveBlocks[i].SetColor(emissionHash, Color.Lerp(Color.black, emissiveColors[i], intensity));
						renderer.SetPropertyBlock(emissiveBlocks[i]);
						break;
					}
				}
			}
		}

		// Emissive Materials
		if (emissiveMaterials != null) {
			for (int i = 0; i < NightEmissiveMaterials.Length; i++)
			{
				emissiveMaterials[i].SetColor(emissionHash, Color.Lerp(Color.black, emissiveColors[i], intensity));
			}
		}

		// Particles
		if (NightParticles != null) {
			foreach (var particle in NightParticles)
			{
				if (intensity > 0f) {
					particle.Play();
				} else {
					particle.Stop();
				}
			}
		}
	}

	protected void setLights(bool enabled)
	{
		setLights(enabled ? 1f : 0f);
	}

	IEnumerator setLightsSmooth(bool enabled)
	{
		// A start delay of 0 to 1.5 seconds and a duration of 0.5 to 1 second stagger objects, so
		// they do not all switch in the same frame.
		yield return new WaitForSeconds(Mathf.Lerp(0.0f, 1.5f, UnityEngine.Random.value));

		var startTime = UnityEngine.Time.time;
		var length = Mathf.Lerp(0.5f, 1f, UnityEngine.Random.value);

		while (UnityEngine.Time.time - startTime < length)
		{
			yield return new WaitForEndOfFrame();
			// When enabling with a length of 0.8 and 0.2 s elapsed, progress is 0.25 and the
			// intensity is 0.25.
			float progress = Mathf.Clamp01((UnityEngine.Time.time - startTime) / length);
			setLights(Mathf.Lerp(enabled ? 0f : 1f, enabled ? 1f : 0f, progress));
		}

		// The fade ends on exactly 0 or 1, so the equality test in Instance_OnSpotChange can match
		// afterwards.
		setLights(enabled);
		lightSmoothCoroutine = null;
	}

	private void Instance_OnSpotChange(int spot)
	{
		// A coroutine cannot start on an inactive object, so the state is applied at once.
		if (!gameObject.activeInHierarchy) {
			setLights(WeatherScript.Instance.IsNight);
			return;
		}
		if (lightSmoothCoroutine != null) {
			StopCoroutine(lightSmoothCoroutine);
		}
		// The fade is skipped when already at the target, since lightIntensity holds an exact 0 or
		// 1 after any completed change.
		if (lightIntensity == (WeatherScript.Instance.IsNight ? 1 : 0)) {
			return;
		}
		lightSmoothCoroutine = StartCoroutine(setLightsSmooth(WeatherScript.Instance.IsNight));
	}

	private void OnDisable()
	{
		// Stopping mid-fade would leave a partial intensity, so the target state is applied first.
		if (lightSmoothCoroutine != null) {
			if (WeatherScript.Instance != null) {
				setLights(WeatherScript.Instance.IsNight);
			}
			StopCoroutine(lightSmoothCoroutine);
			lightSmoothCoroutine = null;
		}
	}

	private void SubscribeWeather()
	{
		bool hasNightLights = NightLights != null && NightLights.Length > 0;
		bool hasEmissiveMaterials = NightEmissiveMaterials != null && NightEmissiveMaterials.Length > 0;
		if (hasNightLights || hasEmissiveMaterials) {
			if (WeatherScript.Instance != null) {
				setLights(WeatherScript.Instance.IsNight);
				WeatherScript.Instance.OnSpotChange += Instance_OnSpotChange;
			}
		}
	}

	private void UnsubscribeWeather()
	{
		if (WeatherScript.Instance != null) {
			WeatherScript.Instance.OnSpotChange -= Instance_OnSpotChange;
		}
	}
}
