/*
 * A rigid-body ball that takes an impulse when it touches a player and plays a sound on hard
 * bounces against anything else. OnCollisionEnter handles the two cases, and both use lastBounce,
 * so a kick's sound also holds back a bounce sound right after it. Reset puts the ball back at the
 * local position captured in Awake.
 */
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;

partial class SoccerBall : MonoBehaviour
{
    private Vector3 initialPosition;
    private const float ImpactInterval = 0.3f;

    [Header("Sound Parameters")]
    public ClipGroup KickSfx;

    private Rigidbody rb;

    /// <summary>
    /// Player and Time.time of the last kick. The same player touching again within ImpactInterval
    /// is ignored, so one touch gives one impulse.
    /// </summary>
    private KeyValuePair<PlayerScript, float> lastImpact;
    private AudioSource aSource;
    private float lastBounce;

    [Header("Ball Parameters")]
    public float HitStrength = 2f;
    public float HitElevationBase = 1;
    public float HitElevationStrength = 0.25f;

    public Vector3 InitialPosition { get { return initialPosition; } }

    void Awake()
    {
        initialPosition = transform.localPosition;
    }

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // A zero sleep threshold keeps the body from sleeping while it lies still.
        rb.sleepThreshold = 0f;
        aSource = GetComponent<AudioSource>();
        lastBounce = Time.time;
    }

    public void Reset()
    {
        // The Rigidbody is only fetched in Start, so a Reset before Start does nothing.
        if (transform == null || rb == null) return;
        
        transform.localPosition = initialPosition;
        transform.localRotation = Quaternion.AngleAxis(Random.value * 360f, Vector3.up) ;
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
    }

    void OnCollisionEnter(Collision collision)
    {
        PlayerScript player = collision.gameObject.GetComponentInParent<PlayerScript>();

        if (player != null)
        {
            if(lastImpact.Key == player && Time.time - lastImpact.Value < ImpactInterval)
            {
                return;
            }

            if (collision.contacts.Length > 0)
            {
                lastImpact = new KeyValuePair<PlayerScript, float>(player, Time.time);
                // Velocity is cleared first, so the kick replaces the ball's motion instead of
                // adding to it.
                rb.velocity = Vector3.zero;
                float speed = player.Controller.Speed;
                Vector3 forward =
                    
                    ((player.transform.forward._X0Z().normalized + collision.contacts[0].normal._X0Z()) * 0.5f);
                // Example with the defaults and speed 4: the horizontal impulse is 8 times the
                // averaged direction, and the upward impulse is 1 + 4*0.25 = 2.
                rb.AddForce(speed * forward._X0Z() * HitStrength + new Vector3(0, HitElevationBase + speed*HitElevationStrength, 0), ForceMode.Impulse);

                if(KickSfx != null && aSource != null)
                {
                    KickSfx.Play(aSource);
                    lastBounce = Time.time;
                }
            }
        }
        else
        {
            if (Time.time - lastBounce < ImpactInterval)
            {
                return;
            }

            // Impact speed divided by 5, so a sound plays only above a speed of 3. The last
            // argument is this ratio clamped to 1 and halved, so a speed of 4 passes 0.4.
            float bounceForce = (collision.relativeVelocity.magnitude / 5f);

            if(bounceForce > 0.6f && KickSfx != null)
            {
                KickSfx.Play(aSource, 1f, Mathf.Clamp01(bounceForce) * 0.5f);
                lastBounce = Time.time;
            }
        }
    }


}
