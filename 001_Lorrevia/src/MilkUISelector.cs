/*
 * A selector over string options whose caption shows the current option. MakeToggle fills it with
 * localized Yes and No, so index 0 reads as true and index 1 as false.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class MilkUISelector : MilkUISelectorBase<string>
{

	public TextMeshProUGUI caption;

	public bool AsToggle
	{
		get
		{
			return Value == 0;
		}
	}

	public bool Toggle
	{
		get
		{
			return Value == 0;
		}

		set
		{
			// With fewer than two options there is no No entry, so the assignment is ignored.
			if (Options.Count < 2)
				return;
			Value = value ? 0 : 1;
			Refresh();
		}
	}

	public void MakeToggle()
	{
		Options.Clear();
		Options.Add(Localization.Get("Yes"));
		Options.Add(Localization.Get("No"));
		Refresh();
	}

	protected override void RefreshValue(string data)
	{
		if (caption != null)
		{
			if (data != null)
			{
				caption.text = data;
			}
			else
			{
				caption.text = string.Empty;
			}
		}
	}
}
