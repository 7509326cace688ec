/*
 * Owns the view side of a whole farm. Initialize adds and configures an AutoDisabler, creates
 * views for the farm's existing buildings, animal fields and ponds, instantiates a chunk prefab
 * for each chunk cell and then subscribes to the farm's events. Placed, updated and removed events
 * keep three model-to-view dictionaries in step, and the Get*View lookups return null for a model
 * without a view. OnDestroy drops the farm subscriptions once farmData has been stored.
 */
using System.Collections.Generic;
using UnityEngine;
using Logic.Farm;
using Logic.Farm.Buildings;
using Lorrevia.Utils;

public class FarmDataView : MonoBehaviour
{
    FarmData farmData;
    GameObject buildingsRoot;

    AutoDisabler autoDisabler;


    List<FarmChunkView> farmChunks = new List<FarmChunkView>();
    Dictionary<BaseBuilding, BaseBuildingView> buildings = new Dictionary<BaseBuilding, BaseBuildingView>();
    Dictionary<AnimalField, AnimalFieldView> fields = new Dictionary<AnimalField, AnimalFieldView>();
    Dictionary<Pond, PondView> ponds = new Dictionary<Pond, PondView>();

    public FarmData FarmData { get { return farmData; } }
    public GameObject BuildingsRoot { get { return buildingsRoot; } }

    public AutoDisabler AutoDisabler { get { return autoDisabler; } }

    /// <summary>
    /// TryGetValue leaves view null on a miss, so callers get null rather than an exception.
    /// </summary>
    public BaseBuildingView GetBuildingView(BaseBuilding building)
    {
        BaseBuildingView view;
        buildings.TryGetValue(building, out view);
        return view;
    }

    public AnimalFieldView GetFieldView(AnimalField field)
    {
        AnimalFieldView view;
        fields.TryGetValue(field, out view);
        return view;
    }

    void OnSettingsChanged()
    {
        if (autoDisabler != null)
            autoDisabler.EnableRadius = GetEnableRadius();
    }

    /// <summary>
    /// Quality level 0 gives 15, 1 gives 20, 2 and any unlisted level give 30, 3 gives 40 and 4
    /// gives 50.
    /// </summary>
    public float GetEnableRadius()
    {
        switch (QualitySettings.GetQualityLevel())
        {
            case 0:
                return 15f;
            case 1:
                return 20f;
            default:
            case 2:
                return 30f;
            case 3:
                    return 40f;
            case 4:
                return 50f;
        }  
    }

    public PondView GetPondView(Pond pond)
    {
        PondView view;
        ponds.TryGetValue(pond, out view);
        return view;
    }


    public void Initialize(FarmData farmData)
    {

        // Created before chunks load, because fence views built during chunk loading register with
        // it in their Init.
        autoDisabler = gameObject.AddComponent<AutoDisabler>();
        autoDisabler.EnableRadius = GetEnableRadius();
        autoDisabler.GridSize = 4;
        autoDisabler.UpdateRate = 15;
        autoDisabler.MaxActivationsPerFrame = 75;
        StageScript.Instance.OnPlayerSet += Instance_OnPlayerSet;

        buildingsRoot = new GameObject("BuildingsRoot");
        buildingsRoot.transform.parent = transform;
        SceneUtils.Reset(buildingsRoot.transform);

        // Existing models get views here and events are subscribed only afterwards, so no model is
        // handled by both paths.
        foreach (var building in farmData.Buildings)
        {
            OnBuildingPlaced(building);
        }

        foreach (var animalField in farmData.AnimalFields)
        {
            OnAnimalFieldPlaced(animalField);
        }

        foreach (var animalField in farmData.Ponds)
        {
            OnPondPlaced(animalField);
        }
        this.farmData = farmData;

        for (int x = 0; x < farmData.Chunks.GetLength(0); x++)
            for (int y = 0; y < farmData.Chunks.GetLength(1); y++)
            {
                LoadChunk(x, y, farmData.Chunks[x, y]);
            }

        farmData.OnBuildingPlaced += OnBuildingPlaced;
        farmData.OnBuildingRemoved += OnBuildingRemoved;

        farmData.OnAnimalFieldPlaced += OnAnimalFieldPlaced;
        farmData.OnAnimalFieldUpdated += OnAnimalFieldUpdated;
        farmData.OnAnimalFieldRemoved += OnAnimalFieldRemoved;

        farmData.OnPondPlaced += OnPondPlaced;
        farmData.OnPondUpdated += OnPondUpdated;
        farmData.OnPondRemoved += OnPondRemoved;

    }

    void OnDestroy()
    {
        if (farmData == null)
            return;

        farmData.OnBuildingPlaced -= OnBuildingPlaced;
        farmData.OnBuildingRemoved -= OnBuildingRemoved;

        farmData.OnAnimalFieldPlaced -= OnAnimalFieldPlaced;
        farmData.OnAnimalFieldUpdated -= OnAnimalFieldUpdated;
        farmData.OnAnimalFieldRemoved -= OnAnimalFieldRemoved;

        farmData.OnPondPlaced -= OnPondPlaced;
        farmData.OnPondUpdated -= OnPondUpdated;
        farmData.OnPondRemoved -= OnPondRemoved;
    }

    private void Instance_OnPlayerSet(GameObject obj)
    {
        // The disabler's reference transform is set only once the stage reports a player.
        autoDisabler.RefTransform = obj.transform;
    }

    void LoadChunk(int x, int y, FarmChunk chunkData)
    {
        if (chunkData == null)
        {
            Debug.LogError("Chunk Data is null!");
            return;
        }

        if (chunkData.Definition == null)
        {
            Debug.LogError("Chunk Definition is null!");
            return;
        }



        GameObject chunk = ShopManager.GetChunkResource(chunkData.Definition);
        // Chunk indices are scaled by ChunkWorldSize to place the prefab on the XZ plane, parented
        // to this object.
        Vector3 pos = new Vector3(x * GameGlobals.ChunkWorldSize.x, 0, y * GameGlobals.ChunkWorldSize.y);
        GameObject chunkObj = Instantiate<GameObject>(chunk, pos, Quaternion.identity, transform);

        // The prefab must carry a FarmChunkView; Initialize receives this object, through which
        // fences reach the AutoDisabler.
        FarmChunkView view = chunkObj.GetComponent<FarmChunkView>();
        view.Initialize(this, chunkData);

        farmChunks.Add(view);

    }

    void OnBuildingPlaced(BaseBuilding obj)
    {
        // Dictionary.Add throws if the same building is reported twice; fields and ponds behave
        // alike.
        buildings.Add(obj, BaseBuildingView.Create(this, obj));
    }

    /// <summary>
    /// Acts only when a view is registered: the entry is removed, then the view's GameObject
    /// destroyed.
    /// </summary>
    void OnBuildingRemoved(BaseBuilding obj)
    {
        BaseBuildingView view = GetBuildingView(obj);
        if (view != null)
        {
            buildings.Remove(obj);
            Destroy(view.gameObject);
        }
    }

    void OnAnimalFieldPlaced(AnimalField obj)
    {

        fields.Add(obj, AnimalFieldView.Create(this, obj));
    }

    void OnAnimalFieldUpdated(AnimalField obj)
    {
        AnimalFieldView view = GetFieldView(obj);
        if (view != null)
        {
            // Updates only refresh an existing view's path; a model without a view is ignored.
            view.UpdatePath();
        }
    }

    void OnAnimalFieldRemoved(AnimalField obj)
    {
        AnimalFieldView view = GetFieldView(obj);
        if (view != null)
        {
            fields.Remove(obj);
            Destroy(view.gameObject);
        }
    }

    void OnPondPlaced(Pond obj)
    {
        ponds.Add(obj, PondView.Create(this, obj));
    }

    void OnPondUpdated(Pond obj)
    {
        PondView view = GetPondView(obj);
        if (view != null)
        {
            view.UpdatePath();
        }
    }

    void OnPondRemoved(Pond obj)
    {
        PondView view = GetPondView(obj);
        if (view != null)
        {
            ponds.Remove(obj);
            Destroy(view.gameObject);
        }
    }


}
