using UnityEngine;
using UnityEngine.UI;
using System.Text;
using TMPro;
using Lorrevia.Utils;

/// <summary>
/// Slider, but you can have decimals.
/// Step determines precision.
///  - step = 1, slider is set to integers
///  - step = 0.1, slider as one decimal
///  - step = 0.05, slider with two decimals
///  ... so on
/// </summary>
[RequireComponent(typeof(Slider))]
public class UISliderEx : MonoBehaviour {
    private Slider slider;
    public float step = 1f;
    public float minValue = 0;
    public float maxValue = 10;
    private bool showDecimals = false;

    public TextMeshProUGUI Label;
    private StringBuilder sb;

    private bool init = false;

    // Properties ===========================
    public Slider Slider {
        get {
            return slider;
        }
    }
    /// <summary>
    /// The inner slider runs over whole steps from zero; this maps back to the real range, e.g. min
    /// 0, max 1, step 0.1 gives 10 steps, and slider value 3 reads as 0.3.
    /// </summary>
    public float value {
        get {
            return Mathf.Lerp(minValue, maxValue, slider.value / (float) slider.maxValue);
        }
        set {
            // Init must run before the range is used, since setting a value can happen before
            // Start.
            Init();
            // Rounds to the nearest whole step, so values between steps snap.
            slider.value = Mathf.RoundToInt(Mathf.InverseLerp(minValue, maxValue, value) * slider.maxValue);
        }
    }

    // Events ===========================

    void Awake () {
        slider = GetComponent<Slider>();
        // Whole numbers keep the slider on exact step positions.
        slider.wholeNumbers = true;
        if (Label != null) {
            sb = new StringBuilder();
            slider.onValueChanged.AddListener(updateSliderValue);
            // Draws the label once at startup, before any value change fires.
            updateSliderValue(slider.value);
        }
    }

    private void Start() {
        Init();
    }

    private void Init() {
        if (init) {
            return;
        }
        // Clamped so a zero or negative step cannot produce a huge or infinite step count.
        step = Mathf.Max(0.01f, step);
        // Any fractional step turns on one decimal in the label, even for 0.05.
        showDecimals = step % 1 != 0;
        
        // set the range to [0, rangeSize / step]
        int rangeSize = Mathf.RoundToInt(Mathf.Abs(maxValue - minValue) / step);
        slider.minValue = 0;
        slider.maxValue = rangeSize;
        init = true;
    }

    void updateSliderValue(float value) {
        sb.Length = 0;
        // The label always shows at most one decimal, whatever the step.
        sb.AppendNumber(this.value, showDecimals ? 1 : 0);
        FarmHelper.SetLabelText(Label, sb);
    }
}
