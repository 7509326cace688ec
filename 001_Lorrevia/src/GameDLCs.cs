/// <summary>
/// Downloadable content packs; None is 0 and Count, 5, ends the list.
/// </summary>
public enum GameDLCs
{
	None,
	Japan,
	China,
	Mexico,
	SupportersPack,
	Count
}
