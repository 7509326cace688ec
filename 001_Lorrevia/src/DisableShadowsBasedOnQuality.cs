/*
 * Gives the attached light soft or hard shadows, chosen by Soft, when the quality level reaches
 * MinimumQuality, and no shadows below it. The check runs at Start and in OnSettingsChanged.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
class DisableShadowsBasedOnQuality : MonoBehaviour
{
    public bool Consoles;
    public bool Soft = true;
    public int MinimumQuality = 2;

    void Start()
    {
        OnSettingsChanged();
    }

    void OnSettingsChanged()
    {
        var enable = true;

        enable = QualitySettings.GetQualityLevel() >= MinimumQuality;
        
        var light = GetComponent<Light>();
        if (light != null)
        {
            light.shadows = enable ? (Soft ? LightShadows.Soft : LightShadows.Hard) : LightShadows.None;
        }
    }
}
