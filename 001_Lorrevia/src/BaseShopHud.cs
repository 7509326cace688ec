/*
 * Drives an abstract shop panel that shows one category of item buttons at a time, sorts them,
 * tracks which item is focused and renders a 3D preview of it into a texture. Awake wires the
 * category buttons and spawns a separate preview scene object. Start calls setInitialCategory, and
 * from then on every category change, sort change or refresh goes through setCategory, which
 * rebuilds the pooled button grid. Subclasses supply the items, button contents, buy checks and
 * preview through the abstract members. Focusing a button updates selectedItem and currentCategory
 * and starts a delayed preview, and clicking one runs SelectItem, which either refuses with a
 * message or commits the item and closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using Lorrevia.Utils;


/// <summary>
/// Subclasses define what a category is, which sort methods each category allows, whether an item
/// can be bought, how each button is filled and how the preview is built. This class owns the
/// button pool, sorting, focus handling and the preview object.
/// </summary>
public abstract class BaseShopHud : MilkPanel
{

    /// <summary>
    /// Both RefreshNotificationButtonIcon and SetupShopButton use these ids to look up the IconNew
    /// image's sprite in SpriteLibrary.
    /// </summary>
    public const string QuestItem_SpriteId = "QuestItem";
    public const string NewItem_SpriteId = "NewItem";

    [Header("Shop Properties")]
    public GameObject ButtonPrefab;
    /// <summary>
    /// Each child of this group is one pooled item button. setCategory sets its alpha to 0, and
    /// Update fades it back in.
    /// </summary>
    public CanvasGroup ButtonRoot;
    /// <summary>
    /// Its Button children, in hierarchy order, are the category buttons, so a child's index is its
    /// category index. Awake reads it without a null check.
    /// </summary>
    public Transform CategoriesRoot;
    public Transform CategoryTitle;
    public Transform SortRoot;

    [Header("Selected Properties")]
    public TextMeshProUGUI SelectedNameLabel;
    public HudRoundProgress SelectedLevelProgress;
    public TextMeshProUGUI DetailValuesLabel;

    [Header("Preview Properties")]
    public RenderTexture PreviewTexture;
    public Material LockedMaterial;
    /// <summary>
    /// This array is indexed by category. setCategory and the next/prev actions index it up to
    /// CategoryCount, so CategoryCount must not exceed its length.
    /// </summary>
    private Button[] categoryButtons;
    private SimpleAnimation categoryTitleAnim;
    private TextMeshProUGUI categoryTitleLabel;

    /// <summary>
    /// setCategory sets this to Time.time, and Update uses it as the start of the button fade-in.
    /// </summary>
    private float lastCategoryChangeTime = 0;
    public abstract int CategoryCount { get; }
    private TextMeshProUGUI sortLabel;
    private UICenterOnSelected centerOnSelectedRef;

    /// <summary>
    /// setCategory gives keyboard focus to the button whose item equals this value, when that item
    /// is in the rebuilt list.
    /// </summary>
    protected ShopItemDefinition selectedItem;
    /// <summary>
    /// Because this starts at 0, a first setCategory(0) call without force returns at once and
    /// builds nothing.
    /// </summary>
    private int currentCategory = 0;
    protected const string DetailRedTag = "<color=#FF0000>";
    /// <summary>
    /// Created in Awake. addItemDescription and ShowItemLockedText append rich-text lines to this
    /// one buffer.
    /// </summary>
    protected StringBuilder detailValues;

    /// <summary>
    /// Controls which overlay SetupShopButton shows: OverlayDLC for DLC, OverlayEvent for Event,
    /// and neither for Base.
    /// </summary>
    public enum ExpansionPackage
    {
        Base,
        DLC,
        Event,
    }

    /// <summary>
    /// None disables the IconNew image. New and Quest enable it and choose its sprite.
    /// </summary>
    public enum NotificationIcon
    {
        None,
        New,
        Quest,

    }

    /// <summary>
    /// Count is the number of real values, not a sort. SetNextSortMethod cycles modulo Count, so
    /// declaration order is the cycling order, e.g. TimeDesc wraps back to LevelAsc.
    /// </summary>
    public enum SortBy
    {
        LevelAsc,
        LevelDesc,
        Available,
        TimeAsc,
        TimeDesc,
        Count
    }
    /// <summary>
    /// Sort copies the category's method into this field, so CompareShopItems can read it without
    /// calling the subclass for every comparison.
    /// </summary>
    private SortBy currentSort = SortBy.LevelAsc; 


    /// <summary>
    /// This index selects a category button and is passed to SetCategory, so it must fall inside
    /// categoryButtons.
    /// </summary>
    protected abstract int ToCategoryIndex(ShopItemDefinition shopItem);
    protected abstract int GetItemCount(int categoryIndex);
    protected abstract SortBy GetSortMethod(int categoryIndex);
    /// <summary>
    /// At least one SortBy value must be valid for a category, or SetNextSortMethod loops forever.
    /// </summary>
    protected abstract bool IsValidSortMethod(SortBy sortMethod, int categoryIndex);
    protected abstract void SetSortMethod(SortBy sortMethod, int categoryIndex);

    protected abstract IEnumerable<ShopItemDefinition> GetItemEnum(int categoryIndex);    
    protected abstract void setInitialCategory();
    protected abstract bool CanBuy(ShopItemDefinition shopItem, out FailedActionReason failReason);
    protected abstract string GetCategoryName(int categoryIndex);

    protected abstract void ChangeSelectedItem(ShopItemDefinition shopItem);

    /// <summary>
    /// With the default 0 every item ties on time, so TimeAsc and TimeDesc sort by the sort-index
    /// keys alone.
    /// </summary>
    protected virtual uint GetTime(ShopItemDefinition shopItem)
    {
        return 0;
    }

    protected virtual void SetCategory(int category)
    {
        currentCategory = category;
    }

    protected virtual void SetCurrentItem(ShopItemDefinition shopItem)
    {
        selectedItem = shopItem;
    }

    /// <summary>
    /// Sets currentCategory through SetCategory, not setCategory, so the grid is not rebuilt. Only
    /// an unlocked item is marked visited, after which its category's IconNew is recomputed. A null
    /// item only clears the selection.
    /// </summary>
    protected void SetSelectedItem(ShopItemDefinition shopItem)
    {
        SetCurrentItem(shopItem);
        if (shopItem != null)
        {
            SetCategory(ToCategoryIndex(shopItem));

            UnlockState unlockState = StageScript.Instance.FarmData.IsUnlocked(shopItem);
            if (unlockState == UnlockState.Unlocked)
            {
                StageScript.Instance.FarmData.SetVisitedItem(shopItem);
                refreshCategoryNewIcon(currentCategory);
            }
        }
    }


    #region Shop & GameObject Management


    /// <summary>
    /// A category with no items gets no click listener and its button is hidden. ActionCategoryNext
    /// and ActionCategoryPrev then skip it because they test activeSelf.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        
        if (CategoryTitle != null)
        {
            categoryTitleAnim = CategoryTitle.GetComponent<SimpleAnimation>();
            categoryTitleLabel = CategoryTitle.GetComponentInChildren<TextMeshProUGUI>();
        }

        if (SortRoot != null)
        {
            sortLabel = SortRoot.GetComponentInChildren<TextMeshProUGUI>();
        }

        detailValues = new StringBuilder();
        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
        categoryButtons = CategoriesRoot.GetComponentsInChildren<Button>();
        for (int i = 0; i < categoryButtons.Length; i++)
        {
            // Each lambda captures this per-iteration copy. If they captured i, all of them would
            // share one variable and see its final value.
            int category = i;

            if (GetItemCount(i) > 0)
            {
            categoryButtons[i].onClick.AddListener(delegate () { setCategory(category); });
        }
            else
            {
                categoryButtons[i].gameObject.SetActive(false);
            }
        }

        GameObject previewPanel = LoadPreviewPanelGameObject();

        // itemPreviewPanel is a struct field. The member assignments below write into the field
        // itself, not into a copy.
        itemPreviewPanel = new ItemPreviewPanel();
        itemPreviewPanel.gameObject = previewPanel;
        // The preview prefab needs children named Camera and CameraTarget. The camera draws into
        // PreviewTexture, which the UI can display.
        itemPreviewPanel.camera = previewPanel.GetChild("Camera").GetComponent<OrbitCamera>();
        itemPreviewPanel.camera.GetComponent<Camera>().targetTexture = PreviewTexture;
        itemPreviewPanel.cameraTarget = previewPanel.GetChild("CameraTarget").transform;
    }
    /// <summary>
    /// Places the preview scene at the player's position plus (0, 10, 10) in world space. Its light
    /// is enabled only at night, and its sky dome uses the current weather's skybox material. The
    /// first Light in the prefab and a child with the SkyDome suffix must exist, or the code
    /// throws.
    /// </summary>
    protected virtual GameObject LoadPreviewPanelGameObject()
    {
        GameObject goPrefabPanel = ShopManager.LoadResourceGameObject("base", "ItemPreview");
        GameObject goPanel = Instantiate<GameObject>(goPrefabPanel);
        goPanel.transform.position = StageScript.Instance.Player.transform.position + new Vector3(0, 10, 10);


        Light light = goPanel.GetComponentInChildren<Light>();
        if (WeatherScript.Instance.IsNight)
        {
            light.enabled = true;
        }
        else
        {
            light.enabled = false;
        }

        GameObject goSkyDome = goPanel.GetChildWithSuffix("SkyDome");
        Renderer skyRenderer = goSkyDome.GetComponentInChildren<Renderer>();
        if (skyRenderer != null)
        {
            skyRenderer.material = WeatherScript.Instance.SkyboxMaterial;
        }
        return goPanel;
    }

    /// <summary>
    /// The preview object is a separate root, so destroying this HUD does not remove it. The camera
    /// is disabled and detached from PreviewTexture before the object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        // Clean previewGO
        if (itemPreviewPanel.gameObject != null)
        {
            Camera previewCamera = itemPreviewPanel.gameObject.GetComponentInChildren<Camera>(true);
            if (previewCamera != null)
            {
                previewCamera.enabled = false ;
                previewCamera.targetTexture = null;
            }

            GameObject.Destroy(itemPreviewPanel.gameObject);
        }
    }

    /// <summary>
    /// OnEnable and OnDisable mirror this panel's active state onto the separate preview object.
    /// Awake runs first and has already set itemPreviewPanel.gameObject.
    /// </summary>
    private void OnEnable()
    {
        if (itemPreviewPanel.gameObject != null)
        {
            itemPreviewPanel.gameObject.SetActive(true);
        }
    }

    private void OnDisable()
    {
        if (itemPreviewPanel.gameObject != null)
        {
            itemPreviewPanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Start clears any UI selection left from before, so focus comes only from the category build
    /// that setInitialCategory triggers.
    /// </summary>
    public override void Start()
    {
        base.Start();

        EventSystem.current.SetSelectedGameObject(null);
        itemPreviewPanel.gameObject.SetActive(true);

        setInitialCategory();
        refreshCategoryNewIcons();
    }

    private void refreshCategoryNewIcons()
    {
        for (int category = 0; category < categoryButtons.Length; category++)
        {
            refreshCategoryNewIcon(category);
        }
    }
    /// <summary>
    /// The category's IconNew turns on if at least one item is unlocked and not yet visited, and
    /// the loop stops at the first such item. Null items are skipped. For example, items A
    /// (unlocked, visited) and B (unlocked, not visited) show the icon, while locked unvisited
    /// items never do.
    /// </summary>
    private void refreshCategoryNewIcon(int category)
    {
        IEnumerable<ShopItemDefinition> itemEnumerable = GetItemEnum(category);

        bool notification = false;
        foreach (ShopItemDefinition item in itemEnumerable)
        {
            if (item == null) continue;

            UnlockState unlockState = StageScript.Instance.FarmData.IsUnlocked(item);
            if (!notification && unlockState == UnlockState.Unlocked && !StageScript.Instance.FarmData.IsItemVisited(item))
            {
                notification = true;
            }

            if (notification)
                break;
        }
        GameObject goIconNew = categoryButtons[category].gameObject.GetChildWithSuffix("IconNew", includeInactive: true);
        goIconNew.SetActive(notification);
    }

    /// <summary>
    /// When CanBuy fails, a localized message with the reason is shown and the panel stays open.
    /// Otherwise the item is committed, the panel is popped at once, and ChangeSelectedItem runs
    /// only at the end of the frame.
    /// </summary>
    protected virtual void SelectItem(ShopItemDefinition item)
    {
        FailedActionReason reason;
        bool canBuy = CanBuy(item, out reason);

        if (!canBuy)
        {
            PanelManager.Instance.ShowMessageBox(Localization.Get("CantSelectItem"), string.Format(Localization.Get("CantSelectItem_Text"), FarmHelper.Localize(reason)));
            return;
        }

        SetSelectedItem(item);
        StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => {
            ChangeSelectedItem(item);

        }));
        
        PanelManager.Instance.Pop();
    }

    

    #endregion

    #region Actions

    /// <summary>
    /// Lets a submit input act like a click on whichever button currently has EventSystem focus.
    /// </summary>
    public void ActionSelect()
    {
        if (EventSystem.current == null)
        {
            return;
        }
        
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            Button btn = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
            if (btn != null)
            {
                btn.onClick.Invoke();
            }
        }
    }

	/// <summary>
	/// Steps forward with wraparound, skipping hidden category buttons. With 4 categories, current
	/// 3 and button 0 hidden, the result is 0, then 1. The loop never ends if no button is active.
	/// </summary>
	public void ActionCategoryNext()
    {
        int nextCategory = currentCategory + 1;
        if (nextCategory >= CategoryCount)
        {
            nextCategory = 0;
        }

        while (!categoryButtons[nextCategory].gameObject.activeSelf)
        {
            nextCategory++;
            if (nextCategory >= CategoryCount)
            {
                nextCategory = 0;
            }
        }
        setCategory(nextCategory);
    }

    /// <summary>
    /// This mirrors ActionCategoryNext in the other direction. From category 0, it wraps to
    /// CategoryCount - 1 and walks back past hidden buttons.
    /// </summary>
    public void ActionCategoryPrev()
    {
        int prevCategory = currentCategory - 1;
        if (prevCategory < 0)
        {
            prevCategory = CategoryCount - 1;
        }
        while (!categoryButtons[prevCategory].gameObject.activeSelf)
        {
            prevCategory--;
            if (prevCategory < 0)
            {
                prevCategory = CategoryCount - 1;
            }
        }
        setCategory(prevCategory);
    }

    /// <summary>
    /// Forcing the call rebuilds the grid even though the category is unchanged, e.g. after item
    /// states change.
    /// </summary>
    public void RefreshCategory()
    {
        setCategory(currentCategory , true);
    }

    /// <summary>
    /// Rebuilds the whole grid for cat, in this order: hide the grid, update the title, switch
    /// category, clear the preview, mark the category button, fill the pooled buttons and restore
    /// focus. Without force, a call for the current category does nothing.
    /// </summary>
    protected void setCategory(int cat , bool force = false)
    {
        if (currentCategory == cat && !force)
        {
            return;
        }

        lastCategoryChangeTime = Time.time;
        ButtonRoot.alpha = 0;

        // The title animation plays only on a real change, not on a forced refresh of the same
        // category.
        if (categoryTitleAnim != null && currentCategory != cat)
        { 
            categoryTitleAnim.Play(reverse: false);
        }

        if (categoryTitleLabel != null)
        {
            categoryTitleLabel.text = GetCategoryName(cat);
        }

        SetCategory(cat);
        
        clearItemPreviewPanel();
        // So let's show we selected it in the UI
        for (int i = 0; i < CategoryCount; i++)
        {
            Animator categoryAnimator = categoryButtons[i].GetComponent<Animator>();
            bool isSelectedCategory = i == currentCategory;
            categoryAnimator.SetTrigger(isSelectedCategory ? "Pressed" : "Normal");
            UIButtonSound buttonSound = categoryButtons[i].GetComponent<UIButtonSound>();
            if (buttonSound != null && isSelectedCategory)
            {
                buttonSound.OnSubmit(null);
            }
        }


        // The enumeration is copied into a list so it can be sorted and indexed by button
        // position.
        List<ShopItemDefinition> itemList = new List<ShopItemDefinition>(GetItemEnum(currentCategory));
        Sort(itemList);

        bool firstTime = true;
        List<Button> selectables = new List<Button>(10);

        StringBuilder sb = new StringBuilder();
        KeyValuePair<Button, ShopItemDefinition>? selectable = null;
        
        // Buttons are only ever added, never destroyed. With 12 items and 8 pooled children, 4 are
        // created. With fewer items than children, toAdd is negative, nothing is created, and the
        // extra children are hidden below.
        int toAdd = itemList.Count - ButtonRoot.transform.childCount;
        for (int i = 0; i < toAdd; i++)
        {
            GameObject go = Instantiate<GameObject>(ButtonPrefab, ButtonRoot.transform);
            go.name = ButtonPrefab.name + i;
        }

        for (int jj = 0; jj < ButtonRoot.transform.childCount; jj++)
        {
            ShopItemDefinition item;
            GameObject goButton = ButtonRoot.transform.GetChild(jj).gameObject;
            Button button = goButton.GetComponent<Button>();
            // Reused buttons keep state from their last item, so interactability, click listeners
            // and the selection notifier are reset first. This keeps stale handlers that captured
            // an old item from firing.
            button.interactable = true;
            button.onClick.RemoveAllListeners();

            SceneUtils.DestroyImmediateComponent<UISelectionNotifier>(button.gameObject);

            if (jj >= itemList.Count || itemList[jj] == null)
            {
                goButton.SetActive(false);
                continue;
            }

            item = itemList[jj];
            UnlockState unlockState = StageScript.Instance.FarmData.IsUnlocked(item);
            // Items locked by DLC, event or secret are hidden completely. Other locked states stay
            // visible and are dimmed by SetupShopButton.
            if (unlockState == UnlockState.Locked_DLC ||
                unlockState == UnlockState.Locked_Event ||
                unlockState == UnlockState.Locked_Secret)
            {
                goButton.SetActive(false);
                continue;
            }

            goButton.SetActive(true);


            sb.Clear();

            // The first visible button is the default focus. The check further down replaces it
            // when the current selection is in the list.
            if (firstTime)
            {
                selectable = new KeyValuePair<Button, ShopItemDefinition>(button, item);
                firstTime = false;
            }

            NotificationIcon notification = NotificationIcon.None;        
            ExpansionPackage package = ExpansionPackage.Base;
        
            bool canBePlanted;
            Sprite icon;
            // GetButtonData writes the label text into sb and decides the icon, plantability,
            // notification and package.
            GetButtonData(item, unlockState, goButton, sb,
                out icon,
                out canBePlanted,
                out notification,
                out package
                );

            // Swapping the normal trigger makes the button return to its Disabled animation state
            // instead of Normal after highlighting.
            if (!canBePlanted)
            {
                // Animation
                goButton.GetComponent<Button>().animationTriggers.normalTrigger = "Disabled";
                goButton.GetComponent<Animator>().ResetTrigger("Normal");
                goButton.GetComponent<Animator>().SetTrigger("Disabled");
            }

            if (item == selectedItem)
            { 
                selectable = new KeyValuePair<Button, ShopItemDefinition>(button, item);        
            }

            

            // Add button
            SetupShopButton(goButton, sb, icon, unlockState, canBePlanted, notification, package);
            // item is declared inside the loop body, so each listener keeps its own item.
            button.onClick.AddListener(delegate () { SelectItem(item); });
            selectables.Add(button);

            // Add notification unselector
            UISelectionNotifier notifier = button.gameObject.AddMissingComponent<UISelectionNotifier>();
            // Focusing a button clears a New badge visually, selects the item, and restarts the
            // preview timer. Fast navigation therefore builds a preview only for the button that
            // stays focused for 0.15 s.
            notifier.OnSelection += delegate ()
            {
                if (notification == NotificationIcon.New)
                {
                    RefreshNotificationButtonIcon(button.gameObject, NotificationIcon.None);
                }

                SetSelectedItem(item);

                if (itemPreviewCoroutine != null)
                {
                    StopCoroutine(itemPreviewCoroutine);
                }
                itemPreviewCoroutine = StartCoroutine(setItemPreviewDelayed(item));
            };
        }

        // Focus is applied a frame later, and only when the panel is active, because
        // StartCoroutine needs an active object.
        if (selectable != null && gameObject.activeInHierarchy)
        {
            StartCoroutine(SelectWithDelay(selectable.Value.Key));
        }

        // centerOnSelectedRef comes from Awake without a null check. It receives only the visible
        // item buttons.
        centerOnSelectedRef.SetWidgets(selectables.ToArray());

        UIGridGroupNavigation grid = ButtonRoot.GetComponent<UIGridGroupNavigation>();
        if (grid != null && gameObject.activeInHierarchy)
        {
            grid.Refresh();
        }
    }

    /// <summary>
    /// The selection is cleared before Select, so the focus event fires again even when the same
    /// button was already selected.
    /// </summary>
    IEnumerator<YieldInstruction> SelectWithDelay(Button btn)
    {
        yield return null;
        EventSystem.current.SetSelectedGameObject(null);
        btn.Select();
    }

    /// <summary>
    /// Advances to the next valid method with wraparound. From TimeDesc (4), (4 + 1) % 5 = 0 gives
    /// LevelAsc, and if that is invalid it tries LevelDesc next.
    /// </summary>
    private void SetNextSortMethod(int category)
    {
        SortBy sortMethod = GetSortMethod(category);
        bool valid = false;

        do
        {
            sortMethod = (SortBy)(((int)sortMethod + 1) % ((int)SortBy.Count));
            valid = IsValidSortMethod(sortMethod, category);
        }
        while (!valid);

        SetSortMethod(sortMethod, category);
    }

    /// <summary>
    /// Clearing selectedItem makes focus land on the first visible button of the new order.
    /// </summary>
    public void ActionSort()
    {
        SetNextSortMethod(currentCategory);

        selectedItem = null;
        
        setCategory(currentCategory, force: true);
    }

    /// <summary>
    /// Besides sorting, this refreshes the sort label from the ShopSortFilter format with
    /// SearchSort_ plus the enum name. sortLabel must exist, so SortRoot has to be set.
    /// </summary>
    private void Sort(List<ShopItemDefinition> itemList)
    {
        currentSort = GetSortMethod(currentCategory);
        itemList.Sort(CompareShopItems);

        string sortString = Localization.Get("ShopSortFilter");        
        sortString = string.Format(sortString, Localization.Get("SearchSort_" + currentSort));
        sortLabel.text = sortString;
    }

    /// <summary>
    /// The keys are compared in order: event items first, event rewards last, higher RequiredDLC
    /// first, then SortIndex ascending, then Price ascending. Swapping the arguments, as LevelDesc
    /// does, reverses every key, including the event grouping.
    /// </summary>
    protected int CompareShopItemsBySortIndex<T>(T t1, T t2) where T : ShopItemDefinition
    {
        if (t1.IsEventItem != t2.IsEventItem)
        {
            return t1.IsEventItem ? -1 : 1;
        }

        if (t1.IsEventReward != t2.IsEventReward)
        {
            return t1.IsEventReward ? 1 : -1;
        }

        if (t1.RequiredDLC != t2.RequiredDLC)
        {
            return t2.RequiredDLC.CompareTo(t1.RequiredDLC);
        }

        if (t1.SortIndex != t2.SortIndex)
        {
            return t1.SortIndex.CompareTo(t2.SortIndex);
        }

        if (t1.Price != t2.Price)
        {
            return t1.Price.CompareTo(t2.Price);
        }

        return 0;
    }

    /// <summary>
    /// Buyable items come first. When t1 is buyable and t2 is not, false.CompareTo(true) returns
    /// -1. The fail reason is ignored.
    /// </summary>
    protected virtual int CompareShopItemsAvailable(ShopItemDefinition t1, ShopItemDefinition t2)
    {
        FailedActionReason reason;
        bool canBuy1 = CanBuy(t1, out reason);
        bool canBuy2 = CanBuy(t2, out reason);
        if (canBuy1 != canBuy2)
        {
            return canBuy2.CompareTo(canBuy1);
        }

        return CompareShopItemsBySortIndex<ShopItemDefinition>(t1, t2);
    }

    /// <summary>
    /// Shorter GetTime values come first, and ties fall back to the sort-index order.
    /// </summary>
    private int CompareShopItemsTime<T>(T t1, T t2) where T : ShopItemDefinition
    {
        var growTimeInSec1 = GetTime(t1);
        var growTimeInSec2 = GetTime(t2);
        
        if (growTimeInSec1 != growTimeInSec2)
        {
            return growTimeInSec1.CompareTo(growTimeInSec2);
        }
        
        return CompareShopItemsBySortIndex<T>(t1, t2);    
    }

    /// <summary>
    /// Unlock state always decides first, by its enum order, whatever the chosen sort. Id is the
    /// last tie-break, so List.Sort, which is not stable, still gives a repeatable order.
    /// </summary>
    private int CompareShopItems(ShopItemDefinition t1, ShopItemDefinition t2)
    {
        if (t1 == t2)
        {
            return 0;
        }

        // Always sort by unlock state
        UnlockState unlockState1 = StageScript.Instance.FarmData.IsUnlocked(t1);
        UnlockState unlockState2 = StageScript.Instance.FarmData.IsUnlocked(t2);
        if (unlockState1 != unlockState2)
        {
            return unlockState1.CompareTo(unlockState2);
        }


        int value = 0;
        switch (currentSort)
        {
            case SortBy.LevelAsc:
                {
                    value = CompareShopItemsBySortIndex<ShopItemDefinition>(t1, t2);
                    break;
                }
            case SortBy.LevelDesc:
                {
                    value = CompareShopItemsBySortIndex<ShopItemDefinition>(t2, t1);
                    break;
                }
            case SortBy.Available:
                {
                    value = CompareShopItemsAvailable(t1, t2);
                    break;
                }

            case SortBy.TimeAsc:
                {
                    value = CompareShopItemsTime<ShopItemDefinition>(t1, t2);
                    break;
                }
            case SortBy.TimeDesc:
                {
                    value = CompareShopItemsTime<ShopItemDefinition>(t2, t1);
                    break;
                }
        }

        if (value != 0)
        {
            return value;
        }

        return t1.Id.CompareTo(t2.Id);
    }

    /// <summary>
    /// With None the sprite is left unchanged and the image is only disabled. A button without an
    /// IconNew image is ignored.
    /// </summary>
    public static void RefreshNotificationButtonIcon(GameObject buttonInstance, NotificationIcon notification = NotificationIcon.None)
    {
        Image image = buttonInstance.GetComponentInChildWithSuffix<Image>("IconNew");
        if (image != null)
        {
            switch (notification)
            {
                case NotificationIcon.New:
                    image.sprite = SpriteLibrary.GetSprite(NewItem_SpriteId);
                    break;
                case NotificationIcon.Quest:
                    image.sprite = SpriteLibrary.GetSprite(QuestItem_SpriteId);
                    break;
            }
            image.enabled = notification != NotificationIcon.None;
        }
    }

    /// <summary>
    /// Fills one button. The Icon child image is required, while IconNew and the overlays are
    /// optional. The first TextMeshProUGUI is the price label, and its parent's Image is the label
    /// backing.
    /// </summary>
    public static void SetupShopButton(GameObject buttonInstance, StringBuilder text, Sprite icon,
        UnlockState unlockState = UnlockState.Unlocked,
        bool canBePlanted = true,        
        NotificationIcon notification = NotificationIcon.None,
        ExpansionPackage package = ExpansionPackage.Base)
    {
        bool isUnlocked = unlockState == UnlockState.Unlocked;
   
        Image iconImg = buttonInstance.GetComponentInChildWithSuffix<Image>("Icon");
        iconImg.sprite = icon;

        Image iconNewImg = buttonInstance.GetComponentInChildWithSuffix<Image>("IconNew");
        if (iconNewImg != null)
        {
            iconNewImg.enabled = notification != NotificationIcon.None;
            switch (notification)
            {
                case NotificationIcon.New:
                    iconNewImg.sprite = SpriteLibrary.GetSprite(NewItem_SpriteId);
                    break;
                case NotificationIcon.Quest:
                    iconNewImg.sprite = SpriteLibrary.GetSprite(QuestItem_SpriteId);
                    break;
            }
        }

        Image dlcImage = buttonInstance.GetComponentInChildWithSuffix<Image>("OverlayDLC");
        if (dlcImage != null)
        {
            dlcImage.enabled = package == ExpansionPackage.DLC;
        }

        Image eventPackageImage = buttonInstance.GetComponentInChildWithSuffix<Image>("OverlayEvent");
        if (eventPackageImage != null)
        {
            eventPackageImage.enabled = package == ExpansionPackage.Event;
        }

        TextMeshProUGUI priceLabel = buttonInstance.GetComponentInChildren<TextMeshProUGUI>();
        Image priceLabelImage = priceLabel.transform.parent.GetComponent<Image>();

        // An empty text hides the label and its backing image. The non-empty branch re-enables
        // both, so a label disabled by an earlier empty text is shown again.
        if (text.Length > 0)
        {
            priceLabel.SetText(text);
            Color labelColor = priceLabelImage.color;
            // The backing is opaque only for locked or unplantable items. For available items it
            // is transparent, but the text still shows.
            if (!canBePlanted || !isUnlocked)
            {
                labelColor.a = 1;
            }
            else
            {
                labelColor.a = 0;
            }
            priceLabelImage.color = labelColor;
            priceLabel.enabled = true;
            priceLabelImage.enabled = true;
        }
        else
        {
            priceLabel.enabled = false;
            priceLabelImage.enabled = false;
        }
        Color iconColor;
        // Unlocked and plantable items show the full icon. Locked and unplantable items turn black
        // at 0.4 alpha. When only one of the two fails, the icon is white at 0.4 alpha.
        if (isUnlocked && canBePlanted)
        {
            iconColor = new Color(1, 1, 1, 1);
        }
        else if (!isUnlocked && !canBePlanted)
        {
            iconColor = new Color(0, 0, 0, 0.4f);
        }
        else
        {
            iconColor = new Color(1, 1, 1, 0.4f);
        }

        iconImg.color = iconColor;
    }

    /// <summary>
    /// The subclass fills sb with the label text. Leaving it empty hides the label and its backing
    /// in SetupShopButton.
    /// </summary>
    protected abstract void GetButtonData(ShopItemDefinition item, UnlockState unlockState, GameObject buttonInstance, StringBuilder sb,
        out Sprite sprite,
        out bool canBePlanted,
        out NotificationIcon notification,
        out ExpansionPackage package);


    /// <summary>
    /// The selection is cleared at the end of the frame, after the base back action has run.
    /// </summary>
    public override void ActionBack()
    {
        StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => {
            ChangeSelectedItem(null);
        }));
        base.ActionBack();
    }

    #endregion

    #region Shop Item Preview

    protected struct ItemPreviewPanel
    {
        public GameObject gameObject;
        public OrbitCamera      camera;
        public Transform    cameraTarget;
        /// <summary>
        /// clearItemPreviewPanel destroys the model held here and resets the field.
        /// </summary>
        public GameObject   previewGO;
        public GameObject   floorGO;
    }

    protected ItemPreviewPanel itemPreviewPanel;
    private Coroutine itemPreviewCoroutine;

    /// <summary>
    /// Runs on every category change, so no detail text or preview model from the old category
    /// remains.
    /// </summary>
    protected void clearItemPreviewPanel()
    {
        DetailValuesLabel.text = string.Empty;
        Destroy(itemPreviewPanel.previewGO);
        itemPreviewPanel.previewGO = null;
    }

    /// <summary>
    /// Adds a left-aligned block framed by blank lines, with a fixed colour tag and a 39px
    /// line-height tag after the text.
    /// </summary>
    protected void addItemDescription(string desc)
    {
        detailValues.AppendLine();
        detailValues.Append("<align=left>");
        detailValues.Append("<color=#AB1836FF>");
        detailValues.Append(desc);
        detailValues.Append("</color>");
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();
    }

    /// <summary>
    /// The handle is nulled before the build, so a later selection does not try to stop a coroutine
    /// that has already finished.
    /// </summary>
    private IEnumerator<YieldInstruction> setItemPreviewDelayed(ShopItemDefinition item)
    {
        yield return new WaitForSeconds(0.15f);
        itemPreviewCoroutine = null;
        setItemPreviewPanel(item);
    }

    protected abstract void setItemPreviewPanel(ShopItemDefinition item);

    #endregion
    /// <summary>
    /// Closes the panel on the player's shop input or a right mouse click, but only while
    /// Interactable. The grid alpha is 0.5 at 0.05 s after a category change and reaches 1 at 0.1
    /// s.
    /// </summary>
    public override void Update()
    {
        base.Update();
        if (Interactable)
        {
            if (StageScript.Instance.LocalPlayer.Input.Shop || Input.GetMouseButtonDown(1))
            {
                ActionBack();
            }
        }
        ButtonRoot.alpha = Mathf.Lerp(0 , 1 , Mathf.Clamp01((Time.time - lastCategoryChangeTime)/0.1f));
    }

    /// <summary>
    /// Each row puts a label on the left, then switches to 1px line height and a newline with right
    /// alignment, so the value sits right-aligned on the same visual row. The line height is then
    /// restored to 39px.
    /// </summary>
    protected void ShowItemLockedText(ShopItemDefinition item)
    {
        detailValues.Append("<align=left>");
        if (StageScript.Instance.FarmData.Experience.Level < item.MinLevel)
        {
            // The required-level label gets DetailRedTag only while the player's level is below
            // MinLevel.
            detailValues.Append(DetailRedTag);
        }
        detailValues.Append(Localization.Get("Required Level"));
        if (StageScript.Instance.FarmData.Experience.Level < item.MinLevel)
        {
            detailValues.Append("</color>");
        }
        detailValues.Append("<line-height=1px>\n<align=right>");
        detailValues.AppendNumber(item.MinLevel);
        detailValues.Append(Localization.GetSnippet("{Level}"));
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        if (item.ItemLevelRequirements != null && item.ItemLevelRequirements.Count > 0)
        {
            for (int jj = 0; jj < item.ItemLevelRequirements.Count; ++jj)
            {
                detailValues.Append("<align=left>");
                
                var prerequisiteItem = item.ItemLevelRequirements[jj].Item;
                var itemLevel = StageScript.Instance.FarmData.GetItemLevel(prerequisiteItem);
                
                bool missingPrerequisite = itemLevel < item.ItemLevelRequirements[jj].Level;

                if (missingPrerequisite)
                {
                    detailValues.Append(DetailRedTag);
                }

                UnlockState prerequisiteUnlockState = StageScript.Instance.FarmData.IsUnlocked((ShopItemDefinition)prerequisiteItem);

                // An unlocked prerequisite shows its localized name, and a locked one shows the
                // LockedItemName text. For example, needing X at level 5 when X is unlocked at
                // level 3 shows X tagged, then (3 and the level snippet), with 5 on the right.
                detailValues.Append(Localization.Get(prerequisiteUnlockState == UnlockState.Unlocked ? prerequisiteItem.FullId : "LockedItemName"));

                if (missingPrerequisite)
                {
                    detailValues.Append("</color>");
                    if (prerequisiteUnlockState == UnlockState.Unlocked)
                    { 
                        detailValues.Append("(");
                        detailValues.AppendNumber(itemLevel);
                        detailValues.Append(Localization.GetSnippet("{Level}"));
                        detailValues.Append(")");
                    }
                }
                
                detailValues.Append("<line-height=1px>\n<align=right>");
                detailValues.AppendNumber(item.ItemLevelRequirements[jj].Level);
                detailValues.Append(Localization.GetSnippet("{Level}"));
                detailValues.Append("<line-height=39px>");
                detailValues.AppendLine();
            }
        }
    }
}
