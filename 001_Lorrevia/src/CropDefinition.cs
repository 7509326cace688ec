/*
 * A crop shop item that adds planting seasons, grow time, harvest rewards and a decoration scale
 * to HarvestItemDefinition. GetHarvestMoney scales each harvest currency by the crop's level
 * bonus. OnEnable derives the maximum water level from GrowTime.
 */
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "CropDefinition", menuName = "Definitions/Farm/Crop")]
public class CropDefinition : HarvestItemDefinition
{
    [Header("Crop Properties")]
    [Season]
    public Season PlantSeasons;

    [TimeUnits]
    public uint GrowTime;
    public uint HarvestXp;
    public FarmMoney HarvestMoney;
    /// <summary>
    /// This private field is not serialized by Unity. OnEnable recomputes it from GrowTime.
    /// </summary>
    private uint maxWaterLevel;

    [Range(0.5f, 1.0f)]
    public float ScaleAsDecoration = 1.0f;

    public FarmMoney GetHarvestMoney(uint cropLevel)
    {
        FarmMoney res;
        res = new FarmMoney();

        // The level bonus applies only to the part of HarvestMoney above the shop Price: result =
        // Price + (HarvestMoney - Price) * (1 + bonus). With Price 10, HarvestMoney 30 and a bonus
        // of 0.5, the result is 10 + 20 * 1.5 = 40.
        float bonusPct = 1.0f + GameGlobals.CropLevelHarvestBonus(cropLevel);

        // Walks the money types from Coins up to index 3. A type with no positive harvest amount
        // is skipped and keeps FarmMoney's initial value.
        for (var i = MoneyTypes.Coins; (int)i < 4; ++i)
        {
            long originalPrice = Price.Get(i);
            long modifiedPrice = HarvestMoney.Get(i);

            if (modifiedPrice <= 0)
                continue;

            long delta = modifiedPrice - originalPrice;
            long bonus = (long)Math.Round(originalPrice + delta * bonusPct);

            res.Set(i, bonus);
        }

        return res;
    }

    public uint MaxWaterLevel
    {
        get { return maxWaterLevel; }
    }


    public override ShopItemType Category
    {
        get { return ShopItemType.Crop; }
    }

    public override uint ExperienceFunction(uint currentLevel)
    {
        return GameGlobals.CropExperienceFunction(currentLevel);
    }

    public override uint LevelCap
    {
        get { return 200; }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Uses integer division, so a GrowTime of 100 gives a MaxWaterLevel of 12.
        maxWaterLevel = GrowTime / 8;
    }
}
