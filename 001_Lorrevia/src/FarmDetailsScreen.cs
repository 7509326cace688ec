/*
 * Shows one saved farm's name, level, dates and money, and lets the player change its visibility
 * and the permissions given to friends and guests through three selectors. SetFarm fills the
 * labels and selector positions from the header. Save casts each selected index straight to the
 * PlayMode or PlayerPermissions enum and then asks FarmManager to persist. Going back, playing and
 * deleting all pass through Save, directly or through ActionBack.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lorrevia.GameUtils.Mode;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FarmDetailsScreen : MilkPanel
{
	/// <summary>
	/// SetFarm assigns this farm, and every action reads it. Only ActionDelete and ActionPlay
	/// return early when it is null.
	/// </summary>
	public LocalFarmHeader farm;
	public TextMeshProUGUI TitleLabel;
	public TextMeshProUGUI InfoLabel;
	public TextMeshProUGUI LevelLabel;

	private MilkUISelector visibilitySelector;

	private MilkUISelector friendPermissionsSelector;

	private MilkUISelector guestPermissionsSelector;

	public override void Awake()
	{
		base.Awake();
		visibilitySelector = base.gameObject.GetComponentInChildWithSuffix<MilkUISelector>("Visibility");
		// Option order matters here. Save casts the chosen index to PlayMode, so these entries
		// must follow that enum's order.
		List<string> visibilityOptions = new List<string>();
		visibilityOptions.Add(Localization.Get("VisibilityLocal"));
		visibilityOptions.Add(Localization.Get("VisibilityPrivate"));
		visibilityOptions.Add(Localization.Get("VisibilityPublic"));
		visibilitySelector.Options = visibilityOptions;
		List<String> friendPermissionOptions = new List<string>();
		friendPermissionOptions.Add(Localization.Get("PermissionNone"));
		friendPermissionOptions.Add(Localization.Get("PermissionHarvest"));
		friendPermissionOptions.Add(Localization.Get("PermissionQuests"));
		friendPermissionOptions.Add(Localization.Get("PermissionPlant"));
		friendPermissionOptions.Add(Localization.Get("PermissionBuild"));
		friendPermissionOptions.Add(Localization.Get("PermissionFull"));
		friendPermissionsSelector = base.gameObject.GetComponentInChildWithSuffix<MilkUISelector>("FriendPermissions");
		friendPermissionsSelector.Options = friendPermissionOptions;
		guestPermissionsSelector = base.gameObject.GetComponentInChildWithSuffix<MilkUISelector>("GuestPermissions");
		// Guests get only the first four permission levels, so the guest selector cannot reach the
		// values of the friend list's last two entries.
		List<String> guestPermissionOptions = new List<string>();
		guestPermissionOptions.Add(Localization.Get("PermissionNone"));
		guestPermissionOptions.Add(Localization.Get("PermissionHarvest"));
		guestPermissionOptions.Add(Localization.Get("PermissionQuests"));
		guestPermissionOptions.Add(Localization.Get("PermissionPlant"));
		guestPermissionsSelector.Options = guestPermissionOptions;
		// When a stage instance exists, the Delete and Load buttons are removed from this panel.
		if (BaseStageScript.HasInstance)
		{
			GameObject deleteBtn = base.gameObject.GetChildWithSuffix("Delete");
			GameObject loadBtn = base.gameObject.GetChildWithSuffix("Load");
			Destroy(deleteBtn);
			Destroy(loadBtn);
		}
	}

	public void SetFarm(LocalFarmHeader farm)
	{
		this.farm = farm;
		TitleLabel.text = farm.Name;
		LevelLabel.text = farm.Level.ToString();
		// Builds three lines. Each is a localized caption, then ': ', then a value wrapped in a
		// color tag, then a line break.
		StringBuilder infoTexts = new StringBuilder();
		infoTexts.Append(Localization.Get("Creation date"));
		infoTexts.Append(": <color=#FFFF00>");
		infoTexts.Append(farm.CreationTime.ToShortDateString());
		infoTexts.AppendLine("</color>");
		infoTexts.Append(Localization.Get("Last saved"));
		infoTexts.Append(": <color=#FFFF00>");
		infoTexts.Append(farm.LastSave.ToShortDateString());
		infoTexts.AppendLine("</color>");
		infoTexts.Append(Localization.Get("Savings"));
		infoTexts.Append(": <color=#FFFF00>");
		farm.Money.ToString(infoTexts, false);
		infoTexts.AppendLine("</color>");
		InfoLabel.SetText(infoTexts);
		// Selector positions come from casting the stored enums to int, the reverse of the casts
		// in Save.
		visibilitySelector.Value = (int)farm.PlayMode;
		guestPermissionsSelector.Value = (int)farm.PublicPermissions;
		friendPermissionsSelector.Value = (int)farm.FriendPermissions;
	}

	public override void ActionBack()
	{
		// Saving first keeps selector changes whenever the panel is left by back.
		Save();
		base.ActionBack();
	}

	public void ActionRename()
	{
		InputResult inputShown = PlatformInterface.Instance.ShowTextInput(GameManager.MainPlayerIndex.Value, Localization.Get("RenameFarmTitle"), Localization.Get("FarmNameBody"), farm.Name, OnRenameTextInput, 25u);
		// If the platform's text input reports Error, the in-game text input panel is shown
		// instead, with the same title, body, current name and callback.
		if (inputShown == InputResult.Error)
		{
			PanelManager.Instance.ShowTextInput(Localization.Get("RenameFarmTitle"), Localization.Get("FarmNameBody"), farm.Name, OnRenameTextInput);
		}
	}

	private void OnRenameTextInput(bool confirm, PlayerIndex player, string text)
	{
		if (confirm)
		{
			// A cancelled input changes nothing. Otherwise the title is refreshed from farm.Name
			// after SetName, not from the raw text.
			farm.SetName(text);
			TitleLabel.text = farm.Name;
		}
	}

	private void Save()
	{
		PlayerPermissions friendPermissions = (PlayerPermissions)friendPermissionsSelector.Value;
		PlayerPermissions guestPermissions = (PlayerPermissions)guestPermissionsSelector.Value;
		farm.SetPermissions((PlayMode)visibilitySelector.Value, friendPermissions, guestPermissions);
		FarmManager.Instance.Save();
	}

	public void ActionDelete()
	{
		if (this.farm == null)
		{
			return;
		}
		// This is the first of two confirmation dialogs, and the farm name is formatted into its
		// localized body.
		PanelManager.Instance.ShowDialog(Localization.Get("DeleteFarmTitle"), string.Format(Localization.Get("DeleteFarmBody"), this.farm.Name), true, new Action<bool>(this.deleteFarm1));
	}

	private void deleteFarm1(bool confirm)
	{
		if (FarmManager.Instance == null || !confirm)
		{
			return;
		}
		// Only a confirmed first dialog reaches this second, differently worded confirmation.
		PanelManager.Instance.ShowDialog(Localization.Get("DeleteFarmTitle"), string.Format(Localization.Get("DeleteFarmBody2"), this.farm.Name), true, new Action<bool>(this.deleteFarm));
	}

	private void deleteFarm(bool confirm)
	{
		if (FarmManager.Instance == null || !confirm)
		{
			return;
		}
		Debug.Log("Deleting farm " + this.farm.Name);
		// After deletion, ActionBack runs, which calls Save before the base back action.
		FarmManager.Instance.DeleteFarm(this.farm);
		ActionBack();
	}

	public void ActionPlay()
	{
		if (farm == null)
		{
			return;
		}
		// Saving here means the header holds the current selector values when MainScreen.PlayFarm
		// receives it.
		Save();
		MainScreen.PlayFarm(farm);
	}
}
