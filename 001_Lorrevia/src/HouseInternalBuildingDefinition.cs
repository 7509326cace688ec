/*
 * Furniture definition in the InternalBuilding category, so
 * HouseFurnitureDefinition.CreateFurniture builds a HouseInternalBuilding from it.
 * InternalBuildingType marks it as None or Door.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "HouseInternalBuildingDefinition", menuName = "Definitions/House/InternalBuilding")]
public class HouseInternalBuildingDefinition : HouseFurnitureDefinition
{
	public override HouseItemType Category
	{
		get
		{
			return HouseItemType.InternalBuilding;
		}
	}

	public HouseInternalBuildingType InternalBuildingType;

	public enum HouseInternalBuildingType
	{
		None,
		Door
	}
}
