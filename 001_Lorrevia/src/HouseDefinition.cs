/*
 * Configuration asset for a house building in the House shop category. Construction runs over
 * ConstructionSteps steps spaced by ConstructionStepInterval, and each step's price and XP come
 * from the two step methods.
 */
using System;

using UnityEngine;

using Logic.Farm;

[CreateAssetMenu(fileName = "HouseDefinition", menuName = "Definitions/Farm/House")]
[Serializable]
public class HouseDefinition : BaseBuildingDefinition
{
	public FarmMoney ConstructionStepBasePrice;
	public uint ConstructionStepBaseXp;
	[TimeUnits]
	public uint ConstructionStepInterval;
	public uint ConstructionSteps;

	public HouseDefinition()
	{
	}

	/// <summary>
	/// Returns ConstructionStepBasePrice for every value of completedSteps, so each step costs the
	/// same. ConstructionStepXp does the same with the base XP.
	/// </summary>
	public FarmMoney ConstructionStepPrice(uint completedSteps)
	{
		return this.ConstructionStepBasePrice;
	}

	public uint ConstructionStepXp(uint completedSteps)
	{
		return this.ConstructionStepBaseXp;
	}

	public override ShopItemType Category
	{
		get
		{
			return ShopItemType.House;
		}
	}

	public HouseChunkDefinition Chunk;
	public Vector2 ExitOffset;
}
