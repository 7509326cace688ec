/*
 * Vehicle customization item whose Antenna category puts "Antenna" in front of its FullId.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Vehicle/Antenna Definition")]
public class VehicleAntennaDefinition : VehicleItemDefinition
{
	public override VehicleCustomizationCategory Category
	{
		get
		{
			return VehicleCustomizationCategory.Antenna;
		}
	}
}
