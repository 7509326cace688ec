/// <summary>
/// House surface materials Wall, Floor and Door; Count and CONT both equal 3.
/// </summary>
public enum HouseMaterialType
{
	Wall,
	Floor,
	Door,
	Count,
	CONT = Count
}
