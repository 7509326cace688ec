/*
 * Keeps a TextMeshPro label's text direction and horizontal alignment in step with
 * Localization.IsRTL. It updates on each enable and on each Localization.onLocalize. Alignment is
 * mirrored only when the RTL flag actually changes on the label, so repeated updates do not flip
 * it back. Subclasses override UpdateLabel to add their own text changes.
 */
using UnityEngine;
using TMPro;

[DisallowMultipleComponent]
[RequireComponent(typeof(TextMeshProUGUI))]
public class UIRtlLabel : MonoBehaviour
{
	protected TextMeshProUGUI label;
	
	protected virtual void Awake()
	{
		label = GetComponent<TextMeshProUGUI>();

		// The subscription lasts from Awake to OnDestroy, so a disabled label still follows
		// language changes.
		Localization.onLocalize += UpdateLabel;
	}

	void OnDestroy()
	{
		Localization.onLocalize -= UpdateLabel;
	}

	protected virtual void UpdateLabel()
	{
		// The comparison must come before the assignment below, or a change would never be seen.
		bool valueChanged = false;

		if (label.isRightToLeftText != Localization.IsRTL)
		{
			valueChanged = true;
		}

		label.isRightToLeftText = Localization.IsRTL;

		if (valueChanged)
		{
			// Only left and right pairs are mirrored, and each keeps its vertical band, so TopLeft
			// becomes TopRight when RTL turns on. Any other alignment is left as it is.
			switch (label.alignment)
			{
			case TextAlignmentOptions.BaselineLeft:
			case TextAlignmentOptions.BaselineRight:
					label.alignment = Localization.IsRTL ? TextAlignmentOptions.BaselineRight : TextAlignmentOptions.BaselineLeft;
				break;
			case TextAlignmentOptions.BottomLeft:
			case TextAlignmentOptions.BottomRight:
					label.alignment = Localization.IsRTL ? TextAlignmentOptions.BottomRight : TextAlignmentOptions.BottomLeft;
				break;
			case TextAlignmentOptions.CaplineLeft:
			case TextAlignmentOptions.CaplineRight:
					label.alignment = Localization.IsRTL ? TextAlignmentOptions.CaplineRight : TextAlignmentOptions.CaplineLeft;
				break;
			case TextAlignmentOptions.Left:
			case TextAlignmentOptions.Right:
					label.alignment = Localization.IsRTL ? TextAlignmentOptions.Right : TextAlignmentOptions.Left;
				break;
			case TextAlignmentOptions.MidlineLeft:
			case TextAlignmentOptions.MidlineRight:
				label.alignment = Localization.IsRTL ? TextAlignmentOptions.MidlineRight : TextAlignmentOptions.MidlineLeft;
				break;
			case TextAlignmentOptions.TopLeft:
			case TextAlignmentOptions.TopRight:
				label.alignment = Localization.IsRTL ? TextAlignmentOptions.TopRight : TextAlignmentOptions.TopLeft;
				break;
			}
		}
	}

	/// <summary>
	/// Also runs on the first enable after Awake, which applies the current direction at startup.
	/// </summary>
	protected virtual void OnEnable()
	{
		UpdateLabel();
	}
}
