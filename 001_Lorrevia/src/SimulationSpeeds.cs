/// <summary>
/// Five simulation speeds, from Stop, 0, up to Normal, 4.
/// </summary>
public enum SimulationSpeeds
{
	Stop,
	Quarter,
	Half,
	ThreeQuarters,
	Normal
}
