/*
 * Builds and runs a panel that lists the recipes a house tool can make, previews the chosen one in
 * 3D and starts it for the player. The tool and player are passed in through SetTool, and Start
 * then calls refreshItems. That method sorts the recipes, creates a button for each one that may
 * be shown, and picks which button is selected. Moving the selection updates the detail text and
 * the 3D model after a short delay. Clicking a button starts the recipe through the player and
 * closes the panel. The preview is a separate scene object created in Awake, filmed by its own
 * camera into PreviewTexture, shown and hidden with the panel, and destroyed along with it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Logic.Farm.House;
using Logic.Farm.House.Furniture;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class RecipeSelectPanel : MilkPanel
{
    [Header("Shop Properties")]
    public GameObject ButtonPrefab;
    /// <summary>
    /// Parent of the generated recipe buttons; its alpha is set to 0 on each refresh and Update
    /// fades it back in.
    /// </summary>
    public CanvasGroup ButtonRoot;
    public TMPro.TextMeshProUGUI TitleLabel;

    [Header("Selected Properties")]
    public TMPro.TextMeshProUGUI SelectedNameLabel;
    public HudRoundProgress SelectedLevelProgress;
    public TMPro.TextMeshProUGUI DetailValuesLabel;

    [Header("Preview Properties")]
    public RenderTexture PreviewTexture;
    public Material LockedMaterial;

    /// <summary>
    /// Handles to the preview scene object; cameraTarget is the point the orbit camera centres on,
    /// and previewGO is the recipe model currently shown, replaced on every preview update.
    /// </summary>
    protected struct ItemPreviewPanel
    {
        public GameObject gameObject;
        public OrbitCamera camera;
        public Transform cameraTarget;
        public GameObject previewGO;
        public GameObject floorGO;
    }


    private UICenterOnSelected centerOnSelectedRef;
    /// <summary>
    /// The last selected recipe; it lives across refreshes so refreshItems can select the same
    /// button again.
    /// </summary>
    protected RecipeDefinition currentItem = null;
    /// <summary>
    /// Time.time of the last refresh, used by Update for the button fade-in.
    /// </summary>
    private float lastRefreshTime = 0f;

    private HouseTool tool;
    private LocalPlayerScript player;
    private int currentCategory = 0;

    // For some very strange reason this does not work with UFT8 Emojis, and only works the string is normal text.
    protected const string DetailRedTag = "<color=#FF0000>";
    /// <summary>
    /// One buffer reused for the detail text; setItemPreviewPanel empties it before each rebuild.
    /// </summary>
    protected StringBuilder detailValues;

    protected ItemPreviewPanel itemPreviewPanel;
    /// <summary>
    /// The pending delayed preview update, kept so that a newer selection can cancel an older one
    /// before it runs.
    /// </summary>
    private Coroutine itemPreviewCoroutine = null;

    /// <summary>
    /// Must be called before Start, because refreshItems reads tool.Definition and player. Tool
    /// types without a case here leave the title as it is.
    /// </summary>
    public void SetTool(HouseTool tool, LocalPlayerScript player)
    {
        this.tool = tool;
        this.player = player;

        //get food label
        if (TitleLabel != null)
        {
            switch (tool.Definition.ToolType)
            {
                case RecipeTypes.Food:
                    TitleLabel.text = Localization.Get("RecipesFood");
                    break;
                case RecipeTypes.Paintings:
                    TitleLabel.text = Localization.Get("RecipesPainting");
                    break;
                case RecipeTypes.Clothes:
                    TitleLabel.text = Localization.Get("RecipesClothes");
                    break;
                case RecipeTypes.Workbench:
                    TitleLabel.text = Localization.Get("RecipesWorkbench");
                    break;
                case RecipeTypes.Songs:
                    TitleLabel.text = Localization.Get("RecipesSongs");
                    break;
		        case RecipeTypes.Books:
                    TitleLabel.text = Localization.Get("RecipesBooks");
                    break;
            }
        }
    }

    protected int GetItemCount(RecipeTypes recipeType)
    {
        return ShopManager.GetRecipeCount(tool.Definition.ToolType);
    }

    protected IEnumerable<RecipeDefinition> GetItemEnum(RecipeTypes recipeType)
    {
        return ShopManager.GetRecipeEnum(recipeType);
    }

    /// <summary>
    /// Asks the tool whether this player can start the recipe now; failReason is filled for the
    /// message shown by SelectItem.
    /// </summary>
    protected bool CanBuy(RecipeDefinition shopItem, out FailedActionReason failReason)
    {
        return tool.CanStartRecipe(player, shopItem, out failReason);
    }

    /// <summary>
    /// Fills sb with the text for the button's cost label. Unlocked recipes show their step price,
    /// level-locked ones show the minimum level followed by the level snippet, and any other lock
    /// shows the locked snippet. canBePlanted is true only when the recipe is unlocked and
    /// FarmData.CanBuy also passes.
    /// </summary>
    protected void GetButtonData(RecipeDefinition item, UnlockState unlockState, GameObject buttonInstance, StringBuilder sb,
        out Sprite sprite, out bool canBePlanted, out bool isNew, out bool isQuest)
    {
        canBePlanted = unlockState == UnlockState.Unlocked;
        sprite = SpriteLibrary.GetSprite(item.SpriteId);
        if (canBePlanted)
        {
            canBePlanted = canBePlanted && StageScript.Instance.FarmData.CanBuy(StageScript.Instance.LocalPlayer, item, out _);
            item.InteractionPrice.ToString(sb, false);
        }
        else if (unlockState == UnlockState.Locked_Level)
        {
            sb.AppendNumber(item.MinLevel);
            sb.Append(Localization.GetSnippet("{Level}"));
        }
        else
        {
            sb.Append(Localization.GetSnippet("{Locked}"));
        }

        // A recipe counts as new until SetSelectedItem marks it as visited.
        isNew = !StageScript.Instance.FarmData.IsItemVisited(item);
        isQuest = false;
    }

    protected virtual void SetCurrentItem(RecipeDefinition shopItem)
    {
        currentItem = shopItem;
    }

    /// <summary>
    /// Only unlocked recipes are marked as visited, so a locked recipe keeps its "new" state until
    /// it is unlocked and then selected.
    /// </summary>
    protected void SetSelectedItem(RecipeDefinition shopItem)
    {
        SetCurrentItem(shopItem);
        if (shopItem != null)
        {
            UnlockState unlockState = StageScript.Instance.FarmData.IsUnlocked(shopItem);
            if (unlockState == UnlockState.Unlocked) StageScript.Instance.FarmData.SetVisitedItem(shopItem);
        }
    }

    /// <summary>
    /// Creates the preview scene once and looks up its children named "Camera" and "CameraTarget".
    /// The camera renders into PreviewTexture, which is where the panel shows the model.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        detailValues = new StringBuilder();

        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();

        GameObject newItemPreviewPanel = LoadPreviewPanelGameObject();
        itemPreviewPanel = new ItemPreviewPanel
        {
            gameObject = newItemPreviewPanel,
            camera = SceneUtils.GetChild(newItemPreviewPanel, "Camera").GetComponent<OrbitCamera>()
        };
        itemPreviewPanel.camera.GetComponent<Camera>().targetTexture = PreviewTexture;
        itemPreviewPanel.cameraTarget = SceneUtils.GetChild(newItemPreviewPanel, "CameraTarget").transform;
    }

    /// <summary>
    /// Subclasses can override this to supply a different preview scene. This one is placed 10
    /// units above and 10 units in front of the player along world axes, which keeps it apart from
    /// the geometry around the player.
    /// </summary>
    protected virtual GameObject LoadPreviewPanelGameObject()
    {
        GameObject prefab = ShopManager.LoadResourceGameObject("base", "ItemPreviewHouse");
        GameObject newItemPanel = Instantiate(prefab);
        newItemPanel.transform.position = StageScript.Instance.Player.transform.position + new Vector3(0, 10, 10);
        return newItemPanel;
    }

    /// <summary>
    /// Takes PreviewTexture off the camera and turns the camera off before destroying the preview
    /// scene, so the shared render texture is no longer drawn into.
    /// </summary>
    private void OnDestroy()
    {
        if (itemPreviewPanel.gameObject != null)
        {
            Camera previewCam = itemPreviewPanel.gameObject.GetComponentInChildren<Camera>(true);
            if (previewCam != null)
            {
                previewCam.enabled = false;
                previewCam.targetTexture = null;
            }
            Destroy(itemPreviewPanel.gameObject);
        }
    }

    /// <summary>
    /// The preview scene is switched on and off together with the panel, so its camera only renders
    /// while the panel is visible.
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

    public override void Start()
    {
        base.Start();
        refreshItems();
    }

    /// <summary>
    /// If the tool refuses the recipe, a message box with the localized reason is shown and the
    /// panel stays open. Otherwise the recipe is recorded as selected. The recipe start and player
    /// resume are queued for the end of the frame, and the panel is then closed through the base
    /// ActionBack without a second resume.
    /// </summary>
    protected virtual void SelectItem(RecipeDefinition item)
    {
        bool canSelect = CanBuy(item, out FailedActionReason failedReason);

        if (!canSelect)
        {
            PanelManager.Instance.ShowMessageBox(
                Localization.Get("CantSelectItem"),
                string.Format(Localization.Get("CantSelectItem_Text"), FarmHelper.Localize(failedReason)));
            return;
        }

        SetSelectedItem(item);

        StartCoroutine(Lorrevia.Utils.Coroutines.DelayUntilEndOfFrame(() =>
        {
            player.StartRecipe(tool, item);
            player.Resume();
        }));

        base.ActionBack();
    }

    /// <summary>
    /// Lets a submit input act like a click by invoking onClick on the Button the EventSystem has
    /// selected; any other selected object is ignored.
    /// </summary>
    public void ActionSelect()
    {
        if (EventSystem.current == null) return;
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            var button = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Rebuilds the whole list. It hides the buttons for the fade-in, clears the detail text and
    /// model, destroys the old buttons, and creates new ones in sorted order. Recipes locked by
    /// DLC, event or secret get no button at all, while level-locked ones are shown in a disabled
    /// state. A null entry ends the listing, so no recipe after it is shown. If no button is
    /// created, nothing is selected and the preview stays empty.
    /// </summary>
    protected void refreshItems()
    {
        ButtonRoot.alpha = 0;
        lastRefreshTime = Time.time;

        clearItemPreviewPanel();

        ButtonRoot.gameObject.DestroyChildren(false);

        List<RecipeDefinition> itemList = new List<RecipeDefinition>(GetItemEnum(tool.Definition.ToolType));

        Sort(itemList);

        bool first = true;
        List<Button> buttons = new List<Button>(10);
        StringBuilder sb = new StringBuilder();
        KeyValuePair<Button, RecipeDefinition>? selectedButton = null;

        foreach (var item in itemList)
        {
            sb.Length = 0;

            if (item == null) break;

            UnlockState unlockState = StageScript.Instance.FarmData.IsUnlocked(item);
            switch (unlockState)
            {
                case UnlockState.Locked_DLC:
                case UnlockState.Locked_Event:
                case UnlockState.Locked_Secret:
                    continue;
            }

            bool isNew, isQuest;
            GameObject buttonInstance = Instantiate(ButtonPrefab, ButtonRoot.transform);
            var newButton = buttonInstance.GetComponent<Button>();

            // The first listed button is the default selection; the check below overrides it when
            // the previously chosen recipe is still in the list.
            if (first)
            {
                selectedButton = new KeyValuePair<Button, RecipeDefinition>(newButton, item);
                first = false;
            }

            GetButtonData(item, unlockState, buttonInstance, sb, out Sprite iconSprite, out bool canBePlanted, out isNew, out isQuest);
            if (!canBePlanted)
            {
                // Setting the normal trigger to "Disabled" makes the button animator go back to
                // the disabled look, not the normal one, after it is highlighted and then left.
                buttonInstance.GetComponent<Button>().animationTriggers.normalTrigger = "Disabled";
                buttonInstance.GetComponent<Animator>().ResetTrigger("Normal");
                buttonInstance.GetComponent<Animator>().SetTrigger("Disabled");
            }

            if (item == currentItem) selectedButton = new KeyValuePair<Button, RecipeDefinition>(newButton, item);

            SetupShopButton(buttonInstance, sb, iconSprite, unlockState, canBePlanted, isNew, isQuest);

            newButton.onClick.AddListener(() => SelectItem(item));

            buttons.Add(newButton);

            // Each change of selection hides the "new" badge on recipes that are new and not quest
            // items, records the selection, and restarts the 0.15 s delayed preview. Moving
            // quickly through the list therefore builds only the model the cursor stops on.
            UISelectionNotifier naviResponse = newButton.gameObject.AddComponent<UISelectionNotifier>();
            naviResponse.OnSelection += () =>
            {
                if (isNew && !isQuest) SelectShopButton(buttonInstance);
                SetSelectedItem(item);
                if (itemPreviewCoroutine != null) StopCoroutine(itemPreviewCoroutine);
                itemPreviewCoroutine = StartCoroutine(setItemPreviewDelayed(item));
            };
        }

        // The first preview after a refresh is built at once, without the delay used when the
        // selection changes.
        if (selectedButton != null)
        {
            selectedButton.Value.Key.Select();
            setItemPreviewPanel(selectedButton.Value.Value);
        }
        centerOnSelectedRef.SetWidgets(buttons.ToArray());
    }

    /// <summary>
    /// Hides the child image whose name ends in "IconNew"; it does nothing if the button has no
    /// such image.
    /// </summary>
    public static void SelectShopButton(GameObject buttonInstance)
    {
        Image iconImage = buttonInstance.GetComponentInChildWithSuffix<Image>("IconNew");
        if (iconImage != null)
        {
            iconImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Applies the data from GetButtonData to a button instance. A locked recipe never shows the
    /// "new" badge, and the quest sprite takes priority over the new sprite. Empty text hides both
    /// the cost label and its background. Icon tint: unlocked and affordable is opaque white,
    /// locked and not plantable is 40% black, and the remaining cases are 40% white. From
    /// refreshItems, 40% white means unlocked but not affordable, because GetButtonData sets
    /// canBePlanted to false for every locked recipe.
    /// </summary>
    public static void SetupShopButton(GameObject buttonInstance, StringBuilder text, Sprite icon,
        UnlockState unlockState = UnlockState.Unlocked, bool canBePlanted = true, bool isNew = false, bool isQuest = false)
    {
        var costLabel = buttonInstance.GetComponentInChildren<TMPro.TextMeshProUGUI>();
        var iconImage = buttonInstance.GetComponentInChildWithSuffix<Image>("Icon");
        var dlcOverlayImage = buttonInstance.GetComponentInChildWithSuffix<Image>("OverlayDLC");
        var eventOverlayImage = buttonInstance.GetComponentInChildWithSuffix<Image>("OverlayEvent");
        var iconNewImage = buttonInstance.GetComponentInChildWithSuffix<Image>("IconNew");
        var priceBackgroundImage = costLabel.transform.parent.GetComponent<Image>();

        bool isUnlocked = unlockState == UnlockState.Unlocked;

        iconImage.sprite = icon;
        isNew = isNew && isUnlocked;

        if (iconNewImage != null)
        {
            iconNewImage.gameObject.SetActive(isNew || isQuest);
            if (isQuest) iconNewImage.sprite = SpriteLibrary.GetSprite("QuestItem");
            else if (isNew) iconNewImage.sprite = SpriteLibrary.GetSprite("NewItem");
        }

        if (dlcOverlayImage != null) dlcOverlayImage.enabled = false;
        if (eventOverlayImage != null) eventOverlayImage.enabled = false;

        if (text.Length > 0)
        {
            costLabel.SetText(text);

            // When the label is shown for a recipe that cannot be bought, the price background is
            // made fully opaque.
            if (!canBePlanted || !isUnlocked)
            {
                var priceBackgroundColor = priceBackgroundImage.color;
                priceBackgroundColor.a = 1f;
                priceBackgroundImage.color = priceBackgroundColor;
            }
        }
        else
        {
            costLabel.enabled = false;
            priceBackgroundImage.enabled = false;
        }

        Color newColor;
        if (isUnlocked && canBePlanted) newColor = new Color(1f, 1f, 1f, 1f);
        else if (!isUnlocked && !canBePlanted) newColor = new Color(0f, 0f, 0f, 0.4f);
        else newColor = new Color(1f, 1f, 1f, 0.4f);

        iconImage.color = newColor;
    }

    void Sort(List<RecipeDefinition> itemList)
    {
        itemList.Sort(CompareShopItems);
    }

    /// <summary>
    /// Sort order: first by UnlockState enum order, then recipes that can be started before those
    /// that cannot, then by CompareShopItemsBySortIndex, and finally by Id so the order is fully
    /// decided. The reference check lets an item compare equal to itself without any FarmData
    /// lookups.
    /// </summary>
    int CompareShopItems(RecipeDefinition t1, RecipeDefinition t2)
    {
        if (t1 == t2) return 0;

        UnlockState unlockState1 = StageScript.Instance.FarmData.IsUnlocked(t1);
        UnlockState unlockState2 = StageScript.Instance.FarmData.IsUnlocked(t2);
        if (unlockState1 != unlockState2) return unlockState1.CompareTo(unlockState2);

        int diff = CompareShopItemsAvailable(t1, t2);
        if (diff != 0) return diff;

        return t1.Id.CompareTo(t2.Id);
    }

    protected virtual int CompareShopItemsAvailable(RecipeDefinition t1, RecipeDefinition t2)
    {
        bool canBuy1 = CanBuy(t1, out _);
        bool canBuy2 = CanBuy(t2, out _);
        // Reversed operands put startable recipes first. Example: canBuy1 true and canBuy2 false
        // gives false.CompareTo(true) = -1, so t1 sorts before t2.
        if (canBuy1 != canBuy2) return canBuy2.CompareTo(canBuy1);

        return CompareShopItemsBySortIndex(t1, t2);
    }

    /// <summary>
    /// Event items come before all others, event rewards after all others, and the rest go by
    /// ascending SortIndex. When all three match, 0 is returned and the Id check in
    /// CompareShopItems decides.
    /// </summary>
    protected int CompareShopItemsBySortIndex<T>(T t1, T t2) where T : RecipeDefinition
    {
        if (t1.IsEventItem != t2.IsEventItem) return t1.IsEventItem ? -1 : 1;
        if (t1.IsEventReward != t2.IsEventReward) return t1.IsEventReward ? 1 : -1;
        if (t1.SortIndex != t2.SortIndex) return t1.SortIndex.CompareTo(t2.SortIndex);

        return 0;
    }

    /// <summary>
    /// The player resume is queued for the end of the frame; the panel is closed right away by the
    /// base ActionBack.
    /// </summary>
    public override void ActionBack()
    {
        StartCoroutine(Lorrevia.Utils.Coroutines.DelayUntilEndOfFrame(() => player.Resume()));
        base.ActionBack();
    }

    private void clearItemPreviewPanel()
    {
        DetailValuesLabel.text = string.Empty;
        Destroy(itemPreviewPanel.previewGO);
    }

    /// <summary>
    /// Adds a left-aligned description line in a fixed colour to detailValues; it is only shown
    /// once the buffer is passed to a label.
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
    /// The field is cleared before the preview is built, so a later selection does not try to stop
    /// a coroutine that has already finished.
    /// </summary>
    IEnumerator setItemPreviewDelayed(RecipeDefinition item)
    {
        yield return new WaitForSeconds(0.15f);
        itemPreviewCoroutine = null;
        setItemPreviewPanel(item);
    }

    /// <summary>
    /// Fills the name, level ring and detail text for a recipe, then rebuilds the 3D model. Here
    /// "unlocked" first means "not level-locked". A recipe in any other state gets the full detail
    /// rows, while a level-locked one gets only its requirements. Each row puts the label on the
    /// left, then uses a 1px line height and a newline to put the value right-aligned on the same
    /// visual line. The 39px line height then restores normal spacing before the next row.
    /// </summary>
    protected void setItemPreviewPanel(RecipeDefinition item)
    {
        UnlockState unlockState = StageScript.Instance.FarmData.IsUnlocked(item);
        bool unlocked = unlockState != UnlockState.Locked_ItemLevel && unlockState != UnlockState.Locked_Level;
        SelectedNameLabel.text = unlocked ? Localization.Get(item.FullId) : Localization.Get("LockedItemName");
        SelectedLevelProgress.enabled = true;
        uint itemLevel = StageScript.Instance.FarmData.GetRecipeLevel(item);
        SelectedLevelProgress.value = StageScript.Instance.FarmData.GetRecipeLevelProgress(item);
        SelectedLevelProgress.Label.text = itemLevel.ToString();

        FailedActionReason failedReason = FailedActionReason.None;
        detailValues.Length = 0;

        // 1.   Malus, if item not unlocked.
        if (!unlocked)
        {
            // required level
            ShowItemLockedText(item);
        }
        else
        {
            // 2.   Price
            unlocked = StageScript.Instance.FarmData.CanPay(item.InteractionPrice, out failedReason);

            // Interactions
            detailValues.Append("<align=left>");
            detailValues.Append(Localization.Get("Steps"));
            detailValues.Append("<line-height=1px>\n<align=right>");
            detailValues.AppendNumber(item.NumberOfInteractions);
            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();

            // Step Price
            detailValues.Append("<align=left>");
            if (!unlocked) detailValues.Append(DetailRedTag);
            detailValues.Append(Localization.Get("Step Price"));
            if (!unlocked) detailValues.Append("</color>");
            detailValues.Append("<line-height=1px>\n<align=right>");
            FarmHelper.FormatWinnings(item.InteractionPrice, 0, detailValues);
            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();

            // 3.   required Resources
            if (item.InteractionResources.Count > 0)
            {
                // Overwrites the price result, so the resources row turns red only for missing
                // resources, and the price row has already been written using its own result.
                unlocked = StageScript.Instance.FarmData.HasResources(item.InteractionResources, out failedReason);
                detailValues.Append("<align=left>");
                if (!unlocked) detailValues.Append(DetailRedTag);
                detailValues.Append(Localization.Get("Step Resources"));
                if (!unlocked) detailValues.Append("</color>");
                detailValues.Append("<line-height=1px>\n<align=right>");
                for (int i = 0; i < item.InteractionResources.Count; i++)
                {
                    item.InteractionResources[i].ToString(detailValues, false);
                    // Resource entries are separated by single spaces, with no space after the
                    // last one.
                    if (i < item.InteractionResources.Count - 1) detailValues.Append(' ');
                }
                detailValues.Append("<line-height=39px>");
                detailValues.AppendLine();
            }

            // 4.   Interaction Interval
            detailValues.Append("<align=left>");
            detailValues.Append(Localization.Get("Step Duration"));
            detailValues.Append("<line-height=1px>\n<align=right>");
            FarmHelper.FormatTime(item.InteractionInterval, detailValues);
            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();

            // 5.   Rewards
            detailValues.Append("<align=left>");
            detailValues.Append(Localization.Get("Reward Money"));
            detailValues.Append("<line-height=1px>\n<align=right>");
            FarmHelper.FormatWinnings(item.RewardMoney, item.RewardXp, detailValues);
            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();

            // Reward Resources

            if (item.RewardResources.Count > 0)
            {
                detailValues.Append("<align=left>");
                detailValues.Append(Localization.Get("Reward Resources"));
                detailValues.Append("<line-height=1px>\n<align=right>");
                for (int i = 0; i < item.RewardResources.Count; i++)
                {
                    item.RewardResources[i].ToString(detailValues, false);
                    if (i < item.RewardResources.Count - 1) detailValues.Append(' ');
                }

                detailValues.Append("<line-height=39px>");
                detailValues.AppendLine();
            }
           
        }

        // Set label
        FarmHelper.SetLabelText(DetailValuesLabel, detailValues);
        Update3DPreview(item);
    }

    public override void Update()
    {
        base.Update();

        // While the panel can be used, the shop input or a right mouse click closes it the same
        // way the back action does.
        if (Interactable)
        {
            if (StageScript.Instance.LocalPlayer.Input.Shop || Input.GetMouseButtonDown(1))
            {
                ActionBack();
            }
        }

        // animate in buttons after refresh
        ButtonRoot.alpha = Mathf.Lerp(0f, 1f, Mathf.Clamp01((Time.time - lastRefreshTime) / 0.05f));
    }

    /// <summary>
    /// Writes the required player level, in red while the player's level is below it. Then it
    /// writes one row for each recipe-level requirement, with the other recipe's required level on
    /// the right. A requirement that is not yet met is drawn in red. If that recipe is unlocked,
    /// its current level follows in brackets. For example, a requirement of level 3 against current
    /// level 1 shows the name in red, then "(1" plus the level snippet plus ")", with 3 on the
    /// right. Locked recipes in the list show the locked name.
    /// </summary>
    protected void ShowItemLockedText(RecipeDefinition item)
    {
        detailValues.Append("<align=left>");
        if (StageScript.Instance.FarmData.Experience.Level < item.MinLevel) detailValues.Append(DetailRedTag);
        detailValues.Append(Localization.Get("Required Level"));
        if (StageScript.Instance.FarmData.Experience.Level < item.MinLevel) detailValues.Append("</color>");
        detailValues.Append("<line-height=1px>\n<align=right>");
        detailValues.AppendNumber(item.MinLevel);
        detailValues.Append(Localization.GetSnippet("{Level}"));
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();
        if (item.RecipeLevelRequirements != null && item.RecipeLevelRequirements.Count > 0)
        {
            foreach (var itemLevelRequirement in item.RecipeLevelRequirements)
            {
                detailValues.Append("<align=left>");
                uint currentItemLevel = StageScript.Instance.FarmData.GetRecipeLevel(itemLevelRequirement.Item);
                bool notFullfilled = currentItemLevel < itemLevelRequirement.Level;
                if (notFullfilled) detailValues.Append(DetailRedTag);
                UnlockState unlockState = StageScript.Instance.FarmData.IsUnlocked(itemLevelRequirement.Item);
                detailValues.Append(Localization.Get(unlockState == UnlockState.Unlocked ? itemLevelRequirement.Item.FullId : "LockedItemName"));
                if (notFullfilled)
                {
                    detailValues.Append("</color>");
                    if (unlockState == UnlockState.Unlocked)
                    {
                        detailValues.Append("(");
                        detailValues.AppendNumber(currentItemLevel);
                        detailValues.Append(Localization.GetSnippet("{Level}"));
                        detailValues.Append(")");
                    }
                }
                detailValues.Append("<line-height=1px>\n<align=right>");
                detailValues.AppendNumber(itemLevelRequirement.Level);
                detailValues.Append(Localization.GetSnippet("{Level}"));
                detailValues.Append("<line-height=39px>");
                detailValues.AppendLine();
            }
        }
    }

    /// <summary>
    /// Replaces the model with a new instance of the recipe's preview prefab, or of its last
    /// PrefabStages entry when there is no preview prefab. Particles, lights and sounds in the copy
    /// are stopped so the preview does not show or play them. Because a new instance is made on
    /// every call, settings from the previous recipe, such as the painting rotation, do not carry
    /// over.
    /// </summary>
    private void Update3DPreview(RecipeDefinition houseItem)
    {
        var resources = ShopManager.GetResources(houseItem);

        GameObject selectedPrefab = resources.PreviewPrefab != null ? resources.PreviewPrefab : resources.PrefabStages[resources.PrefabStages.Length - 1]; 

        Destroy(itemPreviewPanel.previewGO);

        itemPreviewPanel.previewGO = Instantiate(selectedPrefab);
        ParticleSystem[] particleSystems = itemPreviewPanel.previewGO.GetComponentsInChildren<ParticleSystem>();
        foreach (var particleSystem in particleSystems)
            particleSystem.Stop();

        Light[] lights = itemPreviewPanel.previewGO.GetComponentsInChildren<Light>();
        foreach (var light in lights)
            light.enabled = false;

        AudioSource[] audioSources = itemPreviewPanel.previewGO.GetComponentsInChildren<AudioSource>();
        foreach (var audioSource in audioSources)
        {
            audioSource.Stop();
            audioSource.volume = 0;
        }
            
        //check locked
        UnlockState unlockState = StageScript.Instance.FarmData.IsUnlocked(houseItem);
        bool locked = unlockState == UnlockState.Locked_Level || unlockState == UnlockState.Locked_ItemLevel;
        // Level-locked recipes swap every material for a new copy of LockedMaterial that keeps the
        // original _MainTex texture. Renderer.materials returns a copy of the array, so the edited
        // array must be assigned back to take effect.
        if (locked)
        {
            var mainTex = Shader.PropertyToID("_MainTex"); //meshRenderer.materials[i].HasProperty("_MainTex") says false not sure why
            var meshRenderers = itemPreviewPanel.previewGO.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                var materials = meshRenderer.materials;
                for (int i = 0; i < materials.Length; i++)
                {
                    Material newMat = new Material(LockedMaterial);
                    if (materials[i].HasProperty(mainTex))
                    {
                        Texture albedo = materials[i].GetTexture(mainTex);
                        if (albedo == null)
                        {
                            Debug.LogWarning("Albedo is null!");
                        }
                        newMat.SetTexture(mainTex, albedo);
                    }
                    materials[i] = newMat;
                }
                meshRenderer.materials = materials;
            }

            var skinnedMeshRenderers = itemPreviewPanel.previewGO.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer skinnedmeshRenderer in skinnedMeshRenderers)
            {
                var materials = skinnedmeshRenderer.materials;
                for (int i = 0; i < materials.Length; i++)
                {
                    Material newMat = new Material(LockedMaterial);
                    if (materials[i].HasProperty(mainTex))
                    {
                        Texture albedo = materials[i].GetTexture(mainTex);
                        if (albedo == null)
                        {
                            Debug.LogWarning("Albedo is null!");
                        }
                        newMat.SetTexture(mainTex, albedo);
                    }
                    materials[i] = newMat;
                }
                skinnedmeshRenderer.materials = materials;
            }
        }

        // The model gets the layer of the camera target and is placed under the preview scene, so
        // it is drawn with the rest of the preview.
        SceneUtils.SetLayerRecursive(itemPreviewPanel.previewGO, itemPreviewPanel.cameraTarget.gameObject.layer);
        itemPreviewPanel.previewGO.transform.SetParent(itemPreviewPanel.gameObject.transform);
        itemPreviewPanel.previewGO.transform.localPosition = Vector3.zero;

        GameObject tableObject = SceneUtils.GetChildWithSuffix(itemPreviewPanel.gameObject, "Table", true);
        GameObject easelObject = SceneUtils.GetChildWithSuffix(itemPreviewPanel.gameObject, "Easel", true);
        GameObject cookingPlateObject = SceneUtils.GetChildWithSuffix(itemPreviewPanel.gameObject, "Cooker", true);

        // All three props are hidden first, and the switch below shows only the one that fits the
        // recipe type.
        tableObject.SetActive(false);
        easelObject.SetActive(false);
        cookingPlateObject.SetActive(false);

        itemPreviewPanel.previewGO.transform.localPosition = new Vector3(0, 0.5f, 0);
        itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 0.8f, 0);

        // Works out to about 1.414 × 0.5 + 1 ≈ 1.71 units from the target.
        itemPreviewPanel.camera.Distance = Vector2.one.magnitude * (0.5f) * 1 + 1;
        itemPreviewPanel.camera.Pitch = 9;

        switch (houseItem.RecipeType)
        {
            case RecipeTypes.Food:
                cookingPlateObject.SetActive(true);
                itemPreviewPanel.previewGO.transform.localPosition = new Vector3(0, 0.726f, -0.06f);
                itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 0.9f, 0);
                break;
            case RecipeTypes.Paintings:
                // The painting is raised and set on the easel, turned 180° and tilted back
                // slightly.
                itemPreviewPanel.previewGO.transform.localPosition = new Vector3(0, 0.942f, 0.238f);
                itemPreviewPanel.previewGO.transform.localRotation = Quaternion.Euler(-6.43f, 180, 0);
                easelObject.SetActive(true);
                break;
            case RecipeTypes.Songs:
                tableObject.SetActive(true);
                break;
            default:
                tableObject.SetActive(true);
                break;
        }

        // When the player is standing in a house room, the preview floor, wall and ceiling take
        // that room's materials. Otherwise they keep whatever they last had.
        if (StageScript.Instance.LocalPlayer.IsInHouse && StageScript.Instance.LocalPlayer.CurrentHouseTile != null)
        {
            //update room preview
            var room = StageScript.Instance.LocalPlayer.CurrentHouseTile.Room;
            var floorResDef = ShopManager.GetResources<HouseRoomFloorResourceDefinition>(room.Floor);
            var wallResDef = ShopManager.GetResources<HouseRoomWallResourceDefinition>(room.Wall);

            var floorMesh = SceneUtils.GetComponentInChildrenWithSuffix<MeshRenderer>(itemPreviewPanel.gameObject, "Floor");
            var wallMesh = SceneUtils.GetComponentInChildrenWithSuffix<MeshRenderer>(itemPreviewPanel.gameObject, "Wall");
            var ceilingMesh = SceneUtils.GetComponentInChildrenWithSuffix<MeshRenderer>(itemPreviewPanel.gameObject, "Ceiling");

            floorMesh.material = floorResDef.FloorMaterial;
            wallMesh.material = wallResDef.WallMaterial;
            ceilingMesh.material = wallResDef.CeilingMaterial;
        }
    }
}
