/*
 * Avatar customization panel. Start builds a working CharacterSelection from the farm avatar's
 * selection, spawns a preview character under AvatarPreview and fills the special tab's gender,
 * height and color controls. Item buttons, control actions and category changes edit only the
 * working selection and redraw the preview through CharacterBody.SetAvatar. ActionApply copies the
 * selection onto the avatar, saves the farm and unlocks an award. Category button index 0 is the
 * special tab, so every other index maps to AvatarCustomizationCategory by subtracting 1.
 */
using Logic.Mode;
using Lorrevia.Game.Awards;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class CustomizeAvatarScreen : CustomizeBaseCatScreen {

    /// <summary>
    /// Preview character spawned in Start and destroyed in cleanup.
    /// </summary>
    CharacterBody characterBody;
    PlayerAvatar avatar;
    /// <summary>
    /// Working selection edited by this screen; the avatar's own selection changes only in
    /// ActionApply.
    /// </summary>
    CharacterSelection selection;
    MilkUISelector genderSelector;
    Slider scaleSlider;
    MilkUISelectorColor skinColorSelector;
    MilkUISelectorColor hairColorSelector;
    MilkUISelectorColor eyeColorSelector;

    public override void Start() {
        avatar = FarmManager.Instance.Avatar;
        selection = new CharacterSelection(avatar.Selection);

        GameObject avatarPreview = GameObject.Find("AvatarPreview").gameObject;
        GameObject player = ShopManager.LoadResourceGameObject("base", "Player", "Characters/");
        // Instantiates the Player prefab as the preview and parents it to the AvatarPreview
        // object.
        GameObject character = Instantiate(player);
        character.transform.parent = avatarPreview.transform;
        SceneUtils.Reset(character.transform);

        characterBody = character.GetComponent<CharacterBody>();
        characterBody.SetAvatar(selection, false);
        characterBody.PreviewMode = true;

        genderSelector = SceneUtils.GetComponentInChildWithSuffix<MilkUISelector>(SpecialTab, "Gender", false);
        genderSelector.Options.Clear();
        // Option 0 is Male and option 1 is Female, matching the value set below. ActionSetGender
        // casts the selector value straight to BodyTypes.
        genderSelector.Options.Add(Localization.Get("Male"));
        genderSelector.Options.Add(Localization.Get("Female"));
        genderSelector.Value = selection.Features.BodyType == BodyTypes.Male ? 0 : 1;
        genderSelector.Refresh();

        scaleSlider = SceneUtils.GetComponentInChildWithSuffix<Slider>(SpecialTab, "Height", false);
        // Height is stored as a fraction of the slider's maxValue. With maxValue 10, a Scale of
        // 0.6 puts the slider at 6, and ActionSetScale divides back.
        scaleSlider.value = selection.Features.Scale * scaleSlider.maxValue;

        skinColorSelector = SceneUtils.GetComponentInChildWithSuffix<MilkUISelectorColor>(SpecialTab, "SkinColor", false);
        skinColorSelector.Options.Clear();
        // Each color selector lists preview colors in the manager's list order, so a selector
        // value is an index into that list and is stored as is in the features.
        foreach(ColorTintDefinition skinColor in CharacterManager.SkinColorList) {
            skinColorSelector.Options.Add(skinColor.PreviewColor);
        }
        hairColorSelector = SceneUtils.GetComponentInChildWithSuffix<MilkUISelectorColor>(SpecialTab, "HairColor", false);
        hairColorSelector.Options.Clear();
        foreach(ColorTintDefinition hairColor in CharacterManager.HairColorList) {
            hairColorSelector.Options.Add(hairColor.PreviewColor);
        }
        eyeColorSelector = SceneUtils.GetComponentInChildWithSuffix<MilkUISelectorColor>(SpecialTab, "EyeColor", false);
        eyeColorSelector.Options.Clear();
        foreach(ColorTintDefinition eyeColor in CharacterManager.EyesColorList) {
            eyeColorSelector.Options.Add(eyeColor.PreviewColor);
        }
        skinColorSelector.Value = selection.Features.SkinColor;
        hairColorSelector.Value = selection.Features.HairColor;
        eyeColorSelector.Value = selection.Features.EyeColor;
        skinColorSelector.Refresh();
        hairColorSelector.Refresh();
        eyeColorSelector.Refresh();

        // Opens on the Body category and sets the new-item markers on all tabs before base.Start
        // runs.
        setCategory((int)AvatarCustomizationCategory.Body);
        refreshCategoryNewIcons();



        // Called last because the base sets initialized here. Any markChanges fired during the
        // setup above is ignored, so the screen opens with no pending changes.
        base.Start();
    }
    protected override ResourceDefinition getResource(CustomizationItemDefinition def) {
        return CharacterManager.GetResources<ResourceDefinition>(def);
    }

    protected override void onRefreshNewIcon() {
        // Maps the current tab index back to its category by removing the special tab's slot.
        AvatarCustomizationCategory category = (AvatarCustomizationCategory)(currentCategory - 1);
        refreshCategoryNewIcon(category);
    }

    void refreshCategoryNewIcons() {
        for(int i = 0; i < categoryButtons.Length; ++i) {
            refreshCategoryNewIcon(i);
        }
    }
    void refreshCategoryNewIcon(AvatarCustomizationCategory category) {
        // Category value c sits on button c + 1; for example, category value 2 is button 3.
        int categoryIndex = (int)category + 1;        
        refreshCategoryNewIcon(categoryIndex);
    }
    void refreshCategoryNewIcon(int categoryIndex) {
        // The special tab has no category and no new-item marker.
        if (categoryIndex == SpecialTabIndex) {
            return;
        }
        AvatarCustomizationCategory category = (AvatarCustomizationCategory)(categoryIndex - 1);
        GameObject categoryNew = SceneUtils.GetChildWithSuffix(categoryButtons[categoryIndex].gameObject, "IconNew", true);
        // The marker shows when NewIconUI reports new items for this category and the current body
        // type.
        if (NewIconUI.CheckAvatarNewItems(category, selection.Body.BodyType)) {
            categoryNew.SetActive(true);
        } else {
            categoryNew.SetActive(false);
        }
    }

    protected override void updatePreview(CustomizationItemDefinition item) {
        // Fills the slot for the open category. Changes are marked only when the item differs, but
        // the preview is redrawn either way. The as cast gives null if the item is not of that
        // slot's type.
        switch((AvatarCustomizationCategory)(currentCategory - 1)) {
            case AvatarCustomizationCategory.Body:
                if(selection.Body != item) {
                    markChanges();
                    selection.Body = item as CharacterBodyDefinition;
                }
                break;
            case AvatarCustomizationCategory.Head:
                if(selection.Head != item) {
                    markChanges();
                    selection.Head = item as CharacterHeadDefinition;
                }
                break;
            case AvatarCustomizationCategory.Backpack:
                if (selection.Backpack != item) {
                    markChanges();
                    selection.Backpack = item as CharacterBackpackDefinition;
                }
                break;
            case AvatarCustomizationCategory.Hair:
                if (selection.Hair != item) {
                    markChanges();
                    selection.Hair = item as CharacterHairDefinition;
                }
                break;
            case AvatarCustomizationCategory.Glasses:
                if (selection.Glasses != item) {
                    markChanges();
                    selection.Glasses = item as CharacterGlassesDefinition;
                }
                break;
        }
        characterBody.SetAvatar(selection, false);

        base.updatePreview(item);
    }

    protected override void updateCategoryButtons() {
        AvatarCustomizationCategory category = (AvatarCustomizationCategory)(currentCategory - 1);

        // Items are listed for the current body type. The worn item is passed along so addButtons
        // selects and previews it.
        IEnumerable<CustomizationItemDefinition> list = CharacterManager.GetItemEnum(category, selection.Features.BodyType);
        CustomizationItemDefinition selectedItem = null;
        switch (category) {
            case AvatarCustomizationCategory.Body: selectedItem = selection.Body; break;
            case AvatarCustomizationCategory.Head: selectedItem = selection.Head; break;
            case AvatarCustomizationCategory.Backpack: selectedItem = selection.Backpack; break;
            case AvatarCustomizationCategory.Glasses: selectedItem = selection.Glasses; break;
            case AvatarCustomizationCategory.Hair: selectedItem = selection.Hair; break;
        }
        addButtons(list, selectedItem);
    }

    public override void Update() {
        base.Update();
        if(characterBody != null) {
            // Turns the preview about the up axis by -60 times the rotation input the base
            // computed this frame; an itemRotation of 0.05 turns it -3 degrees.
            characterBody.transform.localRotation *= Quaternion.AngleAxis(-60 * itemRotation, Vector3.up);
        }

    }
    protected override void cleanup() {
        // Called from Exit before the panel goes back.
        Destroy(characterBody.gameObject);
    }

    /// <summary>
    /// Changing body type refreshes the new-item markers because the item lists depend on it.
    /// </summary>
    public void ActionSetGender() {
        selection.SetBodyType((BodyTypes)genderSelector.Value);
        characterBody.SetAvatar(selection, false);
        refreshCategoryNewIcons();
        markChanges();
    }

    public void ActionSetScale() {
        // Returns early if the slider callback fires before Start has built the working selection.
        if (selection == null) {
            return;
        }
        selection.Features.Scale = scaleSlider.value / scaleSlider.maxValue;
        characterBody.SetAvatar(selection, false);
        markChanges();
    }
    public void ActionSetSkinColor() {
        selection.Features.SkinColor = skinColorSelector.Value;
        characterBody.SetAvatar(selection, false);
        markChanges();
    }
    public void ActionSetHairColor() {
        selection.Features.HairColor = hairColorSelector.Value;
        characterBody.SetAvatar(selection, false);
        markChanges();
    }
    public void ActionSetEyeColor() {
        selection.Features.EyeColor = eyeColorSelector.Value;
        characterBody.SetAvatar(selection, false);
        markChanges();
    }
    public override void ActionApply() {
        // Copies the working selection onto the avatar before saving; the base then clears pending
        // changes and exits.
        FarmManager.Instance.Avatar.Selection.Assign(selection);
        FarmManager.Instance.Save();

        AwardManager.Instance.UnlockAward(GameManager.MainPlayerIndex.Value, "customize_avatar");

        base.ActionApply();
    }
}
