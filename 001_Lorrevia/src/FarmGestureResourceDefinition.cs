/*
 * A shop resource that also exposes a list of emotes through IGestureResourceDefinition.
 */
using System.Collections.Generic;

using Logic.Farm;

using UnityEngine;

[CreateAssetMenu(fileName = "ShopResource", menuName = "Definitions/Farm/GestureResource")]
public class FarmGestureResourceDefinition : ShopResourceDefinition, IGestureResourceDefinition
{
    public List<ResourceEmoteDefinition> Emotes;

    /// <summary>
    /// The explicit interface property returns the same list object as the public field, so changes
    /// made through either one are seen by both.
    /// </summary>
    List<ResourceEmoteDefinition> IGestureResourceDefinition.Emotes { get { return Emotes; } }
}
