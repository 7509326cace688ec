/*
 * Base for shop items, holding price, recycle money, minimum level, buy XP and level requirements
 * on harvest items.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public abstract class ShopItemDefinition : ItemDefinition
{
	public FarmMoney Price = new FarmMoney(1, 0, 0, 0);
	public FarmMoney RecycleMoney = new FarmMoney(0, 0, 0, 0);

	public uint MinLevel = 1u;
	public uint BuyXp;
	public bool IsSecret;

	public List<ItemLevelRequirement> ItemLevelRequirements;

	protected string cachedId;
	protected int cachedHash;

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

	protected ShopItemDefinition()
	{
	}

	/// <summary>
	/// Each subclass must fill cachedId and cachedHash here, because FullId and FullIdHash only
	/// return those fields.
	/// </summary>
	protected abstract void OnEnable();

	[Serializable]
	public class ItemLevelRequirement
	{
		public HarvestItemDefinition Item;
		public uint Level;
	}
}
