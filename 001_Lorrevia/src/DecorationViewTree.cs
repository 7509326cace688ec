/*
 * Gives each tree decoration a random facing and a random scale from TreeView when it is set up.
 */
using UnityEngine;
using Lorrevia.Utils;

internal class DecorationViewTree : DecorationView
{
    public override void Init(FarmDataView farmDataView, Logic.Farm.Buildings.BaseBuilding building)
    {
        // A null building skips the base setup as well.
        if (building == null) return;

        base.Init(farmDataView, building);

        Int2 size = building.Definition.Size;
        // A square footprint fits any yaw. A non-square one is only turned by 180° half the time,
        // so it still lines up with its footprint.
        if (size.x == size.y)
        {
            // RandomAngle is treated as radians and converted to degrees here.
            this.transform.localRotation =
                Quaternion.AngleAxis(GameMath.RandomAngle() * Mathf.Rad2Deg, Vector3.up);
        }
        else
        {
            if (GameMath.Random.NextBool())
            {
                this.gameObject.transform.localRotation = this.gameObject.transform.localRotation * Quaternion.AngleAxis(180, Vector3.up);
            }
        }
        this.transform.localScale = TreeView.GetRandomTreeScale();
    }
}
