/*
 * Marker component holding static and merge flags, with no behavior.
 */
using UnityEngine;

public class MilkStaticObject : MonoBehaviour {
    // Critical properties
    public bool isStatic;
    public bool AllowMerge = true;
}
