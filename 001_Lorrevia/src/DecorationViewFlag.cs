/*
 * Shows a flag decoration's chosen flag as a texture on one of two mesh renderers and keeps it
 * current. Init draws the flag once and subscribes to the decoration's data-change event, but only
 * when the decoration's definition has the Flag interaction. OnDestroy removes that handler
 * through the base class's Decoration property. Country flags go on the flipped renderer and all
 * other flags on the plain one, and the unused renderer is hidden.
 */
using UnityEngine;
using Logic.Farm.Buildings;
using Lorrevia.Utils;

internal class DecorationViewFlag : DecorationView
{
    [Header("Flag Sign Properties")]
    public MeshRenderer Flag;
    public MeshRenderer FlagFlipped;

    public override void Init(FarmDataView farmDataView, BaseBuilding building)
    {
        base.Init(farmDataView, building);

        Decoration decoration = building as Decoration;
        // A building that is not a Decoration gets only the base setup and no subscription.
        if(decoration == null) return;

        DecorationDefinition.DecorationInteractionTypes type = decoration.Definition.Interaction;
        switch (type)
        {
            case DecorationDefinition.DecorationInteractionTypes.Flag:
                {
                  // The view is drawn from the current contents first, because the handler only
                  // fires on later changes.
                  OnFlagChange(decoration.FlagContents);
                  decoration.OnDataChange += OnDataChange;
                }
                break;
            default:
                break;
        }
    }

    protected override void OnDestroy()
    {
        if (Decoration != null) Decoration.OnDataChange -= OnDataChange;
        base.OnDestroy();
    }

    private void OnDataChange(Decoration.DecorationData decorationData)
    {
        DecorationDefinition.DecorationInteractionTypes type = Decoration.Definition.Interaction;
        switch (type)
        {
            case DecorationDefinition.DecorationInteractionTypes.Flag:
                // The `as` cast gives null for any other data type, and OnFlagChange then returns
                // without changing anything.
                OnFlagChange(decorationData as Decoration.FlagData);
                break;
            default:
                break;
        }
    }

    private void OnFlagChange(Decoration.FlagData flagData)
    {
        // With no flag data, or no flag in it, the renderers keep whatever they showed before.
        if(flagData == null || flagData.Flag == null) return;

        FlagResourceDefinition resources = ShopManager.GetResources(flagData.Flag);
        if(resources == null) return;

        MeshRenderer placeActive;
        MeshRenderer placeInactive;
        if (flagData.Flag.IsCountryFlag)
        {
            placeActive = FlagFlipped;
            placeInactive = Flag;
        }
        else
        {
            placeActive = Flag;
            placeInactive = FlagFlipped;
        }

        if (placeInactive != null)
            placeInactive.gameObject.SetActive(false);

        if(placeActive != null)
        {
            // Reading `material` gives this renderer its own material instance, so the texture
            // does not spread to other objects using the shared material.
            placeActive.material.mainTexture = resources.Texture;
            placeActive.gameObject.SetActive(true);
        }
    }
}
