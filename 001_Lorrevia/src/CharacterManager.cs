/*
 * Static registry of character customization definitions loaded from Unity Resources folders.
 * RefreshCollection clears every list and dictionary, then calls LoadData per folder. LoadData
 * registers each asset, enabled or not, in id and hash dictionaries, but adds only enabled ones to
 * per-category lists sorted by SortIndex. Id and hash lookups read the dictionaries, while
 * GetItemEnum and GetDefaultItem walk the lists, filtered by body type. GetResources caches
 * resource definitions per FullId, handing ShopManager the matching GetPath overload to build
 * folder paths. Lookups return null or empty until RefreshCollection has run.
 */
using Lorrevia.Game.Core;
using Lorrevia.GameUtils.Stage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class CharacterManager
{
    /// <summary>
    /// Keyed by FullId and shared by bodies, heads, hair, glasses, backpacks and emotes, so the
    /// same FullId in two categories collides; unlike the lists, it also holds disabled items.
    /// </summary>
    private static Dictionary<string, CharacterItemDefinition> characterItemDictionary = new Dictionary<string, CharacterItemDefinition>();
    /// <summary>
    /// The same items keyed by FullIdHash, filled alongside the string dictionary in LoadData.
    /// </summary>
    private static Dictionary<int, CharacterItemDefinition> characterItemHashDictionary = new Dictionary<int, CharacterItemDefinition>();

    private static Dictionary<string, FarmhandBodyDefinition> farmhandBodyDictionary = new Dictionary<string, FarmhandBodyDefinition>();
    private static Dictionary<int, FarmhandBodyDefinition> farmhandBodyHashDictionary = new Dictionary<int, FarmhandBodyDefinition>();

    /// <summary>
    /// Cache of resource definitions keyed by FullId for GetResources; RefreshCollection never
    /// clears it, so entries outlive a reload.
    /// </summary>
    private static Dictionary<string, ResourceDefinition> itemResources = new Dictionary<string, ResourceDefinition>();

    /// <summary>
    /// Enabled items only, sorted by ascending SortIndex; these lists feed GetItemEnum and
    /// GetDefaultItem.
    /// </summary>
    private static List<CharacterBodyDefinition> bodiesList = new List<CharacterBodyDefinition>();
    private static List<CharacterHeadDefinition> headsList = new List<CharacterHeadDefinition>();
    private static List<CharacterHairDefinition> hairList = new List<CharacterHairDefinition>();
    private static List<CharacterGlassesDefinition> glassesList = new List<CharacterGlassesDefinition>();
    private static List<CharacterBackpackDefinition> backpackList = new List<CharacterBackpackDefinition>();
    public static List<CharacterEmoteDefinition> emoteList = new List<CharacterEmoteDefinition>();

    /// <summary>
    /// Tint lists have no id or hash dictionaries, so tints can be reached only through these
    /// lists.
    /// </summary>
    public static List<ColorTintDefinition> SkinColorList = new List<ColorTintDefinition>();
    public static List<ColorTintDefinition> EyesColorList = new List<ColorTintDefinition>();
    public static List<ColorTintDefinition> HairColorList = new List<ColorTintDefinition>();

    public static List<FarmhandBodyDefinition> FarmhandBodyList = new List<FarmhandBodyDefinition>();

    public const string CHARACTERS_BASE = "Characters/";
    public const string CHARACTERS_RESOURCES_BASE = "Characters/_Resources/";


    public const string CHARACTER_BODY = "Bodies/";
    public const string CHARACTER_HEAD = "Heads/";
    public const string CHARACTER_HAIR = "Hairstyles/";
    public const string CHARACTER_GLASSES = "Glasses/";
    public const string CHARACTER_BACKPACK = "Backpacks/";
    public const string CHARACTER_COLOR = "Tints/";
    public const string CHARACTER_EMOTE = "Emotes/";

    public const string CHARACTER_FARMHAND_BODY = "FarmhandBodies/";
    public const string CHARACTER_SKINCOLOR = "TintSkin/";
    public const string CHARACTER_EYESCOLOR = "TintEyes/";
    public const string CHARACTER_HAIRCOLOR = "TintHair/";

    public static Dictionary<string, CharacterItemDefinition> CharacterItemDictionary { get => characterItemDictionary; }
    public static Dictionary<string, FarmhandBodyDefinition> FarmhandBodyDictionary { get => farmhandBodyDictionary; }

    /// <summary>
    /// Returns null when the id is unknown, since TryGetValue leaves definition null on a miss.
    /// </summary>
    public static CharacterItemDefinition GetCharacterItem(string id)
    {
        CharacterItemDefinition definition = null;
        characterItemDictionary.TryGetValue(id, out definition);
        return definition;
    }

    /// <summary>
    /// Returns null both for an unknown id and for an item that is not a T, because as yields null
    /// on a type mismatch.
    /// </summary>
    public static T GetCharacterItem<T>(string id) where T : CharacterItemDefinition
    {
        CharacterItemDefinition definition = null;
        characterItemDictionary.TryGetValue(id, out definition);
        return definition as T;
    }

    public static T GetCharacterItemByHash<T>(int hash) where T : CharacterItemDefinition
    {
        CharacterItemDefinition definition = null;
        characterItemHashDictionary.TryGetValue(hash, out definition);
        return definition as T;
    }

    public static FarmhandBodyDefinition GetFarmhandBody(string id)
    {
        FarmhandBodyDefinition definition = null;
        farmhandBodyDictionary.TryGetValue(id, out definition);
        return definition;
    }

    public static FarmhandBodyDefinition GetFarmhandBodyByHash(int hash)
    {
        FarmhandBodyDefinition definition = null;
        farmhandBodyHashDictionary.TryGetValue(hash, out definition);
        return definition;
    }


    public static T GetResources<T>(ItemDefinition def) where T : ResourceDefinition
    {
        return GetResources(def) as T;
    }

    /// <summary>
    /// Checks the FullId cache first. On a miss, only character items and tints are loaded, through
    /// ShopManager with the matching GetPath overload; any other ItemDefinition subtype yields
    /// null.
    /// </summary>
    public static ResourceDefinition GetResources(ItemDefinition def)
    {
        if (def == null)
        {
            return null;
        }

        ResourceDefinition resourceDefinition;
        if (!itemResources.TryGetValue(def.FullId, out resourceDefinition))
        {
            string fullId = string.Empty;
            if (def is CharacterItemDefinition)
            {
                // The CharacterItemDefinition overload of GetPath is handed over as the path
                // builder, so the folder follows the item's category.
                resourceDefinition = ShopManager.LoadResources<ResourceDefinition, CharacterItemDefinition>(def as CharacterItemDefinition, itemResources, GetPath);
            }
            else if (def is ColorTintDefinition)
            {
                resourceDefinition = ShopManager.LoadResources<ResourceDefinition, ColorTintDefinition>(def as ColorTintDefinition, itemResources, GetPath);
            }
        }
        return resourceDefinition;
    }

    public static void AppendBasePath(StringBuilder sb, bool resourcePath = false)
    {
        sb.Append(resourcePath ? CHARACTERS_RESOURCES_BASE : CHARACTERS_BASE);
    }

    /// <summary>
    /// Null when def is null, when no resource loads, or when the resource is not a
    /// ResourcePrefabDefinition (the as cast in GetResources&lt;T&gt;).
    /// </summary>
    public static GameObject GetPrefab(CharacterItemDefinition def)
    {
        if (def == null)
        {
            return null;
        }

        ResourcePrefabDefinition resource = GetResources<ResourcePrefabDefinition>(def);
        if (resource == null)
        {
            return null;
        }
        return resource.Prefab;
    }

    /// <summary>
    /// The def is ignored because every tint shares one folder; for example, resourcePath true
    /// gives Characters/_Resources/Tints/.
    /// </summary>
    public static string GetPath(ColorTintDefinition def, bool resourcePath = false)
    {
        StringBuilder sb = new StringBuilder();
        AppendBasePath(sb, resourcePath);
        sb.Append(CHARACTER_COLOR);
        return sb.ToString();
    }

    /// <summary>
    /// Returns null for a null def even though the base was already appended; otherwise it gives,
    /// for example, Characters/Emotes/.
    /// </summary>
    public static string GetPath(CharacterEmoteDefinition def, bool resourcePath = false)
    {
        StringBuilder sb = new StringBuilder();
        AppendBasePath(sb, resourcePath);
        if (def == null)
        {
            return null;
        }
        sb.Append(CHARACTER_EMOTE);
        return sb.ToString();
    }

    /// <summary>
    /// Maps the category to its folder; for example, Hair with resourcePath false gives
    /// Characters/Hairstyles/. A category not in the switch gets only the base path, such as
    /// Characters/.
    /// </summary>
    public static string GetPath(CharacterItemDefinition def, bool resourcePath = false)
    {
        StringBuilder sb = new StringBuilder();
        AppendBasePath(sb, resourcePath);
        if (def == null)
        {
            return null;
        }
        switch (def.Category)
        {
            case AvatarCustomizationCategory.Body:
                sb.Append(CHARACTER_BODY);
                break;
            case AvatarCustomizationCategory.Head:
                sb.Append(CHARACTER_HEAD);
                break;
            case AvatarCustomizationCategory.Hair:
                sb.Append(CHARACTER_HAIR);
                break;
            case AvatarCustomizationCategory.Glasses:
                sb.Append(CHARACTER_GLASSES);
                break;
            case AvatarCustomizationCategory.Backpack:
                sb.Append(CHARACTER_BACKPACK);
                break;
            case AvatarCustomizationCategory.Emote:
                sb.Append(CHARACTER_EMOTE);
                break;
        }
        return sb.ToString();
    }

    /// <summary>
    /// Clears every list and dictionary before reloading, so LoadData's Add calls never meet keys
    /// from an earlier load. The literal paths equal CHARACTERS_BASE plus each folder constant.
    /// </summary>
    public static void RefreshCollection()
    {
        characterItemDictionary.Clear();
        characterItemHashDictionary.Clear();
        farmhandBodyDictionary.Clear();
        farmhandBodyHashDictionary.Clear();
        bodiesList.Clear();
        headsList.Clear();
        hairList.Clear();
        glassesList.Clear();
        backpackList.Clear();
        emoteList.Clear();

        LoadData(bodiesList, characterItemDictionary, characterItemHashDictionary, "Characters/Bodies/");
        LoadData(headsList, characterItemDictionary, characterItemHashDictionary, "Characters/Heads/");
        LoadData(hairList, characterItemDictionary, characterItemHashDictionary, "Characters/Hairstyles/");
        LoadData(glassesList, characterItemDictionary, characterItemHashDictionary, "Characters/Glasses/");
        LoadData(backpackList, characterItemDictionary, characterItemHashDictionary, "Characters/Backpacks/");
        LoadData(emoteList, characterItemDictionary, characterItemHashDictionary, "Characters/Emotes/");

        // The count includes disabled items, since the dictionary registers them too.
        Debug.Log("Character items" + " loaded: " + characterItemDictionary.Values.Count);

        SkinColorList.Clear();
        HairColorList.Clear();
        EyesColorList.Clear();
        FarmhandBodyList.Clear();

        // Tints go through the list-only LoadData overload, so they get no id or hash entries.
        LoadData(SkinColorList, "Characters/TintSkin/");
        LoadData(HairColorList, "Characters/TintHair/");
        LoadData(EyesColorList, "Characters/TintEyes/");

        LoadData(FarmhandBodyList, farmhandBodyDictionary, farmhandBodyHashDictionary, "Characters/FarmhandBodies/");
    }

    /// <summary>
    /// Keeps only enabled assets and sorts them by SortIndex. List.Sort is not stable, so items
    /// with equal SortIndex may come out in any order.
    /// </summary>
    public static void LoadData <T>(List<T> list, string path) where T : ItemDefinition
    {
        var bodies = Resources.LoadAll<T>(path);
        foreach (T body in bodies)
        {
            if (!body.IsEnabled)
            {
                continue;
            }
            list.Add(body);
        }
        list.Sort(CompareItems);
    }

    /// <summary>
    /// The constraint T : U lets a typed list, such as one of CharacterBodyDefinition, fill
    /// dictionaries typed by the shared base U.
    /// </summary>
    public static void LoadData<T, U>(List<T> list, Dictionary<string, U> dict, Dictionary<int, U> dictHash, string path)
    where T : U
    where U : ItemDefinition
    {
        var bodies = Resources.LoadAll<T>(path);
        foreach (T body in bodies)
        {
            // Registration happens before the IsEnabled check, so disabled items stay findable by
            // id and hash but never appear in the list. Dictionary.Add throws ArgumentException on
            // a repeated FullId or FullIdHash, which stops the rest of the refresh.
            dict.Add(body.FullId, body);
            dictHash.Add(body.FullIdHash, body);
            if (!body.IsEnabled)
            {
                continue;
            }
            list.Add(body);
        }
        list.Sort(CompareItems);
    }

    /// <summary>
    /// Orders by ascending SortIndex: items with 3 and 5 compare negative, so 3 comes first.
    /// </summary>
    private static int CompareItems<T>(T itemA, T itemB) where T : ItemDefinition
    {
        return itemA.SortIndex.CompareTo(itemB.SortIndex);
    }

    /// <summary>
    /// Returns the first IsDefault item in list order (lowest SortIndex first) for that category
    /// and body type, or null if none is flagged. The foreach casts each yielded item to T, so a T
    /// that does not match the category's type throws InvalidCastException.
    /// </summary>
    public static T GetDefaultItem<T>(AvatarCustomizationCategory type, BodyTypes currentBodyType = BodyTypes.Male) where T : CharacterItemDefinition
    {
        foreach (T item in GetItemEnum(type, currentBodyType))
        {
            if (item.IsDefault)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Runs the same first-default search over enabled farmhand bodies and returns null when none
    /// is flagged default.
    /// </summary>
    public static T GetDefaultItem<T>() where T : FarmhandBodyDefinition
    {
        foreach (T body in FarmhandBodyList)
        {
            if (body.IsDefault)
            {
                return body;
            }
        }
        return null;
    }

    /// <summary>
    /// Lazy iterator over the enabled lists, so it sees their contents at enumeration time. A
    /// RefreshCollection during enumeration makes the list enumerator throw
    /// InvalidOperationException.
    /// </summary>
    public static IEnumerable<CustomizationItemDefinition> GetItemEnum(AvatarCustomizationCategory type, BodyTypes currentBodyType)
    {
        switch (type)
        {
            case AvatarCustomizationCategory.Body:
                foreach (CharacterBodyDefinition body in bodiesList)
                {
                    // Bodies, heads and hair must match the body type exactly.
                    if (body.BodyType == currentBodyType)
                    {
                        yield return body;
                    }
                }
                break;
            case AvatarCustomizationCategory.Head:
                foreach (CharacterHeadDefinition body in headsList)
                {
                    if (body.BodyType == currentBodyType)
                    {
                        yield return body;
                    }
                }
                break;
            case AvatarCustomizationCategory.Hair:
                foreach (CharacterHairDefinition body in hairList)
                {
                    if (body.BodyType == currentBodyType)
                    {
                        yield return body;
                    }
                }
                break;
            case AvatarCustomizationCategory.Glasses:
                foreach (CharacterGlassesDefinition body in glassesList)
                {
                    // Glasses without RequiresBodyType fit every body type; the rest must match
                    // it.
                    if (!body.RequiresBodyType || body.BodyType == currentBodyType)
                    {
                        yield return body;
                    }
                }
                break;
            // Backpacks and emotes are not filtered by body type.
            case AvatarCustomizationCategory.Backpack:
                foreach (CharacterBackpackDefinition body in backpackList)
                {
                    yield return body;
                }
                break;
            case AvatarCustomizationCategory.Emote:
                foreach (CharacterEmoteDefinition body in emoteList)
                {
                    yield return body;
                }
                break;
            // Any other category yields an empty sequence.
            default:
                break;
        }
    }

    /// <summary>
    /// Only the Body category yields items; any other category yields none.
    /// </summary>
    public static IEnumerable<CustomizationItemDefinition> GetFarmhandItemEnum(FarmhandCustomizationCategory type)
    {
        switch (type)
        {
            case FarmhandCustomizationCategory.Body:
                foreach (FarmhandBodyDefinition body in FarmhandBodyList)
                {
                    yield return body;
                }
                break;
            default:
                break;
        }
    }


}
