/// <summary>
/// House item kinds; Count is 4 and CONT is the same value.
/// </summary>
public enum HouseItemType
{
	Tools,
	Decoration,
	InternalBuilding,
	Appliance,
	Count,
	CONT = Count
}
