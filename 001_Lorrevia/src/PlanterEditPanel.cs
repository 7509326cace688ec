using System.Text;
using Logic.Farm.Buildings;
using Logic.Mode;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;

//-------------------------------------------------------------------------------------------------//
// Panel for choosing the crop or flower grown in a planter (like SignEditPanel)
//-------------------------------------------------------------------------------------------------//
class PlanterEditPanel : MilkPanel
{
	public GameObject ButtonPrefab;

	Decoration decoration;
	LocalPlayerScript player;

	public void SetDecoration(Decoration decoration, LocalPlayerScript player)
	{
		this.decoration = decoration;
		this.player = player;
	}

	public override void Start()
	{
		base.Start();

		GridLayoutGroup grid = GetComponentInChildren<GridLayoutGroup>();
		StringBuilder tempSb = new StringBuilder();

		foreach (FarmItemDefinition item in ShopManager.GetPlanterItems())
		{
			// Disabled items and items from unowned DLC get no button.
			if (!item.IsEnabled || (item.RequiresDLC && !FarmManager.Instance.OwnsDLC(item.RequiredDLC)))
			{
				continue;
			}

			GameObject buttonObj = Instantiate(ButtonPrefab, grid.transform);
			BaseShopHud.SetupShopButton(buttonObj, tempSb, SpriteLibrary.GetSprite(item.SpriteId), UnlockState.Unlocked, true, BaseShopHud.NotificationIcon.None, BaseShopHud.ExpansionPackage.Base);

			Button button = buttonObj.GetComponent<Button>();
			button.onClick.AddListener(() => selectItem(item));

			// The planter's current item is preselected, else the first one.
			if (decoration != null && decoration.PlanterContents != null && decoration.PlanterContents.Item == item)
			{
				button.Select();
			}
			else if (grid.transform.childCount <= 1)
			{
				button.Select();
			}
		}
	}

	void selectItem(FarmItemDefinition item)
	{
		// Applied after the panel has closed, so the confirm input does not reach the player.
		StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
		{
			decoration.SetPlanterData(player, item);
			player.Resume();
		}));

		base.ActionBack();
	}

	public override void ActionBack()
	{
		StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => { player.Resume(); }));
		base.ActionBack();
	}
}
