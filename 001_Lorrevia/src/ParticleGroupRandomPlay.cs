/*
 * Replays the attached ParticleGroup at random intervals while the main camera is within the range
 * of a child AudioSource. Each wait is the group's Length plus a random pause, and OnEnable
 * resumes the same enumerator after reactivation.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ParticleGroup))]
public class ParticleGroupRandomPlay : MonoBehaviour {
    
    ParticleGroup group;
    
    IEnumerator coroutine;
    /// <summary>
    /// Stays -1 without an AudioSource, so the group is never played.
    /// </summary>
    float distSq = -1;
    
    public float MinTime = 2;
    public float MaxTime = 6;
    
    void Start () {

        group = GetComponent<ParticleGroup>();
        
        AudioSource aSource = GetComponentInChildren<AudioSource>();
        if (aSource != null)
        {
            distSq = aSource.maxDistance;
            distSq *= distSq; //Use sqr distance for faster compare
        }

        coroutine = RandomPlay();
        StartCoroutine(coroutine);
    }
    
    void OnEnable()
    {
        if (coroutine != null)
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
                group.Play(transform.position);
            }
            // Abs keeps the pause non-negative even if the bounds are negative.
            timer = Mathf.Abs(Random.Range(MinTime,MaxTime));
        
            yield return new WaitForSeconds(group.Length+timer);
        }
    }
}
