/*
 * Turns the game's graphics configuration into settings for post-processing, the camera, weather
 * and blur on this GameObject. The public ApplySettings fills a reused QualityOptions from the
 * global quality tier and the per-effect config values, or from fixed values in photo mode. The
 * private overload then writes each option into the PostProcessLayer, the volume's profile, the
 * WeatherScript singleton, the Camera, an optional blur component and a downsample component.
 * Start and OnSettingsChanged both rerun this whole path. If the layer, volume or profile is
 * missing, the overload returns before any effect is changed.
 */
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

internal class CameraEffects : MonoBehaviour
{
	public enum SkyboxReflectionQuality
	{
		Disabled = 0,
		Low = 1,
		Medium = 2,
		High = 3
	}

	public enum BloomQuality
	{
		Disabled = 0,
		Low = 1,
		Medium = 2,
		High = 3,
		VeryHigh = 4
	}

	public enum FakeBlurQuality
	{
		Disabled,
		Low,
		Medium,
		High
	}

	/// <summary>
	/// Chosen levels for each effect, filled by ApplySettings(bool) and read by
	/// ApplySettings(QualityOptions).
	/// </summary>
	protected class QualityOptions
	{
		public bool Vignette;

		public Config.AmbientOcclusionLevel AmbientOcclusion;

		public Config.MotionBlurQuality MotionBlur;

		public bool HDR;

		public SkyboxReflectionQuality SkyboxReflection;

		public BloomQuality Bloom;

		public Config.AntiAliasQuality AntiAlias;

		public Config.DepthOfFieldLevel DepthOfField;

		public bool Downsample;

		/// <summary>
		/// Only read when Downsample is true; otherwise it keeps whatever size an earlier call
		/// wrote.
		/// </summary>
		public Int2 DownsampleSize;

		public FakeBlurQuality FakeBlur;

		public bool SunlightCookie;
	}

	/// <summary>
	/// Created once and reused, so any field that a given path does not assign keeps its value from
	/// the previous call.
	/// </summary>
	protected QualityOptions settings;

	/// <summary>
	/// When false, the downsample component is disabled even if the settings request downsampling.
	/// </summary>
	public bool AllowDownsample = true;

	private void Awake()
	{
	}

	/// <summary>
	/// Photo mode forces tier 4, replaces the user's ambient occlusion, anti-aliasing and motion
	/// blur choices with fixed values, and renders at 1.5 times the screen size.
	/// </summary>
	public virtual void ApplySettings(bool photoMode = false)
	{
		if (settings == null)
		{
			settings = new QualityOptions();
		}

		// These two are reset on every call because the object is reused: only tier 0 turns the
		// cookie off, and only the block below turns downsampling on.
		settings.Downsample = false;
		settings.SunlightCookie = true;

		// A Quality value outside 0 to 4 matches no case, so bloom, HDR, vignette, fake blur and
		// reflection keep their previous values, or the field defaults on the first call.
		switch (photoMode ? 4 : Config.GlobalConfig.GraphicsConfig.Quality)
		{
			case 0:
				settings.Bloom             = BloomQuality.Disabled;
				settings.HDR               = false;
				settings.Vignette          = false;
				settings.FakeBlur          = FakeBlurQuality.Disabled;
				settings.SkyboxReflection  = SkyboxReflectionQuality.Disabled;
				settings.SunlightCookie    = false;
				break;
			case 1:
				settings.HDR               = false;
				settings.Bloom             = BloomQuality.Low;
				settings.Vignette          = false;
				settings.FakeBlur          = FakeBlurQuality.Low;
				settings.SkyboxReflection  = SkyboxReflectionQuality.Low;
				break;
			case 2:
				settings.Bloom             = BloomQuality.Medium;
				settings.HDR               = true;
				settings.FakeBlur          = FakeBlurQuality.Medium;
				settings.SkyboxReflection  = SkyboxReflectionQuality.Low;
				settings.Vignette          = true;
				break;
			case 3:
				settings.HDR               = true;
				settings.Bloom             = BloomQuality.High;
				settings.Vignette          = true;
				settings.FakeBlur          = FakeBlurQuality.High;
				settings.SkyboxReflection  = SkyboxReflectionQuality.Medium;
				break;
			case 4:
				settings.HDR               = true;
				settings.Bloom             = BloomQuality.VeryHigh;
				settings.Vignette          = true;
				settings.FakeBlur          = FakeBlurQuality.High;
				settings.SkyboxReflection  = SkyboxReflectionQuality.High;
				break;
		}

		settings.AmbientOcclusion = (Config.AmbientOcclusionLevel)(photoMode ? 4 : (int)Config.GlobalConfig.Instance.AmbientOcclusion);
		settings.AntiAlias        = (Config.AntiAliasQuality)(photoMode ? 2 : (int)Config.GlobalConfig.Instance.Antialiasing);
		settings.MotionBlur       = (Config.MotionBlurQuality)(photoMode ? 0 : (int)Config.GlobalConfig.Instance.MotionBlur);
		// Depth of field always follows the config, even in photo mode.
		settings.DepthOfField     = Config.GlobalConfig.Instance.DepthOfField;

		// Example: RenderSize 0.5 on a 1920x1080 screen gives 960x540. Photo mode gives 2880x1620
		// whatever RenderSize is.
		if (photoMode || Config.GlobalConfig.Instance.RenderSize != 1f)
		{
			settings.Downsample = true;

			float  renderSize = Config.GlobalConfig.Instance.RenderSize;

			if (photoMode)
			{
				settings.DownsampleSize = new Int2(Mathf.RoundToInt((float)Screen.width  * 1.50f),
			                                 	   Mathf.RoundToInt((float)Screen.height * 1.50f));
			}
			else
			{
				settings.DownsampleSize = new Int2(Mathf.RoundToInt((float)Screen.width  * renderSize),
			                                 	   Mathf.RoundToInt((float)Screen.height * renderSize));
			}
		}

		// The parameter of the overload shadows the field, so the overload only sees what is
		// passed here.
		ApplySettings(settings);
	}

	public void OnSettingsChanged()
	{
		ApplySettings();
	}

	private void Start()
	{
		ApplySettings();
	}

	/// <summary>
	/// PostProcessLayer and PostProcessVolume are looked up on this same GameObject, and each
	/// missing piece aborts the rest of the method.
	/// </summary>
	private void ApplySettings(QualityOptions settings)
	{
		PostProcessLayer postProcessLayer = GetComponent<PostProcessLayer>();

		if (postProcessLayer == null)
		{
			return;
		}

		PostProcessVolume postProcessVolume = GetComponent<PostProcessVolume>();
		if (postProcessVolume == null)
		{
			return;
		}

		PostProcessProfile profile = postProcessVolume.profile;
		if (profile == null)
		{
			return;
		}

		// An anti-aliasing value other than these four leaves the layer's current mode unchanged.
		switch (settings.AntiAlias)
		{
		case Config.AntiAliasQuality.Disabled:
			postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
			break;
		case Config.AntiAliasQuality.Low:
			postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
			break;
		case Config.AntiAliasQuality.Medium:
			postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
			break;
		case Config.AntiAliasQuality.High:
			postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.TemporalAntialiasing;
			postProcessLayer.temporalAntialiasing.motionBlending = 0.5f;
			break;
		}

		postProcessLayer.stopNaNPropagation = false;

		// With no WeatherScript instance, the reflection and sunlight cookie settings are simply
		// not applied.
		if (WeatherScript.Instance != null)
		{
			switch (settings.SkyboxReflection)
			{
				case SkyboxReflectionQuality.Disabled:
					WeatherScript.Instance.Reflection.enabled = false;
					break;
				case SkyboxReflectionQuality.Low:
					WeatherScript.Instance.Reflection.enabled = true;
					// Higher reflection quality lowers this value: 2, then 1, then 0.5.
					WeatherScript.Instance.ProbeUpdateInternal = 2f;
					break;
				case SkyboxReflectionQuality.Medium:
					WeatherScript.Instance.Reflection.enabled = true;
					WeatherScript.Instance.ProbeUpdateInternal = 1f;
					break;
				case SkyboxReflectionQuality.High:
					WeatherScript.Instance.Reflection.enabled = true;
					WeatherScript.Instance.ProbeUpdateInternal = 0.5f;
					break;
			}

			// Whenever reflection ends up enabled, the probe is rendered once right away, even if
			// it was already enabled before.
			if (WeatherScript.Instance.Reflection.enabled)
			{
				WeatherScript.Instance.Reflection.RenderProbe();
			}

			WeatherScript.Instance.SunlightCookie = settings.SunlightCookie;
		}

		// TryGetSettings only finds effects that the profile contains. Disabled only deactivates
		// bloom and leaves the parameters from the last level that was set.
		if (profile.TryGetSettings<Bloom>(out Bloom bloom))
		{
			bloom.active = (settings.Bloom != BloomQuality.Disabled);
			switch (settings.Bloom)
			{
			case BloomQuality.Low:
				bloom.diffusion.value = 2f;
				bloom.dirtIntensity.value = 0f;
				bloom.fastMode.value = true;
				break;
			case BloomQuality.Medium:
				bloom.diffusion.value = 4f;
				bloom.dirtIntensity.value = 0f;
				bloom.fastMode.value = false;
				break;
			case BloomQuality.High:
				bloom.diffusion.value = 7f;
				bloom.dirtIntensity.value = 9f;
				bloom.fastMode.value = false;
				break;
			case BloomQuality.VeryHigh:
				bloom.diffusion.value = 9f;
				bloom.dirtIntensity.value = 9f;
				bloom.fastMode.value = false;
				break;
			}
		}

		if (profile.TryGetSettings<ColorGrading>(out ColorGrading colorGrading))
		{
			// Color grading is switched on in every call, whatever the quality settings are.
			colorGrading.active = true;
		}

		if (profile.TryGetSettings<Vignette>(out Vignette vignette))
		{
			vignette.active = settings.Vignette;
		}

		if (profile.TryGetSettings<DepthOfField>(out DepthOfField depthOfField))
		{
			depthOfField.active = (settings.DepthOfField != Config.DepthOfFieldLevel.Disabled);
			// The scale stays at 1, so the focal lengths are used exactly as written.
			float scale = 1f;

			switch (settings.DepthOfField)
			{
			case Config.DepthOfFieldLevel.Low:
				depthOfField.kernelSize.value = KernelSize.Small;
				depthOfField.focalLength.value = 29f * scale;
				depthOfField.focusDistance.value = 5.27f;
				break;
			case Config.DepthOfFieldLevel.Medium:
				depthOfField.kernelSize.value = KernelSize.Medium;
				depthOfField.focalLength.value = 45f * scale;
				depthOfField.focusDistance.value = 5.27f;
				break;
			case Config.DepthOfFieldLevel.High:
				depthOfField.kernelSize.value = KernelSize.Large;
				depthOfField.focalLength.value = 57f * scale;
				depthOfField.focusDistance.value = 4.77f;
				break;
			case Config.DepthOfFieldLevel.VeryHigh:
				depthOfField.kernelSize.value = KernelSize.VeryLarge;
				depthOfField.focalLength.value = 57f * scale;
				depthOfField.focusDistance.value = 4.77f;
				break;
			}
		}

		if (profile.TryGetSettings<AmbientOcclusion>(out AmbientOcclusion ambientOcclusion))
		{
			// For Disabled, or any level not listed, the quality keeps its previous value and only
			// the active flag changes.
			ambientOcclusion.active = (settings.AmbientOcclusion != Config.AmbientOcclusionLevel.Disabled);
			switch (settings.AmbientOcclusion)
			{
			case Config.AmbientOcclusionLevel.High:
				ambientOcclusion.quality.value = AmbientOcclusionQuality.High;
				break;
			case Config.AmbientOcclusionLevel.VeryHigh:
				ambientOcclusion.quality.value = AmbientOcclusionQuality.Ultra;
				break;
			case Config.AmbientOcclusionLevel.Low:
				ambientOcclusion.quality.value = AmbientOcclusionQuality.Low;
				break;
			case Config.AmbientOcclusionLevel.Medium:
				ambientOcclusion.quality.value = AmbientOcclusionQuality.Medium;
				break;
			}
		}

		if (profile.TryGetSettings<MotionBlur>(out MotionBlur motionBlur))
		{
			// Sample count rises with the level: 4, 8, 12, then 16.
			motionBlur.active = (settings.MotionBlur != Config.MotionBlurQuality.Disabled);
			switch (settings.MotionBlur)
			{
			case Config.MotionBlurQuality.Low:
				motionBlur.sampleCount.value = 4;
				break;
			case Config.MotionBlurQuality.Medium:
				motionBlur.sampleCount.value = 8;
				break;
			case Config.MotionBlurQuality.High:
				motionBlur.sampleCount.value = 12;
				break;
			case Config.MotionBlurQuality.VeryHigh:
				motionBlur.sampleCount.value = 16;
				break;
			}
		}

		// The Camera is used without a null check, so this component expects one on the same
		// GameObject.
		Camera cam = GetComponent<Camera>();
		cam.allowHDR = settings.HDR;

		// The fake blur is optional; without it, the FakeBlur setting has no effect.
		SuperBlur.SuperBlurFake fakeBlur = GetComponent<SuperBlur.SuperBlurFake>();
		if (fakeBlur != null)
		{
			fakeBlur.enabled = (settings.FakeBlur != FakeBlurQuality.Disabled);
			switch (settings.FakeBlur)
			{
			case FakeBlurQuality.High:
				fakeBlur.kernelSize = SuperBlur.BlurKernelSize.Big;
				break;
			case FakeBlurQuality.Medium:
				fakeBlur.kernelSize = SuperBlur.BlurKernelSize.Medium;
				break;
			case FakeBlurQuality.Low:
				fakeBlur.kernelSize = SuperBlur.BlurKernelSize.Small;
				break;
			}
		}

		// The downsample component is added the first time it is needed, and after that this
		// method only enables or disables it and never removes it.
		CameraDownsampleEffect cameraDownsampleEffect = GetComponent<CameraDownsampleEffect>();
		if (AllowDownsample && settings.Downsample)
		{
			if (cameraDownsampleEffect == null)
			{
				cameraDownsampleEffect = gameObject.AddComponent<CameraDownsampleEffect>();
			}

			// The size is set and UpdateValues called before the component is enabled, so it
			// starts with the new dimensions.
			cameraDownsampleEffect.Width  = settings.DownsampleSize.x;
			cameraDownsampleEffect.Height = settings.DownsampleSize.y;
			cameraDownsampleEffect.UpdateValues();
			cameraDownsampleEffect.enabled = true;
		}
		else if (cameraDownsampleEffect != null)
		{
			cameraDownsampleEffect.enabled = false;
		}
	}
}
