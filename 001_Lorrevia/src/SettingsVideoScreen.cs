using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Settings Screen for basic video configurations.
/// </summary>
public class SettingsVideoScreen : MilkPanel
{
	// The child name suffixes for the settings.
	public string ResolutionSelectorTag;
	public string FullscreenCheckboxTag;
	public string QualitySelectorTag;
	public string VSyncTag;

	// Settings selectors
	private MilkUISelector resolutionSelector;
	private MilkUISelector fullscreenToggle;
	private MilkUISelector qualitySelector;
	private MilkUISelector vSyncToggle;
	private bool pendingChanges;
	private Resolution[] resolutions;

	/// <summary>
	/// Awake this instance and grab all required components.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		this.resolutionSelector = this.gameObject.GetChildWithSuffix(ResolutionSelectorTag).GetComponent<MilkUISelector>();
		this.fullscreenToggle = this.gameObject.GetChildWithSuffix(FullscreenCheckboxTag).GetComponent<MilkUISelector>();
		this.qualitySelector = this.gameObject.GetChildWithSuffix(QualitySelectorTag).GetComponent<MilkUISelector>();
		this.vSyncToggle = this.gameObject.GetChildWithSuffix(VSyncTag).GetComponent<MilkUISelector>();
	}

	/// <summary>
	/// Raises the start event.
	/// </summary>
	public override void Start()
	{
		base.Start();
		this.GetResolutions();
		this.fullscreenToggle.MakeToggle();
		this.fullscreenToggle.Toggle = Screen.fullScreen;
		this.fullscreenToggle.onValueChanged.AddListener((int newValue) => { this.valueChanged(newValue); });
		this.vSyncToggle.MakeToggle();
		// A vSyncCount of 0 means vsync is off, and any other count is shown as on.
		this.vSyncToggle.Toggle = !(QualitySettings.vSyncCount == 0);
		this.vSyncToggle.onValueChanged.AddListener((int newValue) => { this.valueChanged(newValue); });
		this.GetQuality();
	}

	/// <summary>
	/// Get all resolutions the game can use.
	/// </summary>
	private void GetResolutions()
	{
		this.resolutionSelector.Options.Clear();
		this.resolutions = Screen.resolutions;

		for (int i = 0; i < this.resolutions.Length; ++i)
		{
			Resolution res = this.resolutions[i];
			this.resolutionSelector.Options.Add(res.width.ToString() + " x " + res.height.ToString() + " @ " + res.refreshRate.ToString() + "Hz");
			// If no entry matches, Value keeps what it had before. If several refresh rates share
			// the current size, the last one listed wins.
			if (CheckCurrentResolution(res))
			{
				this.resolutionSelector.Value = i;
			}
		}

		Resolution r = Screen.currentResolution;
		Debug.Log("Current resolution: " + r.width + " x " + r.height + " @ " + r.refreshRate + "Hz");
		this.resolutionSelector.Refresh();
		this.resolutionSelector.onValueChanged.AddListener((int newValue) => { this.valueChanged(newValue); });
	}

	/// <summary>
	/// Get the quality settings the game supports.
	/// </summary>
	private void GetQuality()
	{
		this.qualitySelector.Options.Clear();
		string[] resolutionOptions = QualitySettings.names;
		for (int i = 0; i < resolutionOptions.Length; ++i)
		{
			// Quality names from the project settings are used as localisation keys with a
			// "Quality" prefix, and the index matches the Unity quality level.
			this.qualitySelector.Options.Add(Localization.Get("Quality" + resolutionOptions[i]));
		}

		this.qualitySelector.Value = QualitySettings.GetQualityLevel();
		this.qualitySelector.Refresh();
		this.qualitySelector.onValueChanged.AddListener((int newValue) => { this.valueChanged(newValue); });
	}

	/// <summary>
	/// Check if the desired resolution is the current one set.
	/// </summary>
	/// <returns><c>true</c>, if current resolution was checked, <c>false</c> otherwise.</returns>
	/// <param name="r1">Resolution to test against the current one.</param>
	private bool CheckCurrentResolution(Resolution r1)
	{
		// In fullscreen the monitor's current mode is compared; in windowed mode the window size
		// is compared. Refresh rate is ignored either way.
		if (Screen.fullScreen)
		{
			Resolution r2 = Screen.currentResolution;
			return (r1.width == r2.width && r1.height == r2.height);
		}

		return (r1.width == Screen.width && r1.height == Screen.height);
	}

	/// <summary>
	/// Callback when any settings change.
	/// </summary>
	private void valueChanged(int newValue)
	{
		this.pendingChanges = true;
	}

	private void valueChanged(string newValue)
	{
		this.pendingChanges = true;
	}

	private void valueChanged(bool newValue)
	{
		this.pendingChanges = true;
	}

	/// <summary>
	/// Saves the basic video settings.
	/// </summary>
	public void ActionApply()
	{
		// Only width and height are stored; the refresh rate of the chosen entry is dropped.
		Resolution r = this.resolutions[this.resolutionSelector.Value];
		Config.GlobalConfig.GraphicsConfig.Resolution = new Lorrevia.Utils.Int2(r.width, r.height);
		Config.GlobalConfig.GraphicsConfig.Fullscreen = this.fullscreenToggle.AsToggle;
		Config.GlobalConfig.GraphicsConfig.Quality = this.qualitySelector.Value;
		Config.GlobalConfig.GraphicsConfig.VSync = this.vSyncToggle.AsToggle;

		Config.GlobalConfig.Instance.Apply();
		Config.GlobalConfig.SaveConfig();

		// Tell other scripts that the configuration has changed.
		Lorrevia.Utils.SceneUtils.BroadcastAll("OnSettingsChanged");

		this.pendingChanges = false;
	}

	public override void ActionBack()
	{
		if (this.pendingChanges == true)
		{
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
