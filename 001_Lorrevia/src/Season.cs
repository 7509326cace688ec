/// <summary>
/// Season bit values 1, 2, 4, 8; Any, 15, sets all four and None is 0.
/// </summary>
public enum Season
{
	None,
	Spring = 1,
	Summer = 2,
	Fall = 4,
	Winter = 8,
	Any = 15
}
