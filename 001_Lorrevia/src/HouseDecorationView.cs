/*
 * Extends the furniture view for decorations whose definition is a surface. It builds one child
 * slot object per appliance slot, creates views for appliances already in slots, and then keeps
 * them in step through the decoration's add and remove events. Slots must exist before any
 * appliance view is created, because HouseApplianceView.Create parents the new object under the
 * slot picked by the appliance's SlotIndex.
 */
using UnityEngine;
using Logic.Farm.House.Furniture;
using Logic.Farm.House;
using System.Collections.Generic;

class HouseDecorationView : BaseFurnitureView
{
    GameObject[] applianceSlots;

    List<HouseApplianceView> appliances;

    public HouseDecoration Decoration { get { return BaseFurniture as HouseDecoration; } }

    public override void Init(HouseDataView farmDataView, BaseFurniture building)
	{
        base.Init(farmDataView, building);

        HouseDecoration decoration = building as HouseDecoration;
        // Non-surface decorations keep applianceSlots and appliances null and receive no appliance
        // events.
        if (decoration != null && decoration.Definition.IsSurface)
        {
            decoration.OnApplianceAdded += Decoration_OnApplianceAdded;
            decoration.OnApplianceRemoved += Decoration_OnApplianceRemoved;

            applianceSlots = new GameObject[decoration.Definition.ApplianceSlots.Length];

            for (int i = 0; i < applianceSlots.Length; i++)
            {
                GameObject slot = new GameObject("Slot");
                slot.transform.parent = transform;
                // Each slot takes its local position, and its yaw in degrees, from the
                // decoration's offset for that index.
                var slotData = decoration.GetApplianceOffset(i);
                slot.transform.localPosition = slotData.PositionOffset;
                slot.transform.localScale = Vector3.one;
                slot.transform.localRotation = Quaternion.AngleAxis(slotData.Rotation, Vector3.up);
                applianceSlots[i] = slot;
            }

            appliances = new List<HouseApplianceView>(decoration.Definition.ApplianceSlots.Length);
            foreach (var appliance in decoration.ApplianceSlots)
            {
                // Null entries are empty slots.
                if (appliance == null) continue;
                Decoration_OnApplianceAdded(appliance, appliance.SlotIndex);
            }
        }
	}

	protected override void OnDestroy()
    {
        if(Decoration != null)
        {
            Decoration.OnApplianceAdded -= Decoration_OnApplianceAdded;
            Decoration.OnApplianceRemoved -= Decoration_OnApplianceRemoved;
        }

        base.OnDestroy();
	}

    public GameObject GetApplianceSlot(int index)
    {
        // Index must be within the definition's slot count. For non-surface decorations the array
        // is null.
        return applianceSlots[index];
    }

    void Decoration_OnApplianceAdded(HouseAppliance arg1, int slotIndex)
    {
        appliances.Add(HouseApplianceView.Create(this, arg1));
    }

    void Decoration_OnApplianceRemoved(HouseAppliance arg1, int slotIndex)
    {
        // Linear scan. If several views reference the same appliance, the last one found is the
        // one removed.
        HouseApplianceView toremove = null;
        foreach(var it in appliances)
        {
            if(it != null && it.Appliance == arg1)
            {
                toremove = it;
            }
        }
        if(toremove != null)
        {
            appliances.Remove(toremove);
            Destroy(toremove.gameObject);
        }
    }
}
