/*
 * Builds and maintains the visuals of one farm chunk. Initialize creates child roots for floor,
 * fences and merged meshes, spawns a tile view for each valid cell of the chunk definition, binds
 * each view to its tile data, creates views for fences already in the data and hides limit objects
 * facing neighbouring chunks. Chunk fence events and the farm's chunk-unlock event keep it current
 * until OnDestroy unsubscribes. Floor meshes are combined per merge group: groups are flagged
 * pending, and MergeTiles rebuilds only flagged ones, a frame after loading or at end of frame
 * after SetRequiresMerge.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Logic.Farm;
using Lorrevia.Utils;

public class FarmChunkView : MonoBehaviour
{
   
    FarmDataView farmDataView;
    FarmChunk chunkData;
    FarmTileView[,] floorTiles;

    GameObject floorRoot;
    GameObject fencesRoot;
    GameObject[] mergedRoots;

    List<FarmFenceView> fences = new List<FarmFenceView>();


    public GameObject Limits_Top;
    public GameObject Limits_Bottom;
    public GameObject Limits_Left;
    public GameObject Limits_Right;

    public FarmDataView FarmDataView { get { return farmDataView; } }
    public FarmChunk ChunkData { get { return chunkData; } }

    public GameObject FencesRoot { get { return fencesRoot; } }


    public void Initialize(FarmDataView farmDataView, FarmChunk chunkData)
    {
        this.farmDataView = farmDataView;
        floorRoot = new GameObject("FloorRoot");
        floorRoot.transform.parent = transform;
        SceneUtils.Reset(floorRoot.transform);

        fencesRoot = new GameObject("FencesRoot");
        fencesRoot.transform.parent = transform;
        SceneUtils.Reset(fencesRoot.transform);

        mergedRoots = new GameObject[MergeGroupCount];
        for (int i = 0; i < MergeGroupCount; i++)
        {
            mergedRoots[i] = new GameObject("MergedRoot");
            mergedRoots[i].transform.parent = transform;
            SceneUtils.Reset(mergedRoots[i].transform);
        }

        floorTiles = new FarmTileView[GameGlobals.ChunkSize.x, GameGlobals.ChunkSize.y];
        // chunkData must be assigned before LoadTiles, which reads chunkData.Definition.
        this.chunkData = chunkData;
        LoadTiles();

        chunkData.OnFencePlaced += ChunkData_OnFencePlaced;
        chunkData.OnFenceRemoved += ChunkData_OnFenceRemoved;
        chunkData.FarmData.OnChunkUnlocked += FarmData_OnChunkUnlocked;
        //Some fences will have been loaded before we were listening, so load them here.

        var tiles = chunkData.Tiles;
        for (int x = 0; x < GameGlobals.ChunkSize.x; x++)
            for (int y = 0; y < GameGlobals.ChunkSize.y; y++)
            {
                FarmTile data = tiles[x, y];
                FarmTileView view = floorTiles[x, y];
                // True when exactly one of the data tile and the view tile is null, so the
                // definition used by LoadTiles and the chunk's tile data disagree about that cell;
                // it is logged and skipped.
                if (data == null != (view == null))
                {
                    Debug.LogError("Chunk Visual and Data tiles do not match!");
                    continue;
                }

                if (data != null)
                    view.SetTile(data, this);

            }


        // The fence grid has one more entry than tiles on each axis and two slots in its third
        // index; each fence found goes through the same handler the placement event uses.
        for (int x = 0; x < GameGlobals.ChunkSize.x + 1; x++)
            for (int y = 0; y < GameGlobals.ChunkSize.y + 1; y++)
            {
                var fence=chunkData.Fences[x, y, 0];
                if (fence != null)
                    ChunkData_OnFencePlaced(fence);

                fence = chunkData.Fences[x, y, 1];
                if (fence != null)
                    ChunkData_OnFencePlaced(fence);
            }
        CheckLimits();

        // The coroutine yields once, so every tile's UpdateFloor runs on the frame after
        // Initialize.
        StartCoroutine(startUpdateFloor());

    }

    IEnumerator startUpdateFloor()
    {
        yield return null;

        for (int x = 0; x < GameGlobals.ChunkSize.x; x++)
            for (int y = 0; y < GameGlobals.ChunkSize.y; y++)
            {
                FarmTileView view = floorTiles[x, y];
                if (view != null)
                    view.UpdateFloor();
            }
    }

    /// <summary>
    /// The unlocked chunk is ignored; any unlock in the farm re-runs the full neighbour check.
    /// </summary>
    void FarmData_OnChunkUnlocked(FarmChunk unlockedChunk)
    {
        CheckLimits();
    }

    /// <summary>
    /// Limits are only ever switched off here, never back on. Right and top hide as soon as a
    /// neighbouring chunk exists; left and bottom also need this chunk and that neighbour to be
    /// unlocked.
    /// </summary>
    void CheckLimits()
    {
        Int2 myTile = chunkData.ChunkPosition;
        if (chunkData.FarmData.GetChunk(myTile + Int2.Right)!=null)
        {
            Limits_Right.SetActive(false);
        }

        if (chunkData.FarmData.GetChunk(myTile + Int2.Up) != null)
        {
            Limits_Top.SetActive(false);
        }

        FarmChunk otherChunk=null;

        if (chunkData.IsUnlocked)
        {
            if ((otherChunk = chunkData.FarmData.GetChunk(myTile + Int2.Left) )!= null && otherChunk.IsUnlocked)
            {
                Limits_Left.SetActive(false);
            }
        }

        if (chunkData.IsUnlocked)
        {
            if ((otherChunk = chunkData.FarmData.GetChunk(myTile + Int2.Down)) != null && otherChunk.IsUnlocked)
            {
                Limits_Bottom.SetActive(false);
            }
        }
    }

    void OnDestroy()
    {
        // Null chunkData means Initialize never ran, so there are no subscriptions to undo.
        if (chunkData == null)
            return;

        chunkData.OnFencePlaced -= ChunkData_OnFencePlaced;
        chunkData.OnFenceRemoved -= ChunkData_OnFenceRemoved;
        chunkData.FarmData.OnChunkUnlocked -= FarmData_OnChunkUnlocked;
    }

    private void ChunkData_OnFencePlaced(FarmFence fence)
    {
        fences.Add(FarmFenceView.Create(this, fence));
    }
    /// <summary>
    /// Linear search by FarmFence reference; only the first match is removed and destroyed, and an
    /// unknown fence is ignored.
    /// </summary>
    private void ChunkData_OnFenceRemoved(FarmFence removedFence)
    {
        FarmFenceView fence = null;
        foreach (var item in fences)
        {
            if ( item.Fence== removedFence)
            {
                fence = item;
                break;
            }
        }

        if (fence != null)
        {
            fences.Remove(fence);
            Destroy(fence.gameObject);
        }
    }

    void LoadTiles()
    {
        ChunkDefinition dataDef = chunkData.Definition;

        float maxHeight = -50f;
        foreach (var tile in dataDef.Tiles)
        {
            maxHeight = Mathf.Max(maxHeight, tile.Height);
        }

        Transform root = floorRoot.transform;
        TileDefinition def;

        // The template is inactive, so each instance is positioned and stored in floorTiles before
        // SetActive turns it on; the template is destroyed after the loop.
        GameObject tilePrefab = new GameObject("Tile");
        tilePrefab.AddComponent<FarmTileView>();
        tilePrefab.SetActive(false);

        for (int x = 0; x < GameGlobals.ChunkSize.x; x++)
            for (int y = 0; y < GameGlobals.ChunkSize.y; y++)
            {
                if (dataDef.HasTile(new Int2(x, y), out def) && def.IsValid)
                {
                    GameObject newTile = Instantiate(tilePrefab, root);
                    // Cell index times TileSize plus 1 on X and Z, with the definition's Height as
                    // Y.
                    newTile.transform.localPosition = new Vector3(x * GameGlobals.TileSize + 1, def.Height, y * GameGlobals.TileSize + 1);

                    FarmTileView newView = newTile.GetComponent<FarmTileView>();
                    floorTiles[x, y] = newView;
                    newTile.SetActive(true);
                }
            }

        Destroy(tilePrefab);

        for (int i = 0; i < MergeGroupCount; i++)
        {
            pendingMerges[i] = true;
        }

        StartCoroutine(Coroutines.DelayOneFrame(() => MergeTiles()));
    }


    /// <summary>
    /// Static initializers run in textual order, so MergeGroups must stay above the fields derived
    /// from it; (2, 1) splits the chunk into two groups along X.
    /// </summary>
    static Int2 MergeGroups = new Int2(2, 1);
    static int MergeGroupCount = MergeGroups.x * MergeGroups.y;
    static Int2 MergeGroupSize = GameGlobals.ChunkSize / MergeGroups;
    static float? MergeLOD = null;

    bool[] pendingMerges = new bool[MergeGroupCount];

    IEnumerator waitForMerge=null;
    /// <summary>
    /// Flags the tile's group and schedules one merge at end of frame. waitForMerge stays non-null
    /// until that merge runs, so further calls in the same frame only set flags and share the pass.
    /// </summary>
    public void SetRequiresMerge(FarmTileView tileView)
    {
        Int2 tile = tileView.Tile.ChunkTile;
        int group = GetMergeGroup(tile);

        pendingMerges[group] = true;

        if (waitForMerge == null)
        {
            waitForMerge = Coroutines.DelayUntilEndOfFrame(() =>
            {
                MergeTiles();
                waitForMerge = null;
            });
            StartCoroutine(waitForMerge);
        }

    }

    /// <summary>
    /// Row-major index. For example, with a group size of 4 by 8, tile (5, 2) gives groupY 0 and
    /// groupX 1, so group 1.
    /// </summary>
    int GetMergeGroup(Int2 tile)
    {
        int groupY = tile.y / MergeGroupSize.y;
        int groupX = tile.x / MergeGroupSize.x;
        return groupY * MergeGroups.x + groupX;
    }

    [Button()]
    void TestMerge()
    {
        MergeTiles();
    }

    /// <summary>
    /// Shared by every chunk view and cleared at the start of each MergeTiles(int), so it holds
    /// data only during one call.
    /// </summary>
    static List<GameObject> tempList = new List<GameObject>(GameGlobals.ChunkSize.x * GameGlobals.ChunkSize.y);

    public void MergeTiles()
    {
        for (int i = 0; i < MergeGroupCount; i++)
            if (pendingMerges[i])
            {
                MergeTiles(i);
                pendingMerges[i] = false;
            }
    }

    public void MergeTiles(int group)
    {
        tempList.Clear();

        // Inverse of GetMergeGroup: column is group modulo MergeGroups.x, row is group divided by
        // it. With MergeGroups (2, 1), group 1 starts at (MergeGroupSize.x, 0).
        Int2 start = new Int2(MergeGroupSize.x * (group % MergeGroups.x), MergeGroupSize.y * (group / MergeGroups.x));
        Int2 end = start + MergeGroupSize;

        for (int x = start.x; x < end.x; x++)
            for (int y = start.y; y < end.y; y++)
            {
                FarmTileView view = floorTiles[x, y];
                if (view == null)
                    continue;

                tempList.AddRange(view.FloorMeshes);
            }


        GameObject mergedRoot = mergedRoots[group];
        // Runtime meshes are not freed when their GameObjects are destroyed, so the old merged
        // meshes are destroyed explicitly.
        MeshFilter[] olds = mergedRoot.GetComponentsInChildren<MeshFilter>(true);
        for (int i = 0; i < olds.Length; i++)
        {
            Mesh mesh = olds[i].sharedMesh;
            if (mesh != null)
                Destroy(olds[i].sharedMesh);
        }

        // Destroy is deferred to the end of the frame, so children stay in place and indexing
        // across childCount reaches each one.
        for (int i = 0; i < mergedRoot.transform.childCount; i++)
        {
            Destroy(mergedRoot.transform.GetChild(i).gameObject);
        }

        SceneUtils.CombineByMaterialAndLayer(tempList, mergedRoot, 2048, null, MergeLOD);
    }

    void drawGrid()
    {
        Gizmos.color = new Color(0.1f, 0.1f, 0.1f);
        // Inner grid lines only, two world units per cell, slightly below the chunk origin;
        // OnDrawGizmos draws them only outside play mode.
        for (int x = 1; x < GameGlobals.ChunkSize.x; x++)
        {
            var p = transform.position + new Vector3(2 * x, -0.02f, 0);
            Gizmos.DrawLine(p, p + new Vector3(0, 0, 2 * GameGlobals.ChunkSize.y));
        }

        for (int y = 1; y < GameGlobals.ChunkSize.y; y++)
        {
            var p = transform.position + new Vector3(0, -0.02f, 2 * y);
            Gizmos.DrawLine(p, p + new Vector3(2 * GameGlobals.ChunkSize.x, 0, 0));
        }
    }

    void drawBounds()
    {
        Gizmos.color = Color.magenta;
        // The outline spans two world units per cell on X and Z from the chunk's position.
        float xDist = GameGlobals.ChunkSize.x * 2;
        float zDist = GameGlobals.ChunkSize.y * 2;

        var t0 = transform.position;
        var t1 = t0 + new Vector3(xDist, 0, 0);
        var t2 = t0 + new Vector3(0, 0, zDist);
        var t3 = t1 + new Vector3(0, 0, zDist);

        Gizmos.DrawLine(t0, t1);
        Gizmos.DrawLine(t0, t2);
        Gizmos.DrawLine(t2, t3);
        Gizmos.DrawLine(t3, t1);
    }



    private void OnDrawGizmosSelected()
    {
        drawBounds();

    }

    private void OnDrawGizmos()
    {
        drawBounds();
        if (!Application.isPlaying)
            drawGrid();

    }

}
