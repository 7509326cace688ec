/*
 * Turns particle emission on or off by distance from the main camera, checked on a jittered timer
 * rather than every frame. Awake starts every system in the hierarchy with emission off. OnEnable
 * starts a coroutine that finds Camera.main, computes a weighted distance and toggles emission on
 * all the systems together.
 */
using LorreviaUnityExtensions;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class MilkLODParticles : MonoBehaviour
{
    private ParticleSystem particles;
    private ParticleSystem[] children;
    private bool enable;

    [Tooltip("Factor for distance calculation")]
    public float CullRange = 8.0f;
    public float UpdateFPS = 10.0f;
    public float BackDistanceFactor = 0.3f;
    public bool UseLODBias = true;

    [Tooltip("Amount of LOD Bias applied (To ensure some items still appear even with heavy LOD biases)")]
    [Range(0.0f, 1.0f)]
    public float LODBiasFactor = 1.0f;

    private static Vector3 ForwardVector = new Vector3(0, 0, 1);

    private void Awake()
    {
        particles = GetComponent<ParticleSystem>();
        // GetComponentsInChildren includes the system on this object, so children covers it too.
        children = GetComponentsInChildren<ParticleSystem>(true);

        particles.playOnAwake = true;
        particles.enableEmission = false;

        foreach (var child in children)
        {
            child.playOnAwake = true;
            child.enableEmission = false;
        }
    }

    private void OnEnable()
    {
        StartCoroutine(UpdateCullParticles());
    }

    private IEnumerator UpdateCullParticles()
    {
        Transform cameraTransform = null;
        while (true)
        {
            // Until Camera.main exists, the distance check is skipped and enable keeps its
            // previous value.
            bool mustUpdateTime = cameraTransform == null;
            if (mustUpdateTime)
            {
                if (Camera.main != null)
                {
                    cameraTransform = Camera.main.transform;
                    mustUpdateTime = cameraTransform == null;
                }
            }

            bool previousEnable = enable;

            float frameModifier = 0.0f;
            if (!mustUpdateTime)
            {
                Vector3 cameraPos = cameraTransform.position;
                Vector3 particlePos = transform.position;

                float distance = Vector3.Distance(particlePos, cameraPos);
                // When the dot product is negative, the distance is divided by BackDistanceFactor:
                // at 0.3, 3 units becomes 10, past the default CullRange of 8.
                bool isBackwards = Vector3.Dot(cameraTransform.rotation * ForwardVector, particlePos - cameraPos) >= 0;
                float actualDistance = isBackwards ? distance : distance / BackDistanceFactor;

                // Example: distance 10, lodBias 2 and LODBiasFactor 1 give 5, so the system turns
                // on; a factor of 0 ignores the bias.
                if (UseLODBias)
                    actualDistance = Mathf.Lerp(actualDistance, actualDistance / QualitySettings.lodBias, LODBiasFactor);

                enable = actualDistance < CullRange;
                frameModifier = actualDistance / CullRange;

                if (particles.enableEmission != enable)
                {
                    // A stopped system is played before emission is re-enabled.
                    if (enable && !particles.isPlaying)
                    {
                        particles.Play();
                    }
                    particles.enableEmission = enable;
                    foreach (var child in children)
                    {
                        child.enableEmission = enable;
                    }
                }
            }

            // The base wait is 0.09 to 0.11 s at UpdateFPS 10. Enabled systems wait ten times
            // that, and disabled ones beyond 2 or 4 times CullRange wait 1.5 or 3 times as long.
            float updateTime = Random.Range(0.9f, 1.1f)/UpdateFPS; //Aprox, to prevent spinning stuck loop
            if (enable)
            {
                updateTime *= 10.0f;
            }
            else
            {
                if (frameModifier > 4.0f)
                {
                    updateTime *= 3.0f;
                }
                else if (frameModifier > 2.0f)
                {
                    updateTime *= 1.5f;
                }
            }

            yield return new WaitForSeconds(updateTime);
        }
    }
}
