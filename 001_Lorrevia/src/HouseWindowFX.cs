/*
 * Tints window meshes, glow particles and lights with the outside sun colour, scaled by a
 * day/night multiplier. Start makes per-renderer material copies and reads the building's rotation
 * through the parent furniture view, if there is one. It then starts a coroutine that eases the
 * multiplier toward 0 at night and 1 by day. The coroutine calls updateValues every frame while
 * the multiplier is changing and once a second once it has settled. Spot lights are dimmed further
 * when the window faces away from a sun direction that sweeps 180 degrees over the day.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Logic.Farm.Buildings;

public class HouseWindowFX : MonoBehaviour
{
  public Renderer[] Meshes;
  public ParticleSystem Glow;
  public Light[] Lights;
  [Range( 0f, 1.5f )]
  public float EmissionMultiplier = 1.3f;
  [Range( 0f, 180f )]
  public float ExtraRotation;

  /// <summary>
  /// Emission materials taken from Meshes. Each renderer's material call gives that renderer its
  /// own copy.
  /// </summary>
  private List<Material> materialList;
  private int emissionHash;

  private float multiplier = 1f;
  private HouseBuilding building;

  void Start()
  {
    if (WeatherScript.Instance == null)
      return;

    emissionHash = Shader.PropertyToID("_EmissionColor");
    materialList = new List<Material>( Meshes.Length );
    foreach (var mesh in Meshes)
    {
      // The effect stays inactive, and the coroutine never starts, when no WeatherScript instance
      // exists at Start.
      materialList.Add( mesh.material );
    }

    multiplier = WeatherScript.Instance.IsNight ? 0 : 1;

    var furnitureView = GetComponentInParent<BaseFurnitureView>();
    if (furnitureView != null &&
      furnitureView.BaseFurniture != null)
    {
      building = furnitureView.BaseFurniture.HouseData.Building;
    }

    updateValues();
    StartCoroutine( refresh() );
  }

  void updateValues()
  {
    if (WeatherScript.Instance == null)
      return;

    // Colour alpha carries the multiplier.
    var color = (WeatherScript.Instance.SunColorOutside * multiplier);
    color.a = multiplier;

    float initRot;
    if (building != null)
    {
      // Building rotation counts quarter turns. For rotation 1 and no extra rotation, the sun
      // direction turns from 90 to -90 degrees as DayProgress goes from 0 to 1.
      initRot = building.Rotation * 90 + ExtraRotation;
    }
    else
    {
      initRot = ExtraRotation;
    }

    var sunForward = Quaternion.AngleAxis( Mathf.Lerp( initRot, initRot - 180f, WeatherScript.Instance.DayProgress ), Vector3.up ) * Vector3.right;
    // Clamping drops negative dot products to 0, so spot lights on windows facing away from the
    // sun go dark.
    float dot = Mathf.Clamp01( Vector3.Dot( sunForward, transform.forward ) );
    var spotLightColor = color * new Color( dot, dot, dot, 1f );

    foreach (var light in Lights)
    {
      if (light.type == LightType.Spot)
      {
        light.color = spotLightColor;
      }
      else
      {
        light.color = color;
      }
    }

    if (Glow != null)
    {
      var glowColor = color;
      // Glow alpha peaks at 0.2 by day.
      glowColor.a = Mathf.Lerp( 0f, 0.2f, multiplier );
      var main = Glow.main;
      main.startColor = glowColor;
    }

    foreach (var mat in materialList)
    {
      mat.SetColor( emissionHash, color * EmissionMultiplier );
    }
  }

  private IEnumerator refresh()
  {
    // A random start delay of up to 0.5 seconds spreads the updates of different windows apart.
    yield return new WaitForSeconds( Mathf.Lerp( 0f, 0.5f, Random.value ) );
    while(true)
    {
      float targetMultiplier = WeatherScript.Instance.IsNight ? 0 : 1;
      // Once within 1/60 of the target, the multiplier snaps to it; otherwise it eases toward it
      // at a rate of deltaTime.
      bool nearEnough = Mathf.Abs( targetMultiplier - multiplier ) < (1f/60f);
      if (nearEnough)
      {
        multiplier = targetMultiplier;
      }
      else
      {
        multiplier = Mathf.Lerp( multiplier, targetMultiplier, Time.deltaTime );
      }

      updateValues();

      if (nearEnough)
      {
        yield return new WaitForSeconds( 1f );
      }
      else
      {
        yield return null;
      }
    }
  }
}
