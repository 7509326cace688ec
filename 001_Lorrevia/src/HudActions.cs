/*
 * Keeps the farm HUD's action buttons in step with what the local player can do. Awake finds the
 * main icon and the secondary button panels by child-name suffix. Start hooks the local player's
 * events, which play sounds and button animations. Update polls the player's available action;
 * when it or the player's tile changes, or a quarter second has passed, it picks the main icon
 * through a cached atlas lookup, works out which secondary buttons to show, and sizes the grid
 * layout to the number of active children. Update uses the panels that Awake resolved without
 * checking them for null.
 */
using System.Collections.Generic;
using Logic.Farm;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

public class HudActions : MonoBehaviour
{
    /// <summary>
    /// Every main-action icon comes from this atlas, and GetSpriteAtlas reads it only when a name
    /// is not yet cached.
    /// </summary>
    public SpriteAtlas ActionsAtlas;

    [Header("Sound Effects")]
    public ClipGroup PlacementStartSfx;
    public ClipGroup PlacementEndSfx;
    public ClipGroup ActionSfx;
    public ClipGroup ActionDeniedSfx;

    /// <summary>
    /// Awake uses each of these tags as a child-name suffix to find its panel, so a tag and the
    /// child's name in the HUD hierarchy must change together.
    /// </summary>
    [Header("Main Action")]
    public string MainActionPanelTag = "Main";
    private          RectTransform mainActionPanel;

    [Header("Secondary Actions")]
    public string          CancelPanelTag = "Cancel";
    public string          RecyclePanelTag = "Recycle";
    private                RectTransform cancelPanel;
    private                RectTransform removePanel;
    public string          MovePanelTag = "Move";
    public string          RotatePanelTag = "Rotate";
    public string          ShopPanelTag = "Shop";
    public string          VehiclePanelTag = "Vehicle";
    private                RectTransform movePanel;
    private                RectTransform rotatePanel;
    private                RectTransform shopPanel;
    private                RectTransform vehiclePanel;


    /// <summary>
    /// Starts at the Count value so the first Update sees a different action and rebuilds the
    /// panels, unless the player reports Count itself.
    /// </summary>
    private PlayerAvailableAction lastAction = PlayerAvailableAction.Count;
    /// <summary>
    /// Compared with the player's CurrentTileId in Update, so moving to another tile forces a
    /// rebuild even when the action stays the same.
    /// </summary>
    private FarmTileId            lastTileId = new FarmTileId();

    private GridLayoutGroup       layout;
    private Image                 mainIcon;

    /// <summary>
    /// True when the last control state was Moving or Planting, so placement sounds play only when
    /// that state is entered or left.
    /// </summary>
    private bool wasPlanting;

    /// <summary>
    /// Sprites already looked up, keyed by the names passed to GetSpriteAtlas.
    /// </summary>
    private Dictionary<string, Sprite> spriteAtlas = new Dictionary<string, Sprite>(10);
    
    /// <summary>
    /// Time.time of the last rebuild; Update also rebuilds once this is more than 0.25 seconds old.
    /// </summary>
    private float lastUpdate;

    public HudActions()
    {
    }

    /// <summary>
    /// Looks up the atlas only on the first request for a name. The result is stored even when it
    /// is null, so later calls for a name the atlas lacks return the cached null without asking
    /// again.
    /// </summary>
    Sprite GetSpriteAtlas(string name)
    {
        Sprite sprite;
        if (!this.spriteAtlas.TryGetValue(name, out sprite))
        {
            sprite = this.ActionsAtlas.GetSprite(name);
            this.spriteAtlas[name] = sprite;
        }
        return sprite;

    }
    /// <summary>
    /// The icon is searched only under the main panel, while every other panel is searched under
    /// the whole HUD object.
    /// </summary>
    private void Awake()
    {
        this.mainActionPanel = SceneUtils.GetComponentInChildWithSuffix<RectTransform>(this.gameObject, MainActionPanelTag);
        this.mainIcon= SceneUtils.GetComponentInChildWithSuffix<Image>(this.mainActionPanel.gameObject, "Icon");
        this.cancelPanel = SceneUtils.GetComponentInChildWithSuffix<RectTransform>(this.gameObject, CancelPanelTag);
        this.removePanel = SceneUtils.GetComponentInChildWithSuffix<RectTransform>(this.gameObject, RecyclePanelTag);
        this.movePanel = SceneUtils.GetComponentInChildWithSuffix<RectTransform>(this.gameObject, MovePanelTag);
        this.rotatePanel = SceneUtils.GetComponentInChildWithSuffix<RectTransform>(this.gameObject, RotatePanelTag);
        this.shopPanel = SceneUtils.GetComponentInChildWithSuffix<RectTransform>(this.gameObject, ShopPanelTag);
        this.vehiclePanel = SceneUtils.GetComponentInChildWithSuffix<RectTransform>(this.gameObject, VehiclePanelTag);
        // GetComponentInParent also checks the cancel panel itself, so the grid may sit on that
        // panel or on any ancestor of it.
        this.layout = cancelPanel.GetComponentInParent<GridLayoutGroup>();

    }

    /// <summary>
    /// StageScript.Instance and its LocalPlayer must already exist when this runs, because neither
    /// is checked for null.
    /// </summary>
    private void Start()
    {
        StageScript.Instance.LocalPlayer.OnVehicleStateChanged    += LocalPlayer_OnVehicleStateChanged;
        StageScript.Instance.LocalPlayer.OnStartWork              += LocalPlayer_OnStartWork;
        StageScript.Instance.LocalPlayer.OnFailedAction           += LocalPlayer_OnFailedAction;
        StageScript.Instance.LocalPlayer.OnControlStateChanged    += LocalPlayer_OnControlStateChanged;
        StageScript.Instance.LocalPlayer.OnAddMovingItem += LocalPlayer_OnAddMovingItem;


    }

    /// <summary>
    /// Plays the action sound only when the move list holds more than one item, so the first item
    /// picked up is silent and each added one after it is not.
    /// </summary>
    private void LocalPlayer_OnAddMovingItem()
    {
        if (StageScript.Instance.LocalPlayer.MoveItems.Count > 1)
        {
            if (ActionSfx != null)
                SceneUtils.PlaySound(ActionSfx, 0.5f);
        }
    }

    /// <summary>
    /// A None reason plays nothing, and so does a missing denied clip.
    /// </summary>
    private void LocalPlayer_OnFailedAction(FailedActionReason reason)
    {
        if (this.ActionDeniedSfx != null && reason != FailedActionReason.None)
            SceneUtils.PlaySound(this.ActionDeniedSfx, 0);
    }

    /// <summary>
    /// Moving and Planting both count as placement. For example, a change from Moving to Planting
    /// plays nothing, while a change from Planting to any other state plays the end clip.
    /// </summary>
    private void LocalPlayer_OnControlStateChanged(LocalPlayerScript.ControlStates state)
    {
        bool isPlanting = state == LocalPlayerScript.ControlStates.Moving || state == LocalPlayerScript.ControlStates.Planting;
        if (this.wasPlanting != isPlanting)
        {
            if (isPlanting)
                SceneUtils.PlaySound(this.PlacementStartSfx, 0);
            else
                SceneUtils.PlaySound(this.PlacementEndSfx, 0);
        }
        this.wasPlanting = isPlanting;
    }



    /// <summary>
    /// The click plays for every work type, but only the types handled below also animate a button.
    /// </summary>
    private void LocalPlayer_OnStartWork(PlayerScript player)
    {
        if (ActionSfx != null)
            SceneUtils.PlaySound(ActionSfx, 0.5f);

        // Plowing, placing, refilling and harvesting animate the main button, recycling animates
        // the remove button, and any other work type animates nothing.
        switch (player.WorkState.WorkType)
        {
        case WorkType.Plow:
        case WorkType.Place:
        case WorkType.Refill:
        case WorkType.Harvest:
            if (mainActionPanel != null)
            {
                var anim = mainActionPanel.GetComponentInChildren<Animation>();
                if (anim != null)
                    anim.Play();
            }
            break;
        case WorkType.Recycle:
            if (removePanel != null)
            {
                var anim = removePanel.GetComponentInChildren<Animation>();
                if (anim != null)
                    anim.Play();
            }
            break;
        }
    }

    /// <summary>
    /// The vehicle button animates whenever the state changes, whichever way it changes.
    /// </summary>
    private void LocalPlayer_OnVehicleStateChanged(PlayerScript player)
    {
            if (this.vehiclePanel != null)
            {
                var anim = vehiclePanel.GetComponentInChildren<Animation>();
                if (anim != null)
                    anim.Play();
            }
        if (ActionSfx != null)
            SceneUtils.PlaySound(ActionSfx, 0.0f);
    }

    /// <summary>
    /// True only for decorations, buildings, internal buildings, houses and fences, which decides
    /// whether the rotate button is offered for farm items.
    /// </summary>
    public bool CanBeRotated(ShopItemType category)
    {
        return category == ShopItemType.Decoration  ||
               category == ShopItemType.Building    ||
               category == ShopItemType.InternalBuilding ||
               category == ShopItemType.House       ||
               category == ShopItemType.Fence;
    }
    /// <summary>
    /// Does nothing until the stage, its farm data, the local player, the main icon and the layout
    /// all exist. Because of those early returns, lastAction and lastTileId are updated only on
    /// frames that get past all of them.
    /// </summary>
    private void Update()
    {
        if (!BaseStageScript.HasInstance)
            return;

        LocalPlayerScript localPlayer = StageScript.Instance.LocalPlayer;
        if (StageScript.Instance.FarmData == null)
            return;

        if (localPlayer == null)
            return;

        var availableAction = localPlayer.AvailableAction;
        if (mainIcon == null)
            return;

        if (layout == null)
            return;

        // Rebuilds when the action or tile changes, or after 0.25 seconds. For example, a last
        // rebuild at 10.0 with the action unchanged means the next one comes on the first frame
        // after 10.25.
        if (availableAction != lastAction || localPlayer.CurrentTileId != lastTileId || Time.time - lastUpdate > 0.25f)
        {
            lastUpdate = Time.time;

            // Starts from these defaults: remove, move and shop shown, cancel and rotate hidden,
            // and vehicle following CanSwitchVehicle. The action-specific cases below then change
            // them.
            bool showCancel = false;
            bool showRemove = true;
            bool showMove = true;
            bool showShop = true;
            bool showVehicle = localPlayer.CanSwitchVehicle;
            bool showRotate = false;

            // Several actions share one sprite, such as Refuel, SellResources and BuyResources. An
            // action with no case here keeps the icon from the previous rebuild.
            switch (availableAction)
            {
                case PlayerAvailableAction.Water:
                case PlayerAvailableAction.WaterDenied:         this.mainIcon.sprite = GetSpriteAtlas("ActionWater"); break;
                case PlayerAvailableAction.Shop:                this.mainIcon.sprite = GetSpriteAtlas("ActionShop");  break;
                case PlayerAvailableAction.Plow:
                case PlayerAvailableAction.PlowDenied:          this.mainIcon.sprite = GetSpriteAtlas("ActionPlow"); break;
                case PlayerAvailableAction.FeedDenied:          this.mainIcon.sprite = GetSpriteAtlas("ActionFeedDenied"); break;
                case PlayerAvailableAction.Feed:                this.mainIcon.sprite = GetSpriteAtlas("ActionFeed"); break;
                case PlayerAvailableAction.HarvestDenied:       this.mainIcon.sprite = GetSpriteAtlas("ActionHarvestDenied"); break;
                case PlayerAvailableAction.Harvest:             this.mainIcon.sprite = GetSpriteAtlas("ActionHarvest"); break;
                case PlayerAvailableAction.FishDenied:          this.mainIcon.sprite = GetSpriteAtlas("ActionFishDenied"); break;
                case PlayerAvailableAction.Fish:                this.mainIcon.sprite = GetSpriteAtlas("ActionFish"); break;
                case PlayerAvailableAction.BuyChunk:            this.mainIcon.sprite = GetSpriteAtlas("ActionBuyChunk"); break;
                case PlayerAvailableAction.BuyChunkDenied:      this.mainIcon.sprite = GetSpriteAtlas("ActionBuyChunkDenied"); break;
                case PlayerAvailableAction.NoAction:
                case PlayerAvailableAction.BuyShopItemDenied:
                case PlayerAvailableAction.ImproveWonderDenied:
                case PlayerAvailableAction.MoveDenied:          this.mainIcon.sprite = GetSpriteAtlas("ActionBuildDenied"); break;
                case PlayerAvailableAction.BuyShopItem:
                case PlayerAvailableAction.ImproveWonder:
                case PlayerAvailableAction.Move:                 this.mainIcon.sprite = GetSpriteAtlas("ActionBuild"); break;
                case PlayerAvailableAction.RefuelDenied:        this.mainIcon.sprite = GetSpriteAtlas("ActionResourcesDenied"); break;
                case PlayerAvailableAction.Refuel:              this.mainIcon.sprite = GetSpriteAtlas("ActionResources"); break;
                case PlayerAvailableAction.SellResourcesDenied: this.mainIcon.sprite = GetSpriteAtlas("ActionResourcesDenied"); break;
                case PlayerAvailableAction.SellResources:       this.mainIcon.sprite = GetSpriteAtlas("ActionResources"); break;
                case PlayerAvailableAction.BuyResourcesDenied:  this.mainIcon.sprite = GetSpriteAtlas("ActionResourcesDenied"); break;
                case PlayerAvailableAction.BuyResources:        this.mainIcon.sprite = GetSpriteAtlas("ActionResources"); break;
                case PlayerAvailableAction.Teleport:
                case PlayerAvailableAction.Interact:            this.mainIcon.sprite = GetSpriteAtlas("ActionInteract"); break;
                case PlayerAvailableAction.TeleportDenied:      this.mainIcon.sprite = GetSpriteAtlas("ActionInteractDenied"); break;
                case PlayerAvailableAction.AdvanceJob:          this.mainIcon.sprite = GetSpriteAtlas("ActionJobs"); break;
                case PlayerAvailableAction.AdvanceJobDenied:    this.mainIcon.sprite = GetSpriteAtlas("ActionJobsDenied"); break;
            }

            // Actions without a case here, such as Feed, Fish or Water, keep the default button
            // set.
            switch (availableAction)
            {
                // The shop button is hidden while the shop is already the main action.
                case PlayerAvailableAction.Shop:
                {
                    showShop = false;
                    // With no farm tile under the player, remove shows only for house contents
                    // that are not internal buildings, and move shows only if those contents can
                    // also be moved.
                    if (localPlayer.CurrentTile == null)
                    {
                        showMove = false;
                        showRemove = false;

                        if (localPlayer.CurrentHouseTile != null && localPlayer.CurrentHouseTile.ContentsAny != null && localPlayer.CurrentHouseTile.ContentsAny.Category != HouseTileContentsType.InternalBuilding)
                        {
                            showRemove = true;

                            if (localPlayer.CurrentHouseTile.ContentsAny.CanBeMoved)
                                showMove = true;
                        }

                    }
                    else
                    {
                        // On an empty tile move is hidden, and remove is hidden as well when the
                        // floor is still grass.
                        if (localPlayer.CurrentTile.IsEmpty)
                        {
                            showMove = false;

                            if (localPlayer.CurrentTile.Floor == FarmTileState.Grass)
                                showRemove = false;
                        }
                        else
                        {
                            if (!localPlayer.CurrentTile.Contents.CanBeMoved)
                                showMove = false;

                            if (localPlayer.CurrentTile.Contents.Category == FarmTileContentsType.InternalBuilding)
                                showRemove = false;
                        }
                    }

                    break;
                }
                // Both the allowed and the denied teleport take remove and move from the flags on
                // the tile's contents.
                case PlayerAvailableAction.Teleport:
                case PlayerAvailableAction.TeleportDenied:
                {
                    if (localPlayer.CurrentTile != null)
                    {
                        showRemove = localPlayer.CurrentTile.Contents.CanBeRecycled;
                        showMove = localPlayer.CurrentTile.Contents.CanBeMoved;
                    }
                    else
                    {
                        showRemove = false;
                        showMove = false;
                    }
                    break;
                }
                case PlayerAvailableAction.Water:
                    break;
                case PlayerAvailableAction.Harvest:
                case PlayerAvailableAction.HarvestDenied:
                    break;
                // While moving, the cancel button is shown and remove, shop and move are hidden.
                // Rotate depends on the next queued item: house tiles and fences always show it,
                // and farm tiles show it only when they hold contents of a rotatable category.
                case PlayerAvailableAction.Move:
                case PlayerAvailableAction.MoveDenied:
                {
                    showMove = false;

                    var obj = localPlayer.GetNextMoveItem();
                    if(obj != null)
                    {
                        // GetNextMoveItem returns a nullable value, and Value unwraps it after the
                        // null check.
                        var objUnboxed = obj.Value;
                        switch (objUnboxed.itemType)
                        {
                            case LocalPlayerScript.MoveItemData.ItemType.HouseTile:
                            {
                                showRotate = true;
                                break;
                            }
                            case LocalPlayerScript.MoveItemData.ItemType.FarmTile:
                            {
                                if(!objUnboxed.farmTile.IsEmpty)
                                    showRotate = CanBeRotated(objUnboxed.farmTile.Contents.ShopItemDefinition.Category);
                                break;
                            }
                            case LocalPlayerScript.MoveItemData.ItemType.Fence:
                            {
                                showRotate = true;
                                break;
                            }
                        }
                    }

                    showRemove = false;
                    showShop = false;
                    showCancel = true;
                    break;
                }
                // Finds the tile border the player faces from the player's position and
                // orientation. Move stays visible only if the player has at least Owner permission
                // and a fence stands on that border.
                case PlayerAvailableAction.Plow:
                {
                    Border border;
                    FarmTileId borderTile = StageScript.Instance.FarmData.GetPosToBorder(localPlayer.transform.position, localPlayer.OrientationRotation, out border);
                    if((int)localPlayer.Permissions < (int)PlayerPermissions.Owner || StageScript.Instance.FarmData.GetFence(borderTile, border) == null)
                    {
                        showMove = false;
                        // Remove survives only when the player stands on a tile whose floor is no
                        // longer grass.
                        if (localPlayer.CurrentTile == null || localPlayer.CurrentTile.Floor == FarmTileState.Grass)
                            showRemove = false;
                    }
                    // Cancel shows only while a shop item is selected, so the plow mode can be
                    // left.
                    showCancel = localPlayer.SelectedShopItem != null;
                    break;
                }
                // Buying a chunk hides both move and remove.
                case PlayerAvailableAction.BuyChunk:
                case PlayerAvailableAction.BuyChunkDenied:
                {
                    showMove = false;
                    showRemove = false;
                    break;
                }
                // Inside a house, any selected house item can be rotated. Outside, only a selected
                // item whose category passes CanBeRotated can be rotated.
                case PlayerAvailableAction.BuyShopItem:
                case PlayerAvailableAction.BuyShopItemDenied:
                {
                    showMove = false;
                    if (localPlayer.IsInHouse)
                    {
                        showRotate = localPlayer.SelectedHouseShopItem != null;
                    }
                    else
                    {
                        showRotate = localPlayer.SelectedShopItem != null && CanBeRotated(localPlayer.SelectedShopItem.Category);
                    }
                    showRemove = false;
                    showCancel = true;
                    break;
                }
            }

            // SetActive is called only when the visibility actually changes.
            if (this.cancelPanel.gameObject.activeSelf != showCancel)
                this.cancelPanel.gameObject.SetActive(showCancel);
            if (this.removePanel.gameObject.activeSelf != showRemove)
                this.removePanel.gameObject.SetActive(showRemove);
            if (this.movePanel.gameObject.activeSelf != showMove)
                this.movePanel.gameObject.SetActive(showMove);
            if (this.rotatePanel.gameObject.activeSelf != showRotate)
                this.rotatePanel.gameObject.SetActive(showRotate);
            if (this.shopPanel.gameObject.activeSelf != showShop)
                this.shopPanel.gameObject.SetActive(showShop);
            if (this.vehiclePanel.gameObject.activeSelf != showVehicle)
                this.vehiclePanel.gameObject.SetActive(showVehicle);

            // Turning the grid off and on again marks it dirty, so it lays out the new set of
            // active children.
            this.layout.enabled = false;
            this.layout.enabled = true;

            // Counts every active direct child of the grid. For example, three active children set
            // the constraint count to 3, so the row or column holds exactly the visible buttons.
            int activeCount = 0;

            for(int i= 0; i < this.layout.transform.childCount; ++i)
            {
                if (this.layout.transform.GetChild(i).gameObject.activeSelf)
                    activeCount++;
            }

            this.layout.constraintCount = activeCount;
        }
        // Stored on every frame that passes the early checks, whether or not a rebuild happened.
        lastAction = availableAction;
        lastTileId = localPlayer.CurrentTileId;
    }
}
