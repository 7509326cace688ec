/*
 * Lets the player choose how much gold to spend on one gold exchange. A slider does the choosing,
 * and its range and step come from the exchange rate, the gold held and, for resource exchanges,
 * the free storage space. SetExchangeData must run after Awake has found the slider and labels; it
 * stores the exchange, sizes the slider and fills the labels. Each slider move recomputes both
 * labels through UpdateLabel. ActionSubmit closes the panel and raises OnSubmit with the chosen
 * count unless that count is zero.
 */
using System;
using Logic;
using Logic.Mode;
using TMPro;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

//-------------------------------------------------------------------------------------------------//
// Panel that sets an amount of gold to exchange
//-------------------------------------------------------------------------------------------------//
class SellGoldAmountPanel : MilkPanel
{
    /// <summary>
    /// Raised by ActionSubmit with a count of exchange units and the exchange they apply to. The
    /// count is whole exchanges when gold is multiplied and gold nuggets otherwise.
    /// </summary>
    public event Action<int, GoldExchangeData> OnSubmit;

    /// <summary>
    /// Name suffixes that Awake uses to find the slider and the two labels among the panel's
    /// children.
    /// </summary>
    public string GoldAmountSliderTag = "GoldAmountSlider";
    public string GoldAmountLabelTag = "GoldAmountLabel";
    public string ResourceAmountLabelTag = "ResourceAmountLabel";

    UISliderEx goldAmountSlider;
    TextMeshProUGUI goldAmountLabel;
    TextMeshProUGUI resourceAmountLabel;

    /// <summary>
    /// Set by SetExchangeData and read by UpdateLabel and ActionSubmit, so neither of those may run
    /// before it is set.
    /// </summary>
    GoldExchangeData exchangeData;

    //---------------------------------------------------------------------------------------------//
    public override void Awake()
    {
        base.Awake();

        goldAmountSlider = SceneUtils.GetComponentInChildrenWithSuffix<UISliderEx>(gameObject, GoldAmountSliderTag);
        goldAmountLabel = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(gameObject, GoldAmountLabelTag);
        resourceAmountLabel = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(gameObject, ResourceAmountLabelTag);
        
        goldAmountSlider.GetComponent<Slider>().onValueChanged.AddListener(AmountChange);
    }

    //---------------------------------------------------------------------------------------------//
    void AmountChange(float value)
    {
        UpdateLabel();
    }

    //---------------------------------------------------------------------------------------------//
    void UpdateLabel()
    {
        int numGold = Mathf.RoundToInt(goldAmountSlider.value);
        int exchangeRateRaw = exchangeData.GetExchangeRate(out bool goldMultiply);
        // With goldMultiply the rate is gold per output unit, otherwise it is output per gold. At
        // rate 10 a slider value of 30 shows 3 in the first case and 300 in the second.
        int numResource = goldMultiply ? numGold / exchangeRateRaw : numGold * exchangeRateRaw;
        string numResourceString = FarmMoney.ToStringPretty(numResource);

        goldAmountLabel.text = FarmMoney.ToStringPretty(numGold) + FarmHelper.GetSnippet(FarmResourceType.GoldNugget);
        resourceAmountLabel.text = numResourceString + exchangeData.GetSnippet();
    }

    //---------------------------------------------------------------------------------------------//
    public void SetExchangeData(GoldExchangeData exchangeData)
    {
        // Stored first because the UpdateLabel call at the end reads it.
        this.exchangeData = exchangeData;
        int exchangeRate = exchangeData.GetExchangeRate(out bool goldMultiply);

        // Counted in exchange units: whole exchanges when gold is multiplied, single gold nuggets
        // otherwise. With 95 gold at rate 10 and goldMultiply set, it starts at 9.
        long amountInSourceSells;

        long goldAmount = StageScript.Instance.FarmData.GetResource(FarmResourceType.GoldNugget).Amount;

        if (goldMultiply)
        {
            amountInSourceSells = goldAmount / exchangeRate;
        }
        else
        {
            amountInSourceSells = goldAmount;
        }

        if (exchangeData.ExchangeType == GoldExchangeData.ExchangeTypes.Resource)
        {
            long resourceAmount = StageScript.Instance.FarmData.GetResource(exchangeData.ResourceType).Amount;
            long maxCapacity = StageScript.Instance.FarmData.GetResource(exchangeData.ResourceType).MaxValue;
            long flakeEmptySpace = maxCapacity - resourceAmount;

            if (goldMultiply)
            {
                // Each exchange yields one unit here, so free space caps the exchange count
                // directly.
                amountInSourceSells = Math.Min(amountInSourceSells, flakeEmptySpace);
            }
            else
            {
                // Each gold yields rate units, so free space is rounded up to whole gold. For
                // example, 25 free at rate 10 gives (25 + 9) / 10 = 3 gold, although 3 gold yields
                // 30 units.
                amountInSourceSells = Math.Min(amountInSourceSells, (flakeEmptySpace + exchangeRate - 1) / exchangeRate);
            }
        }

        // Keeps the slider range non-empty even with no gold or no space. OnClick in
        // SellGoldScreen checks both before it pushes this panel.
        amountInSourceSells = Math.Max(amountInSourceSells, 1);

        // Converted back to gold so the slider moves in whole exchanges. For example, 9 exchanges
        // at rate 10 give a range of 0 to 90 in steps of 10, starting at one exchange.
        this.goldAmountSlider.maxValue = amountInSourceSells * (goldMultiply ? exchangeRate : 1);
        this.goldAmountSlider.minValue = 0;
        this.goldAmountSlider.step = goldMultiply ? exchangeRate : 1;
        this.goldAmountSlider.value = goldMultiply ? exchangeRate : 1;

        UpdateLabel();
    }

    //---------------------------------------------------------------------------------------------//
    public void ActionSubmit()
    {
        int numGold = Mathf.RoundToInt(goldAmountSlider.value);
        int exchangeRateRaw = exchangeData.GetExchangeRate(out bool goldMultiply);

        if (goldMultiply)
        {
            // Turns gold back into exchange units, so 30 gold at rate 10 becomes 3.
            numGold /= exchangeRateRaw;
        }
        // The panel closes even when nothing is submitted; a zero amount is dropped after closing.
        PanelManager.Instance.Pop();

        if (numGold <= 0)
        {
            return;
        }

        OnSubmit?.Invoke(numGold, exchangeData);
    }
}
