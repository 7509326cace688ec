/*
 * Lets the player edit the advanced video options held in Config.GlobalConfig.Instance. Awake
 * finds the controls under children whose names end with the tag strings. Start fills the
 * selectors and sliders from the current config and attaches listeners that only raise
 * pendingChanges. ActionApply copies every control back into the config, applies and saves it,
 * broadcasts OnSettingsChanged and clears the flag. ActionBack asks before discarding when the
 * flag is set, and nothing reaches the config until ActionApply runs.
 */
using System;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Settings Screen for advanced video configurations.
/// </summary>
public class SettingsVideoAdvancedScreen : MilkPanel
{
	// The child name suffixes for the settings.
	public string AntialiasingTag;
	public string AmbientOcclusionTag;
	public string DepthOfFieldTag;
	public string MotionBlurTag;
	public string RenderSizeTag;
	public string LockCursorTag;
    public string FramerateTag;
    public string BGFramerateTag;

	// Settings selectors
	private MilkUISelector lockCursorToggle;
	private MilkUISelector aaSelector;
	private MilkUISelector aoSelector;
	private MilkUISelector motionBlurSelector;
	private MilkUISelector dofSelector;
	private MilkUISelector renderSizeSelector;
    /// <summary>
    /// The sliders are looked up anywhere beneath their tagged child, while the selectors must sit
    /// on the tagged child itself.
    /// </summary>
    private UISliderEx fpsSlider;
    private UISliderEx bgFramerateSlider;

	// The pending changes to save.
	private bool pendingChanges;

	// Render Size constants
	private const int RENDERSIZE_MIN = 20;
	private const int RENDERSIZE_MAX = 120;
	private const int RENDERSIZE_STEP = 5;

	/// <summary>
	/// Awake this instance and grab all required components.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		this.lockCursorToggle = this.gameObject.GetChildWithSuffix(LockCursorTag).GetComponent<MilkUISelector>();
		this.aoSelector = this.gameObject.GetChildWithSuffix(AmbientOcclusionTag).GetComponent<MilkUISelector>();
		this.dofSelector = this.gameObject.GetChildWithSuffix(DepthOfFieldTag).GetComponent<MilkUISelector>();
		this.motionBlurSelector = this.gameObject.GetChildWithSuffix(MotionBlurTag).GetComponent<MilkUISelector>();
		this.aaSelector = this.gameObject.GetChildWithSuffix(AntialiasingTag).GetComponent<MilkUISelector>();
		this.renderSizeSelector = this.gameObject.GetChildWithSuffix(RenderSizeTag).GetComponent<MilkUISelector>();

        GameObject fpsObject = this.gameObject.GetChildWithSuffix(FramerateTag);
        this.fpsSlider = fpsObject.GetComponentInChildren<UISliderEx>();

        GameObject bgfObject = this.gameObject.GetChildWithSuffix(BGFramerateTag);
        this.bgFramerateSlider = bgfObject.GetComponentInChildren<UISliderEx>();

        // Both sliders move in steps of 5; the foreground framerate runs from 30 to 200 and the
        // background one from 20 to 200.
        if (this.fpsSlider != null)
        {
            this.fpsSlider.minValue = 30;
            this.fpsSlider.maxValue = 200;
            this.fpsSlider.step = 5;
        }

        if (this.bgFramerateSlider != null)
        {
            this.bgFramerateSlider.minValue = 20;
            this.bgFramerateSlider.maxValue = 200;
            this.bgFramerateSlider.step = 5;
        }
	}

	/// <summary>
	/// Raises the start event.
	/// </summary>
	public override void Start()
	{
		base.Start();
		// Where a listener is added, the control is given its config value first, so the starting
		// value is in place before any change callback is attached.
		this.GetAmbientOcclusion();
		this.lockCursorToggle.MakeToggle();
		this.lockCursorToggle.Toggle = Config.GlobalConfig.Instance.LockCursor;
		this.lockCursorToggle.onValueChanged.AddListener((int newValue) => { this.valueChanged(newValue); });

		this.GetRenderSize();
		this.GetAntialias();
		this.GetMotionBlur();
		this.GetDOF();

        // This listener is attached to the inner Slider component and receives the raw float
        // value.
        fpsSlider.value = Config.GlobalConfig.Instance.TargetFramerate;
        fpsSlider.Slider.onValueChanged.AddListener((float newValue) => { this.valueChanged(newValue); });

        bgFramerateSlider.value = Config.GlobalConfig.Instance.BGFramerate;
        bgFramerateSlider.Slider.onValueChanged.AddListener((float newValue) => { this.valueChanged(newValue); });
	}

	/// <summary>
	/// Sets up the available Ambient Occlusion settings.
	/// </summary>
	private void GetAmbientOcclusion()
	{
		this.aoSelector.Options.Clear();
		this.aoSelector.Options.Add(Localization.Get("Disabled"));
		this.aoSelector.Options.Add(Localization.Get("Low"));
		this.aoSelector.Options.Add(Localization.Get("Medium"));
		this.aoSelector.Options.Add(Localization.Get("High"));
		this.aoSelector.Options.Add(Localization.Get("VeryHigh"));
		// The option order must match the config enum, because the position is cast straight to
		// and from it: index 0 is Disabled and 4 is VeryHigh.
		this.aoSelector.Value = (int)Config.GlobalConfig.Instance.AmbientOcclusion;
		this.aoSelector.Refresh();

		this.aoSelector.onValueChanged.AddListener((int newValue) => { this.valueChanged(newValue); });
	}

	/// <summary>
	/// Sets up the available Motion Blur settings.
	/// </summary>
	private void GetMotionBlur()
	{
		this.motionBlurSelector.Options.Clear();
		this.motionBlurSelector.Options.Add(Localization.Get("Disabled"));
		this.motionBlurSelector.Options.Add(Localization.Get("Low"));
		this.motionBlurSelector.Options.Add(Localization.Get("Medium"));
		this.motionBlurSelector.Options.Add(Localization.Get("High"));
		this.motionBlurSelector.Options.Add(Localization.Get("VeryHigh"));
		this.motionBlurSelector.Value = (int)Config.GlobalConfig.Instance.MotionBlur;
		this.motionBlurSelector.Refresh();
	}

	/// <summary>
	/// Sets up the available Render Size settings.
	/// </summary>
	private void GetRenderSize()
	{
		this.renderSizeSelector.Options.Clear();
		for (int i = RENDERSIZE_MIN; i <= RENDERSIZE_MAX; i += RENDERSIZE_STEP)
		{
			this.renderSizeSelector.Options.Add(i.ToString() + "%");
		}

		float currentRenderSize = Config.GlobalConfig.Instance.RenderSize;
		// Converts the stored fraction to an option index: 0.75 gives (75 - 20) / 5 = 11, the 75%
		// option; 1.5 would give 26, past the last index 20, so it is clamped to 120%.
		int currentRenderSizeIndex = Mathf.RoundToInt((currentRenderSize * 100f - RENDERSIZE_MIN) / RENDERSIZE_STEP);
		if (currentRenderSizeIndex >= this.renderSizeSelector.Options.Count)
		{
			this.renderSizeSelector.Value = this.renderSizeSelector.Options.Count - 1;
		}
		else
		{
			this.renderSizeSelector.Value = currentRenderSizeIndex;
		}

		this.renderSizeSelector.Refresh();
		this.renderSizeSelector.onValueChanged.AddListener((int newValue) => { this.valueChanged(newValue); });
	}

	/// <summary>
	/// Sets up the available Antialiasing settings.
	/// </summary>
	private void GetAntialias()
	{
		this.aaSelector.Options.Clear();
		this.aaSelector.Options.Add(Localization.Get("Disabled"));
		this.aaSelector.Options.Add(Localization.Get("Low"));
		this.aaSelector.Options.Add(Localization.Get("Medium"));
		this.aaSelector.Options.Add(Localization.Get("High"));
		// Antialiasing offers four levels, so only indexes 0 to 3 map onto the config enum here.
		this.aaSelector.Value = (int)Config.GlobalConfig.Instance.Antialiasing;
		this.aaSelector.Refresh();

		this.aaSelector.onValueChanged.AddListener((int newValue) => { this.valueChanged(newValue); });
	}

	/// <summary>
	/// Sets up the available Depth Of Field settings.
	/// </summary>
	private void GetDOF()
	{
		this.dofSelector.Options.Clear();
		this.dofSelector.Options.Add(Localization.Get("Disabled"));
		this.dofSelector.Options.Add(Localization.Get("Low"));
		this.dofSelector.Options.Add(Localization.Get("Medium"));
		this.dofSelector.Options.Add(Localization.Get("High"));
		this.dofSelector.Options.Add(Localization.Get("VeryHigh"));
		this.dofSelector.Value = (int)Config.GlobalConfig.Instance.DepthOfField;
		this.dofSelector.Refresh();

		this.dofSelector.onValueChanged.AddListener((int newValue) => { this.valueChanged(newValue); });
	}

	/// <summary>
	/// Callback when any settings change.
	/// </summary>
	private void valueChanged(int newValue)
	{
		// The overloads differ only in argument type so that each listener can pass its own value
		// type; all of them just mark the screen as changed.
		this.pendingChanges = true;
	}

	private void valueChanged(string newValue)
	{
		this.pendingChanges = true;
	}

	private void valueChanged(float newValue)
	{
		this.pendingChanges = true;
	}

	private void valueChanged(bool newValue)
	{
		this.pendingChanges = true;
	}

	/// <summary>
	/// Saves the advanced settings.
	/// </summary>
	public void ActionApply()
	{
		// Write the system values to the config.
		Config.GlobalConfig.Instance.Antialiasing = (Config.AntiAliasQuality)this.aaSelector.Value;
		Config.GlobalConfig.Instance.AmbientOcclusion = (Config.AmbientOcclusionLevel)this.aoSelector.Value;
		Config.GlobalConfig.Instance.DepthOfField = (Config.DepthOfFieldLevel)this.dofSelector.Value;
		Config.GlobalConfig.Instance.MotionBlur = (Config.MotionBlurQuality)this.motionBlurSelector.Value;
		// Reverses the index mapping used when the options were built: index 11 gives (11 * 5 +
		// 20) / 100 = 0.75.
		Config.GlobalConfig.Instance.RenderSize = ((this.renderSizeSelector.Value * RENDERSIZE_STEP) + RENDERSIZE_MIN) / 100f;
		Config.GlobalConfig.Instance.LockCursor = this.lockCursorToggle.AsToggle;
        // Slider values are floats and are rounded to whole frames per second before storing.
        Config.GlobalConfig.Instance.TargetFramerate = Mathf.RoundToInt(this.fpsSlider.value);
        Config.GlobalConfig.Instance.BGFramerate = Mathf.RoundToInt(this.bgFramerateSlider.value);
		
		// Apply and save the settings.
		Config.GlobalConfig.Instance.Apply();
		Config.GlobalConfig.SaveConfig();

		// Tell other scripts that the configuration has changed.
        SceneUtils.BroadcastAll("OnSettingsChanged");

        // Clearing the flag lets a later ActionBack leave without the discard dialog.
        this.pendingChanges = false;
	}

	public override void ActionBack()
	{
		if (this.pendingChanges == true)
		{
			// The panel closes only when the dialog reports true; otherwise it stays open with the
			// unsaved edits.
			PanelManager.Instance.ShowDialog(
				Localization.Get("DiscardChangesTitle"),
				Localization.Get("DiscardChangesBody"),
				false,
				(bool b) => { if (b) { base.ActionBack(); } });
		}
		else
		{
			base.ActionBack();
		}
	}
}
