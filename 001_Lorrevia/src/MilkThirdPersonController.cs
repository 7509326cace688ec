/*
 * Turns raw player input into camera-relative movement, facing and sprint values for the base
 * character controller through the poll overrides. Start links the input component back to this
 * controller and finds the camera, and `GetMovementRelativeToCamera` depends on that camera.
 * `pollMovement` writes `lastMovement`, and `pollRotation` reads it on later calls. `ResetSpeed`,
 * `GetSpeed` and `SetSpeed` let other code clear, read or copy the motion state.
 */
using UnityEngine;
using Lorrevia.Utils;

public class MilkThirdPersonController : MilkCharacterController
{
	#region PROTECTED REGION
	private Camera mainCam;
	private MilkThirdPersonCamera tpCamera;
	private MilkThirdPersonInput thirdPersonInput;

	[Header("3rd Person Properties")]
	public bool EnableInput = true;
	[Range(0, 1)]
	public float Responsiveness = .8f;
	[Range(0, 1)]
	public float LookAtSpeed = .8f;
	#endregion


	#region HELPER METHODS
	public MilkThirdPersonCamera ThirdPersonCamera
    {
		get
        {
			return tpCamera;
        }
    }

	protected override void Start()
	{
		base.Start();
		// Without a playing stage the controller disables itself before any input or camera
		// lookup.
		if(!StageScript.HasInstance || !StageScript.Instance.IsPlaying)
        {
			enabled = false;
			return;
        }
		thirdPersonInput = GetComponent<MilkThirdPersonInput>();
		thirdPersonInput.Controller = this;
		mainCam = Camera.main;
		if(mainCam != null)
        {
			tpCamera = mainCam.GetComponent<MilkThirdPersonCamera>();
        }
		// Camera not found, manually check all of them (should be only one in most of the cases)
		if(tpCamera == null)
        {
			Debug.Log("Manually checking MilkThirdPersonCamera");
			// The first camera that carries the orbit component wins, and it also replaces
			// `mainCam`, so movement is taken relative to that camera.
			int count = Camera.allCamerasCount;
			for (int i = 0; i < count; i++)
            {
				Camera c = Camera.allCameras[i];
				if(c != null)
                {
					tpCamera = c.GetComponent<MilkThirdPersonCamera>();
					if(tpCamera != null)
                    {
						mainCam = c;
						break;
                    }
                }
            }
			if(tpCamera == null)
            {
				Debug.LogWarning("MilkThirdPersonCamera not found!");
			}
        }
	}

	public Vector3 GetMovementRelativeToCamera(Vector2 movement)
	{
		// Forward and right are flattened onto the ground and renormalized, so camera pitch does
		// not shrink movement; the sum is not renormalized, so diagonal input can be longer than
		// 1.
		Vector3 forward = mainCam.transform.forward;
		forward.y = 0f;
		forward.Normalize();

		Vector3 right = mainCam.transform.right;
		right.y = 0f;
		right.Normalize();

		Vector3 rel = (right * movement.x) + (forward * movement.y);
		return rel;
	}

	public void ResetSpeed()
    {
		// The damping velocities are zeroed too, otherwise the next SmoothDamp would carry old
		// momentum.
		lastMovement = Vector3.zero;
		lastMovementDamp = Vector3.zero;
		currentVelocity = Vector3.zero;
		currentVelocityLerp = Vector3.zero;
		targetSpeed = 0f;
	}
	public void GetSpeed(out Vector3 lastMovement, out Vector3 velocity)
    {
		lastMovement = this.lastMovement;
		velocity = this.currentVelocity;
    }
	public void SetSpeed(Vector3 movement, Vector3 velocity)
    {
		// Clearing the damp velocities makes smoothing restart from the given values;
		// `targetSpeed` is left as it is.
		this.lastMovement = movement;
		lastMovementDamp = Vector3.zero;
		currentVelocity = velocity;
		currentVelocityLerp = Vector3.zero;
    }
	#endregion


	#region POLLED VALUES
	protected override Vector2 pollMovement ()
	{
		Vector3 movement = EnableInput ? GetMovementRelativeToCamera(thirdPersonInput.Movement) : Vector3.zero;
		if(Responsiveness < 1f)
		{
			// Smooth time runs from 5×deltaTime at Responsiveness 0 to deltaTime at 1; with dt
			// 0.02 and 0.8 it is Lerp(0.1, 0.02, 0.8) = 0.036 s.
			lastMovement = Vector3.SmoothDamp(lastMovement, movement, ref lastMovementDamp, Mathf.Lerp(Time.deltaTime * 5f, Time.deltaTime, Responsiveness), 100f, Time.deltaTime);
		}
		else
		{
			// The velocity is cleared so that a later drop below 1 starts smoothing from rest.
			lastMovementDamp = Vector3.zero;
			lastMovement = movement;
		}
		return GameMath._XZ(lastMovement);
	}

	private float lastRot = 90f;
	protected override float pollRotation ()
	{
		// `MinSpeed` is compared against the squared magnitude; below it the last yaw is held, so
		// the character keeps facing its last direction when it stops.
		if(lastMovement.sqrMagnitude < MinSpeed)
		{
			return lastRot;
		}

		var cRot = Quaternion.LookRotation(transform.forward);
		var hologramRotation = Quaternion.LookRotation(lastMovement);
		// Each call moves a fraction deltaTime×14×LookAtSpeed toward the movement direction; with
		// dt 0.02 and 0.8 that is 22.4%.
		var finalRot = Quaternion.Lerp(cRot, hologramRotation, Time.deltaTime * 14f * LookAtSpeed);
		lastRot = finalRot.eulerAngles.y;
		return lastRot;
	}
	public override void SetRotation(float rotation)
    {
		base.SetRotation(rotation);
		// Keeps the held yaw in sync, so the next idle poll returns the newly set rotation.
		lastRot = rotation;
    }

	protected override bool pollSprint ()
	{
		return thirdPersonInput.Run;
	}
	#endregion
}
