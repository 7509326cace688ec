/// <summary>
/// Farmhand customization categories; Body is the only one, so Count is 1.
/// </summary>
public enum FarmhandCustomizationCategory
{
	Body,
	Count
}
