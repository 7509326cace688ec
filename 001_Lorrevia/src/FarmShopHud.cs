/*
 * Runs the farm shop panel. It maps nine shop categories to item types, keeps a sort order for
 * each category, fills the label on each item button, and builds a text detail sheet and a 3D
 * preview for the selected item. All of its state is static: the panel object, the last selected
 * item, the current category and the per-category sort methods. That lets a closed and reopened
 * panel show the same view again. Push creates the panel through PanelManager on its first call
 * and reuses it on later calls. The base shop class drives the overrides here. When an item is
 * selected, setItemPreviewPanel rebuilds detailValues through per-type helpers that all use one
 * row markup, then calls Update3DPreview to rebuild the preview scene.
 */
using Lorrevia.Localization;
using System.Collections.Generic;
using System.Text;
using Lorrevia.Utils;
using UnityEngine;
using TMPro;
using Logic.Events;

/// <summary>
/// Controls the main gameplay shop.
/// </summary>
public class FarmShopHud : BaseShopHud
{
    /// <summary>
    /// The panel object created by the first Push. Push only creates a new panel while this is
    /// null. DoDestroy deactivates the object instead of destroying it, so Push can bring the same
    /// object back.
    /// </summary>
    static GameObject instance;
    /// <summary>
    /// The last item chosen in the shop. setInitialCategory restores it as the selection when the
    /// panel opens. The static SetCategory clears it when it belongs to a different category from
    /// the new one.
    /// </summary>
    static FarmItemDefinition currentItem;
    /// <summary>
    /// The declaration order sets the integer category index that the base class passes around.
    /// Count is 9, which matches the literal 9 used by the static constructor, the sort accessors
    /// and CategoryCount.
    /// </summary>
    enum ShopCategories
    {
        /// <summary>Index :(0).</summary>
        Crop,
        /// <summary>Index :(1).</summary>
        Tree,
        /// <summary>Index :(2).</summary>
        Animal,
        /// <summary>Index :(3).</summary>
        Pond,
        /// <summary>Index :(4).</summary>
        Flower,
        /// <summary>Index :(5).</summary>
        Building,
        /// <summary>Index :(6).</summary>
        Decoration,
        /// <summary>Index :(7).</summary>
        Fence,
        /// <summary>Index :(8).</summary>
        Road,
#pragma warning disable 1591
        Count, // used for the index (9)
#pragma warning restore 1591
    };

    /// <summary>
    /// One sort method per category index, filled by the static constructor. It is static, so a
    /// sort chosen by the player survives closing and reopening the panel.
    /// </summary>
    static BaseShopHud.SortBy[] sortMethods;

    /// <summary>
    /// The category to show when the panel opens. The instance and static SetCategory methods both
    /// update it.
    /// </summary>
    static ShopCategories currentFarmCategory = ShopCategories.Crop;

    /// <summary>
    /// Sets the default sort for each category before any panel exists.
    /// </summary>
    static FarmShopHud()
    {
        sortMethods = new SortBy[9];
        for (var i = 0; i < 9; ++i)
        {
            // Every category starts with LevelAsc. Only the six categories listed below switch to
            // Available. For example, i = 7 casts to Fence, matches no case and keeps LevelAsc.
            // Decoration, Fence and Road are the three categories that stay on LevelAsc.
            var sortMethod = SortBy.LevelAsc;

            switch ((ShopCategories)i)
            {
                case ShopCategories.Crop:
                case ShopCategories.Tree:
                case ShopCategories.Animal:
                case ShopCategories.Pond:
                case ShopCategories.Flower:
                case ShopCategories.Building:
                    sortMethod = SortBy.Available;
                    break;
            }

            sortMethods[i] = sortMethod;
        }
    }

#pragma warning disable 1591
    public FarmShopHud()
    {
    }

    /// <summary>
    /// Shows the shop and returns its GameObject. The result is always the one shared panel object.
    /// </summary>
    public static GameObject Push()
    {
        if (instance == null)
        {
            // First call: PanelManager builds the panel from this resource path and pushes it. The
            // returned object is kept for every later call.
            instance = PanelManager.Instance.Push("UI/Game/Shop");
        }
        else
        {
            var behaviour = instance.GetComponent<FarmShopHud>();

            // Later calls reuse the hidden panel. Coroutines left over from the last session are
            // stopped first. The object is then activated before Start is rerun, because Unity
            // calls Start only once per component by itself.
            behaviour.StopAllCoroutines();
            behaviour.gameObject.SetActive(true);
            behaviour.Start();

            // push it since its already existing
            PanelManager.Instance.Push(instance);
        }

        return instance;
    }

    /// <summary>
    /// Closing only hides the panel and its preview panel. The object stays in instance for the
    /// next Push.
    /// </summary>
    protected override void DoDestroy()
    {
        gameObject.SetActive(false);
        itemPreviewPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Maps a category index to the item type the ShopManager lists. No category maps to House.
    /// Count, or any value outside the enum, returns ShopItemType.Count.
    /// </summary>
    static ShopItemType ToItemType(ShopCategories category)
    {
        switch (category)
        {
            case ShopCategories.Crop:
                return ShopItemType.Crop;
            case ShopCategories.Tree:
                return ShopItemType.Tree;
            case ShopCategories.Animal:
                return ShopItemType.Animal;
            case ShopCategories.Pond:
                return ShopItemType.Pond;
            case ShopCategories.Building:
                return ShopItemType.Building;
            case ShopCategories.Decoration:
                return ShopItemType.Decoration;
            case ShopCategories.Fence:
                return ShopItemType.Fence;
            case ShopCategories.Road:
                return ShopItemType.Road;
            case ShopCategories.Flower:
                return ShopItemType.Flower;
            default:
                return ShopItemType.Count;
        }
    }

    /// <summary>
    /// Yields the items of one category. Each element is cast to FarmItemDefinition by the typed
    /// foreach.
    /// </summary>
    protected override IEnumerable<ShopItemDefinition> GetItemEnum(int categoryIndex)
    {
        // The Building tab lists every Building item first, then every House item, because the
        // shop has no separate tab for houses.
        if (categoryIndex == (int)ShopCategories.Building)
        {
            foreach (FarmItemDefinition sid in ShopManager.GetItemEnum(ShopItemType.Building))
                yield return sid;

            foreach (FarmItemDefinition sid in ShopManager.GetItemEnum(ShopItemType.House))
                yield return sid;
        }
        else
        {
            // Every other category lists just the item type that ToItemType returns for it.
            foreach (FarmItemDefinition sid in ShopManager.GetItemEnum(ToItemType((ShopCategories)categoryIndex)))
                yield return sid;
        }
    }

    /// <summary>
    /// The reverse of ToItemType, except that House also maps to Building. So a House item goes
    /// House → Building → ShopItemType.Building and does not come back as House. Unknown types give
    /// Count.
    /// </summary>
    static ShopCategories ToCategory(ShopItemType category)
    {
        switch (category)
        {
            case ShopItemType.Crop:
                return ShopCategories.Crop;
            case ShopItemType.Tree:
                return ShopCategories.Tree;
            case ShopItemType.Animal:
                return ShopCategories.Animal;
            case ShopItemType.Pond:
                return ShopCategories.Pond;
            case ShopItemType.Building:
                return ShopCategories.Building;
            case ShopItemType.Decoration:
                return ShopCategories.Decoration;
            case ShopItemType.Fence:
                return ShopCategories.Fence;
            case ShopItemType.Road:
                return ShopCategories.Road;
            case ShopItemType.Flower:
                return ShopCategories.Flower;
            case ShopItemType.House:
                return ShopCategories.Building;
            default:
                return ShopCategories.Count;
        }
    }

    /// <summary>
    /// Returns the stored sort for a category. A negative index or one above 9 falls back to
    /// LevelAsc instead of reading the array.
    /// </summary>
    protected override SortBy GetSortMethod(int categoryIndex)
    {
        if (categoryIndex < 0 || categoryIndex > 9)
            return SortBy.LevelAsc;
        return sortMethods[categoryIndex];
    }

    /// <summary>
    /// Stores the player's sort choice in the static array. An index that fails the range check is
    /// ignored without any error.
    /// </summary>
    protected override void SetSortMethod(SortBy sortMethod, int categoryIndex)
    {
        if (categoryIndex < 0 || categoryIndex > 9)
            return;
        sortMethods[categoryIndex] = sortMethod;
    }

    /// <summary>
    /// Decides which sort modes a category offers.
    /// </summary>
    protected override bool IsValidSortMethod(SortBy sortMethod, int categoryIndex)
    {
        switch (sortMethod)
        {
            // Available is offered only for the same six categories that default to it in the
            // static constructor.
            case SortBy.Available:
                switch ((ShopCategories)categoryIndex)
                {
                    case ShopCategories.Crop:
                    case ShopCategories.Tree:
                    case ShopCategories.Animal:
                    case ShopCategories.Pond:
                    case ShopCategories.Flower:
                    case ShopCategories.Building:
                        return true;
                }
                return false;
            // The time sorts are offered only for Crop and Flower. Those are the only categories
            // for which GetTime returns a non-zero value. For example, TimeAsc with index 2
            // (Animal) returns false.
            case SortBy.TimeAsc:
            case SortBy.TimeDesc:
                switch ((ShopCategories)categoryIndex)
                {
                    case ShopCategories.Crop:
                    case ShopCategories.Flower:
                        return true;
                }
                return false;
        }
        // Every other sort mode is valid in every category.
        return true;
    }

    /// <summary>
    /// Returns the time value used by the time sorts. A non-farm item, or any category other than
    /// Crop or Flower, gives 0.
    /// </summary>
    protected override uint GetTime(ShopItemDefinition shopItem)
    {
        FarmItemDefinition farmItem = shopItem as FarmItemDefinition;
        if (farmItem == null)
        {
            return 0;
        }

        // The switch is on Category, so an item in the Crop category must be a CropDefinition, and
        // an item in the Flower category must be a FlowerDefinition, for the casts below to
        // succeed.
        switch (farmItem.Category)
        {
            case ShopItemType.Crop:
                return ((CropDefinition)farmItem).GrowTime;
            case ShopItemType.Flower:
                return ((FlowerDefinition)farmItem).MaxGrowth;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Comparison for the Available sort. A negative result puts t1 first. The keys are checked in
    /// order, and the first one that differs decides: buyable, event item, quest item, animal race,
    /// utility building, then sort index.
    /// </summary>
    protected override int CompareShopItemsAvailable(ShopItemDefinition t1, ShopItemDefinition t2)
    {
        // The failure reason is not used. One variable takes both out values.
        FailedActionReason failReason;
        bool canBuy1 = CanBuy(t1, out failReason);
        bool canBuy2 = CanBuy(t2, out failReason);

        if (canBuy1 != canBuy2)
        {
            // bool.CompareTo orders false before true, so the arguments are swapped to put buyable
            // items first. For example, with canBuy1 = true and canBuy2 = false,
            // false.CompareTo(true) = -1, so t1 comes first.
            return canBuy2.CompareTo(canBuy1);
        }

        // Put event items first
        if (t1.IsEventItem != t2.IsEventItem)
        {
            // Same swapped comparison as above: an event item comes before a non-event item.
            return t2.IsEventItem.CompareTo(t1.IsEventItem);
        }

        // Prioritize quest items
        bool isQuestItem1 = StageScript.Instance.FarmData.IsQuestItem(t1 as FarmItemDefinition);
        // The as-casts pass null for a non-farm item into IsQuestItem.
        bool isQuestItem2 = StageScript.Instance.FarmData.IsQuestItem(t2 as FarmItemDefinition);
        if (isQuestItem1 != isQuestItem2)
        {
            return isQuestItem2.CompareTo(isQuestItem1);
        }

        if (t1 is AnimalDefinition && t2 is AnimalDefinition)
        {
            // By this point both items are equally buyable. Among buyable animals a higher Race
            // value comes first. For non-buyable animals the sign is flipped. For example, t1.Race
            // = 1 and t2.Race = 2 gives 1: t2 first when both are buyable, t1 first when neither
            // is.
            var race = ((AnimalDefinition)t2).Race.CompareTo(((AnimalDefinition)t1).Race);
            if (race != 0)
            {
                return canBuy1 ? race : -race;
            }
        }

        // move utility buildings to top
        if (t1 is BuildingDefinition && t2 is BuildingDefinition)
        {
            // Only used when both items are buildings. Utility buildings come before other
            // buildings.
            var utility1 = IsUtilityBuilding(t1 as BuildingDefinition);
            var utility2 = IsUtilityBuilding(t2 as BuildingDefinition);
            var util = utility2.CompareTo(utility1);
            if (util != 0)
            {
                return util;
            }
        }

        // The tie-breaker swaps its arguments for buyable items. Buyable and non-buyable groups
        // are therefore ordered in opposite directions by sort index.
        if (canBuy1)
            return CompareShopItemsBySortIndex(t2, t1);
        else
            return CompareShopItemsBySortIndex(t1, t2);
    }

    /// <summary>
    /// Refuel, teleport, feeder and farmhand buildings count as utility buildings for sorting. All
    /// other interactions do not.
    /// </summary>
    bool IsUtilityBuilding(BuildingDefinition b)
    {
        switch (b.Interaction)
        {
        case BuildingDefinition.BuildingInteractions.RefillFuel:
        case BuildingDefinition.BuildingInteractions.Teleport:
        case BuildingDefinition.BuildingInteractions.Feeder:
        case BuildingDefinition.BuildingInteractions.Farmhand:
            return true;
        default:
            return false;
        }
    }

    /// <summary>
    /// Also records the category in the static field, so the panel reopens on the tab the player
    /// last used.
    /// </summary>
    protected override void SetCategory(int category)
    {
        base.SetCategory(category);
        currentFarmCategory = (ShopCategories)category;
    }

    /// <summary>
    /// Lets other code jump the shop to the category of an item type, for example a House type
    /// opens the Building tab. It also works before the panel exists, because setInitialCategory
    /// reads currentFarmCategory when the panel opens.
    /// </summary>
    public static void SetCategory(ShopItemType category)
    {
        currentFarmCategory = ToCategory(category);
        // Drops the remembered item when it would not be listed on the new tab. Without this,
        // setInitialCategory would try to select an item that is not shown.
        if (currentItem != null && ToCategory(currentItem.Category) != currentFarmCategory)
        {
            currentItem = null;
        }
        // If the panel has been created, it switches and redraws at once, even when it is
        // currently hidden.
        if (instance != null)
        {
            var behaviour = instance.GetComponent<FarmShopHud>();
            behaviour.SetCategory((int)currentFarmCategory);
            behaviour.RefreshCategory();
        }
    }

    /// <summary>
    /// selectedItem is set before setCategory, so the category switch can select the remembered
    /// item.
    /// </summary>
    protected override void setInitialCategory()
    {
        selectedItem = currentItem;
        setCategory((int)currentFarmCategory, true);
    }

    /// <summary>
    /// Remembers the selection for the next time the panel opens. An item that is not a
    /// FarmItemDefinition is stored as null.
    /// </summary>
    protected override void SetCurrentItem(ShopItemDefinition shopItem)
    {
        currentItem = shopItem as FarmItemDefinition;
        base.SetCurrentItem(shopItem);
    }

    /// <summary>
    /// Buyability is decided by FarmData for the local player. The computed costs are discarded.
    /// The item must be a FarmItemDefinition for the cast to succeed.
    /// </summary>
    protected override bool CanBuy(ShopItemDefinition shopItem, out FailedActionReason failReason)
    {
        FarmMoney costs;
        return StageScript.Instance.FarmData.CanBuy((PlayerScript)StageScript.Instance.LocalPlayer, (FarmItemDefinition)shopItem, out costs, out failReason);
    }

    /// <summary>
    /// Gets the category count.
    /// </summary>
#pragma warning disable 1591
    public override int CategoryCount { get { return 9; } }
#pragma warning restore 1591

    /// <summary>
    /// Hands the chosen item to the local player, cast to FarmItemDefinition.
    /// </summary>
    protected override void ChangeSelectedItem(ShopItemDefinition shopItem)
    {
        StageScript.Instance.LocalPlayer.ChangeSelectedItem((FarmItemDefinition)shopItem);
    }

    /// <summary>
    /// The localization key is built from the enum name. For example, index 3 gives
    /// "CategoryPondName". An index outside the enum puts the number into the key.
    /// </summary>
    protected override string GetCategoryName(int categoryIndex)
    {
        return Localization.Get("Category" + (ShopCategories)categoryIndex + "Name", false);
    }

    /// <summary>
    /// Because House maps to Building, a house item reports index 5.
    /// </summary>
    protected override int ToCategoryIndex(ShopItemDefinition shopItem)
    {
        return (int)ToCategory(((FarmItemDefinition)shopItem).Category);
    }

    /// <summary>
    /// Counts items of the single type that ToItemType returns for the category.
    /// </summary>
    protected override int GetItemCount(int categoryIndex)
    {
        return ShopManager.GetItemCount(ToItemType((ShopCategories)categoryIndex));
    }

    /// <summary>
    /// Fills one shop button: its sprite, whether it is shown as available, its short label text in
    /// sb, its notification badge and its expansion package.
    /// </summary>
    protected override void GetButtonData(ShopItemDefinition item, UnlockState unlockState, GameObject buttonInstance, StringBuilder sb,
        out Sprite sprite, out bool canBePlanted, out NotificationIcon notification, out ExpansionPackage package)
    {
        var farmItem = (FarmItemDefinition)item;
        // Only an Unlocked state can be available. Affordability, season and the count limit below
        // can then only turn it off.
        canBePlanted = unlockState == UnlockState.Unlocked;

        package = ExpansionPackage.Base;
        // An event item or event reward is marked as Event only when EventManager knows its event.
        if (farmItem.IsEventItem || farmItem.IsEventReward)
        {
            EventDefinition eventDefinition = EventManager.GetEvent(farmItem.SeasonalEvent);
            if (eventDefinition != null)
            {
                package = ExpansionPackage.Event;
            }
        }
        // This check runs after the event check. A DLC item whose DLC is found is marked DLC even
        // if it is also an event item.
        if (farmItem.RequiresDLC)
        {
            DLC dlc = DLCManager.GetDLC(farmItem.RequiredDLC);
            if (dlc != null)
            {
                package = ExpansionPackage.DLC;
            }
        }

        sprite = SpriteLibrary.GetSprite(farmItem.SpriteId);

        if (canBePlanted)
        {
            FailedActionReason reason;
            FarmMoney costs;
            // costs is filled here and is also used for the label text below.
            bool canAfford = StageScript.Instance.FarmData.CanPay(farmItem, out costs, out reason);
            
            canBePlanted = canBePlanted && canAfford;

            if (canBePlanted && farmItem.Category == ShopItemType.Crop)
            {
                // Check if plantable in current season
                CropDefinition cropDef = item as CropDefinition;
                // PlantSeasons and CurrentSeason are bit flags. A crop is available only if it
                // shares at least one season bit with the current season.
                canBePlanted = canBePlanted && (cropDef.PlantSeasons & StageScript.Instance.FarmData.CurrentSeason) != 0;
            }

            // A limit of 0 or less means there is no limit. Otherwise, owning as many as the limit
            // or more makes the item unavailable.
            if (canBePlanted && farmItem.ItemCountLimit > 0)
            {
                var currentCount = StageScript.Instance.FarmData.CheckItemCount(farmItem);
                if (currentCount >= farmItem.ItemCountLimit)
                {
                    canBePlanted = false;
                }
            }

            // The label depends only on canAfford, not on the other checks. An affordable crop or
            // flower shows its grow time even when it is out of season or at its limit. Anything
            // unaffordable, and every other category, shows the cost.
            switch (farmItem.Category)
            {
                case ShopItemType.Crop:
                    if (canAfford)
                    {
                        CropDefinition cropDef = item as CropDefinition;
                        FarmHelper.FormatTime(cropDef.GrowTime, sb, false);
                    }
                    else
                    {
                        costs.ToString(sb, false);
                    }
                    break;
                case ShopItemType.Flower:
                    if (canAfford)
                    {
                        FlowerDefinition flowerDef = item as FlowerDefinition;
                        FarmHelper.FormatTime(flowerDef.MaxGrowth, sb, false);
                    }
                    else
                    {
                        costs.ToString(sb, false);
                    }
                    break;
                default:
                    costs.ToString(sb, false);
                    break;
            }
        }
        else
        {
            // For a level-locked item the label is the required level followed by the localized
            // {Level} snippet. For example, MinLevel 12 gives "12" plus that snippet. Any other
            // non-available state shows the {Locked} snippet.
            if (unlockState == UnlockState.Locked_Level)
            {
                sb.AppendNumber(item.MinLevel).Append(Localization.GetSnippet("{Level}"));
            }
            else
            {
                sb.Append(Localization.GetSnippet("{Locked}"));
            }
        }

        // Badges appear only on unlocked items. New has priority over Quest, so an unvisited quest
        // item shows New.
        notification = NotificationIcon.None;
        if (unlockState == UnlockState.Unlocked)
        {
            if (!StageScript.Instance.FarmData.IsItemVisited(farmItem))
            {
                notification = NotificationIcon.New;
            }
            else if (StageScript.Instance.FarmData.IsQuestItem(farmItem))
            {
                notification = NotificationIcon.Quest;
            }
        }
    }

    /// <summary>
    /// Rebuilds the name, detail rows and 3D preview for the selected item.
    /// </summary>
    protected override void setItemPreviewPanel(ShopItemDefinition item)
    {
        FarmItemDefinition farmItem = (FarmItemDefinition)item;
        UnlockState unlockState = StageScript.Instance.FarmData.IsUnlocked(farmItem);
        // Only the two Locked_ states count as locked here. Any other state shows the real name
        // and the details.
        bool itemIsUnlocked = unlockState != UnlockState.Locked_ItemLevel && unlockState != UnlockState.Locked_Level;
        SelectedNameLabel.text = itemIsUnlocked ? Localization.Get(item.FullId, true) : Localization.Get("LockedItemName", true);
        
        // The level bar is hidden by default. The crop, tree, animal, pond and flower helpers turn
        // it back on.
        SelectedLevelProgress.enabled = false;

        FailedActionReason failedReason = FailedActionReason.None;
        // The shared builder is emptied before each rebuild, so rows from the last item are never
        // carried over.
        detailValues.Length = 0;

        if (!itemIsUnlocked)
        {
            // A locked item shows only the locked text, with no cost row and no category details.
            ShowItemLockedText(item);
        }
        else
        {
            FarmMoney costs;
            // From here on, itemIsUnlocked means "can pay". When it is false, the Buy label is
            // wrapped in the red tag.
            itemIsUnlocked = StageScript.Instance.FarmData.CanPay(item, out costs, out failedReason);

            detailValues.Append("<align=left>");
            if (!itemIsUnlocked)
            {
                detailValues.Append(DetailRedTag);
            }
            detailValues.Append(Localization.Get("Buy"));
            if (!itemIsUnlocked)
            {
                detailValues.Append("</color>");
            }
            // Every detail row uses this TextMeshPro layout. The label is left-aligned. A newline
            // with line-height 1px starts a right-aligned value almost on the same visual line.
            // line-height 39px and a new line then restore the row spacing.
            detailValues.Append("<line-height=1px>\n<align=right>");
            FarmHelper.FormatWinnings(costs, item.BuyXp, detailValues, false, false);
            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();
            
            // Each category has its own helper for extra rows. Decoration uses
            // setBaseBuildingDetails, which adds nothing. Road has no case, so a road shows only
            // the Buy row.
            switch (farmItem.Category)
            {
                case ShopItemType.Crop:
                    {
                        setCropDetails(item as CropDefinition);
                        break;
                    }
                case ShopItemType.Tree:
                    {
                        setTreeDetails(item as TreeDefinition);
                        break;
                    }
                case ShopItemType.Animal:
                    {
                        setAnimalDetails(item as AnimalDefinition);
                        break;
                    }
                case ShopItemType.Pond:
                    {
                        setPondDetails(item as PondDefinition);
                        break;
                    }

                case ShopItemType.Flower:
                    {
                        setFlowerDetails(item as FlowerDefinition);
                        break;
                    }
                case ShopItemType.Decoration:
                    {
                        setBaseBuildingDetails(item as BaseBuildingDefinition);
                        break;
                    }
                case ShopItemType.House:
                    {
                        setHouseDetails(item as HouseDefinition);
                        break;
                    }
                case ShopItemType.Building:
                    {
                        setBuildingDetails(item as BuildingDefinition);
                        break;
                    }
                case ShopItemType.Fence:
                    {
                        setFenceDetails(item as FenceDefinition);
                        break;
                    }
            }
        }

        // The text is assigned once all rows are appended. The preview scene is then rebuilt.
        FarmHelper.SetLabelText(DetailValuesLabel, detailValues);

        Update3DPreview(item);
    }

    /// <summary>
    /// Adds crop rows: planting seasons, harvest reward at the player's current level for this
    /// item, grow time, resources and owned count.
    /// </summary>
    void setCropDetails(CropDefinition def)
    {
        // Same bit test as GetButtonData. The "Plant on" label turns red when no listed season
        // matches the current one.
        bool plantableThisSeason = (def.PlantSeasons & StageScript.Instance.FarmData.CurrentSeason) != 0;

        SelectedLevelProgress.enabled = true;

        // The level bar shows the player's level for this item and the progress toward the next
        // level.
        var currentLevel = StageScript.Instance.FarmData.GetItemLevel(def);
        SelectedLevelProgress.value = StageScript.Instance.FarmData.GetItemLevelProgress(def);
        SelectedLevelProgress.Label.text = currentLevel.ToString();

        detailValues.Append("<align=left>");
        if (!plantableThisSeason)
        {
            detailValues.Append(DetailRedTag);
        }
        detailValues.Append(Localization.Get("Plant on"));
        if (!plantableThisSeason)
        {
            detailValues.Append("</color>");
        }
        detailValues.Append("<line-height=1px>\n<align=right>");
        FarmHelper.FormatSeasons(def.PlantSeasons, detailValues);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Harvest"));
        detailValues.Append("<line-height=1px>\n<align=right>");
        // The harvest money depends on the current item level, so it grows as the item levels up.
        FarmHelper.FormatWinnings(def.GetHarvestMoney(currentLevel), def.HarvestXp, detailValues, false, false);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Harvest each"));
        detailValues.Append("<line-height=1px>\n<align=right>");
        FarmHelper.FormatTime(def.GrowTime, detailValues, false);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        AddItemResource(def.Resource);

        AddItemCount(def);
    }

    /// <summary>
    /// Adds an Owned row only when the player has at least one of the item. A count of zero adds
    /// nothing.
    /// </summary>
    void AddItemCount(FarmItemDefinition def)
    {
        int currentCount = StageScript.Instance.FarmData.CheckItemCount(def);

        if (currentCount > 0)
        {
            detailValues.Append("<align=left>");
            detailValues.Append(Localization.Get("Owned"));
            detailValues.Append("<line-height=1px>\n<align=right>");
            detailValues.AppendNumber(currentCount);
            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();
        }
    }

    /// <summary>
    /// Adds a Resources row only for a positive amount.
    /// </summary>
    void AddItemResource(FarmResource resource)
    {
        if (resource.Amount > 0)
        {
            detailValues.Append("<align=left>");
            detailValues.Append(Localization.Get("Resources"));
            detailValues.Append("<line-height=1px>\n<align=right>");
            resource.ToString(detailValues, false, false, false);
            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();
        }
    }

    /// <summary>
    /// Trees show harvest seasons instead of a harvest interval.
    /// </summary>
    void setTreeDetails(TreeDefinition def)
    {
        SelectedLevelProgress.enabled = true;
        
        var currentLevel = StageScript.Instance.FarmData.GetItemLevel(def);
        SelectedLevelProgress.value = StageScript.Instance.FarmData.GetItemLevelProgress(def);
        SelectedLevelProgress.Label.text = currentLevel.ToString();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Harvest"));
        detailValues.Append("<line-height=1px>\n<align=right>");
        FarmHelper.FormatWinnings(def.GetHarvestMoney(currentLevel), def.HarvestXp, detailValues, false, false);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Harvest tree each"));
        detailValues.Append("<line-height=1px>\n<align=right>");
        FarmHelper.FormatSeasons(def.HarvestSeasons, detailValues);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        AddItemResource(def.Resource);

        AddItemCount(def);
    }

    /// <summary>
    /// Adds animal rows: harvest reward, harvest interval, feeding, resources and owned count.
    /// </summary>
    void setAnimalDetails(AnimalDefinition def)
    {
        SelectedLevelProgress.enabled = true;

        var currentLevel = StageScript.Instance.FarmData.GetItemLevel(def);
        SelectedLevelProgress.value = StageScript.Instance.FarmData.GetItemLevelProgress(def);
        SelectedLevelProgress.Label.text = currentLevel.ToString();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Harvest"));
        detailValues.Append("<line-height=1px>\n<align=right>");
        FarmHelper.FormatWinnings(def.GetHarvestMoney(currentLevel), def.HarvestXp, detailValues, false, false);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Harvest each"));
        detailValues.Append("<line-height=1px>\n<align=right>");
        FarmHelper.FormatTime(def.HarvestInterval, detailValues, false);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Feed"));
        detailValues.Append("<line-height=1px>\n<align=right>");
        // The feed row shows the feed cost and XP, then the food capacity formatted as a time
        // span, joined by one space.
        FarmHelper.FormatWinnings(def.FeedMoney, def.FeedXp, detailValues, false, false);
        detailValues.Append(" ");
        FarmHelper.FormatTime(def.FoodCapacity, detailValues, false);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        AddItemResource(def.Resource);

        AddItemCount(def);
    }

    /// <summary>
    /// Ponds show a big-catch reward from GetHarvestMoney and a small-catch reward from
    /// GetFailMoney. Both use HarvestXp. They also show the fishing interval and catch rate. Ponds
    /// add no resource row.
    /// </summary>
    void setPondDetails(PondDefinition def)
    {
        SelectedLevelProgress.enabled = true;

        var currentLevel = StageScript.Instance.FarmData.GetItemLevel(def);
        SelectedLevelProgress.value = StageScript.Instance.FarmData.GetItemLevelProgress(def);
        SelectedLevelProgress.Label.text = currentLevel.ToString();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Big catch"));
        detailValues.Append("<line-height=1px>\n<align=right>");
        FarmHelper.FormatWinnings(def.GetHarvestMoney(currentLevel), def.HarvestXp, detailValues, false, false);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Small catch"));
        detailValues.Append("<line-height=1px>\n<align=right>");
        FarmHelper.FormatWinnings(def.GetFailMoney(currentLevel), def.HarvestXp, detailValues, false, false);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Fish each"));
        detailValues.Append("<line-height=1px>\n<align=right>");
        FarmHelper.FormatTime(def.FishInterval, detailValues, false);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Catch rate"));
        detailValues.Append("<line-height=1px>\n<align=right>");
        // SuccessChance is cast to long for AppendNumber, and a percent sign is appended.
        detailValues.AppendNumber((long)def.SuccessChance);
        detailValues.Append('%');
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        AddItemCount(def);
    }

    /// <summary>
    /// The harvest reward is computed at full growth, because MaxGrowth is passed as the growth
    /// value. The same MaxGrowth is shown as the harvest interval.
    /// </summary>
    void setFlowerDetails(FlowerDefinition def)
    {
        SelectedLevelProgress.enabled = true;

        var currentLevel = StageScript.Instance.FarmData.GetItemLevel(def);
        SelectedLevelProgress.value = StageScript.Instance.FarmData.GetItemLevelProgress(def);
        SelectedLevelProgress.Label.text = currentLevel.ToString();
        
        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Harvest"));
        detailValues.Append("<line-height=1px>\n<align=right>");
        FarmHelper.FormatWinnings(def.GetHarvestMoney(def.MaxGrowth, currentLevel), def.HarvestXp, detailValues, false, false);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Harvest each"));
        detailValues.Append("<line-height=1px>\n<align=right>");
        FarmHelper.FormatTime(def.MaxGrowth, detailValues, false);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        AddItemResource(def.Resource);

        AddItemCount(def);
    }

    /// <summary>
    /// Adds no rows. The building, house and decoration paths still call it.
    /// </summary>
    void setBaseBuildingDetails(BaseBuildingDefinition def)
    {

    }

    /// <summary>
    /// Only irrigation fences get a description. Other fences show just the Buy row.
    /// </summary>
    void setFenceDetails(FenceDefinition def)
    {
        if (def.IsIrrigation)
            addItemDescription(Localization.Get("SprinklerDescription"));
    }

    /// <summary>
    /// Adds building rows based on the interaction type, then any extra money, resource and storage
    /// rows, which do not depend on the interaction.
    /// </summary>
    void setBuildingDetails(BuildingDefinition def)
    {
        setBaseBuildingDetails(def);
        if (def.Interaction != BuildingDefinition.BuildingInteractions.None)
        {
            // The default branch handles every interaction except RefillFuel, Teleport, SellGold
            // and Feeder. An interaction without a label case still gets its right-aligned value.
            switch (def.Interaction)
            {
                default:
                    detailValues.Append("<align=left>");
                    switch (def.Interaction)
                    {
                    case BuildingDefinition.BuildingInteractions.PeriodicHarvest:
                        detailValues.Append(Localization.Get("Harvest"));
                        break;
                    case BuildingDefinition.BuildingInteractions.PurchaseResources:
                        detailValues.Append(Localization.Get("Buy goods"));
                        break;
                    case BuildingDefinition.BuildingInteractions.SellResources:
                        detailValues.Append(Localization.Get("Sell goods"));
                        break;
                    case BuildingDefinition.BuildingInteractions.ExchangeResources:
                        detailValues.Append(Localization.Get("Sell goods"));
                        break;
                    case BuildingDefinition.BuildingInteractions.ExchangeCurrency:
                        detailValues.Append(Localization.Get("Exchange"));
                        break;
                    case BuildingDefinition.BuildingInteractions.Farmhand:
                        detailValues.Append(Localization.Get("Payment"));
                        break;
                    }
                    detailValues.Append("<line-height=1px>\n<align=right>");
                    // Currency exchange shows only money. Zero is passed as the XP.
                    if (def.Interaction == BuildingDefinition.BuildingInteractions.ExchangeCurrency)
                    {
                        FarmHelper.FormatWinnings(def.InteractionMoney, 0, detailValues, false, false);
                    }
                    else
                    {
                        FarmHelper.FormatWinnings(def.InteractionMoney, def.InteractionXp, detailValues, false, false);
                    }
                    detailValues.Append("<line-height=39px>");
                    detailValues.AppendLine();

                    // The interval row is written only for a positive interval. Farmhands label it
                    // as the contract length.
                    if (def.InteractionInterval > 0)
                    {
                        detailValues.Append("<align=left>");
                        switch (def.Interaction)
                        {
                            case BuildingDefinition.BuildingInteractions.PeriodicHarvest:
                                detailValues.Append(Localization.Get("Harvest each"));
                                break;
                            case BuildingDefinition.BuildingInteractions.PurchaseResources:
                            case BuildingDefinition.BuildingInteractions.SellResources:
                                detailValues.Append(Localization.Get("Trade each"));
                                break;
                            case BuildingDefinition.BuildingInteractions.ExchangeResources:
                            case BuildingDefinition.BuildingInteractions.ExchangeCurrency:
                                detailValues.Append(Localization.Get("Trade each"));
                                break;
                            case BuildingDefinition.BuildingInteractions.Farmhand:
                                detailValues.Append(Localization.Get("Contract Length"));
                                break;
                        }
                        detailValues.Append("<line-height=1px>\n<align=right>");
                        FarmHelper.FormatTime(def.InteractionInterval, detailValues, false);
                        detailValues.Append("<line-height=39px>");
                        detailValues.AppendLine();
                    }

                    if (def.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
                        addItemDescription(Localization.Get("FarmhandDescription"));
                    break;

                case BuildingDefinition.BuildingInteractions.RefillFuel:
                    detailValues.Append("<align=left>");
                    detailValues.Append(Localization.Get("Fuel capacity"));
                    detailValues.Append("<line-height=1px>\n<align=right>");
                    // The fuel capacity is cast to long. The refill rate is printed with 0 as the
                    // second AppendNumber argument, followed by the fuel snippet and "/s".
                    detailValues.AppendNumber((long)def.FuelCapacity);
                    detailValues.Append(Localization.GetSnippet("{Fuel}"));
                    detailValues.Append("<line-height=39px>");
                    detailValues.AppendLine();

                    detailValues.Append("<align=left>");
                    detailValues.Append(Localization.Get("Fuel generation"));
                    detailValues.Append("<line-height=1px>\n<align=right>");
                    detailValues.AppendNumber(def.FuelRefillRate, 0, AppendNumberOptions.None);
                    detailValues.Append(Localization.GetSnippet("{Fuel}"));
                    detailValues.Append("/s");
                    detailValues.Append("<line-height=39px>");
                    detailValues.AppendLine();
                    break;

                case BuildingDefinition.BuildingInteractions.Teleport:
                    addItemDescription(Localization.Get("TeleportDescription"));
                    break;

                case BuildingDefinition.BuildingInteractions.SellGold:
                    addItemDescription(Localization.Get("SellGoldDescription"));
                    break;

                case BuildingDefinition.BuildingInteractions.Feeder:
                    detailValues.Append("<align=left>");
                    detailValues.Append(Localization.Get("Feed"));
                    detailValues.Append("<line-height=1px>\n<align=right>");
                    // The feeder shows its capacity times the interval, for example "5 x "
                    // followed by the formatted interval.
                    detailValues.AppendNumber((long)def.FeederCapacity);
                    detailValues.Append(" x ");
                    FarmHelper.FormatTime(def.InteractionInterval, detailValues, false);
                    detailValues.Append("<line-height=39px>");
                    detailValues.AppendLine();
                    addItemDescription(Localization.Get("FeederDescription"));
                    break;
            }
        }

        // Any building with non-zero second money gets a Receive row. This row reuses
        // InteractionXp.
        if (def.InteractionMoney2 != FarmMoney.zero)
        {
            detailValues.Append("<align=left>");
            detailValues.Append(Localization.Get("Receive"));
            detailValues.Append("<line-height=1px>\n<align=right>");
            FarmHelper.FormatWinnings(def.InteractionMoney2, def.InteractionXp, detailValues, false, false);
            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();
        }

        // The resources row is written only when the list exists and has entries. The second flag
        // passed to ToString is true for the exchange input and for every sold resource, and false
        // elsewhere.
        if (def.ResourceVariation != null && def.ResourceVariation.Count > 0)
        {
            detailValues.Append("<align=left>");
            detailValues.Append(Localization.Get("Resources"));
            detailValues.Append("<line-height=1px>\n<align=right>");

            switch (def.Interaction)
            {
                case BuildingDefinition.BuildingInteractions.ExchangeResources:
                {
                    // For an exchange, entry 0 is printed as the input and entry 1 as the output,
                    // separated by one space.
                    FarmResource inputResource = def.ResourceVariation[0];
                    inputResource.ToString(detailValues, true, true, false);
                    detailValues.Append(' ');
                    FarmResource outputResource = def.ResourceVariation[1];
                    outputResource.ToString(detailValues, true, false, false);
                    break;
                }
                case BuildingDefinition.BuildingInteractions.SellResources:
                    for (int i = 0; i < def.ResourceVariation.Count; ++i)
                    {
                        var res = def.ResourceVariation[i];
                        res.ToString(detailValues, true, true, false);
                        // Entries are separated by single spaces with none after the last one. The
                        // same pattern is used for the default list and for storage.
                        if (i < def.ResourceVariation.Count - 1)
                        {
                            detailValues.Append(' ');
                        }
                    }
                    break;
                default:
                    for (int i = 0; i < def.ResourceVariation.Count; ++i)
                    {
                        var res = def.ResourceVariation[i];
                        res.ToString(detailValues, true, false, false);
                        if (i < def.ResourceVariation.Count - 1)
                        {
                            detailValues.Append(' ');
                        }
                    }
                    break;
            }

            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();
        }

        // A Storage row is written only for a non-empty storage list.
        if (def.Storage != null && def.Storage.Count > 0)
        {
            detailValues.Append("<align=left>");
            detailValues.Append(Localization.Get("Storage"));
            detailValues.Append("<line-height=1px>\n<align=right>");
            for (int i = 0; i < def.Storage.Count; ++i)
            {
                var res = def.Storage[i];
                res.ToString(detailValues, false, false, false);
                if (i < def.Storage.Count - 1)
                {
                    detailValues.Append(' ');
                }
            }
            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();
        }
    }

    /// <summary>
    /// Adds house rows: the number of construction stages, the price and XP for each stage, the
    /// stage interval, then the house description.
    /// </summary>
    void setHouseDetails(HouseDefinition def)
    {
        setBaseBuildingDetails(def);
        detailValues.Append("<align=left>");
        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Construction Stages"));
        detailValues.Append("<line-height=1px>\n<align=right>");
        detailValues.AppendNumber((long)def.ConstructionSteps);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Stage Price"));
        detailValues.Append("<line-height=1px>\n<align=right>");
        FarmHelper.FormatWinnings(def.ConstructionStepBasePrice, def.ConstructionStepBaseXp, detailValues, false, false);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Stage Interval"));
        detailValues.Append("<line-height=1px>\n<align=right>");
        FarmHelper.FormatTime(def.ConstructionStepInterval, detailValues, false);
        detailValues.Append("<line-height=39px>");
        addItemDescription(Localization.Get("HouseDescription"));
    }

    /// <summary>
    /// Rebuilds the preview scene for an item. It destroys the old model and floor, creates a quiet
    /// copy of the item's model, lays floor tiles that match the item's footprint, points the
    /// preview camera, tints locked items and adds a grass border.
    /// </summary>
    void Update3DPreview(ShopItemDefinition item)
    {
        FarmItemDefinition farmItem = (FarmItemDefinition)item;
        ShopResourceDefinition rDef = ShopManager.GetResources(farmItem);
        // A dedicated preview prefab is used when one is set. Otherwise the normal placement
        // prefab is used.
        var prefab = (rDef.PreviewPrefab != null) ? rDef.PreviewPrefab : rDef.Prefab;

        // Both old objects are destroyed before new ones are created, so repeated selections do
        // not pile up models in the panel.
        Destroy(itemPreviewPanel.previewGO);
        Destroy(itemPreviewPanel.floorGO);
        itemPreviewPanel.previewGO = Instantiate(prefab);
        // Particles are stopped, lights disabled and audio stopped and muted, so the copied model
        // stays still and silent in the shop.
        var particleSystems = itemPreviewPanel.previewGO.GetComponentsInChildren<ParticleSystem>();
        foreach (var emitter in particleSystems)
        {
            emitter.Stop();
        }
        var lights = itemPreviewPanel.previewGO.GetComponentsInChildren<Light>();
        foreach (var lightSource in lights)
        {
            lightSource.enabled = false;
        }

        var audioSources = itemPreviewPanel.previewGO.GetComponentsInChildren<AudioSource>();
        foreach (var audioSource in audioSources)
        {
            audioSource.Stop();
            audioSource.volume = 0;
        }

        UnlockState unlockState = StageScript.Instance.FarmData.IsUnlocked(farmItem);

        // The model takes the layer of the camera target before it is parented and centred in the
        // preview panel.
        itemPreviewPanel.previewGO.transform.SetLayerRecursive(itemPreviewPanel.cameraTarget.gameObject.layer);
        itemPreviewPanel.previewGO.transform.SetParent(itemPreviewPanel.gameObject.transform);
        itemPreviewPanel.previewGO.transform.localPosition = Vector3.zero;

        itemPreviewPanel.floorGO = new GameObject("Floor");
        itemPreviewPanel.floorGO.transform.parent = itemPreviewPanel.gameObject.transform;
        itemPreviewPanel.floorGO.transform.localPosition = Vector3.zero;

        int tilesX = 1;
        int tilesY = 1;

        // A building-type item lays one floor tile per cell of its Size. Decorations use their own
        // floor type, and other buildings use low grass.
        if (item is BaseBuildingDefinition)
        {
            BaseBuildingDefinition def = item as BaseBuildingDefinition;
            tilesX = def.Size.x;
            tilesY = def.Size.y;

            FarmTileViewState tile = FarmTileViewState.LowGrass;
            if (def is DecorationDefinition)
            {
                tile = (def as DecorationDefinition).FloorType;
            }

            for (int x = 0; x < tilesX; ++x)
            {
                for (int y = 0; y < tilesY; ++y)
                {
                    // These flags record which of the eight neighbours are also inside the
                    // footprint. They are passed as top-left, top, top-right, left, right,
                    // bottom-left, bottom, bottom-right.
                    bool topSide = y < tilesY - 1;
                    bool leftSide = x > 0;
                    bool bottomSide = y > 0;
                    bool rightSide = x < tilesX - 1;

                    TileGroup tg = new TileGroup(
                        topSide && leftSide,
                        topSide,
                        topSide && rightSide,
                        leftSide,
                        rightSide,
                        bottomSide && leftSide,
                        bottomSide,
                        bottomSide && rightSide
                    );
                    GameObject tileGO = FarmTileViewManager.Instance.GetTile(tile, tg, itemPreviewPanel.floorGO.transform);
                    // Tiles are two units apart and centred on the origin. For example, with
                    // tilesX = 3 the x values 0, 1, 2 give 0, 2, 4, minus 2, which places the
                    // tiles at -2, 0 and 2.
                    tileGO.transform.localPosition = GameMath._X0Y(new Int2(x, y) * 2 - new Int2(tilesX - 1, tilesY - 1) * 2 * 0.5f);
                }
            }

            // The distance reduces to the footprint diagonal plus 3. For example, a 3 by 4
            // building gives 5 + 3 = 8.
            itemPreviewPanel.camera.Distance = def.Size.ToVector2().magnitude * 0.5f * 2 + 3;
            itemPreviewPanel.camera.Pitch = 10;
            itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 1, 0);

            BaseBuildingView buildingView = itemPreviewPanel.previewGO.GetComponent<BaseBuildingView>();
            if (buildingView != null)
                buildingView.Init(null, null);
        }
        else if (item is PondDefinition)
        {
            // Ponds always use a fixed 2 by 2 block of pond tiles and a lower camera target.
            tilesX = 2;
            tilesY = 2;

            for (int x = 0; x < tilesX; ++x)
            {
                for (int y = 0; y < tilesY; ++y)
                {
                    TileGroup tg = new TileGroup(
                        x > 0 && y < tilesY - 1,
                        (y < tilesY - 1),
                        x < tilesX - 1 && y < tilesY - 1,
                        (x > 0),
                        (x < tilesX - 1),
                        x > 0 && y > 0,
                        (y > 0),
                        x < tilesX - 1 && y > 0
                    );
                    GameObject tileGO = FarmTileViewManager.Instance.GetTile(FarmTileViewState.Pond, tg, itemPreviewPanel.floorGO.transform);
                    tileGO.transform.localPosition = GameMath._X0Y(new Int2(x, y) * 2 - new Int2(tilesX - 1, tilesY - 1) * 2 * 0.5f);
                }
            }
            itemPreviewPanel.camera.Distance = 3;
            itemPreviewPanel.camera.Pitch = 10;
            itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 0.25f, 0);
        }
        else if (item is FenceDefinition)
        {
            // Fences stand on two low-grass tiles in a column. tilesX stays 1. The model is
            // shifted along z by one unit.
            tilesY = 2;
            for (int y = 0; y < tilesY; ++y)
            {
                GameObject tileGO = FarmTileViewManager.Instance.GetTile(FarmTileViewState.LowGrass, itemPreviewPanel.floorGO.transform);
                tileGO.transform.localPosition = GameMath._X0Y(new Int2(0, y) * 2 - new Int2(0, tilesY - 1) * 2 * 0.5f);
            }

            itemPreviewPanel.camera.Distance = 3f;
            itemPreviewPanel.camera.Pitch = 10;
            itemPreviewPanel.previewGO.transform.localPosition = new Vector3(0, 0, 1);
            itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 0.5f, 0);
        }
        else
        {
            // Every other item sits on one tile. It starts from grass, distance 3, target height
            // 0.5 and pitch 10, and the category switch changes these as needed.
            FarmTileViewState tileState = FarmTileViewState.Grass;

            float distance = 3;
            float height = 0.5f;
            float pitch = 10;

            switch (farmItem.Category)
            {
                case ShopItemType.Animal:
                    tileState =
                        ((AnimalDefinition)item).UseDirtTile ?
                        FarmTileViewState.Dirt :
                        FarmTileViewState.Grass;
                    break;
                case ShopItemType.Crop:
                    tileState = FarmTileViewState.Plow;
                    break;
                case ShopItemType.Flower:
                    tileState = FarmTileViewState.Planter;
                    break;
                case ShopItemType.Fence:
                    tileState = FarmTileViewState.Grass;
                    break;
                case ShopItemType.Road:
                    tileState = FarmTileViewState.LowGrass;
                    break;
                case ShopItemType.Pond:
                    tileState = FarmTileViewState.Pond;
                    height = 0.25f;
                    break;
                case ShopItemType.Tree:
                    tileState =
                        ((TreeDefinition)farmItem).UsePondTile ?
                        FarmTileViewState.Pond :
                        FarmTileViewState.Grass;
                    // Trees are taller, so the camera aims higher, moves farther back and looks
                    // down less.
                    height = 1.25f;
                    distance = 4.5f;
                    pitch = 5;
                    break;
            }

            GameObject tileGO = FarmTileViewManager.Instance.GetTile(tileState, itemPreviewPanel.floorGO.transform);
            tileGO.transform.localPosition = Vector3.zero;

            itemPreviewPanel.camera.Distance = distance;
            itemPreviewPanel.camera.Pitch = pitch;
            itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, height, 0);
        }

        // Only the two Locked_ states use the locked look. It is the same test as in
        // setItemPreviewPanel.
        bool itemIsUnlocked = unlockState != UnlockState.Locked_ItemLevel && unlockState != UnlockState.Locked_Level;
        if (!itemIsUnlocked)
        {
            int albedoId = Shader.PropertyToID("_MainTex");

            MeshRenderer[] meshRenderers = itemPreviewPanel.previewGO.GetComponentsInChildren<MeshRenderer>();
            foreach (var meshRenderer in meshRenderers)
            {
                // Each material is replaced by a new copy of LockedMaterial that keeps the
                // original _MainTex texture when the material has one. Renderer.materials returns
                // an array, so the edited array is assigned back.
                Material[] mats = meshRenderer.materials;
                for (int j = 0; j < mats.Length; ++j)
                {
                    Material lockedCopy = new Material(LockedMaterial);
                    if (mats[j].HasProperty(albedoId))
                    {
                        var tex = mats[j].GetTexture(albedoId);
                        if (tex == null)
                        {
                            // A missing texture is logged but still copied, so the locked copy
                            // then has no main texture.
                            Debug.LogWarning("Albedo is null!");
                        }
                        lockedCopy.SetTexture(albedoId, tex);
                    }
                    mats[j] = lockedCopy;
                }
                meshRenderer.materials = mats;
            }

            // Skinned meshes get the same material swap as the static meshes above.
            SkinnedMeshRenderer[] skinnedRenderers = itemPreviewPanel.previewGO.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var skinnedRenderer in skinnedRenderers)
            {
                Material[] mats = skinnedRenderer.materials;
                for (int j = 0; j < mats.Length; ++j)
                {
                    Material lockedCopy = new Material(LockedMaterial);
                    if (mats[j].HasProperty(albedoId))
                    {
                        var tex = mats[j].GetTexture(albedoId);
                        if (tex == null)
                        {
                            Debug.LogWarning("Albedo is null!");
                        }
                        lockedCopy.SetTexture(albedoId, tex);
                    }
                    mats[j] = lockedCopy;
                }
                skinnedRenderer.materials = mats;
            }
        }

        // add grass tile
        {
            // Builds a one-tile grass ring around the footprint, from -1 to tilesX and from -1 to
            // tilesY. The x loop draws the rows above and below, including the corners. The y loop
            // draws the left and right columns without the corners. For example, a 2 by 1
            // footprint gets 4 + 4 + 1 + 1 = 10 ring tiles.
            int tilesMinX = -1;
            int tilesMaxX = tilesX + 1;
            int tilesMinY = -1;
            int tilesMaxY = tilesY + 1;

            GameObject root = new GameObject("GrassRoot");
            root.transform.parent = itemPreviewPanel.floorGO.transform;
            // The ring has its own root under the floor, so its renderers can be collected
            // separately below.
            root.transform.Reset();

            for (int x = tilesMinX; x < tilesMaxX; ++x)
            {
                {
                    int y = tilesY;
                    // For the row above the footprint there is nothing above, so the first three
                    // flags are always false. The other flags follow the same neighbour order as
                    // the footprint tiles.
                    TileGroup tg = new TileGroup(
                        false,
                        false,
                        false,
                        x >= 0,
                        x < tilesX,
                        x == 0,
                        x == -1 || x == tilesX,
                        x == tilesX - 1
                    );
                    GameObject tileGO = FarmTileViewManager.Instance.GetTile(FarmTileViewState.Grass, tg, root.transform);
                    tileGO.transform.localPosition = GameMath._X0Y(new Int2(x, y) * 2 - new Int2(tilesX - 1, tilesY - 1) * 2 * 0.5f);
                }
                {
                    int y = -1;
                    TileGroup tg = new TileGroup(
                        x == 0,
                        x == -1 || x == tilesX,
                        x == tilesX - 1,
                        x >= 0,
                        x < tilesX,
                        false,
                        false,
                        false
                    );
                    GameObject tileGO = FarmTileViewManager.Instance.GetTile(FarmTileViewState.Grass, tg, root.transform);
                    tileGO.transform.localPosition = GameMath._X0Y(new Int2(x, y) * 2 - new Int2(tilesX - 1, tilesY - 1) * 2 * 0.5f);
                }
            }

            for (int y = 0; y < tilesY; ++y)
            {
                {
                    int x = -1;
                    // The left column reports neighbours above and below and marks the footprint
                    // corners at its ends. The right column below mirrors it.
                    TileGroup tg = new TileGroup(
                        false,
                        true,
                        y == tilesY - 1,
                        false,
                        false,
                        false,
                        true,
                        y == 0
                    );
                    GameObject tileGO = FarmTileViewManager.Instance.GetTile(FarmTileViewState.Grass, tg, root.transform);
                    tileGO.transform.localPosition = GameMath._X0Y(new Int2(x, y) * 2 - new Int2(tilesX - 1, tilesY - 1) * 2 * 0.5f);
                }
                {
                    int x = tilesX;
                    TileGroup tg = new TileGroup(
                        y == tilesY - 1,
                        true,
                        false,
                        false,
                        false,
                        y == 0,
                        true,
                        false
                    );
                    GameObject tileGO = FarmTileViewManager.Instance.GetTile(FarmTileViewState.Grass, tg, root.transform);
                    tileGO.transform.localPosition = GameMath._X0Y(new Int2(x, y) * 2 - new Int2(tilesX - 1, tilesY - 1) * 2 * 0.5f);
                }
            }

            Renderer[] grassRenderers = root.GetComponentsInChildren<Renderer>();
            foreach (var grassRenderer in grassRenderers)
            {
                // Shadow casting is turned off for the border grass.
                grassRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        // The floor layer is set last, after every tile and the grass root have been added, so all
        // of them end up on the preview camera's layer.
        itemPreviewPanel.floorGO.transform.SetLayerRecursive(itemPreviewPanel.cameraTarget.gameObject.layer);
    }
}
