/// <summary>
/// Currency kinds Coins, Bills, Medals and Tickets, followed by Count 4.
/// </summary>
public enum MoneyTypes
{
	Coins,
	Bills,
	Medals,
	Tickets,
	Count
}
