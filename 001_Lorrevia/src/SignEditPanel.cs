/*
 * Shows a grid of the available harvest items and writes the one picked to a decoration's sign.
 * SetDecoration supplies the decoration and the player. Start then builds one button for each
 * enabled item whose required DLC is owned, and preselects the sign's current item or, failing
 * that, the first button. Picking an item or backing out closes the panel and resumes the player
 * at the end of the frame; only picking changes the sign.
 */
using Logic;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Mode;
using TMPro;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Text;

//-------------------------------------------------------------------------------------------------//
// Panel for choosing the item shown on a sign
//-------------------------------------------------------------------------------------------------//
class SignEditPanel : MilkPanel
{
    public GameObject ButtonPrefab;

    Decoration decoration;
    LocalPlayerScript player;

    //---------------------------------------------------------------------------------------------//
    public void SetDecoration(Decoration decoration, LocalPlayerScript player)
    {
        this.decoration = decoration;
        this.player = player;
    }

    //---------------------------------------------------------------------------------------------//
    public override void Start()
    {
        base.Start();

        GridLayoutGroup grid = GetComponentInChildren<GridLayoutGroup>();

        var harvestItems = ShopManager.GetHarvestItems();
        StringBuilder tempSb = new StringBuilder();
        FarmData farmData = StageScript.Instance.FarmData;

        foreach (var item in harvestItems)
        {
            if (!item.IsEnabled || (item.RequiresDLC && !FarmManager.Instance.OwnsDLC(item.RequiredDLC)))
            {
                continue;
            }

            GameObject buttonObj = Instantiate(ButtonPrefab, grid.transform);

            BaseShopHud.SetupShopButton(buttonObj, tempSb, SpriteLibrary.GetSprite(item.SpriteId), UnlockState.Unlocked, true, BaseShopHud.NotificationIcon.None, BaseShopHud.ExpansionPackage.Base);

            Button button = buttonObj.GetComponent<Button>();
            button.onClick.AddListener(() => selectItem(item));

            // A matching item is selected when it is reached, so it overrides the first button
            // selected earlier.
            if (decoration != null && decoration.SignContents != null && decoration.SignContents.Item != null && item == decoration.SignContents.Item)
            {
                button.Select();
            }
            else if (grid.transform.childCount <= 1)
            {
                button.Select();
            }
        }
    }

    //---------------------------------------------------------------------------------------------//
    void selectItem(FarmItemDefinition item)
    {
        StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
        {
            // Runs at the end of the frame, after the panel has already been closed below.
            decoration.SetSignData(player, item);
            player.Resume();
        }));

        // Calls the base back action so that the overridden ActionBack does not schedule a second
        // resume.
        base.ActionBack();
    }

    //---------------------------------------------------------------------------------------------//
    public void ActionOK()
    {
        // With a selected button, OK acts like clicking it. With nothing selected it only resumes
        // the player and leaves the panel open. A selected object without a Button does nothing.
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
        {
            Button button = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.Invoke();
            }
        }
        else
        {
            StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
            {
                if (player != null)
                {
                    player.Resume();
                }
            }));
        }
    }

    //---------------------------------------------------------------------------------------------//
    public override void ActionBack()
    {
        // Closes the panel without changing the sign; player must have been set through
        // SetDecoration beforehand.
        StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => { player.Resume(); } ));
        base.ActionBack();
    }
}
