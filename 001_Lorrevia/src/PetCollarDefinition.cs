/*
 * Pet customization item whose Collar category puts "Collar" in front of its FullId.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Pet/Collar Definition")]
public class PetCollarDefinition : PetItemDefinition
{
	public override PetCustomizationCategory Category
	{
		get
		{
			return PetCustomizationCategory.Collar;
		}
	}
}
