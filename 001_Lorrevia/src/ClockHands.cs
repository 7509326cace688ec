using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Hands and bell follow the device's local clock, not the in-game time.
/// </summary>
public class ClockHands : MonoBehaviour {
    /// <summary>
    ///     Object with minute hand
    /// </summary>
    public GameObject MinuteHand;

    /// <summary>
    ///     Object with hour hand
    /// </summary>
    public GameObject HourHand;

    /// <summary>
    ///     Bell sound to ring
    /// </summary>
    [Header("Bell Properties")] public AudioGroup BellSound;

    /// <summary>
    ///     Each X minutes bell should ring
    /// </summary>
    [Range(0, 60)] public int RingEachMinutes;

    private void Start() {
        StartCoroutine( updateClock() );
    }

    private IEnumerator updateClock() {
        updateHands();

        // Wait till next full minute
        yield return new WaitForSeconds( ( 60 - DateTime.Now.Second ) );

        while ( true ) {
            updateHands();

            yield return new WaitForSeconds( 60 );
        }
    }

    private void updateHands() {
        DateTime time = DateTime.Now;

        // Calculate current time
        int hr = time.Hour;
        // hr is reduced to 0-11, but h below uses time.Hour. Because rotation wraps every 360
        // degrees, 15:00 (h = 1.25) still points at 3.
        if ( hr >= 12 ) {
            hr -= 12;
        }

        float m = time.Minute / (float)60;
        // The hour hand also advances by minutes. For example, 3:30 gives h = 0.25 + 0.5/12 ≈
        // 0.29, which is about 105 degrees.
        float h = time.Hour / (float)12 + ( 1f / 12f ) * m;

        // Rotate hands to show time
        HourHand.transform.localRotation = Quaternion.AngleAxis( -h * 360, Vector3.forward );
        MinuteHand.transform.localRotation = Quaternion.AngleAxis( -m * 360, Vector3.forward );

        // Ring the bell
        if ( RingEachMinutes > 0 && BellSound != null && time.Minute % RingEachMinutes == 0 ) {
            BellSound.Play();
        }
    }
}
