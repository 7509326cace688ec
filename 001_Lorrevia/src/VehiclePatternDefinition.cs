/*
 * Vehicle customization item in the Pattern category that also stores a BodyId string.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Vehicle/Pattern Definition")]
public class VehiclePatternDefinition : VehicleItemDefinition
{

	public override VehicleCustomizationCategory Category
	{
		get
		{
			return VehicleCustomizationCategory.Pattern;
		}
	}
	
	public string BodyId;
}
