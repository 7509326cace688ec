/*
 * Asset for a functional farm building: stored resources, the single interaction it offers, fuel
 * settings, interaction XP and interval, two money amounts and resource variations.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BuildingDefinition", menuName = "Definitions/Farm/Building")]
public class BuildingDefinition : BaseBuildingDefinition
{
	public enum BuildingInteractions
	{
		None,
		SellResources,
		PurchaseResources,
		PeriodicHarvest,
		RefillFuel,
		ExchangeResources,
		Teleport,
		Feeder,
		ExchangeCurrency,
		Farmhand,
		SellGold,
		Count
	}

	public List<FarmResource> Storage = new List<FarmResource>();

	public BuildingInteractions Interaction;

	public uint FuelCapacity;

	public float FuelRefillRate;

	public uint InteractionXp;

	[TimeUnits]
	public uint InteractionInterval;

	public FarmMoney InteractionMoney = new FarmMoney(1u, 0u, 0u, 0u);

	public FarmMoney InteractionMoney2 = new FarmMoney(1u, 0u, 0u, 0u);

	public List<FarmResource> ResourceVariation = new List<FarmResource>();

	/// <summary>
	/// Feeder buildings reuse FuelCapacity as their feed capacity, so one serialized field holds
	/// both values.
	/// </summary>
	public uint FeederCapacity => FuelCapacity;

	public override ShopItemType Category => ShopItemType.Building;
}
