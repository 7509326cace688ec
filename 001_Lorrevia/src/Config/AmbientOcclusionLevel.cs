/*
 * Ambient occlusion levels from Disabled to VeryHigh; Optimal aliases Medium, 2.
 */
namespace Config
{
	public enum AmbientOcclusionLevel
	{
		Disabled,
		Low,
		Medium,
		High,
		VeryHigh,
		Optimal = Medium
	}
}
