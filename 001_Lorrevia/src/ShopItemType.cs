/// <summary>
/// Shop item kinds 0 to 10; Count and CONT both equal 11.
/// </summary>
public enum ShopItemType
{
	Crop,
	Tree,
	Animal,
	Pond,
	Building,
	House,
	Decoration,
	Fence,
	Road,
	InternalBuilding,
	Flower,
	Count,
	CONT = Count
}
