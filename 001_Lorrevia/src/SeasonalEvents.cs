/// <summary>
/// Seasonal events after None, 0; Count, 9, follows Summer.
/// </summary>
public enum SeasonalEvents
{
	None,
	Easter,
	Halloween,
	StPatricks,
	Hanami,
	StValentine,
	Xmas,
	Solstice,
	Summer,
	Count
}
