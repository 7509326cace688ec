using UnityEngine;

/// <summary>
/// Moves a character on the ground plane from polled input: each frame the subclass gives the
/// movement (x, z), the facing (degrees) and whether it sprints; the velocity eases toward
/// movement times BaseSpeed or SprintSpeed.
/// </summary>
public abstract class MilkCharacterController : MonoBehaviour, ICharacterController
{
	public float BaseSpeed = 3f;
	public float SprintSpeed = 5f;
	/// <summary>Below this squared movement the character counts as standing still.</summary>
	public float MinSpeed = 0.01f;
	public float Acceleration = 0.1f;
	public bool EnableMovement = true;

	protected Vector3 currentVelocity;
	protected Vector3 currentVelocityLerp;
	protected Vector3 lastMovement;
	protected Vector3 lastMovementDamp;
	protected float targetSpeed;

	CharacterController characterController;
	float rotation;
	bool sprinting;

	public float Speed { get { return currentVelocity.magnitude; } }
	public Vector3 Velocity { get { return currentVelocity; } }
	public bool IsSprinting { get { return sprinting; } }
	/// <summary>Facing around the vertical axis, in degrees.</summary>
	public float Rotation { get { return rotation; } }

	public CharacterController CharacterController
	{
		get
		{
			if (characterController == null)
			{
				characterController = GetComponent<CharacterController>();
			}
			return characterController;
		}
	}

	public bool CollisionEnabled
	{
		get { return CharacterController != null && CharacterController.enabled; }
		set
		{
			if (CharacterController != null)
			{
				CharacterController.enabled = value;
			}
		}
	}

	protected virtual void Start()
	{
		rotation = transform.eulerAngles.y;
	}

	protected abstract Vector2 pollMovement();
	protected abstract float pollRotation();
	protected abstract bool pollSprint();

	protected virtual void Update()
	{
		if (!EnableMovement)
		{
			return;
		}
		Vector2 movement = pollMovement();
		if (movement.sqrMagnitude > 1f)
		{
			movement = movement.normalized;
		}
		sprinting = pollSprint() && movement.sqrMagnitude >= MinSpeed;
		targetSpeed = sprinting ? SprintSpeed : BaseSpeed;
		Vector3 wanted = new Vector3(movement.x, 0f, movement.y) * targetSpeed;
		currentVelocity = Vector3.SmoothDamp(currentVelocity, wanted, ref currentVelocityLerp, Acceleration, float.PositiveInfinity, Time.deltaTime);
		transform.position += currentVelocity * Time.deltaTime;
		SetRotation(pollRotation());
	}

	public virtual void SetRotation(float rotation)
	{
		this.rotation = rotation;
		transform.rotation = Quaternion.Euler(0f, rotation, 0f);
	}

	/// <summary>
	/// Places the character. With followed set (a remote player tracking its updates), the move
	/// counts as its velocity; otherwise the character stops there.
	/// </summary>
	public void SetPosition(Vector3 position, bool followed = false)
	{
		if (followed && Time.deltaTime > 0f)
		{
			currentVelocity = (position - transform.position) / Time.deltaTime;
		}
		else
		{
			currentVelocity = Vector3.zero;
			currentVelocityLerp = Vector3.zero;
		}
		transform.position = position;
	}
}
