using System;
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
		LoadDefinitions(path, list, itemDictionary, itemHashDictionary, CompareByIndex);
	}

	static void LoadHouseItems(string path, List<HouseItemDefinition> list)
	{
		LoadDefinitions(path, list, houseItemDictionary, houseItemHashDictionary, CompareHouseItemByIndex);
	}

	static void LoadHouseMaterials(string path, List<HouseRoomMaterialDefinition> list)
	{
		LoadDefinitions(path, list, houseRoomMaterialDictionary, houseRoomMaterialHashDictionary, CompareHouseMatByIndex);
	}

	static void LoadDefinitions<T>(string path, List<T> list, Dictionary<string, T> byId, Dictionary<int, T> byHash, Comparison<T> compare) where T : ShopItemDefinition
	{
		foreach (T item in Resources.LoadAll<T>(path))
		{
			byId.Add(item.FullId, item);
			byHash.Add(item.FullIdHash, item);
			if (item.IsEnabled)
			{
				list.Add(item);
			}
		}
		list.Sort(compare);
	}
}
