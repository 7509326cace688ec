/*
 * A resource definition that carries the texture for a flag.
 */
using UnityEngine;

using Lorrevia.Utils;

[CreateAssetMenu(fileName = "FlagResource", menuName = "Definitions/Farm/FlagResource")]
public class FlagResourceDefinition : ResourceDefinition
{
    public Texture Texture;
}
