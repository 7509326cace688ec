/*
 * A house appliance item that can allow quarter rotations.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "HouseApplianceDefinition", menuName = "Definitions/House/Appliance")]
public class HouseApplianceDefinition : HouseItemDefinition
{
    public bool AllowQuarterRotation;

    public override HouseItemType Category
    {
        get { return HouseItemType.Appliance; }
    }

    /// <summary>
    /// The cached full id here is the bare Id with no category prefix, and its hash is taken from
    /// that string.
    /// </summary>
    protected override void OnEnable()
    {
        cachedId = Id;
        cachedHash = cachedId.GetHashCode();
    }
}
