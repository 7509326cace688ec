/*
 * Applies a house room's wall, floor and ceiling materials to the child meshes of one room model.
 * Start finds the HouseDataView above it, looks up the room by RoomIndex, sorts child renderers
 * into groups by GameObject name, subscribes to material changes and applies materials once. Every
 * change then rebuilds the wall and corner material copies and reassigns all groups. If the data
 * view, its house or the room is missing, Start returns early and nothing is subscribed.
 */
using Logic.Farm.House;
using System.Collections.Generic;
using UnityEngine;

public class HouseRoomView : MonoBehaviour
{
    List<MeshRenderer> cornerList;
    List<MeshRenderer> wallList;
    List<MeshRenderer> ceilingList;
    List<MeshRenderer> floorList;
    List<MeshRenderer> floorBorderList;

    public int RoomIndex;

    HouseRoom houseRoom;

    Material wallMaterial;
    Material cornerMaterial;

    void Start()
    {
        var com = GetComponentInParent<HouseDataView>();
        if (com == null)
        {
            return;
        }
        if (com.House == null)
        {
            return;
        }
        houseRoom = com.House.GetRoom(RoomIndex);

        if (houseRoom == null)
        {
            return;
        }

        // Capacities are only initial sizes; any number of matching renderers can be added.
        cornerList = new List<MeshRenderer>(4);
        wallList = new List<MeshRenderer>(4);
        ceilingList = new List<MeshRenderer>(1);
        floorList = new List<MeshRenderer>(1);
        floorBorderList = new List<MeshRenderer>(4);

        var meshRends = GetComponentsInChildren<MeshRenderer>();

        if (meshRends != null && meshRends.Length > 0)
        {
            foreach (var it in meshRends)
            {
                // Tests run in this order and the first match wins, so a name containing both
                // "Floor" and "Border" goes to floorList. Renderers matching none of the words are
                // left untouched.
                if (it.gameObject.name.Contains("Corner"))
                {
                    cornerList.Add(it);
                }
                else if (it.gameObject.name.Contains("Wall"))
                {
                    wallList.Add(it);
                }
                else if (it.gameObject.name.Contains("Ceiling"))
                {
                    ceilingList.Add(it);
                }
                else if (it.gameObject.name.Contains("Floor"))
                {
                    floorList.Add(it);
                }
                else if (it.gameObject.name.Contains("Border"))
                {
                    floorBorderList.Add(it);
                }
            }
        }

        houseRoom.OnMaterialChanged += HouseRoom_OnMaterialChanged;
        UpdateMaterial();
    }

    public bool FarmWallEnabled
    {
        set
        {
            // Does nothing until UpdateMaterial has created the per-room copies.
            if (wallMaterial == null) return;

            if (value)
            {
                wallMaterial.EnableKeyword("_FARM_WALL");
                cornerMaterial.EnableKeyword("_FARM_WALLCORNER");
            }
            else
            {
                wallMaterial.DisableKeyword("_FARM_WALL");
                cornerMaterial.DisableKeyword("_FARM_WALLCORNER");
            }
        }
    }

    void OnDestroy()
    {
        if (houseRoom != null)
        {
            houseRoom.OnMaterialChanged -= HouseRoom_OnMaterialChanged;
        }
    }

    private void HouseRoom_OnMaterialChanged(HouseRoom obj)
    {
        UpdateMaterial();
    }

    void UpdateMaterial()
    {
        var wallResources = ShopManager.GetResources<HouseRoomWallResourceDefinition>(houseRoom.Wall);

        // Both are new copies of the same source material, so toggling their keywords affects this
        // room only and leaves the shared wall material unchanged. A new pair is made on each
        // material change.
        wallMaterial = new Material(wallResources.WallMaterial);
        cornerMaterial = new Material(wallResources.WallMaterial);
        // Resets the farm wall keywords to enabled after every material change.
        FarmWallEnabled = true;

        var floorResources = ShopManager.GetResources<HouseRoomFloorResourceDefinition>(houseRoom.Floor);

        foreach (var it in cornerList)
        {
            it.material = cornerMaterial;
        }

        foreach (var it in wallList)
        {
            it.material = wallMaterial;
        }

        foreach (var it in floorBorderList)
        {
            // Borders get the shared source material, so the keywords above never reach them.
            it.material = wallResources.WallMaterial;
        }

        foreach (var it in floorList)
        {
            it.material = floorResources.FloorMaterial;

            // The physics material goes on the first collider found on the floor object or its
            // children, if there is one.
            var id = it.gameObject.GetComponentInChildren<Collider>();
            if (id != null)
            {
                id.sharedMaterial = floorResources.PhysicMaterial;
            }
        }

        foreach (var it in ceilingList)
        {
            it.material = wallResources.CeilingMaterial;
        }
    }
}
