/*
 * Recipe definition. It sets an interaction's money and resource cost, the number of interactions
 * and their interval, the XP, money and resources rewarded, a minimum level, and level
 * requirements on other recipes.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[CreateAssetMenu(fileName = "RecipeDefinition", menuName = "Definitions/Farm/Recipe")]
public class RecipeDefinition : ItemDefinition
{
	public RecipeTypes RecipeType;

	public List<RecipeLevelRequirement> RecipeLevelRequirements;

	public FarmMoney InteractionPrice = new FarmMoney(1, 0, 0, 0);
	public List<FarmResource> InteractionResources;
	
	[TimeUnits]
	public uint InteractionInterval;
	public uint NumberOfInteractions;

	public uint RewardXp;
	public FarmMoney RewardMoney = new FarmMoney(1, 0, 0, 0);
	public List<FarmResource> RewardResources;

	public uint MinLevel = 1;

	/// <summary>
	/// The class derives from ItemDefinition rather than ShopItemDefinition, so it keeps its own
	/// cached id and hash, filled in OnEnable. FullId and FullIdHash return these fields, which are
	/// null and 0 until OnEnable runs.
	/// </summary>
	protected string cachedId;
	protected int cachedHash;

	public RecipeDefinition()
	{
	}

	public override string FullId
	{
		get
		{
			return this.cachedId;
		}
	}

	public override int FullIdHash
	{
		get
		{
			return this.cachedHash;
		}
	}

	public virtual uint ExperienceFunction(uint currentLevel)
	{
		return GameGlobals.RecipeExperienceFunction(currentLevel);
	}

	public virtual uint LevelCap
	{
		get
		{
			return 200;
		}
	}

	protected virtual void OnEnable()
	{
		this.cachedId = Id;
		this.cachedHash = cachedId.GetHashCode();
	}

	[Serializable]
	public class RecipeLevelRequirement
	{
		public RecipeDefinition Item;
		public uint Level;
	}
}
