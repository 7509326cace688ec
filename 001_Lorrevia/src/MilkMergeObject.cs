/*
 * Holds merge settings and cached string data as serialized fields, with no behavior of its own.
 */
using System;
using UnityEngine;

public class MilkMergeObject : MonoBehaviour {
    // Data
    public String[] CachedData;

    // Critical properties
    public bool ApplyLOD;
    [Conditional("ApplyLOD", true), Range(0, 1)]
    public float LODValue = 0.03f;
    public bool AllowExtraMerges = false;
}
