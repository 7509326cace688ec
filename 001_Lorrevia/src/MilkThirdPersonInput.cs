/*
 * Reads the raw Horizontal and Vertical axes and the Run button each frame into values the
 * third-person controller polls; the virtual `Awake`, `Start` and `Update` are hooks that
 * subclasses can override.
 */
using UnityEngine;

public class MilkThirdPersonInput : MonoBehaviour
{
	#region INPUT HELPERS
	protected Vector2 movementVector = Vector2.zero;
	public Vector2 Movement { get { return movementVector; } }
	protected bool run;
	public bool Run { get { return run; } }
	#endregion

	
	#region PROTECT REGION
	protected MilkThirdPersonController controller;
	public MilkThirdPersonController Controller { get { return controller; } set { controller = value; } }
	#endregion
	
	
	#region UNITY METHODS
	protected virtual void Awake()
	{
	}

	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
		movementVector.x = Input.GetAxisRaw("Horizontal");
		movementVector.y = Input.GetAxisRaw("Vertical");
		run = Input.GetButton("Run");
	}
	#endregion
}
