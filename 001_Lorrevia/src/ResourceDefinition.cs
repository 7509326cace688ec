/*
 * Empty ScriptableObject base for the resource asset types here.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Resource", menuName = "Definitions/Resource")]
public class ResourceDefinition : ScriptableObject
{
}
