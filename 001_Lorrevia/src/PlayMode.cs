/// <summary>
/// Play modes Local, Private and Public; Online aliases Private, 1.
/// </summary>
public enum PlayMode
{
	Local,
	Private,
	Public,
	Online = Private
}
