/*
 * Lets the player choose the farmhand's body and previews it on a player model spawned under
 * "AvatarPreview". Start seeds the game random generator, keeps the resulting seed, and builds a
 * preview CharacterSelection from the farmhand clothes definition, that seed and a working
 * FarmhandSelection. Only the Body category is offered. A picked FarmhandBodyDefinition is
 * resolved to its variant for the preview's current body type. ActionApply assigns only the
 * farmhand selection back to the farm and saves; the preview selection is not stored.
 */
using Lorrevia.Utils;
using UnityEngine;

public class CustomizeFarmhandScreen : CustomizeBaseScreen
{
    private CharacterBody characterBody;
    private CharacterSelection selection;
    private FarmhandSelection farmhandSelection;
    private FarmhandClothesDefinition clothesDefinition;
    /// <summary>
    /// Seed passed to GetSelection, so the preview outfit is derived from this value.
    /// </summary>
    private long randomValue;

    public override void Start()
    {
        // Randomize is called with 10 before the seed is read, and that seed becomes randomValue.
        GameMath.Random.Randomize(10);
        randomValue = GameMath.Random.CurrentSeed;

        clothesDefinition = Resources.Load<FarmhandClothesDefinition>("FarmhandClothes");
        farmhandSelection = new FarmhandSelection(Logic.Mode.FarmManager.Instance.Farmhand);
        selection = clothesDefinition.GetSelection(randomValue, farmhandSelection);

        GameObject referenceTransform = GameObject.Find("AvatarPreview").gameObject;

        GameObject prefab = ShopManager.LoadResourceGameObject("base", "Player", "Characters/");
        GameObject characterClone = Object.Instantiate(prefab);
        characterClone.transform.parent = referenceTransform.transform;
        SceneUtils.Reset(characterClone.transform);

        characterBody = characterClone.GetComponent<CharacterBody>();
        characterBody.SetAvatar(selection, false);
        characterBody.PreviewMode = true;

        updateButtons();

        base.Start();
    }

    protected override ResourceDefinition getResource(CustomizationItemDefinition def)
    {
        if (def is FarmhandBodyDefinition)
        {
            FarmhandBodyDefinition body = (def as FarmhandBodyDefinition);
            // The resource is looked up for the body variant matching the preview's current body
            // type, not for the farmhand definition itself.
            return CharacterManager.GetResources<ResourceDefinition>(body.GetBody(selection.Body.BodyType));
        }

        // Definitions that are not farmhand bodies get no resource.
        return null;
    }

    /// <summary>
    /// Left empty, so this screen updates no new-item pips.
    /// </summary>
    protected override void onRefreshNewIcon()
    {

    }

    protected override void updatePreview(CustomizationItemDefinition item)
    {
        if(farmhandSelection.Body != item)
        {
            markChanges();

            FarmhandBodyDefinition body = item as FarmhandBodyDefinition;
            farmhandSelection.Body = body;
            // Replacing the body with the variant for the same body type keeps the preview's body
            // type unchanged.
            selection.Body = body.GetBody(selection.Body.BodyType);
        }

        // The preview is redrawn on every call, even when the item did not change.
        characterBody.SetAvatar(selection, false);

        base.updatePreview(item);
    }

    private void updateButtons()
    {
        // The category is fixed to Body, and the switch handles only that case, so the buttons
        // always list farmhand bodies.
        FarmhandCustomizationCategory farmhandCategory = FarmhandCustomizationCategory.Body;
        var list = CharacterManager.GetFarmhandItemEnum(farmhandCategory);

        CustomizationItemDefinition currentItem = null;
        switch (farmhandCategory)
        {
            case FarmhandCustomizationCategory.Body:
                currentItem = farmhandSelection.Body;
                break;

        }

        addButtons(list, currentItem);
    }

    public override void Update()
    {
        base.Update();

        if (characterBody != null)
        {
            characterBody.transform.localRotation *= Quaternion.AngleAxis(-60 * itemRotation, Vector3.up);
        }
    }

    protected override void cleanup()
    {
        if (characterBody != null)
        {
            Object.Destroy(characterBody.gameObject);
        }
    }

    public override void ActionApply()
    {
        // Assigned before Save so the stored farmhand uses the new body.
        Logic.Mode.FarmManager.Instance.Farmhand.Assign(farmhandSelection);

        Logic.Mode.FarmManager.Instance.Save();

        base.ActionApply();
    }
}
