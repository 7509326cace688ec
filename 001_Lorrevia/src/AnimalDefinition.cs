/*
 * Asset describing a farm animal: feed and harvest timing, XP and money rewards, the feeder
 * resource, placement tweaks, and how harvest income grows with level.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "AnimalDefinition", menuName = "Definitions/Farm/Animal")]
public class AnimalDefinition : HarvestItemDefinition
{
	[TimeUnits]
	public uint FoodCapacity;

	[TimeUnits]
	public uint HarvestInterval;

	public uint HarvestXp;

	public uint FeedXp;

	public AnimalRaces Race;

	public FarmMoney HarvestMoney;

	public FarmMoney FeedMoney;

	public FarmResource FeederResource;

	public float TilesPerAnimal = 1f;

	[Range(0f, 1f)]
	public float ScaleVariation = 0.05f;

	public bool UseDirtTile = true;

	public FarmMoney GetHarvestMoney(uint cropLevel)
	{
		FarmMoney result = new FarmMoney();
		// The baseline is the feed cost over one harvest: FeedMoney scaled by HarvestInterval /
		// FoodCapacity. For example, feed of 10 coins with interval 60 and capacity 120 gives 5.
		FarmMoney dayHarvestMoney = FeedMoney * ((float)HarvestInterval / (float)FoodCapacity);
		float num = 1f + GameGlobals.AnimalLevelHarvestBonus(cropLevel);
		for (MoneyTypes moneyTypes = MoneyTypes.Coins; moneyTypes < MoneyTypes.Count; moneyTypes++)
		{
			long harvestValue = dayHarvestMoney.Get(moneyTypes);
			long value2 = HarvestMoney.Get(moneyTypes);
			if (value2 > 0)
			{
				// The level bonus stretches only the part of HarvestMoney above that baseline.
				// With harvest 20 and bonus 0.1, 5 + 15 × 1.1 = 21.5, which Math.Round's default
				// round-to-even turns into 22. Money types whose HarvestMoney is zero are skipped
				// and stay unset.
				result.Set(moneyTypes, (long)Math.Round((double)(harvestValue + (value2 - harvestValue) * num)));
			}
		}
		return result;
	}

	public override ShopItemType Category => ShopItemType.Animal;

	public override uint ExperienceFunction(uint currentLevel)
	{
		return GameGlobals.AnimalExperienceFunction(currentLevel);
	}

	public override uint LevelCap => 200u;
}
