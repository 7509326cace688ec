/*
 * Farm road definition in the Road shop category, with a SpeedUp flag that is on by default.
 */
using System;

using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "RoadDefinition", menuName = "Definitions/Farm/Road")]
public class RoadDefinition : FarmItemDefinition
{
	public override ShopItemType Category
	{
		get
		{
			return ShopItemType.Road;
		}
	}

	public bool SpeedUp = true;
}
