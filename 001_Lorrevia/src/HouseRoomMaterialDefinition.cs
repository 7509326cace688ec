/*
 * Base for room wall, floor and door definitions. OnEnable prefixes the category name to the id,
 * so a wall asset named Brick gets FullId WallBrick.
 */
using UnityEngine;

public abstract class HouseRoomMaterialDefinition : ShopItemDefinition
{
	public abstract HouseMaterialType Category { get; }

	protected HouseRoomMaterialDefinition()
	{
	}

	protected override void OnEnable()
	{
		this.cachedId = Category + Id;
		this.cachedHash = cachedId.GetHashCode();
	}
}
