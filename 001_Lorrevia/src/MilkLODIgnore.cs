using UnityEngine;

/// <summary>
/// Marker component: renderers under it are left out of MilkLODAuto control.
/// </summary>
class MilkLODIgnore : MonoBehaviour
{
}
