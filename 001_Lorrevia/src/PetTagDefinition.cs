using UnityEngine;

/// <summary>
/// Pet item in the Tag category.
/// </summary>
[CreateAssetMenu(menuName = "Definitions/Pet/Tag Definition")]
public class PetTagDefinition : PetItemDefinition
{
	public override PetCustomizationCategory Category
	{
		get
		{
			return PetCustomizationCategory.Tag;
		}
	}
}
