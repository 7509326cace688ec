/*
 * Adds a default flag and a minimum player level to a customisable item definition.
 */
using UnityEngine;

public class CustomizationItemDefinition : ItemDefinition
{
    public bool IsDefault = false;
    public int RequiredLevel = 1;
}
