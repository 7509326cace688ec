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
        // Picks one of two orbit directions per fairy, so several fairies on one target don't
        // circle in lockstep.
        this.reverse = UnityEngine.Random.value < 0.5f;
    }

    private void Update()
    {
        bool flag = this.Target == null;
        if (flag)
        {
            // With no target the anchor rises 1.2 units per second, so the fairy drifts upward
            // until the height check below destroys it.
            this.targetPos += new Vector3(0f, UnityEngine.Time.deltaTime * 1.2f, 0f);
        }
        else
        {
            this.targetPos = this.Target.position;
        }
        Vector2 v = GameMath._XZ(base.transform.position);
        Vector3 a = default(Vector3);
        bool flag2 = this.Target != null;
        if (flag2)
        {
            // Height varies with position: 1.75 plus Perlin noise mapped to -0.5..0.5, so between
            // 1.25 and 2.25 above the target. With no target the offset keeps y at zero.
            a.y = 1.75f + Mathf.Lerp(-0.5f, 0.5f, Mathf.PerlinNoise(v.x, v.y));
        }
        // Orbit radius wanders between 1 and 2 over time. The angle advances 0.45 radians per
        // second, about one lap in 14 seconds.
        float num = Mathf.Lerp(1f, 2f, Mathf.PerlinNoise(UnityEngine.Time.time, 0f));
        a.x = num * Mathf.Cos(UnityEngine.Time.time * 0.45f);
        a.z = num * Mathf.Sin(UnityEngine.Time.time * 0.45f);
        bool flag3 = this.reverse;
        if (flag3)
        {
            // Swapping x and z mirrors the circle, which reverses the direction of travel.
            float x = a.x;
            a.x = a.z;
            a.z = x;
        }
        Vector3 vector = this.targetPos + a;
        Quaternion quaternion = Quaternion.LookRotation(vector - base.transform.position);
        // Frame-rate-scaled lerps ease the fairy toward the moving orbit point instead of snapping
        // to it.
        base.transform.position = Vector3.Lerp(base.transform.position, vector, UnityEngine.Time.deltaTime * 1.25f);
        base.transform.rotation = Quaternion.Lerp(base.transform.rotation, quaternion, UnityEngine.Time.deltaTime * 1.5f);
        bool flag4 = this.Target == null;
        if (flag4)
        {
            // Destruction happens only while untargeted, once the fairy has climbed past y = 30.
            bool flag5 = base.transform.position.y > 30f;
            if (flag5)
            {
                UnityEngine.Object.Destroy(base.gameObject);
            }
        }
    }
}
