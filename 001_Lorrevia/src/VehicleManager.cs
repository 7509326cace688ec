/*
 * Static catalogue of vehicle customization items. RefreshCollection clears everything and reloads
 * bodies, antennas and patterns from their "Vehicles/" subfolders into the per-category lists and
 * the id and hash lookups; colors load into ColorList. Lookups return null before that or for
 * unknown ids. Resource definitions are cached by FullId and loaded on the first request through
 * ShopManager.LoadResources, using GetPath to find them. GetItemEnum walks one category's items
 * and can limit patterns to one body.
 */
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Linq;
using UnityEngine;

public static class VehicleManager
{
	public const string VEHICLES_BASE = "Vehicles/";
	public const string VEHICLES_RESOURCES_BASE = "Vehicles/_Resources/";

	public const string VEHICLE_BODY = "Bodies/";
	public const string VEHICLE_ANTENNA = "Antennas/";
	public const string VEHICLE_PATTERN = "Patterns/";

	public const string VEHICLES_COLOR = "Colors/";

	/// <summary>
	/// Cache of resource definitions keyed by the item's FullId, filled on lookup misses.
	/// </summary>
	static Dictionary<string, ResourceDefinition> itemResources = new Dictionary<string, ResourceDefinition>();

	static Dictionary<string, VehicleItemDefinition> vehicleItemDictionary = new Dictionary<string, VehicleItemDefinition>();
	static Dictionary<int, VehicleItemDefinition> vehicleItemHashDictionary = new Dictionary<int, VehicleItemDefinition>();

	static List<VehicleBodyDefinition> vehicleBodiesList = new List<VehicleBodyDefinition>();
	static List<VehicleAntennaDefinition> vehicleAntennasList = new List<VehicleAntennaDefinition>();
	static List<VehiclePatternDefinition> vehiclePatternsList = new List<VehiclePatternDefinition>();

	public static List<ColorTintDefinition> ColorList = new List<ColorTintDefinition>();

	public static Dictionary<string, VehicleItemDefinition> VehicleItemDictionary { get { return vehicleItemDictionary; } }

	/// <summary>
	/// Clamps out-of-range indices: -3 reads the first color and a too-large index reads the last.
	/// An empty list throws.
	/// </summary>
	public static ColorTintDefinition GetColor(int index) {
		return ColorList[Mathf.Clamp(index, 0, ColorList.Count - 1)];
	}

	public static VehicleItemDefinition GetVehicleItem(string id) {
		VehicleItemDefinition item = null;
		vehicleItemDictionary.TryGetValue(id, out item);
		return item;
	}
		
	/// <summary>
	/// The as-cast returns null when the stored item is not a T, as well as for an unknown id.
	/// </summary>
	public static T GetVehicleItem<T>(string id) where T : VehicleItemDefinition {
		VehicleItemDefinition item = null;
		vehicleItemDictionary.TryGetValue(id, out item);
		return item as T;
	}

	public static T GetVehicleItemByHash<T>(int hash) where T : VehicleItemDefinition {
		VehicleItemDefinition item = null;
		vehicleItemHashDictionary.TryGetValue(hash, out item);
		return item as T;
	}

	public static T GetResources<T>(VehicleItemDefinition def) where T : ResourceDefinition {
		return GetResources(def) as T;
	}

	public static ResourceDefinition GetResources(VehicleItemDefinition def) {
		if(def == null) {
			return null;
		}
		ResourceDefinition resources;

		// On a miss, loading is handed to ShopManager.LoadResources, which receives this cache and
		// GetPath.
		if(!itemResources.TryGetValue(def.FullId, out resources)) {
			resources = ShopManager.LoadResources<ResourceDefinition, VehicleItemDefinition>(def, itemResources, GetPath);
		}

		return resources;
	}

	/// <summary>
	/// Builds the folder path for a definition: an antenna with resourcePath gives
	/// "Vehicles/_Resources/Antennas/". Any other category gets only the base folder, and a null
	/// definition gives null.
	/// </summary>
	public static string GetPath(VehicleItemDefinition def, bool resourcePath = false) {
		StringBuilder sb = new StringBuilder();
		sb.Append(resourcePath ? VEHICLES_RESOURCES_BASE : VEHICLES_BASE);

		if(def == null) {
			return null;
		}
		switch (def.Category) {
			case VehicleCustomizationCategory.Body:
			sb.Append(VEHICLE_BODY);
			break;
			case VehicleCustomizationCategory.Antenna:
			sb.Append(VEHICLE_ANTENNA);
			break;
			case VehicleCustomizationCategory.Pattern:
			sb.Append(VEHICLE_PATTERN);
			break;
		}

		return sb.ToString();
	}

	public static void RefreshCollection() {
		vehicleItemDictionary.Clear();
		vehicleItemHashDictionary.Clear();

		vehicleBodiesList.Clear();
		vehicleAntennasList.Clear();
		vehiclePatternsList.Clear();

		// Same text as VEHICLES_BASE; paths built here match GetPath without resourcePath.
		const string BASE = "Vehicles/";

		CharacterManager.LoadData<VehicleBodyDefinition, VehicleItemDefinition>(vehicleBodiesList, vehicleItemDictionary, vehicleItemHashDictionary, BASE + VEHICLE_BODY);
		CharacterManager.LoadData<VehicleAntennaDefinition, VehicleItemDefinition>(vehicleAntennasList, vehicleItemDictionary, vehicleItemHashDictionary, BASE + VEHICLE_ANTENNA);
		CharacterManager.LoadData<VehiclePatternDefinition, VehicleItemDefinition>(vehiclePatternsList, vehicleItemDictionary, vehicleItemHashDictionary, BASE + VEHICLE_PATTERN);
		
		ColorList.Clear();
		CharacterManager.LoadData(ColorList, BASE + VEHICLES_COLOR);
	}

	/// <summary>
	/// Returns the first item with IsDefault set, or null if none has it. The (T) cast throws when
	/// T does not match the category's items. For patterns, a given body limits the search to that
	/// body's patterns.
	/// </summary>
	public static T GetDefaultItem<T>(VehicleCustomizationCategory type, VehicleBodyDefinition currentBody = null) where T : VehicleItemDefinition {
		using(var enumerator = GetItemEnum(type, currentBody).GetEnumerator()) {
			while(enumerator.MoveNext()) {
				T di = (T)enumerator.Current;
				if(di.IsDefault) {
					return di;
				}
			}
		}

		return null;
	}

	public static IEnumerable<CustomizationItemDefinition> GetItemEnum(VehicleCustomizationCategory type, VehicleBodyDefinition currentBody = null) {
		switch(type) {
			case VehicleCustomizationCategory.Body:
			foreach(var i in vehicleBodiesList) {
				yield return i;
			}
			break;
			case VehicleCustomizationCategory.Antenna:
			foreach(var i in vehicleAntennasList) {
				yield return i;
			}
			break;
			case VehicleCustomizationCategory.Pattern:
			foreach(var i in vehiclePatternsList) {
				// With a null body every pattern is yielded; a category not handled here yields
				// nothing.
				if(currentBody != null && i.BodyId != currentBody.CachedId) {
					continue;
				}
				yield return i;
			}
			break;
		}
	}
}
