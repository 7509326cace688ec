/*
 * A farm shop item for fences that marks irrigation fences and whether the fence can be jumped.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FenceDefinition", menuName = "Definitions/Farm/Fence")]
public class FenceDefinition : FarmItemDefinition
{
    public bool IsIrrigation;

    public bool AllowJump = true;

    public override ShopItemType Category
    {
        get { return ShopItemType.Fence; }
    }
}
