/// <summary>
/// Values rise from None, 0, to Full, 5; Owner, 6, is the farm owner's own level.
/// </summary>
public enum PlayerPermissions
{
	None,
	Harvest,
	Quests,
	Plant,
	Build,
	Full,
	Owner
}
