/*
 * Each late update sets this transform's yaw, fixes pitch to Pitch and roll to zero, then places
 * it Distance units back along its forward from Target.
 */
using UnityEngine;

public class OrbitCamera : MonoBehaviour
{
    public Transform Target;

    public bool Realtime;

    public bool UseRotationRange;

    public float Distance = 10f;

    public float Pitch = -20f;

    public float RotationSpeed = 30f;

    public float RangeMin = -90f;

    public float RangeMax = 90f;

    private float currentRotation;

    private void LateUpdate()
    {
        Vector3 localEulerAngles = base.transform.localRotation.eulerAngles;
        // A zero speed takes the spin branch, so the division below never divides by a zero speed.
        if (!this.UseRotationRange || this.RotationSpeed == 0f)
        {
            localEulerAngles.y += this.RotationSpeed * (this.Realtime ? Time.unscaledDeltaTime : Time.deltaTime);
        }
        else
        {
            float time = (!this.Realtime) ? Time.time : Time.unscaledTime;
            float range = this.RangeMax - this.RangeMin;
            // With the defaults, range 180 and speed 30 give sin(time·π/6), a 12 second swing of
            // yaw between -90 and 90.
            range *= 0.5f + Mathf.Sin(time * Mathf.PI / (range / this.RotationSpeed)) * 0.5f;
            localEulerAngles.y = this.RangeMin + range;
        }
        localEulerAngles.x = this.Pitch;
        localEulerAngles.z = 0f;
        base.transform.localRotation = Quaternion.Euler(localEulerAngles);
        base.transform.position = this.Target.position - base.transform.forward * this.Distance;
    }
}
