/*
 * Represents a placed piece of house furniture that can hold appliances in numbered slots and can
 * serve as a spot where players perform gestures. When the definition is a surface, an array sized
 * to the definition's appliance slot list holds one appliance or null per slot. Placement,
 * removal, lookup, nearest-slot search and the world position and rotation math all index into
 * that array and into the definition's slot offsets. Appliance changes raise OnApplianceAdded and
 * OnApplianceRemoved, and moving or removing the decoration raises OnMovedOrRecycled. The slot
 * array is saved to and restored from JSON and a binary stream, and both loaders rebuild it from
 * the definition before filling it.
 */
using System;
using System.Collections.Generic;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm.House.Furniture
{
    public class HouseDecoration : BaseFurniture, IGestureLocation
    {
        #region members
        
        /// <summary>
        /// One entry per appliance slot of the definition, with null meaning the slot is free.
        /// InitAppliances creates the array only when the definition is a surface; for other
        /// definitions it is not created.
        /// </summary>
        private HouseAppliance[] applianceSlots;

        #endregion

        #region constructor

        /// <summary>
        /// Builds a decoration for a fresh placement. The base moved and removed events are both
        /// routed to OnMovedOrRecycled, and then the slot array is sized from the definition.
        /// </summary>
        public HouseDecoration(HouseData data, HouseDecorationDefinition definition, Int2 topLeftTile, int rotation,
            uint id)
            : base(data, definition, topLeftTile, rotation, id)
        {
            OnMoved += HouseDecoration_OnMoved;
            OnRemoved += HouseDecoration_OnMoved;
            InitAppliances();
        }

        /// <summary>
        /// Shared handler for both the base OnMoved and OnRemoved events, so gesture code that
        /// listens through IGestureLocation learns of either case through one event.
        /// </summary>
        private void HouseDecoration_OnMoved(BaseFurniture obj)
        {
            if (OnMovedOrRecycled != null)
            {
                OnMovedOrRecycled(this);
            }
        }

        /// <summary>
        /// Empty shell used before loading. It neither subscribes to the base events nor creates
        /// the slot array; FromJson and FromBinary call InitAppliances once the base load has set
        /// the definition.
        /// </summary>
        public HouseDecoration(HouseData farmData)
            : base(farmData)
        {

        }

        /// <summary>
        /// Type casted definition object
        /// </summary>
        public HouseDecorationDefinition Definition
        {
            // The as cast yields null when the stored definition is of another type.
            get { return definition as HouseDecorationDefinition; }
        }

        #endregion
        
        #region expose

        /// <summary>
        /// Called when an Appliance was added to this building
        /// </summary>
        public event Action<HouseAppliance, int> OnApplianceAdded;

        /// <summary>
        /// Called when an Appliance was removed
        /// </summary>
        public event Action<HouseAppliance, int> OnApplianceRemoved;

        /// <summary>
        /// Called when this Decoration has been moved or recycled
        /// </summary>
        public event Action<IGestureLocation> OnMovedOrRecycled;

        bool IGestureLocation.IsSlotted
        {
            // Only GestureSlotted decorations count as slotted; plain Gesture decorations report
            // false.
            get { return Definition.Interaction == HouseDecorationDefinition.HouseDecorationInteractionTypes.GestureSlotted; }
        }

        IGestureResourceDefinition IGestureLocation.GetResources()
        {
            return ShopManager.GetResources<HouseGestureResourceDefinition>(Definition);
        }

        int IGestureLocation.SlotCount
        {
            get{ return Definition.GestureSlots.Count; }
        }

        bool IGestureLocation.IsOccupied
        {
            get
            {
                // Occupancy is only tracked for slotted gestures. The code scans every non-null
                // player on the stage and reports true if any of them is gesturing at this
                // decoration. Recycling in Work checks this and refuses while the decoration is in
                // use.
                if (Definition.Interaction == HouseDecorationDefinition.HouseDecorationInteractionTypes.GestureSlotted)
                {
                    foreach (var player in StageScript.Instance.Players)
                    {
                        if(player == null) continue;
                        if (player.DecorationBeingGestured == this) return true;
                    }    
                }
                return false;
            }
        }

        DecorationSlot IGestureLocation.GetSlot(int slotIndex)
        {
            // Indexes the definition's gesture slot list directly, so the index must be below
            // SlotCount.
            return Definition.GestureSlots[slotIndex];
        }

        /// <summary>
        /// List of Appliances ordered by the slot
        /// </summary>
        public HouseAppliance[] ApplianceSlots
        {
            get { return applianceSlots; }
        }

        /// <summary>
        /// Can this decoration be used for Appliance storage
        /// </summary>
        public bool HasFreeApplianceSlots
        {
            get
            {
                // Non-surface decorations have no slot array, so they are rejected before the
                // array is read.
                if (!Definition.IsSurface) return false;
                for (int i = 0; i < applianceSlots.Length; i++)
                {
                    if (applianceSlots[i] == null) return true;
                }

                return false;
            }
        }

        public bool IsSlotFree(int slotIndex)
        {
            // An out-of-range index reports the slot as not free rather than throwing.
            if (slotIndex < 0 || slotIndex >= applianceSlots.Length)
            {
                return false;
            }

            return applianceSlots[slotIndex] == null;
        }

        /// <summary>
        /// Find the closest free slot to the input position
        /// </summary>
        /// <returns>Index of the slot. -1 if no free slots were found</returns>
        public int GetClosestFreeApplianceSlot(Vector3 position)
        {
            // Scans only free slots and keeps the nearest one by straight-line distance. The
            // strict less-than keeps the lower index on a tie. Example: free slots 0 and 2 at
            // distances 1.5 and 0.8 give 2. With every slot filled, -1 is returned.
            var bestSlot = -1;
            var bestDistance = float.MaxValue;

            for (int i = 0; i < applianceSlots.Length; i++)
            {
                if (applianceSlots[i] != null) continue; //Can only put into free slot
                var slotWorldPos = GetApplianceWorldPosition(i);
                var distance = Vector3.Distance(slotWorldPos, position);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestSlot = i;
                }
            }

            return bestSlot;
        }

        /// <summary>
        /// Find the closest appliance to the input position
        /// </summary>
        public HouseAppliance GetClosestUsedAppliance(Vector3 position)
        {
            // Same scan as GetClosestFreeApplianceSlot, but over occupied slots, and it returns
            // the appliance itself. It returns null when every slot is empty.
            var bestSlot = -1;
            var bestDistance = float.MaxValue;

            for (int i = 0; i < applianceSlots.Length; i++)
            {
                if (applianceSlots[i] == null) continue; //No appliance here

                var slotWorldPos = GetApplianceWorldPosition(i);
                var distance = Vector3.Distance(slotWorldPos, position);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestSlot = i;
                }
            }

            if (bestSlot >= 0)
            {
                return applianceSlots[bestSlot];
            }
            
            return null;
        }

        /// <summary>
        /// Convert a slot index to a world position value
        /// </summary>
        public Vector3 GetApplianceWorldPosition(int slotIndex)
        {
            // The building's quarter-turn rotation becomes a negative angle about the up axis. The
            // slot's offset from the definition is turned by that angle before being added to the
            // decoration's world position. Example: rotation 1 gives -90 degrees.
            var buildingRot = Quaternion.AngleAxis(-this.rotation * 90.0f, Vector3.up);

            return WorldPosition + buildingRot * Definition.ApplianceSlots[slotIndex].PositionOffset;
        }

        /// <summary>
        /// Convert an Appliance rotation value to a transform world rotation value
        /// </summary>
        public Quaternion GetApplianceWorldRotation(HouseApplianceDefinition def, int slotIndex, int rotation)
        {
            var buildingRot = Quaternion.AngleAxis(-this.rotation * 90.0f, Vector3.up);
            // Each step of the appliance's own rotation is 90 degrees if its definition allows
            // quarter turns, otherwise 180. The building rotation is then applied on top. Example:
            // slot rotation 0 and appliance rotation 1 without quarter turns give 180 degrees
            // before the building turn.
            var applianceRot = Quaternion.AngleAxis( Definition.ApplianceSlots[slotIndex].Rotation + rotation * (def.AllowQuarterRotation ? 90.0f : 180.0f), Vector3.up);

            return buildingRot * applianceRot;
        }

        /// <summary>
        /// Get all the settings for an appliance in input slot
        /// </summary>
        public HouseDecorationDefinition.ApplianceSlot GetApplianceOffset(int slotIndex)
        {
            return Definition.ApplianceSlots[slotIndex];
        }

        /// <summary>
        /// Add appliance to a slot (in case of no saved data)
        /// </summary>
        public void PlaceAppliance(HouseApplianceDefinition definition, int slot, int rotation, uint id)
        {
            // This method does no free or range check of its own. An occupied slot is overwritten,
            // and an index outside the array throws.
            var newAppliance = new HouseAppliance(this, definition, slot, rotation, id);
            applianceSlots[slot] = newAppliance;

            if (OnApplianceAdded != null) OnApplianceAdded(newAppliance, slot);
        }

        /// <summary>
        /// Get the Appliance in the slot
        /// </summary>
        public HouseAppliance GetAppliance(int slotIndex)
        {
            if (slotIndex < 0 || slotIndex >= applianceSlots.Length)
            {
                return null;
            }

            return applianceSlots[slotIndex];
        }

        /// <summary>
        /// Remove an Appliance from the list and do the callbacks
        /// </summary>
        public void RemoveAppliance(HouseAppliance appliance)
        {
            // The appliance's own SlotIndex decides which slot is cleared. A mismatch with the
            // stored appliance is only logged, and that slot is cleared anyway.
            var checkAppliance = GetAppliance(appliance.SlotIndex); 
            if(checkAppliance != appliance) Debug.LogError("RemoveAppliance: Wrong slot index!");

            applianceSlots[appliance.SlotIndex] = null;

            if (OnApplianceRemoved != null) OnApplianceRemoved(appliance, appliance.SlotIndex);
        }
        
        /// <summary>
        /// Only Recycle is handled; any other work type returns false with no fail reason. With
        /// performWork false, the call only checks whether recycling would be allowed.
        /// </summary>
        public bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason)
        {
            switch (workType)
            {
                case WorkType.Recycle:
                {
                    if (((IGestureLocation) this).IsOccupied)
                    {
                        failReason = FailedActionReason.NotPermitted;
                        return false;
                    }
                    
                    if (performWork)
                    {
                        // The refund is the farm's recycle value for this definition. The
                        // furniture is then removed from the house, and the action is reported
                        // with zero XP and the refunded amount.
                        var value = houseData.Building.FarmData.GetRecycleMoney(Definition);
                        houseData.Building.FarmData.EarnMoney(value, player);
                        houseData.RemoveFurniture(this);

                        houseData.Building.FarmData.HouseActionPerformed(houseData, WorldPosition, 0, value, null);
                    }

                    failReason = FailedActionReason.None;
                    return true;
                }
            }

            failReason = FailedActionReason.None;
            return false;
        }

        public bool Interact(LocalPlayerScript player, bool performWork, bool openDialogs)
        {
            // Both gesture interaction types start the player's decoration gesture, but only when
            // performWork is true. A check-only call, and every other interaction type, return
            // false.
            switch (Definition.Interaction)
            {
                case HouseDecorationDefinition.HouseDecorationInteractionTypes.GestureSlotted:
                case HouseDecorationDefinition.HouseDecorationInteractionTypes.Gesture:
                {
                    if (performWork)
                    {
                        player.StartDecorationGesture(this);
                        return true;
                    }

                    break;
                }
            }

            return false;
        }
        
        
        private void InitAppliances()
        {
            // Runs from the constructor and again after each load, so a fresh all-null array
            // replaces any earlier one.
            if(Definition.IsSurface)
                applianceSlots = new HouseAppliance[Definition.ApplianceSlots.Length];
        }
        
        public override JObject ToJson()
        {
            var json = base.ToJson();
            // Only occupied slots are written, each with its index under Slot, so gaps in the
            // array survive a round trip.
            if (Definition.IsSurface)
            {
                var jsonArray = new JArray();
                for (int i = 0; i < applianceSlots.Length; i++)
                {
                    if (applianceSlots[i] == null) continue;
                    var jsonSlot = new JObject();
                    jsonSlot.Add("Slot", i);
                    jsonSlot.Add("Appliance", applianceSlots[i].ToJson());
                    jsonArray.Add(jsonSlot);
                }

                json.Add("Appliances", jsonArray);
            }

            return json;
        }

        public override void ToBinary(System.IO.BinaryWriter writer)
        {
            base.ToBinary(writer);
            // Writes one flag per slot in order, followed by the appliance data when the slot is
            // occupied. FromBinary reads back exactly as many flags as the definition has slots,
            // so the slot count must match between save and load.
            if (Definition.IsSurface)
            {
                //Cupboard store Appliance data
                for (int i = 0; i < applianceSlots.Length; i++)
                {
                    if (applianceSlots[i] == null)
                    {
                        writer.Write(false);
                    }
                    else
                    {
                        writer.Write(true);
                        applianceSlots[i].ToBinary(writer);
                    }
                }
            }
        }

        public override bool FromJson(JObject json)
        {
            if(!base.FromJson(json)) return false;
            
            // The base load sets the definition, so the slot array can only be sized after it.
            InitAppliances();

            if (Definition.IsSurface)
            {
                var jsonArray = json.GetValue("Appliances") as JArray;
                
                if (jsonArray != null)
                {
                    for (int i = 0; i < jsonArray.Count; i++)
                    {
                        var jsonSlot = jsonArray[i] as JObject;
                        var slotId = jsonSlot.ParseIntAttribute("Slot", 0);
                        // A slot index outside the array aborts the whole load with false.
                        if (slotId < 0 || slotId >= applianceSlots.Length)
                        {
                            Debug.LogError("Invalid Appliance slot!");
                            return false;
                        }

                        var jsonAppliance = jsonSlot.GetValue("Appliance") as JObject;
                        if (jsonAppliance != null)
                        {
                            // HouseAppliance.FromJson returns null when the appliance definition
                            // is unknown, which leaves that slot free.
                            var appliance = HouseAppliance.FromJson(this, slotId, jsonAppliance);
                            applianceSlots[slotId] = appliance;
                        }
                    }
                }
            }

            return true;
        }

        public override void FromBinary(System.IO.BinaryReader reader)
        {
            base.FromBinary(reader);
            // Sized from the definition the base just read, before any of the per-slot flags are
            // consumed.
            InitAppliances();

            if (Definition.IsSurface)
            {
                //Cupboard store Appliance data
                for (int i = 0; i < applianceSlots.Length; i++)
                {
                    var hasAppliance = reader.ReadBoolean();
                    if(!hasAppliance) continue;
                    // A null result from HouseAppliance.FromBinary leaves the slot free. Its bytes
                    // are still consumed, so later slots stay aligned in the stream.
                    var appliance = HouseAppliance.FromBinary(this, i, reader);
                    applianceSlots[i] = appliance;
                }
            }
        }

        public override HouseTileContents CreateTile(HouseTile tile)
        {
            // Each tile covered by this decoration gets decoration-specific tile contents.
            return new Contents.HouseDecorationTileContents(this, tile);
        }

        #endregion
    }
}
