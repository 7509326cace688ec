using UnityEngine;
using TMPro;

[DisallowMultipleComponent]
[RequireComponent(typeof(TextMeshProUGUI))]
public class UILocalizeSprite : MonoBehaviour
{
	TextMeshProUGUI label;

	string id;
	
	void Awake()
	{
		label = GetComponent<TextMeshProUGUI>();
		id = label.text;
		Localization.onLocalize += UpdateLabel;
	}

	void OnDestroy()
	{
		Localization.onLocalize -= UpdateLabel;
	}
	
	void UpdateLabel()
	{
		label.text = Localization.GetSnippet(id);

		// A missing snippet leaves the label blank, so it is logged.
		if (string.IsNullOrEmpty (label.text))
		{
			Debug.LogWarning ("No Sprite Snippet found for \"" + id + "\"");
		}
	}

	void OnEnable()
	{
		UpdateLabel();
	}

	/// <summary>
	/// SetLabel's text is overwritten at once with the snippet for the stored id, which SetLabel
	/// does not change.
	/// </summary>
	public void SetLabel(string text)
	{
		label.text = text;
		UpdateLabel();
	}
}
