/*
 * Shows how full a feeder trough is by fading the alpha of ProgressMesh's material. Init sets the
 * alpha to 0 and creates the fade coroutine without starting it. OnEnable starts that coroutine,
 * and each harvest restarts it. The coroutine repeatedly reads the building state, eases the alpha
 * up toward a target and waits one to two seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Logic.Farm.Buildings;
using UnityEngine;

class BuildingViewFeeder : BuildingView {

	[Header("Feeder Properties")]
	public Renderer ProgressMesh;

	[Range(0, 1)]
	public float MinAlpha = 0.55f;

	Material mat;
	Color color;

	Building building;

	IEnumerator troughCoroutine;

	public override void Init(FarmDataView farmDataView, BaseBuilding baseBuilding) {
		base.Init(farmDataView, baseBuilding);
		building = baseBuilding as Building;

		if(building != null) {
			building.OnHarvest += Building_OnHarvest;
		}

		if(ProgressMesh != null) {
			// Renderer.material returns a per-renderer material instance, so fading one feeder
			// does not change others sharing the asset.
			mat = ProgressMesh.material;
			color = mat.color;
			color.a = 0;
			mat.color = color;

			if(building != null) {
				troughCoroutine = animateTroughSize();
			}
		}
	}

	void Building_OnHarvest() {
		if(troughCoroutine != null) {
			StopCoroutine(troughCoroutine);
		}
		if(gameObject.activeInHierarchy) {
			troughCoroutine = animateTroughSize();
			StartCoroutine(troughCoroutine);
		}
	}

	protected override void OnDestroy() {
		if(building != null) {
			building.OnHarvest -= Building_OnHarvest;
		}

		base.OnDestroy();
	}

	IEnumerator animateTroughSize() {
		Vector3 originalSize = Vector3.one;
		float targetValue = 0f;
		float deltaTime = 0f;
		float lastT;

		while(true) {
			if(ProgressMesh == null) {
				yield break;
			} else {
				targetValue = 0;
				if(building.State == Building.BuildingState.Autofinished) {
					// Full alpha at WaitProgress 0, fading to MinAlpha at 1; with MinAlpha 0.55,
					// progress 0.5 gives 0.775.
					targetValue = Mathf.Lerp(1, MinAlpha, building.WaitProgress);
				} else {
					targetValue = 0;
				}
				lastT = Time.time;
			}

			// Easing runs only while the target is above the current alpha; a lower target skips
			// straight to the snap below. Each frame closes deltaTime × 8 of the gap, about 13% at
			// 60 fps.
			while(targetValue - color.a > 0.001f) {
				deltaTime = Time.time - lastT;
				lastT = Time.time;

				color.a = Mathf.Lerp(color.a, targetValue, deltaTime * 8f);
				mat.color = color;
				yield return null;

				if(ProgressMesh == null) {
					yield break;
				}
			}

			color.a = targetValue;
			mat.color = color;

			// Random.value lies in [0, 1], so the recheck comes 1 to 2 seconds later.
			yield return new WaitForSeconds(UnityEngine.Random.value + 1f);
		}
	}

	/// <summary>
	/// Unity stops coroutines when an object is deactivated, so re-enabling resumes the same
	/// enumerator.
	/// </summary>
	void OnEnable() {
		if(troughCoroutine != null) {
			StartCoroutine(troughCoroutine);
		}
	}
}
