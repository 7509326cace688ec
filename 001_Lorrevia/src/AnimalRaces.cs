/// <summary>
/// Lists the farm animal kinds; Count, 6, follows Horse.
/// </summary>
public enum AnimalRaces
{
	Chicken,
	Rabbit,
	Pig,
	Cow,
	Sheep,
	Horse,
	Count
}
