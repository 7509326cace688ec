/*
 * Base for customization panels. It turns menu aim and mouse drags into a per-frame itemRotation
 * value for subclasses, builds one shop-style button per listed item, and tracks whether the user
 * made changes. Subclasses report edits through markChanges, which counts only after Start has
 * run. ActionBack asks before discarding pending changes, and each exit runs the subclass cleanup
 * before the panel's own back action.
 */
using Logic.Mode;
using Lorrevia.Input;
using Lorrevia.Utils;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public abstract class CustomizeBaseScreen : MilkPanel {
    [Header("Customize Properties")]
    public GameObject ButtonPrefab;
    public Transform ButtonGrid;

    protected UICenterOnSelected centerOnSelectedRef;
    private bool initialized;
    /// <summary>
    /// Set by markChanges after Start and cleared by ActionApply; it decides whether ActionBack
    /// asks first.
    /// </summary>
    private bool pendingChanges;

    /// <summary>
    /// Rotation amount for the current frame only, recomputed in each Update.
    /// </summary>
    protected float itemRotation;
    protected bool rotatingItem;

    protected abstract ResourceDefinition getResource(CustomizationItemDefinition def);
    protected abstract void cleanup();
    /// <summary>
    /// Fraction of screen width that a mouse press must reach to start a drag; 0.5 means only
    /// presses in the right half rotate.
    /// </summary>
    public float DragScreenThreshold = .5f;
    protected CustomizeBaseScreen() {  }

    protected void markChanges() {
        if (initialized) {
            pendingChanges = true;
        }
    }
    public override void Awake() {
        base.Awake();
        centerOnSelectedRef = base.GetComponentInChildren<UICenterOnSelected>();
    }

    public override void Start() {
        initialized = true;
        base.Start();
    }

    protected virtual void updatePreview(CustomizationItemDefinition item) {
        
    }

    public override void Update() {
        base.Update();
        Vector2 aim = InputManager.MenuAim();
        // Aim input gives 2.5 units per second at full deflection, scaled by frame time.
        float rot = aim.x * 2.5f * Time.deltaTime;
        if (rotatingItem) {
            if(Input.GetMouseButtonUp(0)) {
                rotatingItem = false;
            }
        } else {
            if (Input.GetMouseButtonDown(0)) {
                // With a width of 1920 and a threshold of 0.5, the press must be at x 960 or more.
                if(Input.mousePosition.x >= Screen.width * DragScreenThreshold) {
                    rotatingItem = true;
                }
            }
        }


        if(rotatingItem) {
            // While dragging, raw horizontal mouse movement adds 0.1 per unit on top of the aim
            // input.
            float x = Input.GetAxisRaw("Mouse X");
            rot += x * 0.1f;
        }

        itemRotation = rot;
    }

    protected void addButtons(IEnumerable<CustomizationItemDefinition> collection, CustomizationItemDefinition selectedItem) {
        // Stops at the first null item. Event, secret and DLC locked items get no button, while
        // other locked items are shown with the required level in the tooltip.
        foreach (CustomizationItemDefinition item in collection) {
            if (item == null) {
                break;
            }

            UnlockState unlocked = FarmManager.Instance.IsUnlocked(item);
            if (unlocked == UnlockState.Locked_Event) {
                continue;
            }
            if (unlocked == UnlockState.Locked_Secret) {
                continue;
            }

            if(unlocked == UnlockState.Locked_DLC) {
                continue;
            }

            

            GameObject buttonInstance = Instantiate(ButtonPrefab, ButtonGrid);
            Button button = buttonInstance.GetComponent<Button>();
            StringBuilder tooltip = new StringBuilder();
            
            if (unlocked != UnlockState.Unlocked) {
                tooltip.AppendNumber(item.RequiredLevel);
                tooltip.Append(Localization.GetSnippet("{PlayerLevel}"));
            }

            // Only unlocked items that have not been visited carry the new marker.
            bool isNewItem = !FarmManager.Instance.IsItemVisited(item) && unlocked == UnlockState.Unlocked;
            BaseShopHud.NotificationIcon notificationIcon = isNewItem ? BaseShopHud.NotificationIcon.New : BaseShopHud.NotificationIcon.None;

            BaseShopHud.ExpansionPackage expansionType = BaseShopHud.ExpansionPackage.Base;

            // The badge becomes Event or DLC only when that event or DLC definition is found;
            // otherwise it stays Base.
            if (item.IsEventItem || item.IsEventReward) {
                Logic.Events.EventDefinition eventDef = Logic.Events.EventManager.GetEvent(item.SeasonalEvent);
                if (eventDef != null) {
                    expansionType = BaseShopHud.ExpansionPackage.Event;
                }
            } else if (item.RequiresDLC) {
                DLC dlc = DLCManager.GetDLC(item.RequiredDLC);
                if (dlc != null) {
                    expansionType = BaseShopHud.ExpansionPackage.DLC;
                }
            }

            BaseShopHud.SetupShopButton( 
                buttonInstance,
                tooltip,
                SpriteLibrary.GetSprite(item.SpriteId),
                unlocked,
                true,
                notificationIcon,
                expansionType
            );

            // The selected item is focused and previewed while the list is built.
            if (selectedItem == item) {
                button.Select();
                updatePreview(item);
            }

            // Only unlocked buttons preview on click.
            if(unlocked == UnlockState.Unlocked) { 
                button.onClick.AddListener(() => {
                    updatePreview(item);
                });
            }
            

            if (isNewItem) {
                // Selecting a new item clears its marker, marks it visited and lets the subclass
                // refresh the tab marker.
                UISelectionNotifier notifier = button.gameObject.AddComponent<UISelectionNotifier>();
                notifier.OnSelection += () => {
                    BaseShopHud.RefreshNotificationButtonIcon(buttonInstance, BaseShopHud.NotificationIcon.None);

                    // Must be unlocked to delete "new" icon
                    if(unlocked == UnlockState.Unlocked) { 
                        FarmManager.Instance.SetVisitedItem(item);
                        onRefreshNewIcon();
                    }
                };
            }

        }
    }

    protected virtual void onRefreshNewIcon() {

    }

    public virtual void ActionApply() {
        pendingChanges = false;
        Exit();
    }

    public override void ActionBack() {
        if (pendingChanges) {
            // Leaves only if the dialog callback passes true to DialogExit.
            PanelManager.Instance.ShowDialog("UI/Menu/Dialog",
                Localization.Get("DiscardChangesTitle"),
                Localization.Get("DiscardChangesBody"),
                Localization.Get("DialogYes"),
                Localization.Get("DialogNo"),
                false,
                DialogExit);
        } else {
            Exit();
        }
    }

    void DialogExit(bool back) {
        if (back) {
            Exit();
        }
    }

    public virtual void Exit() {
        cleanup();
        // Calls MilkPanel's back rather than this class's override, so the pending-changes check
        // does not run again.
        base.ActionBack();
    }
}
