/*
 * Renders one farm tile as a floor prefab plus an optional contents view, and rebuilds both when
 * the tile's logic object raises events. SetTile subscribes to the tile and builds the contents
 * view at once. The floor is built only through UpdateFloor or a state event. updateFloor turns
 * the tile into a view state with GetViewState. For groupable states it checks each existing
 * neighbour, decides whether that neighbour joins this tile's group, packs the answers into a
 * TileGroup and asks FarmTileViewManager for the matching prefab. Grass in the floor is registered
 * with the chunk's auto-disabler and unregistered before the floor is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lorrevia.Utils;
using Logic.Farm;

public class FarmTileView : MonoBehaviour
{
    public FarmTile Tile
    {
        get { return tile; }
    }
    public List<GameObject> FloorMeshes
    {
        get { return floorMeshes; }
    }
    public FarmTileContentsView Contents
    {
        get { return contents; }
    }
    public FarmChunkView ChunkView
    {
        get { return chunkView; }
    }

    /// <summary>
    /// Must run before any handler or UpdateFloor, since they read tile and chunkView. It creates
    /// the contents view for the tile's current contents but builds no floor.
    /// </summary>
    public void SetTile(FarmTile tile, FarmChunkView chunkView)
    {
        this.tile = tile;
        this.chunkView = chunkView;

        tile.OnChangeContents += Tile_OnChangeContents;
        tile.OnChangeState += Tile_OnChangeState;
        // A neighbour's state change reuses the state handler, because a neighbour can change
        // which group shape this tile needs.
        tile.OnNeighbourChangedState += Tile_OnChangeState;

        Tile_OnChangeContents(tile, tile.Contents);
    }

    public void UpdateFloor()
    {
        updateFloor();
    }

    /// <summary>
    /// The old contents view is destroyed first, so at most one exists. Null contents leaves the
    /// tile with no contents view.
    /// </summary>
    void Tile_OnChangeContents(FarmTile arg1, FarmTileContents contents)
    {
        // Check
        if (this.contents != null)
        {
            // Destroy Contents
            Destroy(this.contents.gameObject);
            this.contents = null;
        }

        if (contents != null)
        {
            // Create Contents
            this.contents = FarmTileContentsView.Create(this, contents);
        }
    }

    /// <summary>
    /// The floor is replaced first, and only then does the chunk view get this tile through
    /// SetRequiresMerge.
    /// </summary>
    void Tile_OnChangeState(FarmTile arg1)
    {
        // Update
        updateFloor();

        chunkView.SetRequiresMerge(this);
    }

    /// <summary>
    /// Decides whether neighbour nt joins this tile's group. A group id of 0 means none. Two
    /// nonzero ids that differ always split, e.g. ponds with ids 3 and 5 side by side stay apart. A
    /// diagonal neighbour also needs both tiles flanking the shared corner to exist, to carry ids
    /// that agree with the neighbour's, and to be compatible with each other.
    /// </summary>
    private bool ViewStateCompatible(FarmTileViewState viewState, uint id, ref NeighbourTile nt)
    {
        uint tid;
        FarmTileViewState ts = GetViewState(nt.tile, out tid);
        if (!ViewStateCompatible(viewState, ts))
        {
            return false;
        }

        if (tid != 0 && id != 0 && tid != id)
        {
            return false;
        }

        // Diagonals
        if (nt.offset.SumAbsCoords == 2)
        {
            // (0, d)
            FarmTile tile0d = Tile.FarmData.GetTile(Tile.TileId + new Int2(nt.offset.x, 0));
            if (tile0d == null)
            {
                return false;
            }

            // (d, 0)
            FarmTile td0 = Tile.FarmData.GetTile(Tile.TileId + new Int2(0, nt.offset.y));
            if (td0 == null)
            {
                return false;
            }

            // Check (0, d)
            uint tide0;
            FarmTileViewState tie0 = GetViewState(tile0d, out tide0);
            if (tide0 != 0 && tid != 0 && tide0 != tid)
            {
                return false;
            }

            // Check (d, 0)
            uint tid0;
            FarmTileViewState t0 = GetViewState(td0, out tid0);
            if (tid0 != 0 && tid != 0 && tid0 != tid)
            {
                return false;
            }

            // The two flanking tiles are compared with each other here, not with this tile's own
            // view state.
            if (!ViewStateCompatible(tie0, t0))
            {
                return false;
            }

            if(tide0 != 0 && tid0 != 0 && tide0 != tid0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Each call throws away the previous floor object and builds a new one from the current state
    /// of this tile and its neighbours.
    /// </summary>
    private void updateFloor()
    {
        // Destroy elements
        if (floorGO != null)
        {
            // The search includes inactive children, so the grass is unregistered from the
            // auto-disabler even if it is currently disabled. This happens before the floor object
            // is destroyed.
            GrassTile grassTile = floorGO.GetComponentInChildren<GrassTile>(true);
            if (grassTile != null)
            {
                // Remove grass
                chunkView.FarmDataView.AutoDisabler.RemoveItem(this.transform.position, grassTile);
            }

            // Destroy Farm Tile
            Destroy(floorGO);
            floorGO = null;
            floorMeshes.Clear();
        }

        // Check contents
        uint id;
        // id receives the pond or animal field id, or 0, and is used to keep separate fields or
        // ponds from merging.
        FarmTileViewState viewState = GetViewState(tile, out id);

        // Floor type
        switch (viewState)
        {
            // These seven states have grouped prefab sets in FarmTileViewManager. Any other state
            // uses a single prefab.
            case FarmTileViewState.Grass:
            case FarmTileViewState.LowGrass:
            case FarmTileViewState.Dirt:
            case FarmTileViewState.Pond:
            case FarmTileViewState.Planter:
            case FarmTileViewState.PlanterWet:
            case FarmTileViewState.PlanterDeco:
                {
                    // Check neighbours
                    TileGroup tileGroup = new TileGroup();

                    // The neighbour list is built on the first call and then reused for the life
                    // of this view.
                    checkNeighbourTiles();
                    for (int i = 0; i < neighbourTiles.Length; i++)
                    {
                        NeighbourTile nt = neighbourTiles[i];

                        // Check Contents/State
                        bool equal = ViewStateCompatible(viewState, id, ref nt);
                        if (equal)
                        {
                            // Check fences

                            // Connection Opposite side
                            Border? borderA = null;
                            Border? borderB = null;

                            // Picks the borders of the neighbour tile that face this tile. An
                            // orthogonal neighbour has one such border and a diagonal neighbour
                            // has two, e.g. the bottom-left neighbour's Right and Top borders.
                            switch (nt.position)
                            {
                                case NeighbourTilePosition.Bottom:
                                    {
                                        borderA = Border.Top;
                                        break;
                                    }
                                case NeighbourTilePosition.Top:
                                    {
                                        borderA = Border.Bottom;
                                        break;
                                    }
                                case NeighbourTilePosition.Left:
                                    {
                                        borderA = Border.Right;
                                        break;
                                    }
                                case NeighbourTilePosition.Right:
                                    {
                                        borderA = Border.Left;
                                        break;
                                    }
                                case NeighbourTilePosition.BottomLeft:
                                    {
                                        borderA = Border.Right;
                                        borderB = Border.Top;
                                        break;
                                    }
                                case NeighbourTilePosition.BottomRight:
                                    {
                                        borderA = Border.Left;
                                        borderB = Border.Top;
                                        break;
                                    }
                                case NeighbourTilePosition.TopLeft:
                                    {
                                        borderA = Border.Right;
                                        borderB = Border.Bottom;
                                        break;
                                    }
                                case NeighbourTilePosition.TopRight:
                                    {
                                        borderA = Border.Left;
                                        borderB = Border.Bottom;
                                        break;
                                    }
                            }

                            // On Planter and PlanterWet floors a fence splits the group only if it
                            // is not irrigation and allows jumping. On every other grouped floor
                            // any fence splits it.
                            bool isCareFence = (viewState == FarmTileViewState.Planter || viewState == FarmTileViewState.PlanterWet);

                            FarmFence fence = null;

                            if (borderA.HasValue)
                            {
                                fence = tile.FarmData.GetFence(nt.tile.TileId, borderA.Value);

                                if (fence != null)
                                {
                                    // Special Fence
                                    if (!isCareFence || (!fence.Definition.IsIrrigation && fence.Definition.AllowJump))
                                    {
                                        equal = false;
                                    }
                                }
                            }

                            if (borderB.HasValue)
                            {
                                fence = tile.FarmData.GetFence(nt.tile.TileId, borderB.Value);

                                if (fence != null)
                                {
                                    // Special Fence
                                    if (!isCareFence || (!fence.Definition.IsIrrigation && fence.Definition.AllowJump))
                                    {
                                        equal = false;
                                    }
                                }
                            }
                        }

                        // Update Sides
                        switch (nt.position)
                        {
                            case NeighbourTilePosition.Top: tileGroup.top = equal; break;
                            case NeighbourTilePosition.TopRight: tileGroup.topRight = equal; break;
                            case NeighbourTilePosition.Right: tileGroup.right = equal; break;
                            case NeighbourTilePosition.BottomRight: tileGroup.bottomRight = equal; break;
                            case NeighbourTilePosition.Bottom: tileGroup.bottom = equal; break;
                            case NeighbourTilePosition.BottomLeft: tileGroup.bottomLeft = equal; break;
                            case NeighbourTilePosition.Left: tileGroup.left = equal; break;
                            case NeighbourTilePosition.TopLeft: tileGroup.topLeft = equal; break;
                        }
                    }

                    // Update
                    floorGO = FarmTileViewManager.Instance.GetTile(viewState, tileGroup, transform);
                }
                break;

            // Non-grouped states such as Plow, Gravel and their wet variants get a single prefab
            // picked by state index.
            default:
                floorGO = FarmTileViewManager.Instance.GetTile(viewState, transform);
                break;
        }

        // FloorMeshes exposes these FloorTile children. The list was cleared above, so it only
        // holds objects from the current floor.
        FloorTile[] floorTiles = floorGO.GetComponentsInChildren<FloorTile>();
        for (int i = 0, len = floorTiles.Length; i < len; i++)
        {
            floorMeshes.Add(floorTiles[i].gameObject);
        }

        // Enable grass
        GrassTile grassTile2 = floorGO.GetComponentInChildren<GrassTile>();
        if (grassTile2 != null)
        {
            // Add grass
            chunkView.FarmDataView.AutoDisabler.AddItem(this.transform.position, grassTile2);
        }
    }

    /// <summary>
    /// Scratch buffer shared by every view. checkNeighbourTiles fills it and then copies the used
    /// part out. Eight slots cover four orthogonal and four diagonal neighbours.
    /// </summary>
    private static NeighbourTile[] temp = new NeighbourTile[8];

    private struct NeighbourTile
    {
        public FarmTile tile;
        public NeighbourTilePosition position;
        public Int2 offset;

        public NeighbourTile(FarmTile _tile, NeighbourTilePosition _position, Int2 _offset)
        {
            tile = _tile;
            position = _position;
            offset = _offset;
        }
    }

    /// <summary>
    /// Appends the tile at tile + offset to temp and advances tileCount only when the farm has a
    /// tile there. It returns whether one was found.
    /// </summary>
    private bool neighbour_check(FarmData farmData, FarmTileId tile, Int2 offset, NeighbourTilePosition position, ref int tileCount)
    {
        FarmTile tile1 = farmData.GetTile(tile + offset);
        if (tile1 != null)
        {
            temp[tileCount++] = new NeighbourTile(tile1, position, offset);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only the first call does anything. The orthogonal neighbours go in first, in the order Top,
    /// Right, Bottom, Left. A diagonal is looked up only if at least one of its two flanking
    /// orthogonal tiles exists. The result is trimmed to the number found, so an edge tile may
    /// store fewer than eight.
    /// </summary>
    private void checkNeighbourTiles()
    {
        if (neighbourTiles != null)
            return;

        FarmTileId ftid = tile.TileId;
        FarmData farmData = tile.FarmData;

        int tileCount = 0;

        // Vertical orthogonal UP
        bool checkUp = neighbour_check(farmData, ftid, Int2.Up, NeighbourTilePosition.Top, ref tileCount);

        // Horizontal orthogonal RIGHT
        bool checkRight = neighbour_check(farmData, ftid, Int2.Right, NeighbourTilePosition.Right, ref tileCount);

        // Vertical orthogonal DOWN
        bool checkDown = neighbour_check(farmData, ftid, Int2.Down, NeighbourTilePosition.Bottom, ref tileCount);

        // Horizontal orthogonal LEFT
        bool checkLeft = neighbour_check(farmData, ftid, Int2.Left, NeighbourTilePosition.Left, ref tileCount);

        if (checkUp || checkRight)
        { // UP RIGHT
            neighbour_check(farmData, ftid, Int2.Up + Int2.Right, NeighbourTilePosition.TopRight, ref tileCount);
        }
        if (checkDown || checkRight)
        { // DOWN RIGHT
            neighbour_check(farmData, ftid, Int2.Down + Int2.Right, NeighbourTilePosition.BottomRight, ref tileCount);
        }
        if (checkDown || checkLeft)
        { // DOWN LEFT
            neighbour_check(farmData, ftid, Int2.Down + Int2.Left, NeighbourTilePosition.BottomLeft, ref tileCount);
        }
        if (checkUp || checkLeft)
        { // UP LEFT
            neighbour_check(farmData, ftid, Int2.Up + Int2.Left, NeighbourTilePosition.TopLeft, ref tileCount);
        }

        // Create array from temp
        neighbourTiles = new NeighbourTile[tileCount];
        Array.Copy(temp, 0, neighbourTiles, 0, tileCount);
    }

    //-- Privates

    private FarmTile tile;
    private GameObject floorGO;
    private List<GameObject> floorMeshes = new List<GameObject>(2);

    private FarmTileContentsView contents;
    private FarmChunkView chunkView;

    /// <summary>
    /// Stays null until checkNeighbourTiles first runs, and that null is the cache's "not built"
    /// marker.
    /// </summary>
    private NeighbourTile[] neighbourTiles;


    //-- Statics
    public static bool ViewStateCompatible(FarmTileViewState s1, FarmTileViewState s2)
    {
        if(s1 == FarmTileViewState.PlanterWet)
        {
            s1 = FarmTileViewState.Planter;
        }

        if (s2 == FarmTileViewState.PlanterWet)
        {
            s2 = FarmTileViewState.Planter;
        }

        return (s1 == s2);
    }

    /// <summary>
    /// Maps a tile to the view state used to pick its floor prefab. Irrigated Gravel, Plow and
    /// Flower tiles return wet variants, and other irrigated floors fall through to the normal
    /// mapping. id is set only for ponds, animal fields and feeders with at least one race. In
    /// every other case it stays 0.
    /// </summary>
    public static FarmTileViewState GetViewState(FarmTile ft, out uint id)
    {
        id = 0;

        // Check contents
        if (ft.Irrigated)
        {
            switch (ft.Floor)
            {
                case FarmTileState.Gravel: return FarmTileViewState.GravelWet;
                case FarmTileState.Plow: return FarmTileViewState.PlowWet;
                case FarmTileState.Flower: return FarmTileViewState.PlanterWet;
            }
        }

        switch (ft.Floor)
        {
            // Building tiles return a decoration's own floor type, the field floor of a feeder's
            // first race, Pond or Grass for a tree, or LowGrass for anything else.
            case FarmTileState.Building:
                {
                    // Decoración particular

                    Logic.Farm.Contents.BaseBuildingTileContents bbtc = ft.Contents as Logic.Farm.Contents.BaseBuildingTileContents;
                    if (bbtc != null)
                    {
                        if (bbtc.Category == FarmTileContentsType.Decoration)
                        {
                            DecorationDefinition td = bbtc.BaseBuilding.Definition as DecorationDefinition;

                            return td.FloorType;
                        }
                        else if (bbtc.Category == FarmTileContentsType.Building)
                        {
                            Logic.Farm.Buildings.Building building = bbtc.BaseBuilding as Logic.Farm.Buildings.Building;

                            if (building.Definition.Interaction == BuildingDefinition.BuildingInteractions.Feeder)
                            {
                                // Feeder
                                Logic.Farm.AnimalField animalField = building.Feeder_AnimalField;

                                if (animalField != null && animalField.Races.Count > 0)
                                {
                                    id = animalField.Id;

                                    Logic.Farm.AnimalField.FieldRaceData frd = building.Feeder_AnimalField.Races[0];

                                    return frd.Definition.UseDirtTile ? FarmTileViewState.Dirt : FarmTileViewState.Grass;
                                }
                            }
                        }
                    }

                    Logic.Farm.Contents.FarmTree ft2 = ft.Contents as Logic.Farm.Contents.FarmTree;
                    if (ft2 != null)
                    {
                        return ft2.Definition.UsePondTile ? FarmTileViewState.Pond : FarmTileViewState.Grass;
                    }

                    return FarmTileViewState.LowGrass;
                }
            case FarmTileState.Plow:
                {
                    return FarmTileViewState.Plow;
                }

            case FarmTileState.Flower:
                {
                    return FarmTileViewState.Planter;
                }
            case FarmTileState.Pond:
                {
                    Logic.Farm.Contents.PondContents pc = ft.Contents as Logic.Farm.Contents.PondContents;

                    id = pc.Pond.Id;

                    return FarmTileViewState.Pond;
                }
            case FarmTileState.Gravel:
                {
                    return FarmTileViewState.Gravel;
                }

            // Grass and any floor value not listed here both map to Grass.
            case FarmTileState.Grass:
            default:
                {
                    return FarmTileViewState.Grass;
                }

            case FarmTileState.Animal:
                {
                    // Animal-field contents return Dirt or Grass from the field definition and set
                    // the field id. Other contents return Dirt with id 0.
                    Logic.Farm.Contents.AnimalFieldContents afc = ft.Contents as Logic.Farm.Contents.AnimalFieldContents;
                    if (afc != null)
                    {
                        id = afc.Field.Id;

                        return afc.Definition.UseDirtTile ? FarmTileViewState.Dirt : FarmTileViewState.Grass;
                    }

                    return FarmTileViewState.Dirt;
                }
        }

    }
}

// Merge
public struct TileGroup
{
    /// <summary>
    /// One flag per neighbour, true when that neighbour joins this tile's group.
    /// FarmTileViewManager.GetTileIndex turns these flags into a prefab variant and rotation.
    /// </summary>
    public bool topLeft, top, topRight, left, right, bottomLeft, bottom, bottomRight;

    public TileGroup(bool _topLeft, bool _top, bool _topRight, bool _left, bool _right, bool _bottomLeft, bool _bottom, bool _bottomRight)
    {
        topLeft = _topLeft;
        top = _top;
        topRight = _topRight;
        left = _left;
        right = _right;
        bottomLeft = _bottomLeft;
        bottom = _bottom;
        bottomRight = _bottomRight;
    }
}
