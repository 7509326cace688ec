/*
 * An RTL-aware label whose authored text is the localization key, replaced on each update by the
 * localized text or by tags only.
 */
using UnityEngine;
using TMPro;

[DisallowMultipleComponent]
[RequireComponent(typeof(TextMeshProUGUI))]
public class UILocalizeLabel : UIRtlLabel
{
	string id;
	public bool LocalizeOnlyTags;
	
	protected override void Awake()
	{
		base.Awake();
		// base.Awake runs first so that label is assigned before its text is read.
		id = label.text;
	}
	
	public void SetLabel(string id)
	{
		this.id = id;
		UpdateLabel();
	}
	
	protected override void UpdateLabel()
	{
		base.UpdateLabel();
		
		if(LocalizeOnlyTags)
		{
			label.text = Localization.GetTags(id, true);
		}
		else
		{
			label.text = Localization.Get(id, true);
		}
	}
}
