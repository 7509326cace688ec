/*
 * Moves an object each frame towards a point that circles a followed Transform on a noise-varied
 * radius, easing its position and facing towards that point. With no Target, the centre drifts
 * upward and the object is destroyed once it rises above 30.
 */
using Lorrevia.Utils;
using UnityEngine;

public partial class NightFairy : MonoBehaviour
{
    private Vector3 targetPos;
    private const float BaseHeight = 1.75f;

    private const float HeightVariation = 0.5f;

    private const float TimeMultiplier = 0.45f;

    public Transform Target;

    private bool reverse;

    private void Start()
    {
        // Even odds of swapping x and z below, which reverses the direction of travel around the
        // circle.
        this.reverse = UnityEngine.Random.value < 0.5f;
    }

    private void Update()
    {
        if (this.Target == null)
        {
            this.targetPos += new Vector3(0f, UnityEngine.Time.deltaTime * 1.2f, 0f);
        }
        else
        {
            this.targetPos = this.Target.position;
        }
        Vector2 planarPosition = GameMath._XZ(base.transform.position);
        Vector3 offset = default(Vector3);
        if (this.Target != null)
        {
            // Noise at the object's own x,z sets a height of 1.25 to 2.25 above the Target.
            // Without a Target, offset.y stays 0.
            offset.y = BaseHeight + Mathf.Lerp(-HeightVariation, HeightVariation, Mathf.PerlinNoise(planarPosition.x, planarPosition.y));
        }
        // The radius wanders between 1 and 2 over time.
        float radius = Mathf.Lerp(1f, 2f, Mathf.PerlinNoise(UnityEngine.Time.time, 0f));
        offset.x = radius * Mathf.Cos(UnityEngine.Time.time * TimeMultiplier);
        offset.z = radius * Mathf.Sin(UnityEngine.Time.time * TimeMultiplier);
        if (this.reverse)
        {
            float x = offset.x;
            offset.x = offset.z;
            offset.z = x;
        }
        Vector3 orbitPoint = this.targetPos + offset;
        Quaternion lookRotation = Quaternion.LookRotation(orbitPoint - base.transform.position);
        base.transform.position = Vector3.Lerp(base.transform.position, orbitPoint, UnityEngine.Time.deltaTime * 1.25f);
        base.transform.rotation = Quaternion.Lerp(base.transform.rotation, lookRotation, UnityEngine.Time.deltaTime * 1.5f);
        if (this.Target == null)
        {
            if (base.transform.position.y > 30f)
            {
                UnityEngine.Object.Destroy(base.gameObject);
            }
        }
    }
}
