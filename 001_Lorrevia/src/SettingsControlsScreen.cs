/*
 * Drives the controls settings panel: mouse and gamepad sensitivity sliders, toggles for inverted
 * axes, vibration and run toggle, and buttons that open the input remap screen. Awake finds each
 * control by child name suffix and fixes the slider ranges. It also removes the controller
 * customise button when the keyboard is the only input. Start loads config values into the
 * controls and hooks the vibration listener, which pulses the gamepads when vibration is switched
 * on. ActionBack writes everything into the game config and switches vibration at once. It then
 * broadcasts OnSettingsChanged, applies both configs and saves the game config.
 */
using Lorrevia.Input;
using Lorrevia.Input.Controller;
using Lorrevia.Utils;
using UnityEngine;

public class SettingsControlsScreen : MilkPanel
{
	private UISliderEx mouseSensitivitySlider;
	private UISliderEx gamepadSensitivitySlider;
    private MilkUISelector invertHorizontalCheckbox;
    private MilkUISelector invertVerticalCheckbox;
    private MilkUISelector vibrationCheckbox;
    private MilkUISelector runToggleCheckbox;
    /// <summary>
    /// Last seen vibration state, so OnVibrationChange pulses only on an off-to-on change and not
    /// on other value events.
    /// </summary>
    private bool previousVibrationValue = false;

    /// <summary>
    /// Suffixes matched against child object names in Awake.
    /// </summary>
    public string MouseSensitivitySliderTag = "MouseSensitivity";
	public string GamepadSensitivitySliderTag = "GamepadSensitivity";
    public string InvertHorizontalCheckTag = "InvertX";
    public string InvertVerticalCheckTag = "InvertY";
    public string VibrationCheckTag = "Vibration";
    public string RunToggleCheckTag = "RunToggle";

    public string CustomizeKeyboardButtonTag = "CustomizeKeyboard";
    public string CustomizeMouseButtonTag = "CustomizeMouse";
    public string CustomizeControllerButtonTag = "CustomizeController";

    public override void Awake()
    {
        base.Awake();

        //Get children with slider/checkbox components
        GameObject mouseSlider = SceneUtils.GetChildWithSuffix(gameObject, MouseSensitivitySliderTag);
        // Each control is looked up on the suffixed child and its descendants.
        mouseSensitivitySlider = mouseSlider.GetComponentInChildren<UISliderEx>();

        GameObject gamepadSlider = SceneUtils.GetChildWithSuffix(gameObject, GamepadSensitivitySliderTag);
        gamepadSensitivitySlider = gamepadSlider.GetComponentInChildren<UISliderEx>();

        GameObject invertXCheck = SceneUtils.GetChildWithSuffix(gameObject, InvertHorizontalCheckTag);
        invertHorizontalCheckbox = invertXCheck.GetComponentInChildren<MilkUISelector>();

        GameObject invertYCheck = SceneUtils.GetChildWithSuffix(gameObject, InvertVerticalCheckTag);
        invertVerticalCheckbox = invertYCheck.GetComponentInChildren<MilkUISelector>();

        GameObject vibrationCheck = SceneUtils.GetChildWithSuffix(gameObject, VibrationCheckTag);
        vibrationCheckbox = vibrationCheck.GetComponentInChildren<MilkUISelector>();

        GameObject runToggleCheck = SceneUtils.GetChildWithSuffix(gameObject, RunToggleCheckTag);
        runToggleCheckbox = runToggleCheck.GetComponentInChildren<MilkUISelector>();

        //Things to remove if the device is not there
        GameObject custControllerButton = SceneUtils.GetChildWithSuffix(gameObject, CustomizeControllerButtonTag);

        //Do sliders
        if (mouseSensitivitySlider != null)
        {
            //Make sure the slider is the right value
            mouseSensitivitySlider.minValue = 0.1f;
            // Range 0.1 to 12 in 0.1 steps. The value is stored as MouseSensitivity with no
            // scaling.
            mouseSensitivitySlider.maxValue = 12f;
            mouseSensitivitySlider.step = 0.1f;
        }

        //Do sliders
        if (gamepadSensitivitySlider != null)
        {
            //Make sure the slider is the right value
            gamepadSensitivitySlider.minValue = 0f;
            // Range 0 to 10 in 0.5 steps, scaled by 10 in Start and ActionBack. For example, a
            // config value of 0.35 shows as 3.5, and a slider value of 7.5 saves as 0.75.
            gamepadSensitivitySlider.maxValue = 10f;
            gamepadSensitivitySlider.step = 0.5f;
        }

        //Hide some buttons if we're only using keyboard
        if (InputManager.PlayerIndices.Count == 1 && InputManager.PlayerIndices[0] == GamepadIndex.None)
        {
            // Keyboard-only means exactly one input index, equal to GamepadIndex.None.
            // PressAToStart sets this when the keyboard picks the player.
            Destroy(custControllerButton);
        }
    }

    private void OnVibrationChange(int i)
    {
        // Turning vibration from off to on pulses every current input index once. Turning it off,
        // or a repeat event while it is on, does nothing.
        if(vibrationCheckbox.AsToggle && previousVibrationValue != vibrationCheckbox.AsToggle)
        {
            Debug.Log("Vibration On");
            Lorrevia.Input.Gamepad.VibrateFor(InputManager.PlayerIndices, 0.7f, 0.7f, 0.25f);
        }

        // Recorded on every event so the next call compares against the latest state.
        previousVibrationValue = vibrationCheckbox.AsToggle;
    }

	public override void Start()
	{
		base.Start();

        //Setup the initial values
        mouseSensitivitySlider.value = Config.GameConfig.GameConfigSection.MouseSensitivity;
        gamepadSensitivitySlider.value = Config.GameConfig.GameConfigSection.GamepadSensitivity * 10;
		// Each selector is switched to toggle mode before its Toggle value is set.
		invertHorizontalCheckbox.MakeToggle();
		invertHorizontalCheckbox.Toggle = Config.GameConfig.GameConfigSection.InvertX;
        invertVerticalCheckbox.MakeToggle();
        invertVerticalCheckbox.Toggle = Config.GameConfig.GameConfigSection.InvertY;
        vibrationCheckbox.MakeToggle();
        // Seeds previousVibrationValue with the live gamepad setting, not the config section.
        vibrationCheckbox.Toggle = previousVibrationValue = Lorrevia.Input.Gamepad.VibrationEnabled;
        // Hooked only after the initial Toggle is set, so loading the value cannot fire a pulse.
        vibrationCheckbox.onValueChanged.AddListener(OnVibrationChange);
        runToggleCheckbox.MakeToggle();
        runToggleCheckbox.Toggle = Config.GameConfig.GameConfigSection.RunToggle;
	}

	public override void ActionBack()
	{
		//Apply settings
        Config.GameConfig.GameConfigSection.MouseSensitivity = mouseSensitivitySlider.value;
        Config.GameConfig.GameConfigSection.GamepadSensitivity = gamepadSensitivitySlider.value * .1f;
        Config.GameConfig.GameConfigSection.InvertX = invertHorizontalCheckbox.AsToggle;
        Config.GameConfig.GameConfigSection.InvertY = invertVerticalCheckbox.AsToggle;
        Config.GameConfig.GameConfigSection.VibrationEnabled = vibrationCheckbox.AsToggle;
        Config.GameConfig.GameConfigSection.RunToggle = runToggleCheckbox.AsToggle;

        //Set vibration right NOW
        Lorrevia.Input.Gamepad.VibrationEnabled = vibrationCheckbox.AsToggle;

        SceneUtils.BroadcastAll("OnSettingsChanged");

		//Save the config
        Config.GameConfig.Instance.Apply();
        Config.GlobalConfig.Instance.Apply();
		Config.GameConfig.SaveConfig();

		//Call the base method
		base.ActionBack();
	}

	public void RemapKeyboard()
	{
        Remap(Controller.Keyboard);
	}

    public void RemapMouse()
    {
        Remap(Controller.Mouse);
    }

	public void RemapController()
	{
        Remap(Controller.Gamepad);
	}

	private void Remap(Controller controller)
	{
        // Pushes the remap panel and tells its InputMappings which device to edit; all three Remap
        // buttons share this panel.
        GameObject keyboard = PanelManager.Instance.Push("UI/Menu/SettingsInputRemap");
        InputMappings invertedController = keyboard.GetComponent<InputMappings>();
        invertedController.Controller = controller;
	}
}
