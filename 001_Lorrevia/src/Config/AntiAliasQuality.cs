/*
 * Anti-aliasing levels from Disabled to High, with Optimal an alias for Medium.
 */
namespace Config
{
	public enum AntiAliasQuality
	{
		Disabled,
		Low,
		Medium,
		High,
		Optimal = Medium
	}
}
