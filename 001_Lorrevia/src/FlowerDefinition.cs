/*
 * A flower harvest item whose money and experience rewards grow with the watered points collected.
 * A level-based multiplier is applied to the money.
 */
using System;

using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "FlowerDefinition", menuName = "Definitions/Farm/Flower")]
public class FlowerDefinition : HarvestItemDefinition
{
    [TimeUnits]
    [Header("Flower Properties")]
    public uint MaxGrowth;
    public FarmMoney HarvestMoney;
    public uint HarvestXp;
    [TimeUnits]
    public uint MaxWaterLevel;

    public override ShopItemType Category
    {
        get { return ShopItemType.Flower; }
    }

    public FarmMoney GetHarvestMoney(uint wateredPoints, uint cropLevel)
    {
        float levelBonus = 1.0f + GameGlobals.FlowerLevelHarvestBonus(cropLevel);

        // Forty percent of HarvestMoney is guaranteed, and the other sixty percent scales with
        // wateredPoints / MaxGrowth. The whole sum is then multiplied by the level bonus. With
        // HarvestMoney 100, 50 of 100 points and a bonus of 0.1, this gives (40 + 60 * 0.5) * 1.1
        // = 77.
        FarmMoney basePrice = HarvestMoney * 0.4f;
        FarmMoney bonusPrice = HarvestMoney - basePrice;
        FarmMoney finalPrice = basePrice + bonusPrice * ((float)wateredPoints / (float)MaxGrowth);

        return finalPrice * levelBonus;
    }

    public uint GetHarvestXp(uint wateredPoints)
    {
        // Experience uses the same 40/60 split, rounded at each step. HarvestXp 25 gives 10 up
        // front plus RoundToInt(15 * ratio), so at a ratio of one third the result is 10 + 5 = 15.
        // The ratio isn't clamped.
        uint startXp = (uint)Mathf.RoundToInt(HarvestXp * 0.4f);
        uint bonusXp = HarvestXp - startXp;

        return startXp + (uint)Mathf.RoundToInt(bonusXp * ((float)wateredPoints / (float)MaxGrowth));
    }

    public override uint ExperienceFunction(uint currentLevel)
    {
        return GameGlobals.FlowerExperienceFunction(currentLevel);
    }

    public override uint LevelCap
    {
        get { return 200; }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }
}
