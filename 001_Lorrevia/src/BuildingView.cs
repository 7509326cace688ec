/*
 * Plays harvest effects when the logic building enters FuelWaiting or Autofinished: each listed
 * effect object's ParticleGroup and Animation, plus the definition's harvest FX. Init subscribes
 * to OnStateChange only if scene effects are listed or the definition has a harvest FX prefab.
 * OnDestroy unsubscribes.
 */
using Logic.Farm.Buildings;
using UnityEngine;

internal class BuildingView : BaseBuildingView {

	[Header("Building Properties")]
	public GameObject[] HarvestEffects;

	Building building;

	public override void Init(FarmDataView farmDataView, BaseBuilding baseBuilding) {
		base.Init(farmDataView, baseBuilding);
		if(baseBuilding != null) {
			building = baseBuilding as Building;
			var def = ShopManager.GetResources(baseBuilding.Definition);

			if((HarvestEffects != null && HarvestEffects.Length > 0) || (def != null && def.HarvestFxPrefab != null)) {
				building.OnStateChange += Building_OnStateChange;
			}
		}
	}

	protected override void OnDestroy() {
		if(building != null) {
			building.OnStateChange -= Building_OnStateChange;
		}
		base.OnDestroy();
	}

	void Building_OnStateChange(Building.BuildingState state) {
		// Objects hidden by the AutoDisabler skip the effects entirely.
		if(!gameObject.activeInHierarchy) {
			return;
		}

		if(state == Building.BuildingState.FuelWaiting || state == Building.BuildingState.Autofinished) {
			// An effect object may carry a ParticleGroup, an Animation, both or neither; each one
			// found is played.
			foreach(var fx in HarvestEffects) {
				var pg = fx.GetComponent<ParticleGroup>();
				if(pg != null) {
					pg.Play();
				}

				var an = fx.GetComponent<Animation>();
				if(an != null) {
					an.Play();
				}
			}
			FarmTileContentsView.InstantiateHarvestFX(building.Definition, transform, false);
		}
	}
}
