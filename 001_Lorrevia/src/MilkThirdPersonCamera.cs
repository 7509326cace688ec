using UnityEngine;
using Lorrevia.Utils;

/// <summary>
/// Unity3D Third-Person Camera & Collider that smoothly follows the player.
/// </summary>
[RequireComponent (typeof(Camera))]
public partial class MilkThirdPersonCamera : MonoBehaviour
{	
	private Vector3 currentTarget;
	private Vector3 smoothTargetPos;
	private Vector3 smoothTargetPosVel;
	private Vector3 safeTarget;
	private Vector3 safeCamPos;
	private Vector3 idealCamPos;
	private Vector3 currentOffset;
	private Vector3 currentOffsetVel;
	#region CAMERA PROPERTIES
	[Header ("Common Properties")]
	public bool EnableInput = true;
	public CameraModes CameraMode;

	/// <summary> 
	/// The target Transform (the player) to follow and look at.
	/// </summary>
	public GameObject Target;
	/// <summary>
	/// Starts at Count, which no real mode equals, so the first LateUpdate always runs
	/// updateCameraMode.
	/// </summary>
	private CameraModes lastCameraMode = CameraModes.Count;

	/// <summary>
	/// Pitch, in degrees, set in Start and scaled by overallDistanceFactor when switching back to
	/// third person.
	/// </summary>
	private const float basePitch = 25f;
	private const float baseRotation = 90f;
	private const float Sensitivity_Iso = 0.6f;
	private const float Sensitivity_TopDown = 0.8f;

	/// <summary>
	/// Base orbit radius for ThirdPerson mode. LateUpdate scales it by OverallDistanceFactor and
	/// smooths toward it.
	/// </summary>
	[Range (1, 20)]
	public float ThirdPersonDistance = 2.5f;
	/// <summary>
	/// Shift of the looked-at point from the target, per camera mode.
	/// </summary>
	public Vector3 TargetOffset;
	public Vector3 TopDownOffset;
	public Vector3 IsoOffset;
	[Range(-89, 89)]
	public float Pitch = 35f;
	[Range(-89, 89)]
	public float MaxPitch = 89f;
	[Range(-89, 89)]
	public float MinPitch = -89f;
	[Range(-89, 89)]
	public float MaxPitch_TopDown = 89f;
	[Range(-89, 89)]
	public float MinPitch_TopDown = -89f;
	[Range(-89, 89)]
	public float MaxPitch_Iso = 89f;
	[Range(-89, 89)]
	public float MinPitch_Iso = -89f;
	/// <summary>
	/// 0 gives slow smoothing and 1 gives fast. Third person maps it to SmoothDamp times from 0.3 s
	/// down to 0.01 s, the other modes from 0.5 s down to 0.01 s.
	/// </summary>
	[Range(0, 1)] 
	public float RotationLerp = .7f;
	private float targetRotation = 45f;
	public float CurrentRotation
    {
		get
        {
			return currentRotation;
        }
    }
	public float CurrentPitch
    {
        get
        {
			return currentPitch;
        }
    }
	private float overallDistanceFactor = 1f;
	public float OverallDistanceFactor
    {
		get
        {
			return overallDistanceFactor;
        }
		set
        {
			overallDistanceFactor = value;
        }
    }

	public bool invertY = true;
	[Range (1, 20), Header("Other Properties")]
	public float TopDownDistance = 8f;
	[Range (1, 20)]
	public float IsoDistance = 12f;
	[Range (1, 20)]
	public float ListenerMaxDistance = 5f;

	public float CurrentDistance
    {
		get
        {
			return currentDistance;
        }
    }
	/// <summary>
	/// Only x, the pitch, is read. A Vector3 assigned to a Vector2 drops its z.
	/// </summary>
	private readonly Vector2 topDownAngle = new Vector3(50f, 90f);
	private readonly Vector2 isoAngle = new Vector3(45f, 135f);

	/// <summary>
	/// Sphere radius for the collision casts, and the clearance kept from a ray hit.
	/// </summary>
	public float CameraCollisionOffset = .2f;
	[Header("Collision Properties")]
	public LayerMask CameraCollisionMask;
	#endregion


	#region OVERHEAD CHECK
	[Header("Overhead Properties")]
	public float OverheadDistance = 1.5f;
	public float OverheadHeight = .75f;
	#endregion


	#region INPUT HANDLING
	private float mouseSensitivity;
	private float gamepadSensitivity;
	private bool gamepadInvertX;
	private bool gamepadInvertY;
	#endregion


	#region PROTECTED REGION
	private float currentRotation = 0f;
	private float currentRotationVel = 0f;
	private float currentPitch = 0f;
	private float currentPitchVel = 0f;
	private Vector2 aim = Vector2.zero;
	public Vector2 Aim
    {
		get
        {
			return aim;
        }
		set
        {
			aim = value;
        }
    }
	private AudioListener listener;
	private float currentDistance = 0f;
	private float currentDistanceVel = 0f;
	private float safeTargetLength = 0f;
	private float safeTargetLengthVel = 0f;
	private float safeCameraDist = 0f;
	private float safeCameraDistVel = 0f;

	/// <summary>
	/// Throws if there is no child AudioListener or no Target, since both are dereferenced here.
	/// </summary>
	private void Start() 
	{
		listener = GetComponentInChildren<AudioListener>();
		// A listener on the camera itself is left alone. Only a separate child listener is
		// repositioned each frame.
		if(listener.gameObject == gameObject)
        {
			listener = null;
        }

		currentDistance = ThirdPersonDistance;
		Vector2 xz = GameMath._XZ(Target.transform.forward);
		// Mirrors x so the angle matches the camera's yaw convention in LateUpdate.
		xz.x *= -1;
		targetRotation = GameMath.VectorAngle(xz) * Mathf.Rad2Deg;
		Pitch = basePitch;
		currentRotation = targetRotation;
		currentPitch = Pitch;

		mouseSensitivity = Config.GameConfig.GameConfigSection.MouseSensitivity;
		// Gamepad sensitivity setting (0..1) maps linearly to a turn rate. For example, 0.5 gives
		// about 163.3 per second of full stick deflection.
		gamepadSensitivity = Mathf.Lerp(68.75494f, 257.83102f, Config.GameConfig.GameConfigSection.GamepadSensitivity);
		gamepadInvertX = Config.GameConfig.GameConfigSection.InvertX;
		gamepadInvertY = Config.GameConfig.GameConfigSection.InvertY;

		CameraMode = Config.GameConfig.GameConfigSection.DefaultCamera;
	}
	/// <summary>
	/// Must repeat the same reads as Start, so keep both in step.
	/// </summary>
	private void OnSettingsChanged()
    {
		mouseSensitivity = Config.GameConfig.GameConfigSection.MouseSensitivity;
		gamepadSensitivity = Mathf.Lerp(68.75494f, 257.83102f, Config.GameConfig.GameConfigSection.GamepadSensitivity);
		gamepadInvertX = Config.GameConfig.GameConfigSection.InvertX;
		gamepadInvertY = Config.GameConfig.GameConfigSection.InvertY;
	}

	/// <summary>
	///  Reset smoothed values to the begining of the player.
	/// </summary>
	public void Reset()
	{
		if(Target == null)
		{
			return;
		}

		smoothTargetPos = Target.transform.position;
		smoothTargetPosVel = Vector3.zero;
	}
	/// <summary>
	/// Sets both target and current values so the smoothing does not swing the camera from its old
	/// angle.
	/// </summary>
	public void SetRotation(float rotation)
    {
		targetRotation = currentRotation = rotation;
    }
	#endregion


	#region PROTECTED REGION
	public Vector3 CurrentTargetPosition { get { return currentTarget; } }
	/// <summary>
	/// Updates the camera, contains collision handling.
	/// </summary>
	private void LateUpdate ()
	{
		// No Target, no good
		if(Target == null)
		{
			return;
		}

		// Mode changes are picked up here rather than at assignment, so setting CameraMode from
		// anywhere is enough.
		if(lastCameraMode != CameraMode)
		{
			updateCameraMode();
			lastCameraMode = CameraMode;
		}

		// Smoothen target position movements
		smoothTargetPos = Vector3.SmoothDamp(smoothTargetPos, Target.transform.position, ref smoothTargetPosVel, .1f, 5000f, Time.deltaTime);

		// Third person is the default. The TopDown and Iso cases overwrite it.
		float realDistance = ThirdPersonDistance;
		float smoothing = 1f;
		Vector3 offset = Vector3.zero;
		switch (CameraMode)
        {
			case CameraModes.ThirdPerson:
				// Smoothing
				smoothing = Mathf.Lerp(.3f, .01f, RotationLerp);

				offset = TargetOffset;

				// Horizontal Rotation
				float rot = aim.x * gamepadSensitivity * Time.deltaTime;
				// Mouse deltas are already per frame, so unlike the gamepad term they are not
				// scaled by deltaTime.
				rot += EnableInput ? Input.GetAxisRaw("Mouse X") * mouseSensitivity : 0f;
				rot *= gamepadInvertX ? -1 : 1;
			    targetRotation += rot;

				// Vertical rotation
				float pitch = aim.y * gamepadSensitivity * Time.deltaTime;
				pitch += EnableInput ? Input.GetAxisRaw("Mouse Y") * mouseSensitivity : 0f;
				pitch *= gamepadInvertY ? -1 : 1;
				// Both inversions multiply, so enabling both cancels out.
				pitch *= invertY ? -1 : 1;
				Pitch = Mathf.Clamp(Pitch + pitch, MinPitch, MaxPitch);
				break;
			case CameraModes.TopDown:
				realDistance = TopDownDistance;
				smoothing = Mathf.Lerp(.5f, .01f, RotationLerp);

				offset = TopDownOffset;

				// Horizontal Rotation
				rot = aim.x * gamepadSensitivity * Time.deltaTime;
				rot += EnableInput ? Input.GetAxisRaw("Mouse X") * mouseSensitivity : 0f;
				rot *= gamepadInvertX ? -1 : 1;
				rot *= Sensitivity_TopDown;
				targetRotation += rot;

				// Vertical rotation
				pitch = aim.y * gamepadSensitivity * Time.deltaTime;
				pitch += EnableInput ? Input.GetAxisRaw("Mouse Y") * mouseSensitivity : 0f;
				pitch *= Sensitivity_TopDown;
				pitch *= gamepadInvertY ? -1 : 1;
				pitch *= invertY ? -1 : 1;
				Pitch = Mathf.Clamp(Pitch + pitch, MinPitch_TopDown, MaxPitch_TopDown);
				break;
			case CameraModes.Iso:
				realDistance = IsoDistance;
				offset = IsoOffset;

				// Smoothing
				smoothing = Mathf.Lerp(.5f, .01f, RotationLerp);

				// Horizontal Rotation
				rot = aim.x * gamepadSensitivity * Time.deltaTime;
				rot += EnableInput ? Input.GetAxisRaw("Mouse X") * mouseSensitivity : 0f;
				rot *= gamepadInvertX ? -1 : 1;
				rot *= Sensitivity_Iso;
				targetRotation += rot;

				// Vertical rotation
				pitch = aim.y * gamepadSensitivity * Time.deltaTime;
				pitch += EnableInput ? Input.GetAxisRaw("Mouse Y") * mouseSensitivity : 0f;
				pitch *= Sensitivity_Iso;
				pitch *= gamepadInvertY ? -1 : 1;
				pitch *= invertY ? -1 : 1;

				Pitch = Mathf.Clamp(Pitch + pitch, MinPitch_Iso, MaxPitch_Iso);
				break;
		}
		// Applied after mode selection so the factor scales every mode's distance.
		realDistance *= overallDistanceFactor;
		currentDistance = Mathf.SmoothDamp(currentDistance, realDistance, ref currentDistanceVel, smoothing);
		currentRotation = Mathf.SmoothDampAngle(currentRotation, targetRotation, ref currentRotationVel, smoothing);
		currentPitch = Mathf.SmoothDamp(currentPitch, Pitch, ref currentPitchVel, smoothing);
		currentOffset = Vector3.SmoothDamp(currentOffset, offset, ref currentOffsetVel, smoothing);
		// Keeps both angles in [0, 360) so they do not grow without bound. SmoothDampAngle already
		// takes the short way around.
		MaintainRotationBounds();

		// Place camera
		Vector3 newCameraPos = new Vector3(currentDistance, 0, 0);
		// Rotating +X about Z by pitch, then about Y by yaw, places the camera on a sphere around
		// the smoothed target.
		newCameraPos = Quaternion.Euler(0 , currentRotation, currentPitch) * newCameraPos;
		newCameraPos += smoothTargetPos;
		transform.position = newCameraPos;

		// Aim and rotate camera
		transform.LookAt(smoothTargetPos);
		// Signed yaw of the camera's view in degrees, so the offset turns with the camera around
		// the vertical axis.
		float offsetAngle = Mathf.Atan2( 
			Vector3.Dot( Vector3.up, Vector3.Cross( Vector3.forward, transform.forward ) ),
    		Vector3.Dot( Vector3.forward, transform.forward )
		) * Mathf.Rad2Deg;
		
		currentTarget = smoothTargetPos + (Quaternion.AngleAxis(offsetAngle, Vector3.up) * currentOffset);
		transform.position += (Quaternion.AngleAxis(offsetAngle, Vector3.up) * currentOffset);
		// Position before collision, kept for the casts and for the gizmos.
		idealCamPos = transform.position;
		
		// Apply updates needed for 3rd person camera collision
		if(CameraMode == CameraModes.ThirdPerson)
		{
			updateCameraCollision();
		}

		// Overhead check, shifts vertical position to see the Target
		// Keeps horizontal distance, treats cameras height as the target's height + offset 
		Vector3 dirFromCam = Target.transform.position - transform.position;
		dirFromCam.y = 0f;

		Vector3 overheadCamPos = Target.transform.position;
		overheadCamPos.y = transform.position.y;
		overheadCamPos -= (dirFromCam.normalized * OverheadDistance);

		Vector3 overheadTargetPos = Target.transform.position;
		overheadTargetPos.y += (OverheadHeight + offset.y);

		float actualDistance = dirFromCam.magnitude;
		// Within OverheadDistance horizontally, the camera rises by blending from the target's
		// head height at distance 0 to the camera's own height at the edge. For example, halfway
		// out gives the midpoint of the two heights.
		if(actualDistance <= OverheadDistance)
		{
			float t = actualDistance / OverheadDistance;
			newCameraPos = transform.position;
			newCameraPos.y = Mathf.Lerp(overheadTargetPos.y, overheadCamPos.y, t);
			transform.position = newCameraPos;
		}

		if(listener != null)
        {
			Vector3 listenerOffset = transform.position - currentTarget;
			// Keeps the listener within ListenerMaxDistance of the look target, on the line toward
			// the camera.
			float dist = Mathf.Clamp(listenerOffset.magnitude, 0f, ListenerMaxDistance);
			listener.transform.rotation = transform.rotation;
			listener.transform.position = currentTarget + listenerOffset.normalized * dist;
		}
	}

	private void updateCameraMode()
    {
		// Zeroes the distance velocity so the new mode's distance is not blended with the old
		// momentum.
		currentDistanceVel = 0f;
        switch (CameraMode)
        {
			case CameraModes.ThirdPerson:
				resetCollisionValues();
				// The mode pitch is multiplied by the distance factor. A factor of 2 doubles 25 to
				// 50.
				Pitch = basePitch * overallDistanceFactor;
				break;
			case CameraModes.TopDown:
				Pitch = topDownAngle.x * overallDistanceFactor;
				break;
			case CameraModes.Iso:
				Pitch = isoAngle.x * overallDistanceFactor;
				break;
        }
    }

	private void resetCollisionValues()
    {
		safeTargetLength = 0f;
		// Starts from the present camera-to-target distance, so entering third person does not
		// snap the camera in.
		safeCameraDist = (currentTarget - transform.position).magnitude;
		safeTargetLengthVel = 0f;
		safeCameraDistVel = 0f;
	}

	/// <summary>
	/// Two stages. First, slide the look point from the player's axis toward the offset target
	/// until blocked. Then pull the camera in along the line from that point. A sphere cast is
	/// tried first, with a ray cast for gaps the sphere misses.
	/// </summary>
	private void updateCameraCollision()
	{
		// Collision
		safeTarget = currentTarget;
		safeCamPos = idealCamPos;
		RaycastHit hit;
		Vector3 dir;
		// Player's vertical axis at the offset target's height, so the first cast only sweeps the
		// sideways offset.
		Vector3 targetOrigin = new Vector3(smoothTargetPos.x, currentTarget.y, smoothTargetPos.z);
		dir = currentTarget - targetOrigin;
		float targetDist = dir.magnitude;
		dir.Normalize ();
		//First we should see if we can see from the player's head (safeTarget) to the camera.
		if (Physics.SphereCast(targetOrigin, CameraCollisionOffset, dir, out hit, targetDist + CameraCollisionOffset, (int)CameraCollisionMask)) 
		{
			//If we can't see from the head to the camera, try and see if we can go from the first hit to the camera.
			float maxDist = Mathf.Max(0f, hit.distance);
			safeTargetLength =  Mathf.SmoothDamp(safeTargetLength, maxDist, ref safeTargetLengthVel, .2f);
		} 
		else if (Physics.Raycast(targetOrigin, dir, out hit, targetDist + CameraCollisionOffset, (int)CameraCollisionMask)) 
		{
			//See if from the head to the camera is angled, if there's an object between them, try and see if we can go from the first hit to the camera.
			float maxDist = Mathf.Max(0f, hit.distance - CameraCollisionOffset);
			safeTargetLength =  Mathf.SmoothDamp(safeTargetLength, maxDist, ref safeTargetLengthVel, .2f);
		}
		else 
		{
			//We couldn't find any object in front of the player, return safeTarget to idealCamPos.
			safeTargetLength =  Mathf.SmoothDamp(safeTargetLength, targetDist, ref safeTargetLengthVel, .2f);
		}
		//Move our safeTarget to it's new position
		safeTarget = targetOrigin + (dir * safeTargetLength);
		//Find our vector from safetarget to the idealCamPos
		safeCamPos += (safeTarget - currentTarget);
		dir = safeCamPos - safeTarget;
		float camDist = dir.magnitude;
		dir.Normalize ();
		// Slightly smaller radius than the first cast, so a sphere already touching a wall is less
		// likely to count as a hit.
		if (Physics.SphereCast(safeTarget, CameraCollisionOffset-.02f, dir, out hit, camDist, (int)CameraCollisionMask)) 
		{
			//See if we can see from the safetarget to the idealCamPos with a spherecast. If we can't try and see if we can see with a raytrace instead.
			//These two if cases handle the collision distance.
			camDist = Mathf.Max(0.01f, hit.distance);
			safeCameraDist =  Mathf.SmoothDamp(safeCameraDist, camDist, ref safeCameraDistVel, .12f);
		}
		else if (Physics.Raycast(safeTarget, dir, out hit, camDist, (int)CameraCollisionMask)) 
		{
			camDist = Mathf.Max(0.01f, hit.distance - CameraCollisionOffset);
			safeCameraDist =  Mathf.SmoothDamp(safeCameraDist, camDist, ref safeCameraDistVel, .12f);
		}
		else 
		{
			//This is the faster bit, if we weren't colliding with anything, just speed back to our ideal position.
			safeCameraDist =  Mathf.SmoothDamp(safeCameraDist, camDist, ref safeCameraDistVel, safeCameraDist > camDist ? .06f : .16f);
		}
		//Move our camera to where we worked out we should be
		transform.position = safeTarget + dir * safeCameraDist;
	}
	#endregion


	#region HELPER METHODS
	/// <summary>
	/// Renders the applicable gizmos.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		// Debug
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(this.idealCamPos, CameraCollisionOffset);
		if(Target != null)
		{
			Gizmos.DrawWireSphere(currentTarget, CameraCollisionOffset);
			Gizmos.DrawLine(currentTarget, this.idealCamPos);
		}

		if(listener != null)
        {
			Gizmos.color = Color.magenta;
			Gizmos.DrawWireSphere(listener.transform.position, CameraCollisionOffset);
		}

		if(CameraMode == CameraModes.ThirdPerson)
        {
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(this.safeTarget, CameraCollisionOffset);
			Gizmos.DrawLine(safeTarget, transform.position);
			Gizmos.DrawWireSphere(transform.position, CameraCollisionOffset);
		}
	}
	private void MaintainRotationBounds()
    {
		targetRotation = Mathf.Repeat(targetRotation, 360);
		currentRotation = Mathf.Repeat(currentRotation, 360);
	}
	#endregion

	#region ENUMS
	public enum CameraModes
    {
		ThirdPerson = 0,
		TopDown = 1,
		Iso = 2,
		Count = 3,
    }
	#endregion
}
