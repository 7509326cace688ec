/*
 * Base for placeable house furniture. It holds the placement rules (layer, wall or corner need,
 * footprint size, ceiling and carpet allowance) and a factory that turns a definition into the
 * matching runtime furniture object.
 */
using Logic.Farm.House.Furniture;

using Lorrevia.Utils;
using LorreviaExtensions;

using UnityEngine;

public abstract class HouseFurnitureDefinition : HouseItemDefinition
{
	protected HouseFurnitureDefinition()
	{
	}

	public HouseTileContentsLayers Layer;
	public bool RequiresWall;
	public bool RequiresCorner;
	[Header("Furniture Properties")]
	public Int2 Size = new Int2(1, 1);
	public bool AllowCeiling = true;
	public bool AllowCarpet = true;

	/// <summary>
	/// Picks the furniture class from definition.Category, not from its C# type, so the as-cast
	/// hands the constructor null if the two disagree. A category with no case logs an error and
	/// returns null, which callers must handle.
	/// </summary>
	public static BaseFurniture CreateFurniture(Logic.Farm.House.HouseData houseData, HouseItemDefinition definition, Int2 topLeftTile, int rotation, uint buildingId)
	{
		switch (definition.Category)
		{
			case HouseItemType.Decoration:
				return new HouseDecoration(houseData, definition as HouseDecorationDefinition, topLeftTile, rotation, buildingId); 
			case HouseItemType.InternalBuilding:
				return new HouseInternalBuilding(houseData, definition as HouseInternalBuildingDefinition, topLeftTile, rotation, buildingId);
			case HouseItemType.Tools:
				return new HouseTool(houseData, definition as HouseToolDefinition, topLeftTile, rotation, buildingId);

		}
		Debug.LogError("CreateFurniture not coded for category: " + definition.Category);
		return null;
	}
}
