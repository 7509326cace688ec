/// <summary>
/// Two avatar body types: Male is 0 and Female is 1.
/// </summary>
public enum BodyTypes
{
	Male,
	Female
}
