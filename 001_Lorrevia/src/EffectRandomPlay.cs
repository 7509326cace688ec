/*
 * Replays a child Animation, with any child audio and particles, at random intervals while the
 * main camera is within range and, if OnlyInFront is set, facing the object. Start measures the
 * longest of the clips and the particle run, so each wait covers the whole effect before a random
 * pause. It then starts one looping coroutine, which OnEnable restarts after reactivation.
 */
using UnityEngine;
using System.Collections;

public class EffectRandomPlay : MonoBehaviour {
	private float animLength;
	private IEnumerator coroutine;
    private float distSq = -1;
    
    private AudioSource aSource;
    private AudioGroup aGroup;
    private ParticleSystem particles;
    private Animation anim;
    
    public bool OnlyInFront = true;
    
	public float MinTime = 2;
	public float MaxTime = 6;
	
	void Start() 
    {
        anim = GetComponentInChildren<Animation>();
        // Without an Animation no coroutine is created, so nothing ever plays.
        if (anim == null)
            return;
        animLength = anim.clip.length;
        
        aSource = GetComponentInChildren<AudioSource>();
		// The range is the audio source's maxDistance, or 25 units (625 squared) when there is no
		// source.
		if (aSource != null) 
        {
            distSq = aSource.maxDistance;
            distSq *= distSq; //Use sqr distance for faster compare
            
            if (aSource.clip != null)
                animLength = Mathf.Max(animLength, aSource.clip.length);
        }
        else
            distSq = 25*25;
        

        aGroup = GetComponentInChildren<AudioGroup>();
		if (aGroup != null) 
			animLength = Mathf.Max(animLength, aGroup.Clips.MaxLength);
        
        particles = GetComponentInChildren<ParticleSystem>();
		if (particles != null) 
			animLength = Mathf.Max(animLength, particles.main.duration + particles.main.startDelay.constant);
        
		coroutine = RandomPlay();
		StartCoroutine(coroutine);
	}
	
	
	void OnEnable()
	{
        if (coroutine != null && anim != null)
            StartCoroutine(coroutine); 
	}
	
	IEnumerator RandomPlay()
    {
        float timer = 0;
        Camera cam = Camera.main;

        while (true) 
        {
            if (cam != null && distSq >= 0 && (transform.position - cam.transform.position).sqrMagnitude <= distSq)
            {

                // The offset is not normalized, so the 0.6 threshold applies to distance times the
                // cosine of the angle: straight ahead at 10 units gives 10, while at 1 unit it
                // needs an alignment of 0.6.
                if (!OnlyInFront || Vector3.Dot(cam.transform.forward, transform.position - cam.transform.position) >= 0.6f)
                {
                    anim.Play();
                    
                    if (aGroup != null) 
                        aGroup.Play();
                    else if (aSource != null) 
                        aSource.Play();
                    
                    if (particles != null) 
                        particles.Play();
                }

            }
            timer = Mathf.Abs(Random.Range(MinTime,MaxTime));
        
            yield return new WaitForSeconds(animLength+timer);
        }
   
	}
}
