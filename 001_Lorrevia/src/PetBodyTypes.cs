/// <summary>
/// Pet bodies: None is 0, Dog is 1 and Cat is 2.
/// </summary>
public enum PetBodyTypes
{
	None,
	Dog,
	Cat
}
