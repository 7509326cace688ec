/*
 * House shop resource that adds a preview rotation, which the inspector limits to 0–180.
 */
using System;

using UnityEngine;

[CreateAssetMenu(fileName = "HouseResource", menuName = "Definitions/House/HouseResource")]
public class HouseResourceDefinition : ShopResourceDefinition
{
	[Range(0, 180)]
	public float ShopPreviewRotation;
}
