using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The per-folder loaders RefreshCollection runs for each item type: every definition goes into
/// the id and hash lookups, and the enabled ones into the type's list, in SortIndex order.
/// </summary>
public static partial class ShopManager
{
	static void LoadItems(string path, List<FarmItemDefinition> list)
	{
		foreach (FarmItemDefinition item in Resources.LoadAll<FarmItemDefinition>(path))
		{
			itemDictionary.Add(item.FullId, item);
			itemHashDictionary.Add(item.FullIdHash, item);
			if (item.IsEnabled)
			{
				list.Add(item);
			}
		}
		list.Sort(CompareByIndex);
	}

	static void LoadHouseItems(string path, List<HouseItemDefinition> list)
	{
		foreach (HouseItemDefinition item in Resources.LoadAll<HouseItemDefinition>(path))
		{
			houseItemDictionary.Add(item.FullId, item);
			houseItemHashDictionary.Add(item.FullIdHash, item);
			if (item.IsEnabled)
			{
				list.Add(item);
			}
		}
		list.Sort(CompareHouseItemByIndex);
	}

	static void LoadHouseMaterials(string path, List<HouseRoomMaterialDefinition> list)
	{
		foreach (HouseRoomMaterialDefinition item in Resources.LoadAll<HouseRoomMaterialDefinition>(path))
		{
			houseRoomMaterialDictionary.Add(item.FullId, item);
			houseRoomMaterialHashDictionary.Add(item.FullIdHash, item);
			if (item.IsEnabled)
			{
				list.Add(item);
			}
		}
		list.Sort(CompareHouseMatByIndex);
	}
}
