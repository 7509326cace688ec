/*
 * Edits the player's vehicle: item categories plus a special tab with primary and secondary
 * colours, previewed on a vehicle prefab under "VehiclePreview". Tab index and category index
 * differ because the special tab sits at index 2. Tabs 0 and 1 match categories 0 and 1, and each
 * tab above 2 is one more than its category, so tab 3 is category 2. CurrentCategory and the two
 * refreshCategoryNewIcon overloads convert between the two numberings. Picks and colour actions
 * write into a separate VehicleSelection, redraw the vehicle and mark changes. ActionApply assigns
 * the selection to the avatar, saves and unlocks the "customize_tractor" award.
 */
using Lorrevia.Game.Awards;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using UnityEngine;

public class CustomizeVehicleScreen : CustomizeBaseCatScreen
{
    private VehicleBody vehicleBody;
    private VehicleSelection selection;

    private MilkUISelectorColor primaryColorSelector;
    private MilkUISelectorColor secondaryColorSelector;

    protected override int SpecialTabIndex
    {
        get
        {
            // Tab 2 is the special colour tab, so item categories after it sit one tab index
            // higher.
            return 2;
        }
    }

    protected override ResourceDefinition getResource(CustomizationItemDefinition def)
    {
        return VehicleManager.GetResources<ResourceDefinition>(def as VehicleItemDefinition);
    }

    public override void Start()
    {
        Logic.Mode.PlayerAvatar avatar = Logic.Mode.FarmManager.Instance.Avatar;

        selection = new VehicleSelection(avatar.VehicleSelection); //reference current state

        GameObject referenceTransform = GameObject.Find("VehiclePreview").gameObject;

        // The preview prefab is loaded from the "Characters/" path.
        GameObject prefab = ShopManager.LoadResourceGameObject("base", "VehiclePreview", "Characters/");
        GameObject clone = Object.Instantiate(prefab);
        clone.transform.parent = referenceTransform.transform;
        SceneUtils.Reset(clone.transform);

        vehicleBody = clone.GetComponent<VehicleBody>();
        vehicleBody.SetVehicle(selection);

        // Particle emission is turned off on the preview right after it is built.
        SetVehiclePreview();

        primaryColorSelector = SpecialTab.GetComponentInChildWithSuffix<MilkUISelectorColor>("PrimaryColor", false);
        primaryColorSelector.Options.Clear();
        // Both colour selectors are filled from the same VehicleManager colour list, in list
        // order.
        foreach (ColorTintDefinition color in VehicleManager.ColorList)
        {
            primaryColorSelector.Options.Add(color.PreviewColor);
        }

        secondaryColorSelector = SpecialTab.GetComponentInChildWithSuffix<MilkUISelectorColor>("SecondaryColor", false);
        secondaryColorSelector.Options.Clear();
        foreach (ColorTintDefinition color in VehicleManager.ColorList)
        {
            secondaryColorSelector.Options.Add(color.PreviewColor);
        }

        // Refresh is called after the values are set, so the selectors show the selection's
        // current colours.
        primaryColorSelector.Value = selection.PrimaryColor;
        secondaryColorSelector.Value = selection.SecondaryColor;
        
        primaryColorSelector.Refresh();
        secondaryColorSelector.Refresh();

        
        // Category 0 is opened first, then every category's new-item pip is refreshed.
        setCategory(0);
        refreshCategoryNewIcons();

        base.Start();
    }

    private void refreshCategoryNewIcons()
    {
        for (int i = 0; i < categoryButtons.Length; i++)
        {
            refreshCategoryNewIcon(i);
        }
    }

    protected override void onRefreshNewIcon()
    {
        // Converts the current tab to a category and back to its tab, so the pip update targets
        // the right button.
        refreshCategoryNewIcon(CurrentCategory());
    }

    private void refreshCategoryNewIcon(VehicleCustomizationCategory category)
    {
        int categoryIndex = (int)category;
        // Category to tab: category 2 becomes tab 3, while categories 0 and 1 keep their index.
        if (categoryIndex > 1) //need to plus the special tab count
        {
            categoryIndex = categoryIndex + 1;
        }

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

        VehicleCustomizationCategory category;

        // Tab to category: tab 4 becomes category 3, and tabs 0..2 are cast unchanged.
        if (categoryIndex > 2) //need to plus the special tab count
        {
            category = (VehicleCustomizationCategory)(categoryIndex - 1);
        }
        else
        {
            category = (VehicleCustomizationCategory)categoryIndex;
        }

        var catObject = categoryButtons[categoryIndex].gameObject;
        GameObject pip = catObject.GetChildWithSuffix("IconNew", true);

        // New items are checked against the selected body, so the pip depends on which body is
        // chosen.
        if (NewIconUI.CheckTractorNewItems(category, selection.Body))
        {
            pip.SetActive(true);
        }
        else
        {
            pip.SetActive(false);
        }
    }

    private VehicleCustomizationCategory CurrentCategory()
    {
        // Tabs above 2 are shifted down one to skip the special tab, e.g. tab 3 gives category 2.
        if (currentCategory > 2)
        {
            return (VehicleCustomizationCategory)(currentCategory - 1);
        }
        else
        {
            return (VehicleCustomizationCategory)currentCategory;
        }
    }

    protected override void updatePreview(CustomizationItemDefinition item)
    {
        switch (CurrentCategory())
        {
            case VehicleCustomizationCategory.Antenna:
            {
                if (selection.Antenna != item)
                {
                    markChanges();
                    selection.Antenna = item as VehicleAntennaDefinition;
                }
                break;
            }
            case VehicleCustomizationCategory.Body:
            {
                if (selection.Body != item)
                {
                    markChanges();
                    selection.Body = item as VehicleBodyDefinition;

                }
                // Category item lists and pips depend on the selected body, so every category's
                // pip is refreshed after a body pick.
                refreshCategoryNewIcons();
                break;
            }
            case VehicleCustomizationCategory.Pattern:
            {
                if (selection.Pattern != item)
                {
                    markChanges();
                    selection.Pattern = item as VehiclePatternDefinition;
                }
                break;
            }
        }

        // Redraws on every call, then turns particle emission off again for whatever particle
        // systems the redrawn vehicle has.
        vehicleBody.SetVehicle(selection);

        SetVehiclePreview();
        base.updatePreview(item);
    }

    private void SetVehiclePreview()
    {
        var particles = vehicleBody.GetComponentsInChildren<ParticleSystem>();
        foreach (var particleSystem in particles)
        {
            // Only stops new particles from being emitted; the systems stay on the object.
            particleSystem.enableEmission = false;
        }
    }

    protected override void updateCategoryButtons()
    {
        var category = CurrentCategory();
        // The item list is filtered by the selected body as well as the category.
        var list = VehicleManager.GetItemEnum(category, selection.Body);

        CustomizationItemDefinition currentItem = null;
        switch (category)
        {
            case VehicleCustomizationCategory.Antenna:
            {
                currentItem = selection.Antenna;
                break;
            }
            case VehicleCustomizationCategory.Pattern:
            {
                currentItem = selection.Pattern;
                break;
            }
            case VehicleCustomizationCategory.Body:
            {
                currentItem = selection.Body;
                break;
            }
        }

        addButtons(list, currentItem);
    }

    public override void Update()
    {
        base.Update();

        if (vehicleBody != null)
        {
            //this is done here because the delegation will happen multiple times per frame while moving in the grid
            vehicleBody.transform.localRotation *= Quaternion.AngleAxis(-60 * itemRotation, Vector3.up);
        }
    }

    //On User Interaction Callbacks
    public void ActionSetPrimaryColor()
    {
        // Each colour action copies the selector value, redraws the vehicle and marks changes,
        // even when the value is unchanged.
        selection.PrimaryColor = primaryColorSelector.Value;
        vehicleBody.SetVehicle(selection);

        markChanges();
    }

    public void ActionSetSecondaryColor()
    {
        selection.SecondaryColor = secondaryColorSelector.Value;
        vehicleBody.SetVehicle(selection);

        markChanges();
    }

    public override void ActionApply()
    {
        var avatar = Logic.Mode.FarmManager.Instance.Avatar;
        // Assigned before Save so the stored vehicle matches the preview.
        avatar.VehicleSelection.Assign(selection);
        Logic.Mode.FarmManager.Instance.Save();

        // The award is unlocked for the main player's index each time changes are applied.
        AwardManager.Instance.UnlockAward(GameManager.MainPlayerIndex.Value, "customize_tractor");
        base.ActionApply();
    }

    protected override void cleanup()
    {
        Object.Destroy(vehicleBody.gameObject);
    }
}
