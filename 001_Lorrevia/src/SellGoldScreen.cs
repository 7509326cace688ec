/*
 * Lists each gold exchange option as a button and starts the one the player picks on the building
 * passed to SetBuilding. Whenever the screen becomes interactable, the button list is rebuilt over
 * later frames and the selection is restored from lastSelectIndex, which clicks and selection
 * changes keep current. A click checks that the player has enough gold for one exchange and, for
 * resource exchanges, room in storage. It then pushes SellGoldAmountPanel and listens to its
 * OnSubmit. OnExchange closes this screen, resumes the local player at the end of the frame and
 * starts harvest work that carries the encoded exchange.
 */
using System.Collections;
using System.Collections.Generic;
using Logic;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Mode;
using TMPro;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

//-------------------------------------------------------------------------------------------------//
// Panel that presents the different exchange options for gold
//-------------------------------------------------------------------------------------------------//
class SellGoldScreen : MilkPanel
{
    //---------------------------------------------------------------------------------------------//
    public GameObject ButtonPrefab;

    UICenterOnSelected centerOnSelectedRef;
    Transform buttonRoot;
    InventoryUI inventoryWidget;
    Building building;
    /// <summary>
    /// Position of the last clicked or selected button, used to reselect it after a rebuild. It
    /// starts at 0, the first money option.
    /// </summary>
    int lastSelectIndex;

    //---------------------------------------------------------------------------------------------//
    public override void Awake()
    {
        base.Awake();
        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
        // Buttons are created under the Content child of the object holding UICenterOnSelected,
        // and updateButtons later hands that same widget the buttons.
        buttonRoot = centerOnSelectedRef.gameObject.GetChild("Content").transform;
        inventoryWidget = this.gameObject.GetComponentInChildren<InventoryUI>();
    }

    //---------------------------------------------------------------------------------------------//
    public void SetBuilding(Building building)
    {
        // Must be set before an exchange is submitted, because OnExchange reads the building's
        // farm data, top-left tile and sell-gold encoding.
        this.building = building;
    }

    //---------------------------------------------------------------------------------------------//
    protected override void OnInteractable(bool value)
    {
        if (value)
        {
            // Stops any rebuild still running before a new one starts from the remembered
            // position.
            this.StopAllCoroutines();
            StartCoroutine(updateButtons(lastSelectIndex));
            inventoryWidget.UpdateText();
        }
    }

    //---------------------------------------------------------------------------------------------//
    IEnumerator updateButtons(int selectIndex = 0)
    {
        // Clearing and refilling run on later frames, one frame apart, rather than inside the
        // OnInteractable call.
        yield return null;

        buttonRoot.gameObject.DestroyChildren();

        yield return null;

        FarmResourceStorage storage = StageScript.Instance.FarmData.GetResource(FarmResourceType.GoldNugget);

        int index = 0;
        // Money options come first at indexes 0 to 3, one for each MoneyTypes value from 0 to 3.
        // The resource options then continue the same index sequence.
        for (int i = 0; i < 4; ++i)
        {
            setButton(index++, new GoldExchangeData((MoneyTypes)i));
        }

        // Resource types 1 to 15 become options, except GoldNugget itself, which is what is being
        // spent.
        for (int i = 1; i < 16; ++i)
        {
            FarmResourceType resourceType = (FarmResourceType)i;

            if (resourceType == FarmResourceType.GoldNugget)
            {
                continue;
            }
            setButton(index++, new GoldExchangeData(resourceType));
        }


        // selectIndex must be below the new child count, because it indexes the rebuilt buttons in
        // creation order.
        EventSystem.current.SetSelectedGameObject(buttonRoot.GetChild(selectIndex).gameObject);

        var buttons = new Button[buttonRoot.childCount];
        for (int i = 0; i < buttons.Length; ++i)
        {
            buttons[i] = buttonRoot.GetChild(i).GetComponent<Button>();
        }

        centerOnSelectedRef.SetWidgets(buttons);
    }

    //---------------------------------------------------------------------------------------------//
    void setButton(int index, GoldExchangeData exchangeData)
    {
        GameObject buttonObj = Instantiate(ButtonPrefab, buttonRoot.transform);

        TextMeshProUGUI nameLabel = buttonObj.GetComponentInChildWithSuffix<TextMeshProUGUI>("Left");
        TextMeshProUGUI valueLabel = buttonObj.GetComponentInChildWithSuffix<TextMeshProUGUI>("Right");

        string outputCurrencyString = exchangeData.GetSnippet();

        int exchangeRateRaw = exchangeData.GetExchangeRate(out bool goldMultiply);

        string exchangeValueString = FarmMoney.ToStringPretty(exchangeRateRaw);

        // Which side shows the rate depends on goldMultiply. At rate 10 the labels read 10 gold
        // for 1 output, or 1 gold for 10 output.
        nameLabel.text = (goldMultiply ? exchangeValueString : "1") + FarmHelper.GetSnippet(FarmResourceType.GoldNugget);
        valueLabel.text = (goldMultiply ? "1" : exchangeValueString) + outputCurrencyString;

        Button button = buttonObj.GetComponent<Button>();
        button.onClick.AddListener(() =>
        {
            // index is the per-call parameter, so each button's closure keeps its own position.
            lastSelectIndex = index;
            OnClick(exchangeData);
        } );

        // Selection is tracked as well as clicks, so moving the cursor alone updates the position
        // restored after a rebuild.
        UISelectionNotifier selectionNotifierRef = button.gameObject.AddComponent<UISelectionNotifier>();
        selectionNotifierRef.OnSelection += () =>
        {
            lastSelectIndex = index;
        };
    }

    //---------------------------------------------------------------------------------------------//
    void OnClick(GoldExchangeData exchangeData)
    {
        long goldAmount = StageScript.Instance.FarmData.GetResource(FarmResourceType.GoldNugget).Amount;
        int exchangeRateRaw = exchangeData.GetExchangeRate(out bool goldMultiply);
        // One exchange needs rate gold when gold is multiplied and a single gold otherwise, which
        // matches the smallest step of the amount panel.
        if (goldAmount < (goldMultiply ? exchangeRateRaw : 1))
        {
            PanelManager.Instance.ShowMessageBox(Localization.Get("CantExchangeGold"), string.Format(Localization.Get("CantExchangeGold_Text"), FarmHelper.Localize(FailedActionReason.NotEnoughResources)));
            return;
        }

        if (exchangeData.ExchangeType == GoldExchangeData.ExchangeTypes.Resource)
        {
            FarmResourceStorage storage = StageScript.Instance.FarmData.GetResource(exchangeData.ResourceType);

            // A full target storage stops here with a message, before the amount panel is opened.
            if (storage.IsMaxedOut)
            {
                PanelManager.Instance.ShowMessageBox(Localization.Get("CantExchangeGold"), string.Format(Localization.Get("CantExchangeGold_Text"), FarmHelper.Localize(FailedActionReason.StorageIsFull)));
                return;
            }
        }

        GameObject sellGoldAmountPanelObj = PanelManager.Instance.Push("UI/Game/SellGoldAmount");

        SellGoldAmountPanel sellGoldAmountPanel = sellGoldAmountPanelObj.GetComponent<SellGoldAmountPanel>();
        sellGoldAmountPanel.SetExchangeData(exchangeData);
        // The amount panel pops itself before it raises OnSubmit, so the Pop in OnExchange closes
        // this screen.
        sellGoldAmountPanel.OnSubmit += OnExchange;
    }

    //---------------------------------------------------------------------------------------------//
    void OnExchange(int numberOfItems, GoldExchangeData exchangeData)
    {
        if (!BaseStageScript.HasInstance || !StageScript.Instance.HasLocalPlayer)
            return;

        if (numberOfItems <= 0)
            return;

        PanelManager.Instance.Pop();
        // The resume is deferred to the end of the frame, after the harvest work below has been
        // started in this call.
        StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => { StageScript.Instance.LocalPlayer.Resume(); }));

        // The building's EncodeSellGoldData packs the count and the exchange into the work's data
        // argument.
        StageScript.Instance.LocalPlayer.StartWorking(WorkType.Harvest, building.FarmData.GetTile(building.TopLeftTile), building.EncodeSellGoldData(exchangeData, numberOfItems), null);
    }

    //---------------------------------------------------------------------------------------------//
    public override void ActionBack()
    {
        // Leaving without an exchange still resumes the local player, deferred to the end of the
        // frame.
        StartCoroutine(Coroutines.DelayUntilEndOfFrame(StageScript.Instance.LocalPlayer.Resume));
        base.ActionBack();
    }
}
