using System.Text;
using Logic.Farm.Buildings;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;

//-------------------------------------------------------------------------------------------------//
// Panel for choosing the flag shown on a flag pole (like SignEditPanel)
//-------------------------------------------------------------------------------------------------//
class FlagEditPanel : MilkPanel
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

		foreach (FlagDefinition flag in ShopManager.FlagList)
		{
			if (!flag.IsEnabled)
			{
				continue;
			}

			GameObject buttonObj = Instantiate(ButtonPrefab, grid.transform);
			BaseShopHud.SetupShopButton(buttonObj, tempSb, SpriteLibrary.GetSprite(flag.SpriteId), UnlockState.Unlocked, true, BaseShopHud.NotificationIcon.None, BaseShopHud.ExpansionPackage.Base);

			Button button = buttonObj.GetComponent<Button>();
			button.onClick.AddListener(() => selectFlag(flag));

			// The pole's current flag is preselected, else the first one.
			if (decoration != null && decoration.FlagContents != null && decoration.FlagContents.Flag == flag)
			{
				button.Select();
			}
			else if (grid.transform.childCount <= 1)
			{
				button.Select();
			}
		}
	}

	void selectFlag(FlagDefinition flag)
	{
		// Applied after the panel has closed, so the confirm input does not reach the player.
		StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
		{
			decoration.SetFlagData(player, flag);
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
