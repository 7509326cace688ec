/// <summary>
/// Pet customization categories Pet, Collar and Tag, with Count 3.
/// </summary>
public enum PetCustomizationCategory
{
	Pet,
	Collar,
	Tag,
	Count
}
