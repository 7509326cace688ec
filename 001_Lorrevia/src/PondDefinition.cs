/*
 * Pond harvest definition. Its money methods scale HarvestMoney and FailMoney by a level bonus
 * from GameGlobals, and it uses the pond XP curve with a level cap of 200.
 */
using System;

using UnityEngine;

[CreateAssetMenu(fileName = "PondDefinition", menuName = "Definitions/Farm/Pond")]
public class PondDefinition : HarvestItemDefinition
{
	public PondDefinition()
	{
	}

	/// <summary>
	/// Multiplies by 1 plus the bonus: a bonus of 0.25 pays 1.25 times HarvestMoney, and a bonus of
	/// 0 pays the base. GetFailMoney scales FailMoney the same way.
	/// </summary>
	public FarmMoney GetHarvestMoney(uint cropLevel)
	{
		return this.HarvestMoney * (1.0f + GameGlobals.PondLevelHarvestBonus(cropLevel));
	}

	public FarmMoney GetFailMoney(uint cropLevel)
	{
		return this.FailMoney * (1.0f + GameGlobals.PondLevelHarvestBonus(cropLevel));
	}

	public override ShopItemType Category
	{
		get
		{
			return ShopItemType.Pond;
		}
	}

	public override uint ExperienceFunction(uint currentLevel)
	{
		return GameGlobals.PondExperienceFunction(currentLevel);
	}

	public override uint LevelCap
	{
		get
		{
			return 200;
		}
	}

	[TimeUnits]
	public uint FishInterval;
	public uint HarvestXp;
	
	[Range(1, 100)]
	public uint SuccessChance;
	public string Race;
	public FarmMoney HarvestMoney;
	public FarmMoney FailMoney;
	public float TilesPerFish = 1f;
	[Range(0f, 1f)]
	public float ScaleVariation = 0.05f;
}
