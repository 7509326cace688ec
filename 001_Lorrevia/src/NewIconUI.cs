using System.Collections.Generic;
using Logic.Mode;

/// <summary>
/// Whether a customization category still holds a new item: one that is unlocked and that the
/// player has not looked at yet (the same rule as the item buttons' "new" marker).
/// </summary>
public static class NewIconUI
{
	public static bool CheckAvatarNewItems(AvatarCustomizationCategory category, BodyTypes bodyType)
	{
		return HasNewItem(CharacterManager.GetItemEnum(category, bodyType));
	}

	public static bool CheckPetNewItems(PetCustomizationCategory category)
	{
		return HasNewItem(PetManager.GetItemEnum(category));
	}

	public static bool CheckTractorNewItems(VehicleCustomizationCategory category, VehicleBodyDefinition body)
	{
		return HasNewItem(VehicleManager.GetItemEnum(category, body));
	}

	static bool HasNewItem(IEnumerable<CustomizationItemDefinition> items)
	{
		foreach (CustomizationItemDefinition item in items)
		{
			// A null item ends the list, as for the item buttons.
			if (item == null)
			{
				break;
			}
			if (FarmManager.Instance.IsUnlocked(item) == UnlockState.Unlocked && !FarmManager.Instance.IsItemVisited(item))
			{
				return true;
			}
		}
		return false;
	}
}
