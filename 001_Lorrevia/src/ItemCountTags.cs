/// <summary>
/// Tags for counted items: None is 0 and Ball is 1.
/// </summary>
public enum ItemCountTags
{
	None,
	Ball
}
