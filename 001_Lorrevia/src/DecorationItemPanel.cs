using System.Collections.Generic;
using System.Text;
using Logic.Farm.Buildings;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;

//-------------------------------------------------------------------------------------------------//
// A panel with one button per item for a decoration (like SignEditPanel): the decoration's current
// item is preselected, else the first one; the chosen item is applied once the panel has closed.
//-------------------------------------------------------------------------------------------------//
abstract class DecorationItemPanel<T> : MilkPanel where T : ItemDefinition
{
	public GameObject ButtonPrefab;

	protected Decoration decoration;
	protected LocalPlayerScript player;

	public void SetDecoration(Decoration decoration, LocalPlayerScript player)
	{
		this.decoration = decoration;
		this.player = player;
	}

	protected abstract IEnumerable<T> Items { get; }

	protected virtual bool Offers(T item)
	{
		return item.IsEnabled;
	}

	protected abstract bool IsCurrent(T item);

	protected abstract void Apply(T item);

	public override void Start()
	{
		base.Start();

		GridLayoutGroup grid = GetComponentInChildren<GridLayoutGroup>();
		StringBuilder tempSb = new StringBuilder();

		foreach (T item in Items)
		{
			if (!Offers(item))
			{
				continue;
			}

			GameObject buttonObj = Instantiate(ButtonPrefab, grid.transform);
			BaseShopHud.SetupShopButton(buttonObj, tempSb, SpriteLibrary.GetSprite(item.SpriteId), UnlockState.Unlocked, true, BaseShopHud.NotificationIcon.None, BaseShopHud.ExpansionPackage.Base);

			Button button = buttonObj.GetComponent<Button>();
			button.onClick.AddListener(() => selectItem(item));

			if (decoration != null && IsCurrent(item))
			{
				button.Select();
			}
			else if (grid.transform.childCount <= 1)
			{
				button.Select();
			}
		}
	}

	void selectItem(T item)
	{
		// Applied after the panel has closed, so the confirm input does not reach the player.
		StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
		{
			Apply(item);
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
