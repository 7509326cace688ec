using UnityEngine;

/// <summary>
/// Baked vertex animation. LEGACY
/// </summary>
[RequireComponent(typeof(SkinnedMeshRenderer))]
public class MilkAnimationBake : MonoBehaviour { }
