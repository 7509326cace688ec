/*
 * Base for house shop items. OnEnable fills the cached id and hash that ShopItemDefinition returns
 * as FullId and FullIdHash, using the plain asset name without a prefix.
 */
using UnityEngine;

public abstract class HouseItemDefinition : ShopItemDefinition
{

	[Header("House Item Properties")]
	public uint ItemCountLimit;

	[Tooltip("When !=0, items with the same tag as treated towards the same limit")]
	public HouseItemCountTags ItemCountTag;

	public HouseShopCategory ShopCategory = HouseShopCategory.Decoration;

	public abstract HouseItemType Category { get; }

	protected HouseItemDefinition()
	{
	}

	protected override void OnEnable()
	{
		this.cachedId = Id;
		this.cachedHash = cachedId.GetHashCode();
	}
}
