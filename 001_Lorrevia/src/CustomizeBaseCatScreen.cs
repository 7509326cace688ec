/*
 * Adds category tabs to the customization base. Each button under CategoryButtonGrid selects a tab
 * by its index, and the tab at SpecialTabIndex shows the SpecialTab panel instead of an item list.
 * setCategory highlights the tab and clears the item grid. For item tabs it also has the subclass
 * refill the grid, then hands the new selectables to the centering helper.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Logic.Mode;
using Lorrevia.Utils;

public abstract class CustomizeBaseCatScreen : CustomizeBaseScreen {
    [Header("Cateyory Properties")]
    public Transform CategoryButtonGrid;
    protected Button[] categoryButtons;
    public GameObject SpecialTab;

    protected int currentCategory;

    protected CustomizeBaseCatScreen() {  }

    protected abstract void updateCategoryButtons();

    protected virtual int SpecialTabIndex => 0;

    public override void Awake() {
        base.Awake();
        categoryButtons = CategoryButtonGrid.GetComponentsInChildren<Button>();
        for (int iChild = 0; iChild < CategoryButtonGrid.childCount; iChild++) {
            // Copied once per iteration so each listener keeps its own index. The for-loop
            // variable is shared by all the lambdas and would read childCount after the loop.
            int category = iChild;
            categoryButtons[iChild].onClick.AddListener(() => setCategory(category));
        }
    }


    protected void highlightTab() {
        // Change animation state on category buttons
        for (int iChild = 0; iChild < categoryButtons.Length; iChild++) {
            // Inactive buttons are skipped; each active button gets Pressed if it is the current
            // tab and Normal otherwise.
            if (!categoryButtons[iChild].gameObject.activeInHierarchy) {
                continue;
            }

            Animator animator = categoryButtons[iChild].GetComponent<Animator>();
            bool pressed = currentCategory == iChild;
            animator.SetTrigger(pressed ? "Pressed" : "Normal");

            UIButtonSound buttonSound = categoryButtons[iChild].GetComponent<UIButtonSound>();
            if (buttonSound != null) {
                buttonSound.OnSubmit(null);
            }
        }

        // Clear old buttons
        SceneUtils.DestroyChildren(ButtonGrid.gameObject, false);

        if(SpecialTab != null) {
            // The special panel is shown only on its own tab, and its first child is selected so
            // navigation starts inside it.
            SpecialTab.gameObject.SetActive(currentCategory == SpecialTabIndex);
            if (SpecialTab.gameObject.activeSelf) {
                Transform child = SpecialTab.transform.GetChild(0);
                Selectable select = child.GetComponent<Selectable>();
                select.Select();
            }
        }
    }
    
    protected void setCategory(int index) {
        currentCategory = Mathf.Clamp(index, 0, CategoryButtonGrid.childCount);
        highlightTab();
        if(index != SpecialTabIndex) {
            updateCategoryButtons();
            Selectable[] selectables = ButtonGrid.GetComponentsInChildren<Selectable>();
            centerOnSelectedRef.SetWidgets(selectables);
        }
    }

    public void ActionCategoryNext() {
        // Next and previous wrap around: with 6 tabs, next from 5 goes to 0 and previous from 0
        // goes to 5.
        int newIndex = currentCategory + 1;
        if (newIndex >= CategoryButtonGrid.childCount) {
            newIndex = 0;
        }
        setCategory(newIndex);
    }

    public void ActionCategoryPrev() {
        int newIndex = currentCategory - 1;
        if (newIndex < 0) {
            newIndex = CategoryButtonGrid.childCount - 1;
        }
        setCategory(newIndex);
    }
}
