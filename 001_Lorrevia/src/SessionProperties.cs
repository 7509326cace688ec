/// <summary>
/// Session property keys: Version, Level, PublicPermissions and three money slots, numbered 0 to 5.
/// </summary>
public enum SessionProperties
{
	Version,
	Level,
	PublicPermissions,
	Money1,
	Money2,
	Money3
}
