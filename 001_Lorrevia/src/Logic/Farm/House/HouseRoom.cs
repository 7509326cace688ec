/*
 * Keeps one house room's wall, floor and door material definitions. Materials are changed through
 * a category switch that raises OnMaterialChanged. The room saves as JSON with full ids or as
 * binary with id hashes, and loading resolves both through ShopManager. The definition constructor
 * starts from the room definition's defaults, while the two-argument one leaves all three unset
 * until FromJson or FromBinary fills them. HouseRoomGroup is an empty MonoBehaviour declared
 * beside it.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Lorrevia.Utils;
using System.IO;
using Logic.Farm.House;

public class HouseRoomGroup : MonoBehaviour {

}

namespace Logic.Farm.House {

    public class HouseRoom {

        private int roomIndex;
        private HouseData houseData;

        /// <summary>
        /// Each of these can be null after loading if its lookup failed. ToJson and ToBinary read
        /// FullId and FullIdHash from them, so all three must be set before saving.
        /// </summary>
        private HouseRoomWallDefinition wall;
        private HouseRoomFloorDefinition floor;
        private HouseRoomDoorDefinition door;

        public HouseRoom(HouseData houseData, int roomIndex, HouseRoomDefinition definition) {
            this.houseData = houseData;
            this.roomIndex = roomIndex;

            this.wall = definition.DefaultWallDecoration;
            this.door = definition.DefaultDoorDecoration;
            this.floor = definition.DefaultFloorDecoration;
        }

        /// <summary>
        /// Leaves wall, floor and door null; the static loaders assign them right after.
        /// </summary>
        public HouseRoom(HouseData houseData, int roomIndex) {
            // Only used for deserialization
            this.houseData = houseData;
            this.roomIndex = roomIndex;
        }

        public int RoomIndex => this.roomIndex;
        public HouseData HouseData => this.houseData;

        public HouseRoomWallDefinition Wall => wall;
        public HouseRoomFloorDefinition Floor => floor;
        public HouseRoomDoorDefinition Door => door;

        public event System.Action<HouseRoom> OnMaterialChanged;

        /// <summary>
        /// Fails only when the category's current slot already holds this same definition instance,
        /// compared by reference after an as-cast to that category's type. Categories outside the
        /// switch always succeed.
        /// </summary>
        public bool CanSetMaterial(HouseRoomMaterialDefinition definition, out FailedActionReason failReason) {
            switch (definition.Category) {
                case HouseMaterialType.Wall:
                    if (this.wall == definition as HouseRoomWallDefinition) {
                        failReason = FailedActionReason.MaterialAlreadySet;
                        return false;
                    }
                    break;
                case HouseMaterialType.Door:
                    if (this.door == definition as HouseRoomDoorDefinition) {
                        failReason = FailedActionReason.MaterialAlreadySet;
                        return false;
                    }
                    break;
                case HouseMaterialType.Floor:
                    if (this.floor == definition as HouseRoomFloorDefinition) {
                        failReason = FailedActionReason.MaterialAlreadySet;
                        return false;
                    }
                    break;
            }
            failReason = FailedActionReason.None;
            return true;
        }

        /// <summary>
        /// The as-cast means a definition whose type does not match its Category leaves that slot
        /// null. The event fires on every call, even when nothing changed.
        /// </summary>
        public void SetMaterial(HouseRoomMaterialDefinition definition) {
            switch (definition.Category) {
                case HouseMaterialType.Wall:
                    this.wall = definition as HouseRoomWallDefinition;
                    break;
                case HouseMaterialType.Door:
                    this.door = definition as HouseRoomDoorDefinition;
                    break;
                case HouseMaterialType.Floor:
                    this.floor = definition as HouseRoomFloorDefinition;
                    break;
            }
            OnMaterialChanged?.Invoke(this);
        }

        /// <summary>
        /// SAVE GAME METHODS
        /// </summary>

        public JObject ToJson() {
            // The keys index, wall, floor and door must match the ones FromJson reads.
            JObject json = new JObject();

            json.Add("index", this.roomIndex);
            json.Add("wall", this.wall.FullId);
            json.Add("floor", this.floor.FullId);
            json.Add("door", this.door.FullId);

            return json;
        }

        /// <summary>
        /// Writes three ints in the order wall, floor, door and no room index. FromBinary reads
        /// them in the same order and takes the index from its caller.
        /// </summary>
        public void ToBinary(BinaryWriter writer) {
            writer.Write(this.wall.FullIdHash);
            writer.Write(this.floor.FullIdHash);
            writer.Write(this.door.FullIdHash);
        }

        /// <summary>
        /// A missing key becomes an empty id. A failed lookup only logs an error, so the room is
        /// still returned with that slot null.
        /// </summary>
        public static HouseRoom FromJson(HouseData houseData, JObject json) {
            int index = JsonHelper.ParseIntAttribute(json, "index");
            HouseRoom room = new HouseRoom(houseData, index);

            string wallId = JsonHelper.GetAttribute(json, "wall", string.Empty);
            string floorId = JsonHelper.GetAttribute(json, "floor", string.Empty);
            string doorId = JsonHelper.GetAttribute(json, "door", string.Empty);

            room.wall = ShopManager.GetHouseMaterial<HouseRoomWallDefinition>(wallId);
            room.floor = ShopManager.GetHouseMaterial<HouseRoomFloorDefinition>(floorId);
            room.door = ShopManager.GetHouseMaterial<HouseRoomDoorDefinition>(doorId);

            if (room.door == null) { Debug.LogError("Door definition not found! " + doorId); }
            if (room.wall == null) { Debug.LogError("Wall definition not found! " + wallId); }
            if (room.floor == null) { Debug.LogError("Floor definition not found! " + floorId); }

            return room;
        }

        /// <summary>
        /// Reads the hashes in the order ToBinary wrote them; failed lookups are logged and left
        /// null, as in FromJson.
        /// </summary>
        public static HouseRoom FromBinary(HouseData houseData, int roomIndex, BinaryReader reader) {
            HouseRoom room = new HouseRoom(houseData, roomIndex);

            int wallHash = reader.ReadInt32();
            int floorHash = reader.ReadInt32();
            int doorHash = reader.ReadInt32();

            room.wall = ShopManager.GetHouseMaterialByHash<HouseRoomWallDefinition>(wallHash);
            room.floor = ShopManager.GetHouseMaterialByHash<HouseRoomFloorDefinition>(floorHash);
            room.door = ShopManager.GetHouseMaterialByHash<HouseRoomDoorDefinition>(doorHash);

            if (room.door == null) { Debug.LogError("Door definition not found! " + doorHash); }
            if (room.wall == null) { Debug.LogError("Wall definition not found! " + wallHash); }
            if (room.floor == null) { Debug.LogError("Floor definition not found! " + floorHash); }

            return room;
        }

    }

}
