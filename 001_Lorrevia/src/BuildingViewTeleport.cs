/*
 * Writes the teleport number, TeleportIndex + 1, on all labels when the definition's interaction
 * is Teleport; for example, index 0 shows "1". It then tints every child mesh material with
 * TeleportPanel's color for the index.
 */
using Logic.Farm.Buildings;
using TMPro;
using UnityEngine;

class BuildingViewTeleport : BuildingView {

	[Header("Teleport Properties")]
	public TextMeshPro[] IdLabels;

	public override void Init(FarmDataView farmDataView, BaseBuilding baseBuilding) {
		base.Init(farmDataView, baseBuilding);
		// A hard cast yields null only for a null argument, which ends Init here.
		var building = (Building) baseBuilding;
		if(building == null) {
			return;
		}

		if(building.Definition.Interaction == BuildingDefinition.BuildingInteractions.Teleport) {
			uint index = building.TeleportIndex + 1;
			string IdText = index.ToString();
			foreach(var label in IdLabels) {
				label.text = IdText;
			}
		}

		// The tint is applied whether or not the interaction is Teleport.
		var color = TeleportPanel.GetColor((int) building.TeleportIndex);
		var meshes = GetComponentsInChildren<MeshRenderer>();
		foreach(var mesh in meshes) {
			mesh.material.color = color;
		}
	}

}
