/*
 * Edits the pet: body, collar and tag items, plus a special tab with size and eye, collar and
 * detail colours, previewed on a pet prefab under "PetPreview". Start builds a separate
 * PetSelection from the avatar's. It sets up the slider and colour selectors from that selection,
 * opens category 0 and refreshes every category's new-item pip. Item picks go through
 * updatePreview, and special-tab controls call the Action methods. Each path writes into the
 * selection, redraws the pet with SetPet and marks changes. ActionApply assigns the selection to
 * the avatar and saves. Pet categories map one to one onto tab indices, and tab 3 is the special
 * tab, which has no item list.
 */
using Lorrevia;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;

public class CustomizePetScreen : CustomizeBaseCatScreen
{
    private PetBody petBody;
    private Logic.Mode.PlayerAvatar avatar;
    private PetSelection selection;

    private Slider scaleSlider;
    private MilkUISelectorColor eyeColorSelector;
    private MilkUISelectorColor collarColorSelector;
    private MilkUISelectorColor detailColorSelector;

    /// <summary>
    /// Tab 3 is the special size and colour tab; new-item pip updates skip it.
    /// </summary>
    protected override int SpecialTabIndex
    {
        get { return 3; }
    }

    public override void Start()
    {
        avatar = Logic.Mode.FarmManager.Instance.Avatar;

        selection = new PetSelection(avatar.PetSelection); //reference current state

        GameObject referenceTransform = GameObject.Find("PetPreview").gameObject;

        GameObject prefab = ShopManager.LoadResourceGameObject("base", "Pet", "Pets/");
        GameObject clone = Object.Instantiate(prefab);
        clone.transform.parent = referenceTransform.transform;
        SceneUtils.Reset(clone.transform);

        petBody = clone.GetComponent<PetBody>();
        petBody.SetPet(selection, true);

        scaleSlider = SpecialTab.GetComponentInChildWithSuffix<Slider>("Size", false);
        // The slider shows Scale as a fraction of its maximum: Scale 0.5 with maxValue 10 gives 5,
        // and ActionSetScale divides back to 0.5.
        scaleSlider.value = selection.Scale * scaleSlider.maxValue;

        
        // Options are added in PetManager list order, and the selector's Value is copied directly
        // to and from the selection's colour fields.
        eyeColorSelector = SpecialTab.GetComponentInChildWithSuffix<MilkUISelectorColor>("EyeColor", false);
        eyeColorSelector.Options.Clear();
        foreach (ColorTintDefinition color in PetManager.EyesColorList)
        {
            eyeColorSelector.Options.Add(color.PreviewColor);
        }

        collarColorSelector = SpecialTab.GetComponentInChildWithSuffix<MilkUISelectorColor>("CollarColor", false);
        collarColorSelector.Options.Clear();
        detailColorSelector = SpecialTab.GetComponentInChildWithSuffix<MilkUISelectorColor>("DetailColor", false);
        detailColorSelector.Options.Clear();
        // Collar and detail colours share the same collar colour list, so both selectors offer
        // identical options.
        foreach (ColorTintDefinition color in PetManager.CollarColorList)
        {
            collarColorSelector.Options.Add(color.PreviewColor);
            detailColorSelector.Options.Add(color.PreviewColor);
        }

        eyeColorSelector.Value = selection.EyeColor;
        collarColorSelector.Value = selection.CollarColor;
        detailColorSelector.Value = selection.DetailColor;

        // Refresh runs after Value is set, so each selector displays the selection's current
        // colour.
        eyeColorSelector.Refresh();
        collarColorSelector.Refresh();
        detailColorSelector.Refresh();

        // Category 0 is opened first, then the pips of all categories are refreshed.
        setCategory(0);
        refreshCategoryNewIcons();

        base.Start();
    }

    protected override ResourceDefinition getResource(CustomizationItemDefinition def)
    {
        return PetManager.GetResources<ResourceDefinition>(def as PetItemDefinition);
    }

    protected override void onRefreshNewIcon()
    {
        // The current tab index is cast straight to the category, which holds because pet
        // categories and tabs line up one to one.
        PetCustomizationCategory category = (PetCustomizationCategory)currentCategory;
        refreshCategoryNewIcon(category);
    }

    private void refreshCategoryNewIcons()
    {
        // Covers every category button; the special tab is skipped inside refreshCategoryNewIcon.
        for (int i = 0; i < categoryButtons.Length; i++)
        {
            refreshCategoryNewIcon(i);
        }
    }

    private void refreshCategoryNewIcon(PetCustomizationCategory category)
    {
        int categoryIndex = (int)category;
        refreshCategoryNewIcon(categoryIndex);
    }

    private void refreshCategoryNewIcon(int categoryIndex)
    {
        // The special tab has no items, so it never shows a new-item pip.
        if (categoryIndex == SpecialTabIndex)
        {
            //skip this stuff, its the tab that we want the visual only
            return;
        }

        PetCustomizationCategory category = (PetCustomizationCategory)categoryIndex;

        var catObject = categoryButtons[categoryIndex].gameObject;
        GameObject pip = catObject.GetChildWithSuffix("IconNew", true);

        // The pip is shown exactly when CheckPetNewItems reports new items for this category.
        if (NewIconUI.CheckPetNewItems(category))
        {
            pip.SetActive(true);
        }
        else
        {
            pip.SetActive(false);
        }
    }

    protected override void updatePreview(CustomizationItemDefinition item)
    {
        // Only item categories change the selection here; any other tab falls through to the
        // redraw.
        switch ((PetCustomizationCategory)currentCategory)
        {
            case PetCustomizationCategory.Pet:
            {
                if (selection.Body != item)
                {
                    markChanges();
                    selection.Body = item as PetBodyDefinition;
                }

                break;
            }
            case PetCustomizationCategory.Collar:
            {
                if (selection.Collar != item)
                {
                    markChanges();
                    selection.Collar = item as PetCollarDefinition;
                }

                break;
            }
            case PetCustomizationCategory.Tag:
            {
                if (selection.Tag != item)
                {
                    markChanges();
                    selection.Tag = item as PetTagDefinition;
                }

                break;
            }
        }

        // The pet is redrawn on every call, even when the picked item was already selected.
        petBody.SetPet(selection, true);
        base.updatePreview(item);
    }

    protected override void updateCategoryButtons()
    {
        PetCustomizationCategory category = (PetCustomizationCategory)currentCategory;
        // The item list comes from the current category, and the matching selected item is passed
        // so addButtons can mark it.
        var list = PetManager.GetItemEnum(category);

        CustomizationItemDefinition currentItem = null;
        switch (category)
        {
            case PetCustomizationCategory.Pet:
            {
                currentItem = selection.Body;
                break;
            }
            case PetCustomizationCategory.Collar:
            {
                currentItem = selection.Collar;
                break;
            }
            case PetCustomizationCategory.Tag:
            {
                currentItem = selection.Tag;
                break;
            }
        }

        addButtons(list, currentItem);
    }

    public override void Update()
    {
        base.Update();

        if (petBody != null)
        {
            //this is done here because the delegation will happen multiple times per frame while moving in the grid
            petBody.transform.localRotation *= Quaternion.AngleAxis(-60 * itemRotation, Vector3.up);
        }
    }

    protected override void cleanup()
    {
        Object.Destroy(petBody.gameObject);
    }

    //On User Interaction Callbacks
    public void ActionSetScale()
    {
        // Returns early when Start has not yet created the selection.
        if (selection == null)
        {
            return;
        }

        // Converts the slider back to a fraction, e.g. 5 of maxValue 10 gives Scale 0.5.
        selection.Scale = scaleSlider.value / scaleSlider.maxValue;
        petBody.SetPet(selection, true);

        markChanges();
    }
    
    public void ActionSetEyeColor()
    {
        // Each colour action copies the selector value, redraws the pet and marks changes, even
        // when the value is unchanged.
        selection.EyeColor = eyeColorSelector.Value;
        petBody.SetPet(selection, true);

        markChanges();
    }

    public void ActionSetCollarColor()
    {
        selection.CollarColor = collarColorSelector.Value;
        petBody.SetPet(selection, true);

        markChanges();
    }

    public void ActionSetDetailColor()
    {
        selection.DetailColor = detailColorSelector.Value;
        petBody.SetPet(selection, true);

        markChanges();
    }

    public override void ActionApply()
    {
        // Assigned before Save so the stored pet matches the preview.
        Logic.Mode.FarmManager.Instance.Avatar.PetSelection.Assign(selection);
        Logic.Mode.FarmManager.Instance.Save();

        base.ActionApply();
    }
}
