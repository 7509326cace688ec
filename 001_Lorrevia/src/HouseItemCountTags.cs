/// <summary>
/// Tags for counted house items: None 0, Cooker 1, Piano 2.
/// </summary>
public enum HouseItemCountTags
{
	None,
	Cooker,
	Piano
}
