/*
 * Enables the _FARM_WALL shader keyword on each child renderer's material instance.
 */
using UnityEngine;

public class FarmWall : MonoBehaviour
{
    void Start()
    {
        Renderer[] rends = GetComponentsInChildren<Renderer>();
        foreach (var r in rends)
        {
            r.material.EnableKeyword("_FARM_WALL");
        }
    }
}
