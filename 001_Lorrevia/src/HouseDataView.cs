/*
 * Keeps one BaseFurnitureView per furniture item of a house in step with the house data.
 * Initialize builds the furniture root, creates views for the furniture already present, stores
 * the house, spawns the house chunk prefab and a floor root, and only then subscribes to placement
 * and removal events. After that, each later change adds or destroys a view. The dictionary is the
 * only record of which view belongs to which furniture.
 */
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Graphical representation of a decoration house
/// </summary>
public class HouseDataView : MonoBehaviour
{
    Logic.Farm.House.HouseData house;
    /// <summary>
    /// Keyed by the furniture data object. Dictionary.Add in OnFurniturePlaced throws if the same
    /// object is placed twice.
    /// </summary>
    Dictionary<Logic.Farm.House.Furniture.BaseFurniture, BaseFurnitureView> buildings = new Dictionary<Logic.Farm.House.Furniture.BaseFurniture, BaseFurnitureView>();

    GameObject furnitureRoot;
    GameObject floorRoot;

    GameObject[] mergedRoots;

    public Logic.Farm.House.HouseData House { get { return house; } }

    public GameObject FurnitureRoot { get { return furnitureRoot; } }

    /// <summary>
    /// Find corresponding view for given data. Useful for editing purpuses.
    /// </summary>
    /// <returns>The corresponding view (if the tile in removed, view will be removed too.</returns>
    /// <param name="tile">Tile.</param>
    public BaseFurnitureView GetFurnitureView(Logic.Farm.House.Furniture.BaseFurniture building)
    {
        // TryGetValue leaves view null when the furniture has no entry, so callers get null rather
        // than an exception.
        BaseFurnitureView view;
        buildings.TryGetValue(building, out view);
        return view;
    }

    public void Initialize(Logic.Farm.House.HouseData house)
    {
        // Must exist before the loop below, because BaseFurnitureView.Create parents each new view
        // under FurnitureRoot.
        furnitureRoot = new GameObject("FurnitureRoot");
        furnitureRoot.transform.parent = transform;
        furnitureRoot.transform.Reset();

        foreach (var it in house.Furniture)
        {
            OnFurniturePlaced(it);
        }

        // Assigned before LoadChunk, which reads house.Definition.
        this.house = house;

        LoadChunk();

        house.OnFurniturePlaced += OnFurniturePlaced;
        house.OnFurnitureRemoved += OnFurnitureRemoved;
    }

    void OnDestroy()
    {
        if (house != null)
        {
            house.OnFurniturePlaced -= OnFurniturePlaced;
            house.OnFurnitureRemoved -= OnFurnitureRemoved;
        }
    }

    void LoadChunk()
    {
        if (house.Definition == null)
        {
            Debug.LogError("House Definition is null!");
            return;
        }

        var resourcePrefab = ShopManager.GetHouseChunkResource(house.Definition.Chunk);

        var position = GameGlobals.House_BaseChunkPosition;

        Instantiate<GameObject>(resourcePrefab, position, Quaternion.identity, transform);

        InitializeChunk();
    }

    public void InitializeChunk()
    {
        floorRoot = new GameObject("FloorRoot");
        floorRoot.transform.parent = transform;
        floorRoot.transform.Reset();
    }

    void OnFurniturePlaced(Logic.Farm.House.Furniture.BaseFurniture obj)
    {
        // Create returns null when there is no prefab or no view component, and that null is still
        // stored as the value.
        buildings.Add(obj, BaseFurnitureView.Create(this, obj));
    }

    void OnFurnitureRemoved(Logic.Farm.House.Furniture.BaseFurniture obj)
    {
        var view = GetFurnitureView(obj);

        if (view != null)
        {
            buildings.Remove(obj);
            Destroy(view.gameObject);
        }
    }
}
