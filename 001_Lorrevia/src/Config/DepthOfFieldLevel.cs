/*
 * Depth of field levels; Off aliases Disabled and Enabled aliases Medium.
 */
namespace Config
{
	public enum DepthOfFieldLevel
	{
		Disabled,
		Low,
		Medium,
		High,
		VeryHigh,
		Off = Disabled,
		Enabled = Medium
	}
}
