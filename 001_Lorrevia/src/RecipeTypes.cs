/// <summary>
/// Recipe kinds 0 to 5; Count and CONT both equal 6.
/// </summary>
public enum RecipeTypes
{
	Food,
	Workbench,
	Songs,
	Paintings,
	Clothes,
	Books,
	Count,
	CONT = Count
}
