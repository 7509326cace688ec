/*
 * Base asset for placeable buildings with a tile footprint, plus a factory that turns a definition
 * into the runtime building object matching its shop category.
 */
using Logic.Farm;
using Logic.Farm.Buildings;
using Lorrevia.Utils;
using UnityEngine;

public abstract class BaseBuildingDefinition : FarmItemDefinition
{
	public Int2 Size = new Int2(1, 1);

	public static BaseBuilding CreateBuilding(FarmData farmData, BaseBuildingDefinition definition, FarmTileId topLeftTile, float floorHeight, int rotation, uint buildingId)
	{
		// The as-casts rely on Category matching the concrete definition class, so a mismatch
		// passes null to the constructor. Unhandled categories log an error and return null, so
		// callers must check the result.
		switch (definition.Category)
		{
			case ShopItemType.Building:
				return new Building(farmData, definition as BuildingDefinition, topLeftTile, floorHeight, rotation, buildingId);
			case ShopItemType.Decoration:
				return new Decoration(farmData, definition as DecorationDefinition, topLeftTile, floorHeight, rotation, buildingId);
			case ShopItemType.InternalBuilding:
				return new InternalBuilding(farmData, definition as InternalBuildingDefinition, topLeftTile, floorHeight, rotation, buildingId);
			case ShopItemType.House:
				return new HouseBuilding(farmData, definition as HouseDefinition, topLeftTile, floorHeight, rotation, buildingId);
			default:
				Debug.LogError("CreateBuilding not coded for category: " + definition.Category);
				return null;
		}
	}
}
