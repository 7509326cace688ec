/// <summary>
/// Serializable data for one farm tile: validity, slope flag, height, a Plow flag, and a starting
/// farm item with its rotation. The constructor sets all of these.
/// </summary>
[System.Serializable]
public class TileDefinition
{
	public TileDefinition(bool isValid, bool isSlope, float height, bool plow, FarmItemDefinition startItem, int startItemRotation)
	{
		this.IsValid = isValid;
		this.IsSlope = isSlope;
		this.Height = height;
		this.Plow = plow;
		this.StartItem = startItem;
		this.StartItemRotation = startItemRotation;
	}

	public bool IsValid;
	public bool IsSlope;
	public float Height;
	public bool Plow;
	public FarmItemDefinition StartItem;
	public int StartItemRotation;
}
