/*
 * Represents an appliance sitting in one slot of a HouseDecoration. It holds its definition, slot
 * index, rotation and id, and caches a world position built from the decoration's position and
 * rotation and the slot's offset. New appliances are built with every field. Loaded ones start
 * from the decoration and slot only and get the rest from FromJson or FromBinary, whose static
 * wrappers return null when the definition cannot be found.
 */
using System;
using System.IO;
using Logic.Farm.House.Furniture;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm.House
{
    public partial class HouseAppliance
    {
        #region variables

        /// <summary>
        /// Only UpdateCenter sets this, during construction or a load.
        /// </summary>
        private Vector3 worldPosition;
        protected HouseApplianceDefinition definition;
        protected HouseDecoration decoration;

        protected int slotIndex;
        protected int rotation;
        protected uint id;

        #endregion

        #region constructor

        public HouseAppliance(HouseDecoration decoration, HouseApplianceDefinition definition, int slotIndex, int rotation, uint id)
        {
            this.definition = definition;
            this.slotIndex = slotIndex;
            this.decoration = decoration;
            this.rotation = rotation;
            // UpdateCenter reads both decoration and slotIndex, so they must be assigned before
            // this call.
            UpdateCenter();

            this.id = id;
        }

        /// <summary>
        /// Partial object used for loading; definition, rotation, id and position are filled in by
        /// FromJson or FromBinary.
        /// </summary>
        public HouseAppliance(HouseDecoration decoration, int slotIndex)
        {
            this.decoration = decoration;
            this.slotIndex = slotIndex;
        }

        #endregion

        #region expose

        /// <summary>
        /// Called when this Appliance has been moved
        /// </summary>
        public event Action<HouseAppliance> OnMoved;

        /// <summary>
        /// Called when this Appliance has been removed
        /// </summary>
        public event Action<HouseAppliance> OnRemoved;

        /// <summary>
        /// Description object
        /// </summary>
        public HouseApplianceDefinition Definition
        {
            get { return definition; }
        }

        /// <summary>
        /// Decoration object where the Appliance is installed
        /// </summary>
        public HouseDecoration Decoration
        {
            get { return decoration; }
        }

        public int SlotIndex
        {
            get { return slotIndex; }
        }

        public int Rotation
        {
            get { return rotation; }
        }

        public Vector3 WorldPosition
        {
            get { return worldPosition; }
        }

        public uint Id
        {
            get { return id; }
        }

        /// <summary>
        /// Update world position based on the slot, decoration rotation and building position
        /// </summary>
        private void UpdateCenter()
        {
            // Turns the slot's offset by the decoration's rotation in quarter turns about the up
            // axis, then adds it to the decoration's world position.
            var buildingRot = Quaternion.AngleAxis(decoration.Rotation * 90.0f, Vector3.up);

            worldPosition = decoration.WorldPosition + buildingRot * decoration.Definition.ApplianceSlots[slotIndex].PositionOffset;
        }

        public virtual JObject ToJson()
        {
            var jObj = new JObject();

            // The uint id is stored as an int under building_id and parsed back as a uint in
            // FromJson.
            jObj.Add("building_id", (int) id);
            jObj.Add("id", definition.FullId);
            jObj.Add("rotation", rotation);

            return jObj;
        }

        public virtual void ToBinary(BinaryWriter writer)
        {
            writer.Write(id);
            writer.Write(definition.FullIdHash);
            writer.Write((byte)rotation);
        }

        public virtual bool FromJson(JObject json)
        {
            id = json.ParseUIntAttribute("building_id", 0);
            var defId = json.GetAttribute("id", string.Empty);
            definition = ShopManager.GetHouseItem<HouseApplianceDefinition>(defId);
            rotation = json.ParseIntAttribute("rotation", 0);
            // Id and rotation are already assigned when this check fails. The static FromJson then
            // returns null instead of the object.
            if (definition == null)
            {
                Debug.LogError("Appliance definition not found! " + defId);
                return false;
            }

            UpdateCenter();
            return true;
        }

        /// <summary>
        /// Called from HouseDecoration when this appliance has been removed
        /// </summary>
        public void Removed()
        {
            if (OnRemoved != null) OnRemoved(this);
        }

        public virtual void FromBinary(BinaryReader reader)
        {
            id = reader.ReadUInt32();

            var defHash = reader.ReadInt32();
            definition = ShopManager.GetHouseItemByHash<HouseApplianceDefinition>(defHash);
            // A missing definition is only logged. The rotation byte is still read, so the stream
            // stays positioned for what follows, and the static FromBinary then returns null.
            if (definition == null)
            {
                Debug.LogError("Appliance definition not found! " + defHash);
            }

            rotation = reader.ReadByte();
            UpdateCenter();
        }

        public static HouseAppliance FromJson(HouseDecoration decoration, int slotIndex, JObject json)
        {
            var appliance = new HouseAppliance(decoration, slotIndex);
            if (!appliance.FromJson(json)) return null;
            
            return appliance;
        }

        public static HouseAppliance FromBinary(HouseDecoration decoration, int slotIndex, BinaryReader reader)
        {
            var appliance = new HouseAppliance(decoration, slotIndex);
            // Returns null when the definition is missing, like the JSON path.
            appliance.FromBinary(reader);
            if (appliance.definition == null) return null;
            return appliance;

        }

        #endregion
    }
}
