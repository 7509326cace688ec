/*
 * Lets the player choose the emote for one of four emote slots and previews it on a spinning
 * player model. Start builds a separate CharacterSelection from the avatar's selection and spawns
 * the player prefab under the "AvatarPreview" object. It then fills the button grid with emote
 * items, with the emote in the current slot as the current item. Each preview call writes the
 * picked emote into that slot, plays its gesture and may spawn an effect. ActionApply assigns the
 * edited selection back to the avatar and saves. SelectedEmoteSlot is static, so the caller sets
 * it before this screen starts.
 */
using Lorrevia;
using Lorrevia.Utils;
using UnityEngine;

public class CustomizeEmoteScreen : CustomizeBaseScreen
{
    [Header("Customize Emote Properties")]
    public GameObject ChangeEmoteFX;

    /// <summary>
    /// Time of the last spawned change effect; Start sets it, so no effect can appear within 0.3
    /// seconds of opening.
    /// </summary>
    private float lastEmoteChangeTime;

    private CharacterBody characterBody;
    private CharacterAnimator characterAnimator;
    private Logic.Mode.PlayerAvatar avatar;
    private CharacterSelection selection;

    private static int selectedEmoteSlot = 0;
    public static int SelectedEmoteSlot
    {
        get { return selectedEmoteSlot; }
        // Clamped to 0..3, so 7 becomes 3 and -1 becomes 0, keeping the slot index within the four
        // slots.
        set { selectedEmoteSlot = Mathf.Clamp(value, 0, 3); }
    }

    public override void Start()
    {
        lastEmoteChangeTime = Time.time;

        avatar = Logic.Mode.FarmManager.Instance.Avatar;
        // Edits go to this separate selection; the avatar's selection is only assigned from it in
        // ActionApply.
        selection = new CharacterSelection(avatar.Selection);

        GameObject referenceTransform = GameObject.Find("AvatarPreview").gameObject;

        GameObject prefab = ShopManager.LoadResourceGameObject("base", "Player", "Characters/");
        GameObject characterClone = Object.Instantiate(prefab);
        characterClone.transform.parent = referenceTransform.transform;
        SceneUtils.Reset(characterClone.transform);

        characterBody = characterClone.GetComponent<CharacterBody>();
        characterBody.SetAvatar(selection, false);
        characterBody.PreviewMode = true;

        characterAnimator = characterClone.GetComponent<CharacterAnimator>();

        // The emote list is always requested for BodyTypes.Male, whatever the avatar's body type.
        var list = CharacterManager.GetItemEnum(AvatarCustomizationCategory.Emote, BodyTypes.Male);
        addButtons(list, selection.EmoteList[SelectedEmoteSlot]);

        // Gathered after addButtons so the center-on-selected helper receives the newly created
        // buttons.
        var buttons = ButtonGrid.GetComponentsInChildren<UnityEngine.UI.Selectable>();
        centerOnSelectedRef.SetWidgets(buttons);

        base.Start();
    }

    public override void Update()
    {
        base.Update();

        if (characterBody != null)
        {
            // Turns the model each frame by -60 * itemRotation degrees about the up axis, with
            // itemRotation supplied by the base screen.
            characterBody.transform.localRotation *= Quaternion.AngleAxis(-60 * itemRotation, Vector3.up);
        }
    }

    protected override ResourceDefinition getResource(CustomizationItemDefinition def)
    {
        return CharacterManager.GetResources<ResourceDefinition>(def);
    }

    protected override void cleanup()
    {
        Object.Destroy(characterBody.gameObject);
    }

    protected override void updatePreview(CustomizationItemDefinition item)
    {
        // Changes are marked only when the picked emote differs from the one already in the slot.
        if (selection.EmoteList[SelectedEmoteSlot] != item)
        {
            markChanges();
            selection.EmoteList[SelectedEmoteSlot] = item as CharacterEmoteDefinition;
        }

        if (characterAnimator != null)
        {
            ResourceEmoteDefinition emoteDef = CharacterManager.GetResources<ResourceEmoteDefinition>(item);
            characterAnimator.SetCurrentGesture(emoteDef, selection.Body.BodyType);
        }

        // Throttles the effect: a change 0.2 seconds after the last effect spawns none, and the
        // timestamp only advances when an effect is spawned.
        if (ChangeEmoteFX != null && Time.time - lastEmoteChangeTime > 0.3f)
        {
            lastEmoteChangeTime = Time.time;
            Object.Instantiate(ChangeEmoteFX, characterBody.transform.position, Quaternion.identity);
        }

        base.updatePreview(item);
    }

    public override void ActionApply()
    {
        // The edited selection is assigned before Save, so the saved state includes the new
        // emotes.
        Logic.Mode.FarmManager.Instance.Avatar.Selection.Assign(selection);
        Logic.Mode.FarmManager.Instance.Save();
        base.ActionApply();
    }
}
