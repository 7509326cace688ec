/*
 * Enables the particle system's emission only when the current quality level is at least
 * MinimumQuality, and disables it otherwise. The check runs at Start and whenever
 * OnSettingsChanged is called.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
class DisableParticlesBasedOnQuality : MonoBehaviour
{
    public bool Consoles;
    public int MinimumQuality = 2;

    void Start()
    {
        OnSettingsChanged();
    }

    void OnSettingsChanged()
    {
        var enable = true;

        enable = QualitySettings.GetQualityLevel() >= MinimumQuality;
        
        var particles = GetComponent<ParticleSystem>();
        var emission = particles.emission;
        emission.enabled = enable;
    }
}
