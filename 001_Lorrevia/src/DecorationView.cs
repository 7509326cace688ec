/*
 * Adds a random yaw of up to ±RotationVariation degrees after Init and after each move.
 */
using System;
using Logic.Farm.Buildings;
using UnityEngine;

class DecorationView : BaseBuildingView {
	[Header("Decoration Properties")]
	[Range(0f, 180f)]
	public float RotationVariation = 0f;

	public Decoration Decoration {
		get {
			return BaseBuilding as Decoration;
		}
	}

	void rotate() {
		if(RotationVariation > 0 && BaseBuilding != null) {
			// Lerp with Random.value picks evenly between -V and V; for example, V 20 with value
			// 0.25 gives -10 degrees.
			gameObject.transform.rotation *= Quaternion.AngleAxis(Mathf.Lerp(-RotationVariation, RotationVariation, UnityEngine.Random.value), Vector3.up);
		}
	}

	public override void Init(FarmDataView farmDataView, BaseBuilding building) {
		base.Init(farmDataView, building);
		rotate();
	}

	protected override void Building_OnMoved(BaseBuilding building) {
		// The base call first resets localRotation, so the random offsets do not pile up across
		// moves.
		base.Building_OnMoved(building);
		rotate();
	}
}
