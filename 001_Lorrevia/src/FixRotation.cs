/*
 * Locks the object's world rotation to the value it had when enabled, reapplying it every
 * LateUpdate.
 */
using UnityEngine;

public partial class FixRotation : MonoBehaviour {
	private Quaternion rotation;
	void OnEnable()
	{
		rotation = transform.rotation;
	}
	void LateUpdate () {
		transform.rotation = rotation;
	}
}
