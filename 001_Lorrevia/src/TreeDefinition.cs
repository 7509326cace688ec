/*
 * Tree harvest definition. Harvest money is scaled by 1 plus a tree level bonus from GameGlobals,
 * it uses the tree XP curve, harvest seasons default to Any, and the level cap is 200.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TreeDefinition", menuName = "Definitions/Farm/Tree")]
public class TreeDefinition : HarvestItemDefinition
{
	public FarmMoney HarvestMoney;
	public uint HarvestXp;
	public bool UsePondTile;
	
	[Season]
	public Season HarvestSeasons = Season.Any;

	public FarmMoney GetHarvestMoney(uint cropLevel)
	{
		return this.HarvestMoney * (1.0f + GameGlobals.TreeLevelHarvestBonus(cropLevel));
	}

	public override ShopItemType Category
	{
		get
		{
			return ShopItemType.Tree;
		}
	}

	public override uint ExperienceFunction(uint currentLevel)
	{
		return GameGlobals.TreeExperienceFunction(currentLevel);
	}

	public override uint LevelCap
	{
		get
		{
			return 200;
		}
	}
}
