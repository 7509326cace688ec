/*
 * Vehicle customization item whose Body category puts "Body" in front of its FullId.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Vehicle/Body Definition")]
public class VehicleBodyDefinition : VehicleItemDefinition
{
	public override VehicleCustomizationCategory Category
	{
		get
		{
			return VehicleCustomizationCategory.Body;
		}
	}
}
