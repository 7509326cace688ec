/*
 * Drives one vehicle wheel's local rotation. The constructor saves the wheel's starting rotation,
 * and each Update adds rolling about X from the distance travelled and eases steering about Z
 * toward the turn input.
 */
using UnityEngine;
public partial class CharacterVehicle : MonoBehaviour
{
	public partial struct VehicleWheel
	{
		public GameObject gameObject;
		public Quaternion initialRot;
		public Quaternion turnRot;
		public Quaternion turnTarget;
		public Quaternion spin;
		public float turnLimit;
		public float wheelDistance;
		public float distanceWalked;
		public VehicleWheel(GameObject gameObject, float radius, float turnLimit = 45f)
		{
			this.gameObject = gameObject;
			initialRot = this.gameObject.transform.localRotation;
			turnRot = Quaternion.identity;
			turnTarget = Quaternion.identity;
			wheelDistance = (float)System.Math.PI * 4f * radius;
			distanceWalked = 0f;
			spin = Quaternion.identity;
			this.turnLimit = turnLimit;
		}

		public void Update(float turn, float distance)
		{
			// Counts the roll in turns: with radius 0.5, wheelDistance is about 6.28, so
			// travelling 3.14 adds 0.5, a 180-degree roll.
			this.distanceWalked += distance / this.wheelDistance;
			var distanceRot = Quaternion.AngleAxis(this.distanceWalked * 360f, Vector3.right);
			// Maps turn from -1..1 to 0..1, so -1 steers to -turnLimit, 0 points straight ahead
			// and 1 steers to +turnLimit.
			turn = (turn + 1f) * 0.5f;
			this.turnTarget = Quaternion.AngleAxis(Mathf.Lerp(-this.turnLimit, this.turnLimit, turn), Vector3.forward);
			this.turnRot = Quaternion.Lerp(this.turnRot, this.turnTarget, Time.deltaTime * 4f);
			this.gameObject.transform.localRotation = this.turnRot * distanceRot * this.initialRot;
		}
	}
}
