/// <summary>
/// Farm produce categories; Unused is 0 and Count, 16, ends the list.
/// </summary>
public enum FarmResourceType
{
	Unused,
	Fruit,
	Vegetable,
	Grape,
	Flower,
	Cereal,
	Nuts,
	Milk,
	Egg,
	Fish,
	Honey,
	Hair,
	Cheese,
	Jam,
	Mushroom,
	GoldNugget,
	Count
}
