/*
 * Plays a child AudioGroup and ParticleGroup when something hits or enters the object. Volume
 * scales with impact speed but never goes above the volume read at Start.
 */
using UnityEngine;

public class PhysicImpact : MonoBehaviour {

    ParticleGroup particles;
    AudioGroup audioGroup;
    float startVolume;
    
	// Use this for initialization
	void Start () {
        particles = GetComponentInChildren<ParticleGroup>();
        audioGroup = GetComponentInChildren<AudioGroup>();
        if (audioGroup != null)
        	startVolume = audioGroup.Audio.volume;
	}
    
    void OnCollisionEnter(Collision other)
    {
        Play(other.relativeVelocity.magnitude);
    }
    
    [ContextMenu("Hit!")]
    public void TestHit()
    {
        OnTriggerEnter(null);
    }

	void OnTriggerEnter (Collider other) {
        bool oneShot = true;
        // Retriggering is suppressed while the audio is past its start or the group reports
        // isPlaying.
        if (audioGroup != null && audioGroup.Audio.isPlaying && audioGroup.Audio.time > 0)
            oneShot = false;
        
        if (particles != null && particles.isPlaying)
            oneShot = false;
        
        if (oneShot)
        {
            Rigidbody otherRigid = null;
            if (other != null)
                otherRigid = other.GetComponent<Rigidbody>();

            // Colliders without a non-kinematic rigidbody, and the context-menu test that passes
            // null, get a random 50 to 100% of the start volume. Otherwise the body's speed is
            // used as the volume before capping.
            if ( otherRigid == null || 
                (otherRigid != null && otherRigid.isKinematic) )
                Play(Lorrevia.Utils.GameMath.Random.NextFloat(0.5f,1f) * startVolume);
            else
                Play(otherRigid.velocity.magnitude);
        }

	}
    
    public void Play(float magnitude)
    {
        if (audioGroup != null)
        {
            audioGroup.Audio.volume = Mathf.Min(magnitude, startVolume);
            audioGroup.Play();
        }
        
        if (particles != null)
            particles.Play();
    }
}
