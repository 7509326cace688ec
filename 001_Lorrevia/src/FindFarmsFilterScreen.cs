/*
 * Edits farm search settings through three selectors: search filter, minimum permissions and sort
 * order. Awake finds the selectors by their tag suffixes. Start fills their options and preselects
 * the values held in FindParameters, so FindParameters must be assigned before Start runs.
 * ActionBack writes the selector indices back as enum values, performs the base back action and
 * then raises OnBack.
 */
using System;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Utils;
using UnityEngine;

public class FindFarmsFilterScreen : MilkPanel
{
	private MilkUISelector searchFilterSelector;
	private MilkUISelector permissionsSelector;
	private MilkUISelector sortSelector;

	private FindFarmsScreen.FindParameters findParameters;

	public string SearchFilterSelectorTag = "SearchFilter";
	public string PermissionsTag = "Permissions";
	public string SortTag = "Sort";

	public FindFarmsScreen.FindParameters FindParameters
	{
		get
		{
			return this.findParameters;
		}
		set
		{
			this.findParameters = value;
		}
	}

	public override void Awake()
	{
		base.Awake();
		this.searchFilterSelector = base.gameObject.GetComponentInChildWithSuffix<MilkUISelector>(this.SearchFilterSelectorTag);
		this.permissionsSelector = base.gameObject.GetComponentInChildWithSuffix<MilkUISelector>(this.PermissionsTag);
		this.sortSelector = base.gameObject.GetComponentInChildWithSuffix<MilkUISelector>(this.SortTag);
	}

	public override void Start()
	{
		base.Start();
		this.GetSearchFilters();
		this.GetPermissions();
		this.GetSort();
	}

	private void GetSearchFilters()
	{
		// Each of the three Get methods skips a selector that was not found under its tag.
		if (this.searchFilterSelector == null)
		{
			return;
		}
		this.searchFilterSelector.Options.Clear();
		for (int i = 0; i < 4; i++)
		{
			// Option keys are built from the enum name for each of the four indices. Value is set
			// only when an index equals the stored filter, so a stored value outside 0 to 3 leaves
			// the selector's previous Value.
			this.searchFilterSelector.Options.Add(Localization.Get("SearchFilter_" + ((FindFarmsScreen.FindParameters.SearchFilters)i)));
			if (i == (int)this.findParameters.SearchFilter)
			{
				this.searchFilterSelector.Value = i;
			}
		}
		this.searchFilterSelector.Refresh();
	}

	private void GetPermissions()
	{
		if (this.permissionsSelector == null)
		{
			return;
		}
		this.permissionsSelector.Options.Clear();
		this.permissionsSelector.Options.Add(Localization.Get("PermissionNone"));
		this.permissionsSelector.Options.Add(Localization.Get("PermissionHarvest"));
		this.permissionsSelector.Options.Add(Localization.Get("PermissionQuests"));
		this.permissionsSelector.Options.Add(Localization.Get("PermissionPlant"));
		// The stored enum is cast straight to the index, so the four entries must follow
		// PlayerPermissions order.
		this.permissionsSelector.Value = (int)this.findParameters.MinimumPermissions;
		this.permissionsSelector.Refresh();
	}

	private void GetSort()
	{
		if (this.sortSelector == null)
		{
			return;
		}
		this.sortSelector.Options.Clear();
		for (int i = 0; i < 4; i++)
		{
			this.sortSelector.Options.Add(Localization.Get("SearchSort_" + ((FindFarmsScreen.FindParameters.SortModes)i)));
			if (i == (int)this.findParameters.SortMode)
			{
				this.sortSelector.Value = i;
			}
		}
		this.sortSelector.Refresh();
	}

	public event Action OnBack;

	public override void ActionBack()
	{
		findParameters.SortMode = (FindFarmsScreen.FindParameters.SortModes)this.sortSelector.Value;
		findParameters.SearchFilter = (FindFarmsScreen.FindParameters.SearchFilters)this.searchFilterSelector.Value;
		findParameters.MinimumPermissions = (PlayerPermissions)this.permissionsSelector.Value;
		base.ActionBack();
		// OnBack fires after the parameters are updated, so handlers see the new selections.
		if (this.OnBack != null)
		{
			this.OnBack();
		}
	}
}
