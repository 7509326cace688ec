/*
 * Spawns the door model for the room of the internal building on the same GameObject, choosing the
 * exit or normal prefab by IsExitDoor. It swaps the model whenever the room's door definition
 * changes.
 */
using UnityEngine;
using Lorrevia.Utils;
using Logic.Farm.House;

class HouseDoorView : MonoBehaviour
{
    HouseInternalBuildingView internalBuildingView;

    public bool IsExitDoor;

    GameObject doorModel;

    HouseRoom room;

    HouseRoomDoorDefinition doorDefinition;

    void Awake()
    {
        internalBuildingView = GetComponent<HouseInternalBuildingView>();
    }

    void Start()
    {
        // Start runs after Create has called Init, so InternalBuilding is set by then. When it is
        // null, no room is tracked.
        if (internalBuildingView.InternalBuilding != null)
        {
            room = internalBuildingView.InternalBuilding.Room;
            room.OnMaterialChanged += Room_OnMaterialChanged;

            // Called once directly so the initial door model is built without waiting for an
            // event.
            Room_OnMaterialChanged(room);
        }
    }

    void OnDestroy()
    {
        if(room != null)
        {
            room.OnMaterialChanged -= Room_OnMaterialChanged;
        }
    }

    void Room_OnMaterialChanged(HouseRoom room)
    {
        // Material changes that keep the same door definition leave the existing model in place.
        if(room.Door != doorDefinition)
        {
            doorDefinition = this.room.Door;

            var resources = ShopManager.GetResources<HouseRoomDoorResourceDefinition>(this.room.Door);

            if(doorModel != null)
            {
                Destroy(doorModel);
            }

            if(resources == null)
            {
                Debug.LogError("Door Resource is null!" + this.room.Door.Id);
            }

            doorModel = Instantiate<GameObject>(IsExitDoor ? resources.DoorExitPrefab : resources.DoorPrefab, transform);
            SceneUtils.Reset(doorModel.transform);
        }
    }
}
