/*
 * Grass whose visibility an auto-disabler controls. It is active only when asked to be and the
 * static EnableGrass switch is on.
 */
using UnityEngine;

class GrassTile : MonoBehaviour, AutoDisabler.IAutoDisable
{
  public static bool EnableGrass = false;

  public void SetLODValue(float lodValue)
  {
    var lodGroup = GetComponent<LODGroup>();
    if (lodGroup == null)
      return;

    // GetLODs returns a copy, so the changed array must be passed back through SetLODs.
    var lods = lodGroup.GetLODs();
    lods[ 0 ].screenRelativeTransitionHeight = lodValue;
    lodGroup.SetLODs( lods );
  }

  public void SetEnabled(bool value)
  {
    if (value && EnableGrass)
    {
      gameObject.SetActive( value );
    }
    else
    {
      gameObject.SetActive( false );
    }
  }
}
