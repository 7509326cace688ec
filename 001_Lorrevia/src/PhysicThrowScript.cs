/*
 * Throws a debris object in a random direction when enabled and removes it later. Awake fixes the
 * impulse: a random horizontal heading tilted 45 degrees up, scaled by Strength and StrengthScale,
 * plus a spin about the cross of force and up. OnEnable waits until the end of the frame,
 * unparents the object, applies both impulses and starts a ten-second removal limit. Becoming
 * invisible while asleep, or more than three seconds after the throw, destroys it sooner.
 */
using UnityEngine;
using System.Collections;

public partial class PhysicThrowScript : MonoBehaviour {
    private Vector3 force;
    private Vector3 torque;

    public float Strength = 4;
    public Vector3 StrengthScale = Vector3.one;
    public bool DisappearOnSleep = true;
    public Vector3 StartingForce = Vector3.zero;

    public bool RotationOnly = false;
    float startTime;
    
    public const float MAX_VISIBLE_TIME = 3;
    public const float LIMIT_VISIBLE_TIME = 10f;

	// Use this for initialization
	void Awake () {
        
        float angle = Lorrevia.Utils.GameMath.RandomAngle();
        force = new Vector3( Mathf.Sin(angle), 1, Mathf.Cos(angle) );
        force.Normalize();
        force *= Mathf.Abs(Strength);
        force.x *= StrengthScale.x;
        force.y *= StrengthScale.y;
        force.z *= StrengthScale.z;
        
        // Torque is taken before RotationOnly clears the force, so a rotation-only object still
        // spins.
        torque = Vector3.Cross(force, Vector3.up);
        
        if (RotationOnly)
        	force = Vector3.zero;
        
        if (StartingForce.sqrMagnitude > 0)
        	force += StartingForce * Lorrevia.Utils.GameMath.Random.NextFloat(0.4f,1f);
	}
    IEnumerator EnableDelayed()
    {
        yield return new WaitForEndOfFrame();
        
        transform.parent = null;
        
        Rigidbody body = GetComponent<Rigidbody>();
        
        if (force.sqrMagnitude > 0)
            body.AddForce(force, ForceMode.Impulse);
        
        body.AddRelativeTorque(torque, ForceMode.Impulse);
        
        startTime = Time.time;
        
        AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource != null)
        {
            audioSource.pitch = Lorrevia.Utils.GameMath.Random.NextFloat(0.9f, 1.15f);
            audioSource.Play();
        }
    }
    
    IEnumerator DestroyAfterLimitTime()
    {
    	yield return new WaitForSeconds(LIMIT_VISIBLE_TIME);
    	Destroy( gameObject );
    }
    
	void OnEnable()
    {
        StartCoroutine(EnableDelayed());
        StartCoroutine(DestroyAfterLimitTime());
    }
    
    void OnBecameInvisible()
    {
        Rigidbody body = GetComponent<Rigidbody>();
        if (body == null)
            return;
        
        if (DisappearOnSleep)
        {
            if (body.IsSleeping() || Time.time-startTime > MAX_VISIBLE_TIME)
                Destroy(gameObject);
        }
    }
    
    public void OnAreaReset()
    {
        Destroy(gameObject);
    }
	
}
