/*
 * Furniture in the Tools category, which CreateFurniture builds as a HouseTool. IsInteractable
 * always returns true, and the definition names a recipe type, a slotted flag and a gesture slot.
 */
using Logic.Farm;

using UnityEngine;

[CreateAssetMenu(fileName = "HouseToolDefinition", menuName = "Definitions/House/Tool")]
public class HouseToolDefinition : HouseFurnitureDefinition
{
	public override HouseItemType Category
	{
		get
		{
			return HouseItemType.Tools;
		}
	}

	public bool IsInteractable
	{
		get
		{
			return true;
		}
	}

	[Header("Tool Properties")]
	public RecipeTypes ToolType;
	public bool IsSlotted;
	public DecorationSlot GestureSlot;
}
