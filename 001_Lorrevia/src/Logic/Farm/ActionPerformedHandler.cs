using System.Collections.Generic;
using Logic.Farm.House;
using UnityEngine;

namespace Logic.Farm
{
	/// <summary>
	/// Raised by FarmData after an action on the farm: where it happened, the experience and money
	/// earned, and the resources that changed (decrease is true when they were spent).
	/// </summary>
	public delegate void ActionPerformedHandler(Vector3 pos, uint xp, FarmMoney money, List<FarmResource> resources, bool decrease);

	/// <summary>
	/// The same report for an action inside a house.
	/// </summary>
	public delegate void HouseActionPerformedHandler(HouseData house, Vector3 pos, uint xp, FarmMoney money, List<FarmResource> resources, bool decrease);
}
