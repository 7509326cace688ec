/// <summary>
/// Effort a player earns for animal work; like every other farm action, one point.
/// </summary>
public static class FarmActionEffortThresholds
{
	public const uint AnimalRefill = 1;
	public const uint AnimalHarvest = 1;
}
