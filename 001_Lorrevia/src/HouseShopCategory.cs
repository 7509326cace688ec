/// <summary>
/// House shop categories; Count and CONT both hold 9, after Doors.
/// </summary>
public enum HouseShopCategory
{
	Tools,
	Furniture,
	Storage,
	Appliances,
	Decoration,
	Accessories,
	Walls,
	Floors,
	Doors,
	Count,
	CONT = Count
}
