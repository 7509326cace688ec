/*
 * Spawns a farmhand preview model when Init gets both arguments null. The model is dressed with
 * the farm's selected farmhand clothes, placed at PreviewModelPosition and moved onto the preview
 * layer.
 */
using Logic.Farm.Buildings;
using Lorrevia.Utils;
using UnityEngine;
using RootMotion;

class BuildingViewFarmhand : BuildingView {
	public Vector3 PreviewModelPosition;
	public override void Init(FarmDataView farmDataView, BaseBuilding baseBuilding) {
		base.Init(farmDataView, baseBuilding);

		if(farmDataView == null && baseBuilding == null) {
			var prefab = ShopManager.LoadResourceGameObject("base", "FarmhandPreview", "Characters/");
			var def = Resources.Load<FarmhandClothesDefinition>("FarmhandClothes");

			GameObject go = GameObject.Instantiate(prefab, transform);
			var body = go.GetComponent<CharacterBody>();
			body.SetAvatar(def.GetSelection(0, StageScript.Instance.FarmData.FarmHeader.FarmhandSelection), true);
			go.transform.localPosition = PreviewModelPosition;

			SceneUtils.SetLayerRecursive(go, GameGlobals.LayerPreview);

			// Turns off the IK solver, then steps the animator by one second at once, so the
			// preview is not shown in its initial unanimated state.
			var ik = body.GetComponentInChildren<SolverManager>();
			if(ik != null) {
				ik.enabled = false;
			}

			var animator = body.GetComponentInChildren<Animator>();
			if(animator != null) {
				animator.Update(1);
			}
		}
	}
}
