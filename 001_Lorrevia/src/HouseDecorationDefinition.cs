/*
 * A house furniture decoration with an interaction type, an optional role as a surface, appliance
 * slots for placing appliances and gesture slots for gesture interactions. IsInteractable and
 * IsGesture are derived from the interaction type alone.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Logic.Farm;

[CreateAssetMenu(fileName = "HouseDecorationDefinition", menuName = "Definitions/House/Decoration")]
public class HouseDecorationDefinition : HouseFurnitureDefinition
{
    public enum HouseDecorationInteractionTypes //NOTE: examine the use of these types before inserting too many values in the middle of the enumeration
    {
        None,

        GestureSlotted,//appliance based interactions

        Gesture,

        Count
    }

    [Header("Decoration Properties")]

    public HouseDecorationInteractionTypes Interaction;

    public bool IsSurface;

    public ApplianceSlot[] ApplianceSlots;

    [Header("Gesture Properties")]
    public List<DecorationSlot> GestureSlots;

    /// <summary>
    /// One placement point on the decoration: a position offset and a rotation that the inspector
    /// limits to 0 to 360 degrees.
    /// </summary>
    [Serializable]
    public class ApplianceSlot
    {
        public Vector3 PositionOffset;
        [Range(0, 360)]
        public float Rotation;
    }

    public override HouseItemType Category
    {
        get { return HouseItemType.Decoration; }
    }

    public bool IsInteractable
    {
        // Every value other than None counts as interactable, Count included.
        get { return Interaction != HouseDecorationInteractionTypes.None; }
    }

    public bool IsGesture
    {
        get
        {
            switch (Interaction)
            {
                case HouseDecorationInteractionTypes.Gesture:
                case HouseDecorationInteractionTypes.GestureSlotted:
                    return true;
            }
            return false;
        }
    }
}
