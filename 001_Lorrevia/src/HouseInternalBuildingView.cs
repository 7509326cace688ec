/*
 * Furniture view exposing its data as HouseInternalBuilding, or null otherwise.
 */
using Logic.Farm.House.Furniture;

class HouseInternalBuildingView : BaseFurnitureView
{
    public HouseInternalBuilding InternalBuilding { get { return BaseFurniture as HouseInternalBuilding; } }
}
