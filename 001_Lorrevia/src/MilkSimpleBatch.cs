/*
 * Holds batching, LOD and saving options as inspector fields. The last saved asset is serialized
 * but hidden, and is exposed read-only through LastSavedAsset. It has no behavior.
 */
using System;
using UnityEngine;
using Lorrevia.Utils;

/// <summary>
/// Batch all child objects recursively.
/// </summary>
public class MilkSimpleBatch : MonoBehaviour {
    [HideInInspector][SerializeField]
    private string lastSavedAsset;
    [Range(0, 1f)] public float LodValue = 0.05f;
    public float MilkLodDistance = 30f;

    public bool UseMilkLOD = true;
    public bool UseMilkLODAuto = true;
    public bool UseUnityLOD = true;
    public bool MeshCompression = true;
    public bool SaveToDisk = true;
    public bool AllowFurtherMerge = false;

    public string LastSavedAsset { get { return lastSavedAsset; } }
}
