/*
 * Pet body item, with FullId "Pet" plus the asset name. Its BodyType decides PetSelection.IsValid.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Pet/Body Definition")]
public class PetBodyDefinition : PetItemDefinition
{
	public override PetCustomizationCategory Category
	{
		get
		{
			return PetCustomizationCategory.Pet;
		}
	}

	public PetBodyTypes BodyType;
}
