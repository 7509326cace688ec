/*
 * Each frame, moves this transform ahead of the camera target along the camera's horizontal
 * forward. The reach is (EnableRadius − mode offset) × 0.6. For example, an EnableRadius of 20 in
 * TopDown gives (20 − 5) × 0.6 = 9. Initialize must run before the first Update.
 */
using Lorrevia.Utils;
using UnityEngine;

class PlayerAutoDisablerRefTransform : MonoBehaviour
{
	LocalPlayerScript player;
	AutoDisabler autoDisabler;

	public void Initialize(LocalPlayerScript player, AutoDisabler autoDisabler) {
		this.autoDisabler = autoDisabler;
		this.player = player;
	}

	private void Update()
	{
		// Camera modes not listed keep an offset of 0.
		float offset = 0f;
		switch (player.Controller.ThirdPersonCamera.CameraMode) {
			case MilkThirdPersonCamera.CameraModes.ThirdPerson:
				offset = 2.5f; break;
			case MilkThirdPersonCamera.CameraModes.TopDown:
				offset = 5f; break;
			case MilkThirdPersonCamera.CameraModes.Iso:
				offset = 7.5f; break;
		}

		float f = (autoDisabler.EnableRadius - offset) * .6f;
		var fly = player.Controller.ThirdPersonCamera.transform.forward;
		// Zeroing y without renormalising shortens the step when the camera pitches down.
		fly.y = 0;

		transform.position = player.Controller.ThirdPersonCamera.CurrentTargetPosition + (fly * f);
	}

	private void OnDrawGizmosSelected()
	{
		// Draws the auto-disabler's last min/max bounds as a wire box at their midpoint.
		Gizmos.color = new Color(1, .5f, 0f);
		var min = StageScript.Instance.FarmScript.FarmDataView.AutoDisabler.LastMinPosition;
		var max = StageScript.Instance.FarmScript.FarmDataView.AutoDisabler.LastMaxPosition;

		Vector2 c = (max + min) * .5f;
		Vector3 s = (max - min).ToVector3XZ(.2f);

		Gizmos.DrawWireCube(c._X0Y(), s);
	}
}
