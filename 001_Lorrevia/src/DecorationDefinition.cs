/*
 * A farm decoration building definition. It names how players interact with the decoration and,
 * for gesture decorations, which slots and floor type they use. The interaction type alone drives
 * IsInteractable, IsGesture and the permission needed to interact.
 */
using System.Collections.Generic;

using Logic.Farm;

using UnityEngine;

[CreateAssetMenu(fileName = "DecorationDefinition", menuName = "Definitions/Farm/Decoration")]
public class DecorationDefinition : BaseBuildingDefinition
{
    public enum DecorationInteractionTypes //NOTE: examine the use of these types before inserting too many values in the middle of the enumeration
    {
        None,
        Sign,
        Flag,
        Ball,
        Planter,
        GestureSlotted,//appliance based interactions
        Gesture,
        GuestBook,
        Count
    }

    [Header("Decoration Properties")]
    public DecorationInteractionTypes Interaction;

    [Header("Gesture Properties")]
    public List<DecorationSlot> GestureSlots;
    public FarmTileViewState FloorType = FarmTileViewState.LowGrass;


    public override ShopItemType Category
    {
        get { return ShopItemType.Decoration; }
    }

    public bool IsInteractable
    {
        // Every value other than None counts as interactable, Count included.
        get { return Interaction != DecorationInteractionTypes.None; }
    }

    public bool IsGesture
    {
        // Both the slotted and the plain gesture types count as gestures.
        get {
            switch (Interaction)
            {
                case DecorationInteractionTypes.Gesture:
                case DecorationInteractionTypes.GestureSlotted:
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// None, both gesture types and the guest book need no permission. Sign, Flag, Ball, Planter
    /// and any other value fall to the default branch and require Build.
    /// </summary>
    public PlayerPermissions RequiredInteractionPermissions
    {
        get {
            switch (Interaction)
            {
                case DecorationInteractionTypes.None: return PlayerPermissions.None;

                case DecorationInteractionTypes.GestureSlotted:
                case DecorationInteractionTypes.Gesture:
                case DecorationInteractionTypes.GuestBook:
                    return PlayerPermissions.None;

                default: return PlayerPermissions.Build;
            }
        }
    }
}
