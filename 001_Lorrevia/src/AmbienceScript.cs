/*
 * Picks ambient audio for the current weather and time of day, and switches the audio mixer
 * between interior and exterior snapshots. Start subscribes to spot changes, season changes and
 * the local player's house transitions, then plays once for the current weather. UpdateWeather is
 * the shared path. Rain or heat wins first; otherwise IsNight chooses between the Night and Day
 * arrays. A random clip goes to JukeboxScript, and the method snaps to the house snapshot if the
 * player is indoors.
 */
using UnityEngine;

#region imports

using Lorrevia.Utils;

#endregion

public class AmbienceScript : MonoBehaviour
{
    public AudioClip[] Day;
    public AudioClip[] Night;
    public AudioClip[] Rain;
    public AudioClip[] Heat;
    //
    public UnityEngine.Audio.AudioMixerSnapshot MixerHouse;

    // Use this for initialization
    void Start()
    {
        WeatherScript.Instance.OnSpotChange += this.OnSpotChange;
        StageScript.Instance.FarmData.OnSeasonChange += SeasonChange;
        UpdateWeather(StageScript.Instance.FarmData.CurrentWeather);
        StageScript.Instance.LocalPlayer.OnBeginHouseTransition += LocalPlayer_OnBeginHouseTransition;
    }

    /// <summary>
    /// Both directions fade over 2 seconds. Indoors uses MixerHouse; outdoors returns to the
    /// jukebox's own snapshot.
    /// </summary>
    void LocalPlayer_OnBeginHouseTransition(PlayerScript ps, bool isInHouse)
    {
        if (isInHouse)
        {
            //transition to interiro mix
            MixerHouse.TransitionTo(2f);
        }
        else
        {
            //transition to exterior mix
            JukeboxScript.Instance.Snapshot.TransitionTo(2f);
        }
    }

    /// <summary>
    /// The season argument is ignored; only the weather effect picks the clip.
    /// </summary>
    void SeasonChange(Season season, WeatherEffects effect)
    {
        UpdateWeather(effect);
    }

    void UpdateWeather(WeatherEffects effect)
    {
        if (effect == WeatherEffects.Rain)
        {
            JukeboxScript.Instance.Play(Rain.PickOne());
        }
        else if (effect == WeatherEffects.Heat)
        {
            JukeboxScript.Instance.Play(Heat.PickOne());
        }
        else
        {
            if (WeatherScript.Instance.IsNight)
            {
                JukeboxScript.Instance.Play(Night.PickOne());
            }
            else
            {
                JukeboxScript.Instance.Play(Day.PickOne());
            }
        }

        // A zero-length transition here keeps an indoor player on the interior mix right away
        // after a clip change.
        if (StageScript.Instance.LocalPlayer.IsInHouse)
            MixerHouse.TransitionTo(0f);
    }

    /// <summary>
    /// The spot index is ignored; the current weather is read again from the farm data.
    /// </summary>
    void OnSpotChange(int spot)
    {
        UpdateWeather(StageScript.Instance.FarmData.CurrentWeather);
    }
}
