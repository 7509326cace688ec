/// <summary>
/// Weather effects: None 0, Rain 1, Snow 2, Heat 3.
/// </summary>
public enum WeatherEffects
{
	None,
	Rain,
	Snow,
	Heat
}
