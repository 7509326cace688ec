/// <summary>
/// Classifies content types. Building, House, Decoration and InternalBuilding count as buildings
/// for both shop item types and farm tile contents. Tools, Decoration and InternalBuilding house
/// items count as furniture. Every other value returns false.
/// </summary>
public static class ShopItemTypeHelper
{
	public static bool IsBuilding(this ShopItemType shopItemType)
	{
		switch (shopItemType)
		{
		case ShopItemType.Building:
		case ShopItemType.House:
		case ShopItemType.Decoration:
		case ShopItemType.InternalBuilding:
			return true;
		default:
			return false;
		}
	}

	public static bool IsFurniture(this HouseItemType shopItemType)
	{
		switch (shopItemType)
		{
		case HouseItemType.Tools:
		case HouseItemType.Decoration:
		case HouseItemType.InternalBuilding:
			return true;
		default:
			return false;
		}
	}

	public static bool IsBuilding(this FarmTileContentsType shopItemType)
	{
		switch (shopItemType)
		{
		case FarmTileContentsType.Building:
		case FarmTileContentsType.House:
		case FarmTileContentsType.Decoration:
		case FarmTileContentsType.InternalBuilding:
			return true;
		default:
			return false;
		}
	}
}
