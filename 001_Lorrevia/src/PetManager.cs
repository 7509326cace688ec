using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public static class PetManager {

	public const string PETS_BASE = "Pets/";
	public const string PETS_RESOURCES_BASE = "Pets/_Resources/";

	// Body
	public const string PET_BODY = "Pet/";
	public const string PET_COLLAR = "Collars/";
	public const string PET_TAG = "CollarTags/";

	/// <summary>
	/// Fetches the dictionary defining all the possible pet options.
	/// </summary>
	/// <value>The pet item dictionary.</value>
	public static Dictionary<string, PetItemDefinition> PetItemDictionary { get { return petItemDictionary; } }

	/// <summary>
	/// Fetches the list of all the colors available for pet eyes.
	/// </summary>
	/// <value>The eyes color list.</value>
	public static List<ColorTintDefinition> EyesColorList { get { return CharacterManager.EyesColorList; } }

	/// <summary>
	/// Fetches the list of all the colors available for collars.
	/// </summary>
	/// <value>The collar color list.</value>
	public static List<ColorTintDefinition> CollarColorList { get { return VehicleManager.ColorList; } }

	/// <summary>
	/// Fetches a single collar color from the list of all of them.
	/// </summary>
	/// <returns>The collar color.</returns>
	/// <param name="index">Index.</param>
	public static ColorTintDefinition GetCollarColor(int index) {
		// Out-of-range indices are clamped to the nearest valid colour. An empty list would still
		// throw.
		return CollarColorList[Mathf.Clamp(index, 0, CollarColorList.Count-1)];
	}

	/// <summary>
	/// Fetches a single pet eye color from the list of all of them.
	/// </summary>
	/// <returns>The eye color.</returns>
	/// <param name="index">Index.</param>
	public static ColorTintDefinition GetEyeColor(int index) {
		return EyesColorList[Mathf.Clamp(index, 0, EyesColorList.Count-1)];
	}
		
	/// <summary>
	/// Looks at our big dictionary to find a matching item by its ID.
	/// </summary>
	/// <returns>The item if found, or null if not found.</returns>
	/// <param name="id">The unique id of the item.</param>
	public static PetItemDefinition GetPetItem(string id) {
		PetItemDefinition item = null;
		petItemDictionary.TryGetValue(id, out item);
		return item;
	}

	/// <summary>
	/// Looks at our big dictionary to find a matching item by its ID.
	/// This one has a return type so that you don't have to cast stuff after the fact. Nice if you know exactly what you want.
	/// </summary>
	/// <typeparam name="T">The pet item definition type.</typeparam>
	/// <param name="id">The unique id of the item.</param>
	/// <returns>The item if found, or null if not found.</returns>
	public static T GetPetItem<T>(string id) where T : PetItemDefinition {
		PetItemDefinition item = null;
		petItemDictionary.TryGetValue(id, out item);
		return item as T;
	}

	/// <summary>
	/// Fetches an item based on the definition's unique fullID hash.
	/// </summary>
	/// <typeparam name="T">The template for casting.</typeparam>
	/// <param name="hash">The hash.</param>
	/// <returns>The cast item.</returns>
	public static T GetPetItemByHash<T>(int hash) where T : PetItemDefinition {
		PetItemDefinition item = null;
		petItemHashDictionary.TryGetValue(hash, out item);
		return item as T;
	}

	/// <summary>
	/// Fetches the resources for an item definition.
	/// </summary>
	/// <typeparam name="T">The definition class.</typeparam>
	/// <param name="def">The definition to fetch resources for.</param>
	/// <returns>The cast item.</returns>
	public static T GetResources<T>(PetItemDefinition def) where T : ResourceDefinition {
		return GetResources(def) as T;
	}

	/// <summary>
	/// Fetches the resources for an item definition, loading them if needed.
	/// </summary>
	/// <param name="def">The definition to fetch resources for.</param>
	/// <returns>The item.</returns>
	public static ResourceDefinition GetResources(PetItemDefinition def) {
		if(def == null) {
			return null;
		}

		ResourceDefinition rtn;
		// Resources load on first request and are cached by FullId afterwards.
		if(!itemResources.TryGetValue(def.FullId, out rtn)) {
			rtn = ShopManager.LoadResources<ResourceDefinition, PetItemDefinition>(def, itemResources, GetPath);
		}
		return rtn;
	}

	/// <summary>
	/// Fetches the path of a pet's various defintions.
	/// </summary>
	/// <param name="def">The definition to look at.</param>
	/// <param name="resourcePath">Whether or not to fetch the resource path.</param>
	/// <returns></returns>
	public static string GetPath(PetItemDefinition def, bool resourcePath = false) {

		StringBuilder path = new StringBuilder();
		// The base path is appended before the null check, but a null definition still returns
		// null.
		path.Append(resourcePath ? PETS_RESOURCES_BASE : PETS_BASE);

		if(def == null) {
			return null;
		}

		// Categories not listed here get only the base path.
		switch(def.Category) {
			case PetCustomizationCategory.Pet:
				path.Append(PET_BODY);
				break;

			case PetCustomizationCategory.Collar:
				path.Append(PET_COLLAR);
				break;

			case PetCustomizationCategory.Tag:
				path.Append(PET_TAG);
				break;
		}

		return path.ToString();
	}

	/// <summary>
	/// Goes through and loads all possible element scriptable objects. This includes bodies, collars, and tags.
	/// </summary>
	public static void RefreshCollection() {

		// Track all the items.
		petItemDictionary.Clear();
		petItemHashDictionary.Clear();

		// Clear the existing list.
		petBodiesList.Clear();
		petCollarsList.Clear();
		petTagsList.Clear();


		CharacterManager.LoadData(petBodiesList, petItemDictionary, petItemHashDictionary, PETS_BASE + PET_BODY);
		CharacterManager.LoadData(petCollarsList, petItemDictionary, petItemHashDictionary, PETS_BASE + PET_COLLAR);
		CharacterManager.LoadData(petTagsList, petItemDictionary, petItemHashDictionary, PETS_BASE + PET_TAG);
	}

	/// <summary>
	/// Fetches the default cosmetic for each category of item.
	/// </summary>
	/// <returns>The default item.</returns>
	/// <param name="type">The category to fetch.</param>
	/// <typeparam name="T">The pet item definition template type.</typeparam>
	public static T GetDefaultItem<T>(PetCustomizationCategory type) where T : PetItemDefinition {

		foreach(var item in GetItemEnum(type)) {
			// The cast runs before the IsDefault check, so a type that does not match the category
			// throws even on non-default items.
			T rtn = (T) item;
			if(item.IsDefault) {
				return rtn;
			}
		}

		// Returns null when the category has no default item or no items at all.
		return null;
	}

	/// <summary>
	/// Iterates through all the items possible for our given category. Useful for cycling through items.
	/// </summary>
	/// <returns>The item enumerable.</returns>
	/// <param name="type">The category to fetch items for.</param>
	public static IEnumerable<CustomizationItemDefinition> GetItemEnum(PetCustomizationCategory type) {
		switch(type) {

			case PetCustomizationCategory.Pet:
				foreach(var item in petBodiesList) {
					yield return item;
				}
				break;

			case PetCustomizationCategory.Collar:
				foreach(var item in petCollarsList) {
					yield return item;
				}
				break;

			case PetCustomizationCategory.Tag:
				foreach(var item in petTagsList) {
					yield return item;
				}
				break;

			default:
				// Unknown categories yield nothing.
				yield break;
		}
	}

	// Lazy loaded, contains list of item resources (actual prefabs)
	private static Dictionary<string, ResourceDefinition> itemResources = new Dictionary<string, ResourceDefinition>();

	// This maps every item in the ID collection to its specific definition.
	// This makes it easy to check for item presence / existence.
	private static Dictionary<string, PetItemDefinition> petItemDictionary = new Dictionary<string, PetItemDefinition>();
	private static Dictionary<int, PetItemDefinition> petItemHashDictionary = new Dictionary<int, PetItemDefinition>();

	// Store lists of the various pet options.
	private static List<PetBodyDefinition> petBodiesList = new List<PetBodyDefinition>();
	private static List<PetCollarDefinition> petCollarsList = new List<PetCollarDefinition>();
	private static List<PetTagDefinition> petTagsList = new List<PetTagDefinition>();


}
