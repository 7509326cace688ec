/*
 * Empty component that declares only a public parameterless constructor.
 */
using Lorrevia.Utils;
using UnityEngine;

public class MilkDecoLayer : MonoBehaviour {

  public MilkDecoLayer() { }

}
