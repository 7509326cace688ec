/*
 * An abstract farm shop item that adds item-count limits and variable pricing, and requires each
 * subclass to name its shop category.
 */
using Newtonsoft.Json;

using UnityEngine;

public abstract class FarmItemDefinition : ShopItemDefinition
{
    public uint ItemCountLimit;

    [Tooltip("When !=0, items with the same tag as treated towards the same limit")]
    public ItemCountTags ItemCountTag;

    public bool VariablePrice;

    public abstract ShopItemType Category { get; }

    public float VariablePriceItemCountFactor = 1.0f;

    /// <summary>
    /// The cached full id is the category name followed by Id, so category Fence with Id "Wood"
    /// gives "FenceWood". Items in different categories can therefore share an Id. The cached hash
    /// is that string's GetHashCode.
    /// </summary>
    protected override void OnEnable()
    {
        cachedId = Category.ToString() + Id;
        cachedHash = cachedId.GetHashCode();
    }
}
