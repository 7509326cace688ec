/// <summary>
/// Abstract resource base for the room wall, floor and door resources.
/// </summary>
public abstract class HouseMaterialResourceDefinition : ResourceDefinition
{
	protected HouseMaterialResourceDefinition()
	{
	}
}
