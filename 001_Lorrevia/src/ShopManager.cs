/*
 * Holds every shop, house, chunk, flag and recipe definition in static lookups, and lazily loads
 * the visual resources that go with them. RefreshCollection is the entry point: it empties the id
 * and hash dictionaries and the per-type lists, then reloads definitions from Resources folders
 * built from the path constants and GetTypePath. Queries such as GetQuestItems and GetHarvestItems
 * walk those grouped lists and filter them. GetResources, GetPrefab and the chunk loaders cache
 * loaded assets, using an asset bundle when AssetBundleId is set and a Resources path otherwise.
 * PreloadChunks fills the same chunk cache ahead of time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Logic.Farm;
using Lorrevia.Utils;
using UnityEngine;

//static class to manage shop definitions
public static partial class ShopManager {
    //shop asset paths
    public const string SHOP_BASE = "Shop/";
    /// <summary>
    /// Definitions load from folders under SHOP_BASE, and their resource assets load from the
    /// matching folder under this base when GetPath is called with resourcePath true. For example,
    /// a crop's resources resolve to ShopResources/Crop/ plus the item name.
    /// </summary>
    public const string SHOP_RESOURCES_BASE = "ShopResources/";
    public const string SHOP_BUILDING = "Building/";
    public const string SHOP_CROP = "Crop/";
    public const string SHOP_DECORATION = "Decoration/";
    public const string SHOP_INTERNALBUILDING = "InternalBuildings/";
    public const string SHOP_TREE = "Tree/";
    public const string SHOP_ANIMAL = "Animals/";
    public const string SHOP_FENCE = "Fences/";
    public const string SHOP_PONDS = "Ponds/";
    public const string SHOP_FLOWERS = "Flowers/";
    public const string SHOP_ROAD = "Roads/";
    public const string SHOP_HOUSES = "Houses/";
    public const string SHOP_CHUNK = "Chunk/";
    public const string SHOP_HOUSE_CHUNK = "HouseChunk/";
    public const string SHOP_FLAG = "Flag/";
    /// <summary>
    /// House items and room materials use this base and HOUSE_RESOURCES_BASE in place of the shop
    /// bases, with the HOUSE_ sub-folders below.
    /// </summary>
    public const string HOUSE_BASE = "House/";
    public const string HOUSE_RESOURCES_BASE = "HouseResources/";
    public const string SHOP_RECIPES = "Recipes/";
    public const string HOUSE_DECORATION = "Decoration/";
    public const string HOUSE_INTERNALBUILDING = "InternalBuildings/";
    public const string HOUSE_TOOLS = "Tools/";
    public const string HOUSE_APPLIANCE = "Appliance/";
    public const string HOUSE_MATERIAL_DOOR = "Doors/";
    public const string HOUSE_MATERIAL_FLOOR = "Floors/";
    public const string HOUSE_MATERIAL_WALL = "Walls/";
    /// <summary>
    /// Id looked up by GetDefaultCrop; it must match a loaded CropDefinition or that method returns
    /// null.
    /// </summary>
    public const string DefaultCrop = "CropBroccoli";
    public const string UnlockChunkBuildingId = "InternalBuildingUnlockChunk";
    public const string BASE_ASSETBUNDLE_ID = "base";

    //item requirement dictionary for faster lookups
    static Dictionary<string, FarmItemDefinition> itemDictionary = new Dictionary<string, FarmItemDefinition>();
    /// <summary>
    /// The int-keyed twin of each string dictionary resolves the same kind of definition from a
    /// stored hash; RefreshCollection clears both together.
    /// </summary>
    static Dictionary<int, FarmItemDefinition> itemHashDictionary = new Dictionary<int, FarmItemDefinition>();
    static Dictionary<string, HouseItemDefinition> houseItemDictionary = new Dictionary<string, HouseItemDefinition>();
    static Dictionary<int, HouseItemDefinition> houseItemHashDictionary = new Dictionary<int, HouseItemDefinition>();
    static Dictionary<string, HouseRoomMaterialDefinition> houseRoomMaterialDictionary = new Dictionary<string, HouseRoomMaterialDefinition>();
    static Dictionary<int, HouseRoomMaterialDefinition> houseRoomMaterialHashDictionary = new Dictionary<int, HouseRoomMaterialDefinition>();
    /// <summary>
    /// Resource caches keyed by FullId and filled on the first GetResources call for a definition.
    /// An entry can hold null when the asset was not found, and that null is then returned on later
    /// calls without another load attempt.
    /// </summary>
    static Dictionary<string, ShopResourceDefinition> itemResources = new Dictionary<string, ShopResourceDefinition>();
    static Dictionary<string, HouseResourceDefinition> houseItemResources = new Dictionary<string, HouseResourceDefinition>();
    static Dictionary<string, HouseMaterialResourceDefinition> houseMaterialResources = new Dictionary<string, HouseMaterialResourceDefinition>();
    
    //grouped lists
    static List<FarmItemDefinition>[] shopItemsList = new List<FarmItemDefinition>[(int)ShopItemType.CONT];
    static List<HouseItemDefinition>[] houseItemsList = new List<HouseItemDefinition>[(int)HouseItemType.CONT];
    static List<HouseRoomMaterialDefinition>[] houseMaterialsList = new List<HouseRoomMaterialDefinition>[(int)HouseMaterialType.CONT];
    /// <summary>
    /// Holds enabled chunks that are not initial ones. Initial chunks go to initialChunkList, and
    /// disabled chunks appear only in the chunks and chunkHashes dictionaries.
    /// </summary>
    static List<ChunkDefinition> chunkList = new List<ChunkDefinition>();
    static List<ChunkDefinition> initialChunkList = new List<ChunkDefinition>();
    static Dictionary<string, ChunkDefinition> chunks = new Dictionary<string, ChunkDefinition>();
    static Dictionary<int, ChunkDefinition> chunkHashes = new Dictionary<int, ChunkDefinition>();
    /// <summary>
    /// Holds only enabled flags, sorted by SortIndex; flags and flagHashes keep every loaded flag,
    /// disabled ones included.
    /// </summary>
    static List<FlagDefinition> flagList = new List<FlagDefinition>();
    static Dictionary<string, FlagDefinition> flags = new Dictionary<string, FlagDefinition>();
    static Dictionary<int, FlagDefinition> flagHashes = new Dictionary<int, FlagDefinition>();
    static Dictionary<string, FlagResourceDefinition> flagResources = new Dictionary<string, FlagResourceDefinition>();
    /// <summary>
    /// Holds only enabled recipes, sorted by SortIndex; the recipes and recipeHashes dictionaries
    /// keep every loaded recipe.
    /// </summary>
    static List<RecipeDefinition> recipeList = new List<RecipeDefinition>();
    static Dictionary<string, RecipeDefinition> recipes = new Dictionary<string, RecipeDefinition>();
    static Dictionary<int, RecipeDefinition> recipeHashes = new Dictionary<int, RecipeDefinition>();
    static Dictionary<string, RecipeResourceDefinition> recipeResources = new Dictionary<string, RecipeResourceDefinition>();

    //farm chunk resources
    static Dictionary<ChunkDefinition, GameObject> chunkResources = new Dictionary<ChunkDefinition, GameObject>();
    static Dictionary<HouseChunkDefinition, GameObject> houseChunkResources = new Dictionary<HouseChunkDefinition, GameObject>();

    //sorting comparisons for item lists
    static int CompareByIndex<T>(T x, T y) where T : FarmItemDefinition { return x.SortIndex.CompareTo(y.SortIndex); }
    static int CompareHouseItemByIndex<T>(T x, T y) where T : HouseItemDefinition { return x.SortIndex.CompareTo(y.SortIndex); }
    static int CompareHouseMatByIndex<T>(T x, T y) where T : HouseRoomMaterialDefinition { return x.SortIndex.CompareTo(y.SortIndex); }

    //item dictionaries. They are used by other services to directly access shop resources.
    public static Dictionary<string, FarmItemDefinition> ItemDictionary { get { return itemDictionary; } }
    public static Dictionary<string, HouseItemDefinition> HouseItemDictionary { get { return houseItemDictionary; } }
    public static Dictionary<string, HouseRoomMaterialDefinition> HouseRoomMaterialDictionary { get { return houseRoomMaterialDictionary; } }

    /// <summary>
    /// Returns the live list stored in the array slot, not a copy. A value outside 0 to CONT-1,
    /// such as a cast from -1 or CONT itself, returns null.
    /// </summary>
    public static List<FarmItemDefinition> GetFarmItemList(ShopItemType type) {
        if (type < 0 || type >= ShopItemType.CONT)
            return null;
        return shopItemsList[(int)type];
    }

    public static List<HouseItemDefinition> GetHouseItemList(HouseItemType type) {
        if (type < 0 || type >= HouseItemType.CONT)
            return null;
        return houseItemsList[(int)type];
    }

    public static List<HouseRoomMaterialDefinition> GetHouseMaterialList(HouseMaterialType type) {
        if (type < 0 || type >= HouseMaterialType.CONT)
            return null;
        return houseMaterialsList[(int)type];
    }

    public static List<ChunkDefinition> ChunkList { get { return chunkList; } }
    public static List<FlagDefinition> FlagList { get { return flagList; } }

    public static List<RecipeDefinition> RecipeList { get { return recipeList; } }
    public static Dictionary<string, RecipeDefinition> RecipeDictionary { get { return recipes; } }

    /// <summary>
    /// Out-of-range types count as 0 instead of failing.
    /// </summary>
    public static int GetItemCount(ShopItemType type) {
        if (type < 0 || type >= ShopItemType.CONT)
            return 0;
        return shopItemsList[(int)type].Count;
    }

    public static int GetHouseItemCount(HouseItemType type) {
        if (type < 0 || type >= HouseItemType.CONT)
            return 0;
        return houseItemsList[(int)type].Count;
    }

    /// <summary>
    /// Category is independent of item type, so every per-type list is scanned and matching items
    /// are counted. An out-of-range category returns 0 without scanning.
    /// </summary>
    public static int GetHouseItemCount(HouseShopCategory cat) {
        if (cat < 0 || cat >= HouseShopCategory.CONT)
            return 0;
        int result = 0;
        for (int j = 0; j < (int)HouseItemType.CONT; j++) {
            foreach (HouseItemDefinition item in houseItemsList[j]) {
                if (item.ShopCategory == cat)
                    result++;
            }
        }
        return result;
    }

    public static int GetHouseMaterialCount(HouseMaterialType type) {
        if (type < 0 || type >= HouseMaterialType.CONT)
            return 0;
        return houseMaterialsList[(int)type].Count;
    }

    /// <summary>
    /// Collects quest candidates in the order Tree, Pond, Crop, Animal, Flower, so callers that
    /// pick by position see that ordering. The capacity of 20 only avoids early regrowth.
    /// </summary>
    public static List<HarvestItemDefinition> GetQuestItems(FarmData farmData, QuestLengths length) {
        List<HarvestItemDefinition> items = new List<HarvestItemDefinition>(20);
        // Get all harvest list items
        AddQuestItem(ShopItemType.Tree, farmData, length, items);
        AddQuestItem(ShopItemType.Pond, farmData, length, items);
        AddQuestItem(ShopItemType.Crop, farmData, length, items);
        AddQuestItem(ShopItemType.Animal, farmData, length, items);
        AddQuestItem(ShopItemType.Flower, farmData, length, items);
        return items;
    }

    /// <summary>
    /// The foreach casts each element to HarvestItemDefinition, so every item in the scanned lists
    /// must be of that type or an InvalidCastException is thrown. An item is kept only if it passes
    /// both the farm check here and the length check in GameGlobals.
    /// </summary>
    static void AddQuestItem(ShopItemType type, FarmData farmData, QuestLengths length, List<HarvestItemDefinition> result) {
        foreach (HarvestItemDefinition item in shopItemsList[(int)type]) {
            // Check if item is valid for farm
            if (!IsValidQuestItem(item, farmData, length))
                continue;
            // Check if item is valid for length
            if (!GameGlobals.IsValidQuestItem(item, length))
                continue;
            result.Add(item);
        }
    }

    /// <summary>
    /// Rejects an item if the DLC is not owned, if it is an event item or reward, if the farm level
    /// is below MinLevel, or if any per-item level requirement is unmet. For example, with MinLevel
    /// 5 and a farm at level 4 the item is dropped; with MinLevel 3 it moves on to the item level
    /// checks.
    /// </summary>
    static bool IsValidQuestItem(HarvestItemDefinition item, FarmData farmData, QuestLengths length) {
        // Check if item requires DLC
        if (item.RequiresDLC && !farmData.CheckOwnerDLC(item.RequiredDLC))
            return false;
        // Check if item is event item
        if (item.IsEventItem || item.IsEventReward)
            return false;
        // Check for level requirements
        if (item.MinLevel > farmData.Experience.Level)
            return false;
        // Special level requirements
        if (item.ItemLevelRequirements != null && item.ItemLevelRequirements.Count > 0) {
            // All requirements must hold; the first one whose GetItemLevel result is below the
            // required level rejects the item.
            foreach (var levelReq in item.ItemLevelRequirements) {
                if (farmData.GetItemLevel(levelReq.Item) < levelReq.Level)
                    return false;
            }
        }
        // Otherwise, item is valid
        return true;
    }

    /// <summary>
    /// Unlike GetQuestItems, this applies no DLC or level filter and only drops event items and
    /// rewards. Its order is Crop, Tree, Animal, Pond, Flower.
    /// </summary>
    public static List<FarmItemDefinition> GetHarvestItems() {
        List<FarmItemDefinition> items = new List<FarmItemDefinition>(20);
        // Get all harvest list items
        AddHarvestList(ShopItemType.Crop, items);
        AddHarvestList(ShopItemType.Tree, items);
        AddHarvestList(ShopItemType.Animal, items);
        AddHarvestList(ShopItemType.Pond, items);
        AddHarvestList(ShopItemType.Flower, items);
        return items;
    }

    static void AddHarvestList(ShopItemType type, List<FarmItemDefinition> result) {
        foreach (FarmItemDefinition item in shopItemsList[(int)type]) {
            // Check if item should be ignored in harvest
            if (item.IsEventItem || item.IsEventReward)
                continue;
            result.Add(item);
        }
    }

    /// <summary>
    /// Uses the same filtering as the harvest list, limited to crops followed by flowers.
    /// </summary>
    public static List<FarmItemDefinition> GetPlanterItems() {
        List<FarmItemDefinition> items = new List<FarmItemDefinition>(20);
        // Get all planter list items
        AddHarvestList(ShopItemType.Crop, items);
        AddHarvestList(ShopItemType.Flower, items);
        return items;
    }

    /// <summary>
    /// Because this is an iterator, the range check and the loop run only when the caller starts
    /// enumerating. If RefreshCollection clears the list during that enumeration, the next step
    /// throws.
    /// </summary>
    public static IEnumerable<FarmItemDefinition> GetItemEnum(ShopItemType type) {
        if (type < 0 || type >= ShopItemType.CONT)
            yield break;
        foreach (FarmItemDefinition item in shopItemsList[(int)type]) {
            yield return item;
        }
    }

    public static IEnumerable<HouseItemDefinition> GetHouseItemEnum(HouseItemType type) {
        if (type < 0 || type >= HouseItemType.CONT)
            yield break;
        foreach (HouseItemDefinition item in houseItemsList[(int)type]) {
            yield return item;
        }
    }

    /// <summary>
    /// No range check here: an unknown category scans every type list and yields nothing.
    /// </summary>
    public static IEnumerable<HouseItemDefinition> GetHouseItemEnum(HouseShopCategory shopCategory) {
        for (int j = 0; j < (int)HouseItemType.CONT; j++) {
            foreach (HouseItemDefinition item in houseItemsList[j]) {
                if (item.ShopCategory == shopCategory)
                    yield return item;
            }
        }
    }

    public static IEnumerable<HouseRoomMaterialDefinition> GetHouseMaterialEnum(HouseMaterialType type) {
        if (type < 0 || type >= HouseMaterialType.CONT)
            yield break;
        foreach (HouseRoomMaterialDefinition item in houseMaterialsList[(int)type]) {
            yield return item;
        }
    }

    /// <summary>
    /// Recipes are not grouped by type, so each enumeration scans every enabled recipe and filters
    /// on RecipeType.
    /// </summary>
    public static IEnumerable<RecipeDefinition> GetRecipeEnum(RecipeTypes type) {
        if (type < 0 || type >= RecipeTypes.CONT)
            yield break;
        foreach (RecipeDefinition item in recipeList) {
            if (item.RecipeType != type) continue;
            yield return item;
        }
    }

    /// <summary>
    /// Counts only enabled recipes, because disabled ones never enter recipeList.
    /// </summary>
    public static int GetRecipeCount(RecipeTypes type) {
        if (type < 0 || type >= RecipeTypes.CONT)
            return 0;
        int result = 0;
        foreach (RecipeDefinition item in recipeList) {
            if (item.RecipeType == type) result++;
        }
        return result;
    }

    // Returns a shop item with the given ID
    public static ShopItemDefinition GetShopItem(string id) {
        // Searches farm items, then house items, then room materials, and returns the first hit,
        // so an id present in more than one dictionary resolves to the farm item. A null id makes
        // TryGetValue throw ArgumentNullException.
        FarmItemDefinition item = null;
        itemDictionary.TryGetValue(id, out item);
        if (item != null)
            return item;
        HouseItemDefinition houseItem = null;
        houseItemDictionary.TryGetValue(id, out houseItem);
        if (houseItem != null)
            return houseItem;
        HouseRoomMaterialDefinition houseMat = null;
        houseRoomMaterialDictionary.TryGetValue(id, out houseMat);
        return houseMat;
    }

    // Returns an item with the given ID
    public static ItemDefinition GetItem(string id) {
        // Uses the same search order as GetShopItem with recipes checked last, and returns null
        // when no dictionary holds the id.
        FarmItemDefinition item = null;
        itemDictionary.TryGetValue(id, out item);
        if (item != null)
            return item;
        HouseItemDefinition houseItem = null;
        houseItemDictionary.TryGetValue(id, out houseItem);
        if (houseItem != null)
            return houseItem;
        HouseRoomMaterialDefinition houseMat = null;
        houseRoomMaterialDictionary.TryGetValue(id, out houseMat);
        if (houseMat != null)
            return houseMat;
        RecipeDefinition recipe = null;
        recipes.TryGetValue(id, out recipe);
        return recipe;
    }

    public static FarmItemDefinition GetFarmItem(string id) {
        FarmItemDefinition item = null;
        itemDictionary.TryGetValue(id, out item);
        return item;
    }

    public static FarmItemDefinition GetFarmItemByHash(int hash) {
        FarmItemDefinition item = null;
        itemHashDictionary.TryGetValue(hash, out item);
        return item;
    }

    /// <summary>
    /// The as cast yields null both when the id is missing and when the definition is not a T, so
    /// callers cannot tell the two cases apart.
    /// </summary>
    public static T GetFarmItem<T>(string id) where T : FarmItemDefinition { return GetFarmItem(id) as T; }

    public static T GetFarmItemByHash<T>(int hash) where T : FarmItemDefinition { return GetFarmItemByHash(hash) as T; }

    public static HouseItemDefinition GetHouseItem(string id) {
        HouseItemDefinition item = null;
        houseItemDictionary.TryGetValue(id, out item);
        return item;
    }

    public static T GetHouseItem<T>(string id) where T : HouseItemDefinition { return GetHouseItem(id) as T; }

    public static HouseItemDefinition GetHouseItemByHash(int hash) {
        HouseItemDefinition item = null;
        houseItemHashDictionary.TryGetValue(hash, out item);
        return item;
    }

    public static T GetHouseItemByHash<T>(int hash) where T : HouseItemDefinition { return GetHouseItemByHash(hash) as T; }

    public static HouseRoomMaterialDefinition GetHouseMaterial(string id) {
        HouseRoomMaterialDefinition item = null;
        houseRoomMaterialDictionary.TryGetValue(id, out item);
        return item;
    }

    public static T GetHouseMaterial<T>(string id) where T : HouseRoomMaterialDefinition { return GetHouseMaterial(id) as T; }

    public static HouseRoomMaterialDefinition GetHouseMaterialByHash(int hash) {
        HouseRoomMaterialDefinition item = null;
        houseRoomMaterialHashDictionary.TryGetValue(hash, out item);
        return item;
    }

    public static T GetHouseMaterialByHash<T>(int hash) where T : HouseRoomMaterialDefinition { return GetHouseMaterialByHash(hash) as T; }

    /// <summary>
    /// Returns null if DefaultCrop is not loaded or is not a CropDefinition.
    /// </summary>
    public static CropDefinition GetDefaultCrop() { return GetFarmItem<CropDefinition>(DefaultCrop); }

    /// <summary>
    /// Returns the enabled recipe of the given type with the lowest SortIndex, because
    /// RefreshCollection sorts recipeList by SortIndex. Returns null when no recipe of that type is
    /// enabled.
    /// </summary>
    public static RecipeDefinition GetDefaultRecipe(RecipeTypes recipeType) {
        foreach (RecipeDefinition recipe in recipeList) {
            if (recipe.RecipeType != recipeType)
                continue;
            return recipe;
        }
        return null;
    }


    //type-safe methods to get the shop resource definitions
    public static T GetResources<T>(FarmItemDefinition def) where T : ShopResourceDefinition {
        return GetResources(def) as T;
    }

    public static T GetResources<T>(HouseItemDefinition def) where T : HouseResourceDefinition {
        return GetResources(def) as T;
    }

    /// <summary>
    /// A null definition returns null and a cached FullId returns the stored entry. Otherwise
    /// LoadResources loads the asset, with GetPath as the path builder, and stores it.
    /// </summary>
    public static ShopResourceDefinition GetResources(FarmItemDefinition def) {
        if (def == null)
            return null;
        ShopResourceDefinition resources;
        if (!itemResources.TryGetValue(def.FullId, out resources)) {
            resources = LoadResources<ShopResourceDefinition, FarmItemDefinition>(def, itemResources, GetPath);
        }
        return resources;
    }

    public static HouseResourceDefinition GetResources(HouseItemDefinition def) {
        if (def == null)
            return null;
        HouseResourceDefinition resources;
        if (!houseItemResources.TryGetValue(def.FullId, out resources)) {
            resources = LoadResources<HouseResourceDefinition, HouseItemDefinition>(def, houseItemResources, GetPath);
        }
        return resources;
    }

    //Loads a resource definition based on an item definition.
    //The path to load the resource is computed from the item path.
    public static T LoadResources<T, U>(U def, Dictionary<string, T> dictionary, Func<U, bool, string> getPath)
        where T : ResourceDefinition where U : ItemDefinition {

        // dictionary.Add throws if FullId is already present, so callers check the cache first, as
        // every GetResources overload here does.
        T resource;

        // A bundle-backed definition loads by def.name from its bundle, and getPath is not
        // consulted. Otherwise the Resources path is getPath with resourcePath true plus def.name,
        // for example ShopResources/Crop/ plus the name for a crop.
        if (!string.IsNullOrEmpty(def.AssetBundleId)) {
            resource = AssetBundleManager.LoadAsset<T>(def.AssetBundleId, def.name);
            if (resource == null) {
                Debug.Log("Resources not found: " + def.name);
            }
            // The result is stored even when null, so the lookup is not retried; only a log line
            // marks the miss.
            dictionary.Add(def.FullId, resource);

        }
        else {
            string path = getPath(def, true) + def.name;
            resource = Resources.Load<T>(path);
            if (resource == null) {
                Debug.Log("Resources not found: " + path);
            }
            dictionary.Add(def.FullId, resource);
        }
        return resource;
    }

    public static FlagResourceDefinition GetResources(FlagDefinition def) {
        if (def == null)
            return null;
        FlagResourceDefinition resources;
        if (!flagResources.TryGetValue(def.FullId, out resources)) {
            resources = LoadResources<FlagResourceDefinition, FlagDefinition>(def, flagResources, GetPath);
        }
        return resources;
    }

    public static RecipeResourceDefinition GetResources(RecipeDefinition def) {
        if (def == null)
            return null;
        RecipeResourceDefinition resources;
        if (!recipeResources.TryGetValue(def.FullId, out resources)) {
            resources = LoadResources<RecipeResourceDefinition, RecipeDefinition>(def, recipeResources, GetPath);
        }
        return resources;
    }

    public static T GetResources<T>(HouseRoomMaterialDefinition def) where T : HouseMaterialResourceDefinition {
        return GetResources(def) as T;
    }

    /// <summary>
    /// Follows the same cache-then-load pattern as the item overloads, using the room material
    /// cache and path builder.
    /// </summary>
    public static HouseMaterialResourceDefinition GetResources(HouseRoomMaterialDefinition def) {
        if (def == null)
            return null;
        HouseMaterialResourceDefinition resources;
        if (!houseMaterialResources.TryGetValue(def.FullId, out resources)) {
            resources = LoadResources<HouseMaterialResourceDefinition, HouseRoomMaterialDefinition>(def, houseMaterialResources, GetPath);
        }
        return resources;
    }

    /// <summary>
    /// Returns null when the definition is null or its resources were not found; otherwise returns
    /// the Prefab of the cached resource definition.
    /// </summary>
    public static GameObject GetPrefab(FarmItemDefinition def) {
        if (def == null)
            return null;
        ShopResourceDefinition res = GetResources(def);
        if (res == null)
            return null;
        return res.Prefab;
    }

    public static GameObject GetPrefab(HouseItemDefinition def) {
        if (def == null)
            return null;
        HouseResourceDefinition res = GetResources(def);
        if (res == null)
            return null;
        return res.Prefab;
    }

    /// <summary>
    /// All flags live in one folder, so the definition only matters for the null check. With
    /// resourcePath true the result is ShopResources/Flag/.
    /// </summary>
    public static string GetPath(FlagDefinition def, bool resourcePath = false) {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(resourcePath ? SHOP_RESOURCES_BASE : SHOP_BASE);
        if (def == null)
            return null;
        sb.Append(SHOP_FLAG);
        return sb.ToString();
    }

    public static string GetPath(RecipeDefinition def, bool resourcePath = false) {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(resourcePath ? SHOP_RESOURCES_BASE : SHOP_BASE);
        if (def == null)
            return null;
        sb.Append(SHOP_RECIPES);
        return sb.ToString();
    }

    /// <summary>
    /// Room materials map their Category through GetTypePath under the house bases; a category
    /// mapped to Walls/ with resourcePath true gives HouseResources/Walls/.
    /// </summary>
    public static string GetPath(HouseRoomMaterialDefinition def, bool resourcePath = false) {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(resourcePath ? HOUSE_RESOURCES_BASE : HOUSE_BASE);
        if (def == null)
            return null;
        sb.Append(GetTypePath(def.Category));
        return sb.ToString();
    }

    //gets the path of an item definition
    public static string GetPath(FarmItemDefinition def, bool resourcePath = false) {
        // Each type folder ends in a slash, so callers can append the asset name directly. With
        // resourcePath false the same category yields the definition folder, for example
        // Shop/Crop/.
        if (def == null)
            return null;
        return (resourcePath ? SHOP_RESOURCES_BASE : SHOP_BASE) + GetTypePath(def.Category);
    }

    public static string GetPath(HouseItemDefinition def, bool resourcePath = false) {
        if (def == null)
            return null;
        return (resourcePath ? HOUSE_RESOURCES_BASE : HOUSE_BASE) + GetTypePath(def.Category);
    }

    public static ChunkDefinition GetRandomInitialChunk() {
        // Draws only from initialChunkList, never from the regular chunk pool.
        return GameMath.PickOne(initialChunkList);
    }

    /// <summary>
    /// Builds count chunks from the enabled non-initial pool. Chunks in usedChunks are removed only
    /// when fewer chunks are used than exist; if usedChunks covers the whole pool, the full pool is
    /// reused.
    /// </summary>
    public static List<ChunkDefinition> GetRandomChunks(int count, List<ChunkDefinition> usedChunks = null) {
        List<ChunkDefinition> availableChunks = new List<ChunkDefinition>(chunkList);
        if (usedChunks != null && usedChunks.Count < chunkList.Count) {
            // Remove drops only the first matching entry, and a used chunk that is not in the pool
            // is ignored.
            foreach (var chunk in usedChunks) {
                availableChunks.Remove(chunk);
            }
        }
        // Create the result list
        List<ChunkDefinition> result = new List<ChunkDefinition>(count);
        // If count is greater the list itself, add the all of the list first
        int listCount = count / availableChunks.Count;
        for (int j = 0; j < listCount; j++) {
            result.AddRange(availableChunks);
        }
        // Remaining count
        int r = count % availableChunks.Count;
        GameMath.Pick(availableChunks, r, result);
        // All set, shuffle items and return final
        GameMath.Shuffle(result);
        return result;
    }

    public static ChunkDefinition GetChunk(string id) {
        ChunkDefinition def = null;
        chunks.TryGetValue(id, out def);
        return def;
    }

    public static ChunkDefinition GetChunkByHash(int hash) {
        ChunkDefinition def = null;
        chunkHashes.TryGetValue(hash, out def);
        return def;
    }

    //method to preload chunks to avoid delay in game
    public static IEnumerator PreloadChunks() {
        // When run as a Unity coroutine, each yielded PreloadChunk finishes its load before the
        // next one starts. Chunks already in chunkResources are skipped, so repeated runs do not
        // reload them.
        foreach (ChunkDefinition cd in chunkList) {
            if (chunkResources.ContainsKey(cd)) {
                continue;
            }
            yield return PreloadChunk(cd);
        }
        // Initial chunks are kept in a separate list, so they are preloaded in a second pass.
        foreach (ChunkDefinition cd in initialChunkList) {
            if (chunkResources.ContainsKey(cd)) {
                continue;
            }
            yield return PreloadChunk(cd);
        }
    }

    /// <summary>
    /// Starts an asynchronous load, from the chunk's bundle by Id or else from ResourcePath, and
    /// waits for it to complete. The asset is then stored as a GameObject; an asset of any other
    /// type is stored as null.
    /// </summary>
    static IEnumerator PreloadChunk(ChunkDefinition cd) {
        AsyncOperation rr;
        if (!string.IsNullOrEmpty(cd.AssetBundleId)) {
            rr = AssetBundleManager.GetBundle(cd.AssetBundleId).LoadAssetAsync<GameObject>(cd.Id);
        }
        else {
            rr = Resources.LoadAsync<GameObject>(cd.ResourcePath);
        }


        // Priority 0 lets these background loads give way to other queued async operations.
        rr.priority = 0; // Lowest loading priority
        rr.allowSceneActivation = false; // Prevents scene activation
        yield return rr;
        // The request type depends on which branch started it. The indexer is used so that a chunk
        // loaded in the meantime by GetChunkResource is overwritten rather than raising a
        // duplicate-key error.
        if (rr is ResourceRequest) {
            chunkResources[cd] = ((ResourceRequest)rr).asset as GameObject;
        }
        else if (rr is AssetBundleRequest) {
            chunkResources[cd] = ((AssetBundleRequest)rr).asset as GameObject;
        }
    }

    /// <summary>
    /// Synchronous fallback for chunks that have not been preloaded. The result, null included, is
    /// cached so each definition is loaded once; a null def makes TryGetValue throw.
    /// </summary>
    public static GameObject GetChunkResource(ChunkDefinition def) {
        GameObject result;
        if (!chunkResources.TryGetValue(def, out result)) {
            if (!string.IsNullOrEmpty(def.AssetBundleId)) {
                result = AssetBundleManager.LoadAsset<GameObject>(def.AssetBundleId, def.Id);
            }
            else {
                result = Resources.Load<GameObject>(def.ResourcePath);
            }
            chunkResources.Add(def, result);
        }
        return result;
    }

    /// <summary>
    /// Uses the same load-once pattern as GetChunkResource, with the separate house chunk cache.
    /// </summary>
    public static GameObject GetHouseChunkResource(HouseChunkDefinition def) {
        GameObject result;
        if (!houseChunkResources.TryGetValue(def, out result)) {
            if (!string.IsNullOrEmpty(def.AssetBundleId)) {
                result = AssetBundleManager.LoadAsset<GameObject>(def.AssetBundleId, def.Id);
            }
            else {
                result = Resources.Load<GameObject>(def.ResourcePath);
            }
            houseChunkResources.Add(def, result);
        }
        return result;
    }

    public static FlagDefinition GetFlag(string id) {
        FlagDefinition def = null;
        flags.TryGetValue(id, out def);
        return def;
    }

    public static FlagDefinition GetFlagByHash(int hash) {
        FlagDefinition def = null;
        flagHashes.TryGetValue(hash, out def);
        return def;
    }

    public static RecipeDefinition GetRecipe(string id) {
        RecipeDefinition def = null;
        recipes.TryGetValue(id, out def);
        return def;

    }

    public static RecipeDefinition GetRecipeByHash(int hash) {
        RecipeDefinition def = null;
        recipeHashes.TryGetValue(hash, out def);
        return def;
    }



    /// <summary>
    /// Rebuilds the definition collections from Resources. Clearing comes first so no old entry
    /// survives; then farm items, house items and materials load per type, followed by chunks,
    /// flags and recipes.
    /// </summary>
    public static void RefreshCollection() {

        itemDictionary.Clear();
        itemHashDictionary.Clear();
        houseItemDictionary.Clear();
        houseItemHashDictionary.Clear();
        houseRoomMaterialDictionary.Clear();
        houseRoomMaterialHashDictionary.Clear();
        // Reusing the existing list objects means references previously returned by
        // GetFarmItemList show the refreshed contents.
        for (int j = 0; j < shopItemsList.Length; j++) {
            if (shopItemsList[j] == null) {
                shopItemsList[j] = new List<FarmItemDefinition>();
            }
            else {
                shopItemsList[j].Clear();
            }
        }
        for (int j = 0; j < houseItemsList.Length; j++) {
            if (houseItemsList[j] == null) {
                houseItemsList[j] = new List<HouseItemDefinition>();
            }
            else {
                houseItemsList[j].Clear();
            }
        }
        for (int j = 0; j < houseMaterialsList.Length; j++) {
            if (houseMaterialsList[j] == null) {
                houseMaterialsList[j] = new List<HouseRoomMaterialDefinition>();
            }
            else {
                houseMaterialsList[j].Clear();
            }
        }
        chunks.Clear();
        chunkHashes.Clear();
        chunkList.Clear();
        flags.Clear();
        flagHashes.Clear();
        flagList.Clear();
        recipes.Clear();
        recipeHashes.Clear();
        recipeList.Clear();

        // Each index below CONT is cast back to its enum to pick the folder, so every folder loads
        // only if the enum values run from 0 to CONT-1 without gaps.
        for (int j = 0; j < shopItemsList.Length; j++) {
            LoadItems((ShopItemType)j);
        }
        for (int j = 0; j < houseItemsList.Length; j++) {
            LoadHouseItems((HouseItemType)j);
        }
        for (int j = 0; j < houseMaterialsList.Length; j++) {
            LoadHouseMaterials((HouseMaterialType)j);
        }

        ChunkDefinition[] chk = Resources.LoadAll<ChunkDefinition>(SHOP_BASE + SHOP_CHUNK);
        // Dictionary.Add throws on a duplicate Id, or on two ids with the same GetHashCode value
        // in chunkHashes, and that stops the rest of the refresh.
        foreach (ChunkDefinition chunk in chk) {
            chunks.Add(chunk.Id, chunk);
            chunkHashes.Add(chunk.Id.GetHashCode(), chunk);
            // Disabled chunks stay resolvable by id and hash but are never offered by
            // GetRandomChunks, GetRandomInitialChunk or PreloadChunks.
            if (!chunk.Enabled)
                continue;
            if (chunk.IsInitialChunk)
                initialChunkList.Add(chunk);
            else
                chunkList.Add(chunk);
        }
        // Flags
        FlagDefinition[] fla = Resources.LoadAll<FlagDefinition>(SHOP_BASE + SHOP_FLAG);
        foreach (FlagDefinition flag in fla) {
            // Flags are keyed by FullId and FullIdHash, unlike chunks, which use Id and its string
            // hash.
            flags.Add(flag.FullId, flag);
            flagHashes.Add(flag.FullIdHash, flag);
            if (!flag.IsEnabled)
                continue;
            flagList.Add(flag);
        }
        flagList.Sort((FlagDefinition x, FlagDefinition y) => x.SortIndex.CompareTo(y.SortIndex));

        // recipes
        RecipeDefinition[] rec = Resources.LoadAll<RecipeDefinition>(SHOP_BASE + SHOP_RECIPES);
        foreach (RecipeDefinition recipe in rec) {
            recipes.Add(recipe.FullId, recipe);
            recipeHashes.Add(recipe.FullIdHash, recipe);
            if (!recipe.IsEnabled)
                continue;
            recipeList.Add(recipe);
        }
        // Sorting makes GetDefaultRecipe return the lowest SortIndex of a type and sets the order
        // of GetRecipeEnum.
        recipeList.Sort((RecipeDefinition x, RecipeDefinition y) => x.SortIndex.CompareTo(y.SortIndex));

        // Counts only farm items; house items, materials, chunks, flags and recipes are not
        // included.
        Debug.Log("Shop items loaded: " + itemDictionary.Values.Count);
    }

    static void LoadItems(ShopItemType type) {
        // The definition folder is Shop/ plus the type folder, for example Shop/Animals/ for
        // Animal; the overload taking a path fills the list in that slot.
        string path = SHOP_BASE + GetTypePath(type);
        LoadItems(path, shopItemsList[(int)type]);
    }

    static void LoadHouseItems(HouseItemType type) {
        string path = HOUSE_BASE + GetTypePath(type);
        LoadHouseItems(path, houseItemsList[(int)type]);
    }

    static void LoadHouseMaterials(HouseMaterialType type) {
        string path = HOUSE_BASE + GetTypePath(type);
        LoadHouseMaterials(path, houseMaterialsList[(int)type]);
    }

    /// <summary>
    /// Unknown values, including CONT and any cast outside the cases, fall back to the Crop folder
    /// rather than failing.
    /// </summary>
    static string GetTypePath(ShopItemType type) {
        switch (type) {
            case ShopItemType.Animal:
                return SHOP_ANIMAL;
            case ShopItemType.Building:
                return SHOP_BUILDING;
            case ShopItemType.Crop:
                return SHOP_CROP;
            case ShopItemType.Decoration:
                return SHOP_DECORATION;
            case ShopItemType.Fence:
                return SHOP_FENCE;
            case ShopItemType.Flower:
                return SHOP_FLOWERS;
            case ShopItemType.House:
                return SHOP_HOUSES;
            case ShopItemType.InternalBuilding:
                return SHOP_INTERNALBUILDING;
            case ShopItemType.Pond:
                return SHOP_PONDS;
            case ShopItemType.Road:
                return SHOP_ROAD;
            case ShopItemType.Tree:
                return SHOP_TREE;
        }
        return SHOP_CROP;
    }

    /// <summary>
    /// Unmatched house item types fall back to the Decoration folder.
    /// </summary>
    static string GetTypePath(HouseItemType type) {
        switch (type) {
            case HouseItemType.Decoration:
                return HOUSE_DECORATION;
            case HouseItemType.Tools:
                return HOUSE_TOOLS;
            case HouseItemType.InternalBuilding:
                return HOUSE_INTERNALBUILDING;
            case HouseItemType.Appliance:
                return HOUSE_APPLIANCE;
        }
        return HOUSE_DECORATION;
    }

    /// <summary>
    /// Unmatched material types fall back to the Doors folder.
    /// </summary>
    static string GetTypePath(HouseMaterialType type) {
        switch (type) {
            case HouseMaterialType.Door:
                return HOUSE_MATERIAL_DOOR;
            case HouseMaterialType.Floor:
                return HOUSE_MATERIAL_FLOOR;
            case HouseMaterialType.Wall:
                return HOUSE_MATERIAL_WALL;
        }
        return HOUSE_MATERIAL_DOOR;
    }

    /// <summary>
    /// Loads the named GameObject from the given asset bundle through AssetBundleManager.
    /// </summary>
    public static GameObject LoadResourceGameObject(string assetBundleId, string name, string path = "") {
        return AssetBundleManager.LoadAsset<GameObject>(assetBundleId, name);
    }
}
