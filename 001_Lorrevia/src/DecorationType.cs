/// <summary>
/// Three decoration kinds, Simple, Border and Conected, numbered 0 to 2.
/// </summary>
public enum DecorationType
{
	Simple,
	Border,
	Conected
}
