/// <summary>
/// Values rise from None, 0, to Full, 5.
/// </summary>
public enum PlayerPermissions
{
	None,
	Harvest,
	Quests,
	Plant,
	Build,
	Full
}
