/*
 * Supplies floor prefabs for farm tiles. They are loaded from resources on the first access to
 * Instance and kept in static arrays. A single-prefab state is instantiated by its numeric
 * view-state value. Each grouped state has fourteen variants, Group0 to Group13. GetTileIndex
 * reads the TileGroup's orthogonal flags, and the diagonal flags where they matter, to pick a
 * variant and a number of quarter turns. One variant thus serves up to four orientations. The
 * returned object is parented under the caller's transform.
 */
using UnityEngine;

public class FarmTileViewManager
{
    /// <summary>
    /// Set by Instance after load finishes, so the resources load only on the first access.
    /// </summary>
    private static bool loaded = false;

    private const string tilesPath = "Tiles/";
    private static GameObject[] floors;

    private static GameObject[] grassGroup;
    private static GameObject[] animalGroup;
    private static GameObject[] pondGroup;
    private static GameObject[] buildingGroup;

    private static GameObject[] planterGroup;
    private static GameObject[] planterWetGroup;
    private static GameObject[] planterDecoGroup;

    private static void load()
    {
        // Floors
        floors = new GameObject[12];
        floors[0] = LoadTile("Grass");
        floors[1] = LoadTile("Plow");
        floors[2] = LoadTile("Gravel");
        floors[3] = LoadTile("Decoration");
        floors[4] = LoadTile("Animal");

        floors[6] = LoadTile("Pond");
        floors[7] = LoadTile("PlowWet");
        floors[8] = LoadTile("GravelWet");

        floors[9] = LoadTile("Planter");
        floors[10] = LoadTile("PlanterWet");
        floors[11] = LoadTile("PlanterDeco");


        // Groups
        grassGroup = new GameObject[14];
        animalGroup = new GameObject[14];
        pondGroup = new GameObject[14];
        buildingGroup = new GameObject[14];

        planterGroup = new GameObject[14];
        planterWetGroup = new GameObject[14];
        planterDecoGroup = new GameObject[14];

        GameObject list_grassGroup = LoadTile("Grass_Group");
        GameObject list_animalGroup = LoadTile("Animal_Group");
        GameObject list_pondGroup = LoadTile("Pond_Group");
        GameObject list_buildingGroup = LoadTile("Building_Group");

        GameObject list_planterGroup = LoadTile("Planter_Group");
        GameObject list_planterWetGroup = LoadTile("PlanterWet_Group");
        GameObject list_planterDecoGroup = LoadTile("PlanterDeco_Group");

        // The children found here belong to the loaded prefab container. GetTile instantiates
        // them, so the container itself is never placed in the scene.
        for (int i = 0; i < 14; i++)
        {
            string id = "Group" + i;
            grassGroup[i] = list_grassGroup.transform.Find(id).gameObject;
            animalGroup[i] = list_animalGroup.transform.Find(id).gameObject;
            pondGroup[i] = list_pondGroup.transform.Find(id).gameObject;
            buildingGroup[i] = list_buildingGroup.transform.Find(id).gameObject;

            planterGroup[i] = list_planterGroup.transform.Find(id).gameObject;
            planterWetGroup[i] = list_planterWetGroup.transform.Find(id).gameObject;
            planterDecoGroup[i] = list_planterDecoGroup.transform.Find(id).gameObject;
        }
    }
    
    /// <summary>
    /// Every prefab is loaded by name under the "Tiles/" path through ShopManager.
    /// </summary>
    private static GameObject LoadTile(string tile)
    {
        return ShopManager.LoadResourceGameObject("base",tile, tilesPath);
    }

    /// <summary>
    /// Instantiates the single floor prefab for state under parent.
    /// </summary>
    public GameObject GetTile(FarmTileViewState state, Transform parent)
    {
        return GameObject.Instantiate(floors[(int)state], parent);
    }

    /// <summary>
    /// Dirt shares the animal set and LowGrass uses the building set. A state without a set returns
    /// null.
    /// </summary>
    private GameObject[] getGroupTiles(FarmTileViewState state)
    {
        switch(state)
        {
            case FarmTileViewState.Dirt: return animalGroup;
            case FarmTileViewState.Grass: return grassGroup;
            case FarmTileViewState.Pond: return pondGroup;
            case FarmTileViewState.LowGrass: return buildingGroup;
            case FarmTileViewState.Planter: return planterGroup;
            case FarmTileViewState.PlanterWet: return planterWetGroup;
            case FarmTileViewState.PlanterDeco: return planterDecoGroup;
            default:
                return null;
        }
    }

    /// <summary>
    /// A tile with no grouped orthogonal neighbour gets index -1 and falls back to the single
    /// prefab. Otherwise the variant is instantiated and turned by 90 degrees per rotation step
    /// about Y. With only the top neighbour grouped, variant 2 is turned 270 degrees.
    /// </summary>
    public GameObject GetTile(FarmTileViewState state, TileGroup tileGroup, Transform parent)
    {
        GameObject go = null;

        int rotation;
        int groupIndex = GetTileIndex(tileGroup, out rotation);
        if (groupIndex == -1)
        {
            return GetTile(state, parent);
        }

        // Instancia según estado
        go = GameObject.Instantiate(getGroupTiles(state)[groupIndex], parent);

        // Rotate resultado
        if (rotation > 0)
        {
            Vector3 euler2 = go.transform.eulerAngles;
            euler2.y += 90 * rotation;

            go.transform.eulerAngles = euler2;
        }

        return go;
    }

    /// <summary>
    /// The four orthogonal flags select the basic shape. A diagonal is consulted only when both
    /// orthogonal sides around it are grouped. The variants are: 2 for one side; 1 for two opposite
    /// sides; 3 or 5 for two adjacent sides, with or without their diagonal; 4, 6, 7 or 8 for three
    /// sides; 9 to 13 or 0 for all four. Example: left and bottom grouped plus bottomLeft gives
    /// variant 3 with rotation 0, and without bottomLeft it gives 5.
    /// </summary>
    public static int GetTileIndex(TileGroup tileGroup, out int rotation)
    {
        OrthogonalTileGrouping grouping = OrthogonalTileGrouping.None;

        if (tileGroup.bottom)
            grouping = OrthogonalTileGrouping.B;
        if (tileGroup.left)
            grouping |= OrthogonalTileGrouping.L;
        if (tileGroup.right)
            grouping |= OrthogonalTileGrouping.R;
        if (tileGroup.top)
            grouping |= OrthogonalTileGrouping.T;


        switch (grouping)
        {
            case OrthogonalTileGrouping.None:
                {
                    rotation = 0;
                    return -1;
                }
            // End Edge
            case OrthogonalTileGrouping.B:
                {
                    rotation = 1;
                    return 2;
                }
            case OrthogonalTileGrouping.L:
                {
                    rotation = 2;
                    return 2;
                }
            case OrthogonalTileGrouping.R:
                {
                    rotation = 0;
                    return 2;
                }
            case OrthogonalTileGrouping.T:
                {
                    rotation = 3;
                    return 2;
                }
            // Middle Edge
            case OrthogonalTileGrouping.RL:
                {
                    rotation = 0;
                    return 1;
                }
            case OrthogonalTileGrouping.TB:
                {
                    rotation = 3;
                    return 1;
                }
            // External Corner
            case OrthogonalTileGrouping.LB:
                {
                    rotation = 0;
                    if (tileGroup.bottomLeft)
                    {
                        return 3;
                    }

                    return 5;
                }
            case OrthogonalTileGrouping.RB:
                {
                    rotation = 3;
                    if (tileGroup.bottomRight)
                    {
                        return 3;
                    }

                    return 5;
                }
            case OrthogonalTileGrouping.TL:
                {
                    rotation = 1;
                    if (tileGroup.topLeft)
                    {
                        return 3;
                    }

                    return 5;

                }
            case OrthogonalTileGrouping.TR:
                {
                    rotation = 2;
                    if (tileGroup.topRight)
                    {
                        return 3;
                    }

                    return 5;
                }
            // End Corner
            case OrthogonalTileGrouping.TLB:
                {
                    // With three sides grouped, only the two diagonals between the grouped sides
                    // count. Both set gives 4, neither gives 6, and one gives 7 or 8 depending on
                    // which.
                    DiagonalTileGrouping tileDiagonalGrouping = DiagonalTileGrouping.None;
                    if (tileGroup.bottomLeft)
                        tileDiagonalGrouping = DiagonalTileGrouping.BL;
                    if (tileGroup.topLeft)
                        tileDiagonalGrouping |= DiagonalTileGrouping.TL;

                    rotation = 0;

                    switch (tileDiagonalGrouping)
                    {
                        case DiagonalTileGrouping.BL: return 7;
                        case DiagonalTileGrouping.TL: return 8;
                        case DiagonalTileGrouping.TL_BL: return 4;
                        default: return 6;
                    }
                }
            case OrthogonalTileGrouping.RLB:
                {
                    DiagonalTileGrouping tileDiagonalGrouping = DiagonalTileGrouping.None;
                    if (tileGroup.bottomLeft)
                        tileDiagonalGrouping = DiagonalTileGrouping.BL;
                    if (tileGroup.bottomRight)
                        tileDiagonalGrouping |= DiagonalTileGrouping.BR;

                    rotation = 3;

                    switch (tileDiagonalGrouping)
                    {
                        case DiagonalTileGrouping.BR: return 7;
                        case DiagonalTileGrouping.BL: return 8;
                        case DiagonalTileGrouping.BR_BL: return 4;
                        default: return 6;
                    }
                }
            case OrthogonalTileGrouping.TRB:
                {
                    DiagonalTileGrouping tileDiagonalGrouping = DiagonalTileGrouping.None;
                    if (tileGroup.bottomRight)
                        tileDiagonalGrouping = DiagonalTileGrouping.BR;
                    if (tileGroup.topRight)
                        tileDiagonalGrouping |= DiagonalTileGrouping.TR;

                    rotation = 2;

                    switch (tileDiagonalGrouping)
                    {
                        case DiagonalTileGrouping.TR: return 7;
                        case DiagonalTileGrouping.BR: return 8;
                        case DiagonalTileGrouping.TR_BR: return 4;
                        default: return 6;
                    }
                }
            case OrthogonalTileGrouping.TRL:
                {
                    DiagonalTileGrouping tileDiagonalGrouping = DiagonalTileGrouping.None;
                    if (tileGroup.topLeft)
                        tileDiagonalGrouping = DiagonalTileGrouping.TL;
                    if (tileGroup.topRight)
                        tileDiagonalGrouping |= DiagonalTileGrouping.TR;

                    rotation = 1;

                    switch (tileDiagonalGrouping)
                    {
                        case DiagonalTileGrouping.TL: return 7;
                        case DiagonalTileGrouping.TR: return 8;
                        case DiagonalTileGrouping.TR_TL: return 4;
                        default: return 6;
                    }
                }
            // All corners
            case OrthogonalTileGrouping.All:
                {
                    // With all four sides grouped, every diagonal counts. None gives 12, one gives
                    // 11, two adjacent give 10, two opposite give 13, and three give 9. The
                    // rotation turns the shared variant toward the missing or present corners.
                    DiagonalTileGrouping tileDiagonalGrouping = DiagonalTileGrouping.None;

                    if (tileGroup.bottomLeft)
                        tileDiagonalGrouping = DiagonalTileGrouping.BL;
                    if (tileGroup.bottomRight)
                        tileDiagonalGrouping |= DiagonalTileGrouping.BR;
                    if (tileGroup.topLeft)
                        tileDiagonalGrouping |= DiagonalTileGrouping.TL;
                    if (tileGroup.topRight)
                        tileDiagonalGrouping |= DiagonalTileGrouping.TR;
                    
                    switch (tileDiagonalGrouping)
                    {
                        case DiagonalTileGrouping.None:
                            {
                                rotation = 0;
                                return 12;
                            }
                        case DiagonalTileGrouping.BL:
                            {
                                rotation = 0;
                                return 11;
                            }
                        case DiagonalTileGrouping.BR:
                            {
                                rotation = 3;
                                return 11;
                            }
                        case DiagonalTileGrouping.TL:
                            {
                                rotation = 1;
                                return 11;
                            }
                        case DiagonalTileGrouping.TR:
                            {
                                rotation = 2;
                                return 11;
                            }
                        case DiagonalTileGrouping.BR_BL:
                            {
                                rotation = 0;
                                return 10;
                            }
                        case DiagonalTileGrouping.TL_BL:
                            {
                                rotation = 1;
                                return 10;
                            }
                        case DiagonalTileGrouping.TL_BR:
                            {
                                rotation = 1;
                                return 13;
                            }
                        case DiagonalTileGrouping.TR_BL:
                            {
                                rotation = 0;
                                return 13;
                            }
                        case DiagonalTileGrouping.TR_BR:
                            {
                                rotation = 3;
                                return 10;
                            }
                        case DiagonalTileGrouping.TR_TL:
                            {
                                rotation = 2;
                                return 10;
                            }
                        case DiagonalTileGrouping.TL_BR_BL:
                            {
                                rotation = 1;
                                return 9;
                            }
                        case DiagonalTileGrouping.TR_BR_BL:
                            {
                                rotation = 0;
                                return 9;
                            }
                        case DiagonalTileGrouping.TR_TL_BL:
                            {
                                rotation = 2;
                                return 9;
                            }
                        case DiagonalTileGrouping.TR_TL_BR:
                            {
                                rotation = 3;
                                return 9;
                            }
                        // Any diagonal combination not listed above gives variant 0 with no
                        // rotation.
                        default:
                            {
                                rotation = 0;
                                return 0;
                            }
                    }
                }
        }

        // Reached only when the grouping matches none of the listed cases, and the caller then
        // uses the single prefab.
        rotation = 0;
        return -1;
    }

    //-- Singleton
    private static FarmTileViewManager instance = null;

    /// <summary>
    /// The first access loads every prefab and then creates the instance. Later accesses return the
    /// same object without loading again.
    /// </summary>
    public static FarmTileViewManager Instance
    {
        get { 
            if(!loaded)
            {
                load();
                loaded = true;
                instance = new FarmTileViewManager();
            }
            return FarmTileViewManager.instance; 
        }
    }
}
