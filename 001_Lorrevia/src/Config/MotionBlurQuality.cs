/*
 * Motion blur levels; Off aliases Disabled and Enabled aliases Medium.
 */
namespace Config
{
	public enum MotionBlurQuality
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
