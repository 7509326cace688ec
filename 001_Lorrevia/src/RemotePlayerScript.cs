/*
 * Drives a player character mirrored from another peer: it reports itself as remote, turns off
 * local movement, and turns start-work and end-work calls into state changes on the base
 * PlayerScript without granting XP.
 */
using Logic.Farm;
using Logic.Farm.House;
using System.Collections.Generic;
using UnityEngine;

internal class RemotePlayerScript : PlayerScript
{
	public override bool IsRemote
	{
		get
		{
			return true;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// AddMissingComponent keeps an existing remote input component instead of adding a second
		// one.
		Lorrevia.Utils.SceneUtils.AddMissingComponent<FWFRemoteThirdPersonInput>(base.gameObject);
		base.controller.EnableMovement = false;
	}

	public void SetVehicle(bool vehicle)
	{
		base.UsingVehicle = vehicle;
	}

	/// <summary>
	/// Left empty, so a remote player never gains XP through this method.
	/// </summary>
	public override void EarnXp(uint amount)
	{
	}

	public void StartWork(WorkType workType, FarmItemDefinition item, int rotation, List<FarmTile> farmTiles)
	{
		base.State = PlayerState.Working;
		base.workState.StartFarm(workType, item, farmTiles, Time.time, 0f, 0f, rotation);
		this.workPerformed = false;
		base.InvokeStartWork();
	}

	public void StartWorkHouse(WorkType workType, HouseItemDefinition item, int rotation, List<HouseTile> farmTiles)
	{
		// Recipe work starts the work state without setting State to Working, so DidEndWork later
		// leaves State as it was.
		if (workType != WorkType.Recipe)
		{
			base.State = PlayerState.Working;
		}
		base.workState.StartHouse(workType, item, farmTiles, Time.time, 0f, 0f, rotation);
		this.workPerformed = false;
		base.InvokeStartWork();
	}

	public override void DidPerformWork(WorkType work, FarmItemDefinition itemDefinition, List<FarmTile> farmTiles, int rotation, bool usingVehicle)
	{
		base.DidPerformWork(work, itemDefinition, farmTiles, rotation, usingVehicle);
	}

	public override void DidEndWork()
	{
		// Only Working is reset to Idle; any other state is kept.
		if (base.State == PlayerState.Working)
		{
			base.State = PlayerState.Idle;
		}
	}
}
