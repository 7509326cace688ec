/*
 * Drives a pooled bundle of particle systems, audio, a light and a projector as one timed effect.
 * Awake measures the start delay and total length from the children, and OnEnable or Play starts
 * the run. Update turns elapsed time into a 0..1 progress that fades the light, projector alpha
 * and volume; at 1 it destroys, deactivates or disables the object. Subclasses override the update
 * hooks to shape the fades, reading the shared state through Progress and StandardFade.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ParticleGroup : PooledObject
{
	public bool PlayOnEnable = true;
	public bool AutoDestroy = true;
    public bool AutoDisable = false;
	
    [Range(0,1)]
	public float DisableScriptsAt = 1;
    public float MinLength = 0;
    public bool UseParentDelayOnly = false;
    
	protected List<ParticleSystem> particleList;
	
    private bool scriptsDisabled = false;
    
    protected Light mainLight;
    protected Projector mainProjector;
    protected Color mainLightStartColor;
	protected float mainProjectorStartAlpha;
    private float startTime;
	private float progress;
    
    /// <summary>
    /// Effect length in seconds, never below 0.1, so the progress division in Update stays finite.
    /// </summary>
    private float maxDuration = 0.1f;
    private float delay = 0.0f;

    protected float BaseVolume;
    protected AudioSource audioSource;
    protected AudioGroup audioGroup;
    
    public float StartTime {
        get {
            return startTime;
        }
    }
    
    public float Progress {
        get {
            return progress;
        }
    }
    
    public bool isPlaying {
        get {
            return !(progress > 0 && progress < 1);
        }
    }
    
    public float Length {
        get {
            return maxDuration;
        }
    }
    
    public override void Awake()
    {
        maxDuration = Mathf.Max(maxDuration, MinLength);
        particleList = new List<ParticleSystem>();
        ParticleSystem myPs = GetComponent<ParticleSystem>();
        
        if (myPs != null)
        {
            particleList.Add(myPs);
            // A start delay set as two constants is fixed once to a random value between them, so
            // delay can read a single constant.
            if (myPs.main.startDelay.mode == ParticleSystemCurveMode.TwoConstants)
            {
                var psMain = myPs.main;
                psMain.startDelay = Mathf.Lerp(myPs.main.startDelay.constantMin, myPs.main.startDelay.constantMax, Random.value);
            }
            delay = myPs.main.startDelay.constant;
        }
        
        particleList.AddRange(GetComponentsInChildren<ParticleSystem>(false));
        
        if (particleList.Count > 0 && !UseParentDelayOnly)
        {
            foreach (ParticleSystem ps in particleList)
            {
                // delay only shrinks toward the smallest positive child delay, and only when the
                // root system had one; with no root system it stays 0. Length grows to the largest
                // duration plus start lifetime, e.g. 2 + 1.5 gives 3.5.
                if (ps.main.startDelay.constant > 0 && delay > 0) delay = Mathf.Min(delay, ps.main.startDelay.constant);
                maxDuration = Mathf.Max(maxDuration, ps.main.duration+ps.main.startLifetime.constant);
            }
        }
        
        audioGroup = GetComponentInChildren<AudioGroup>();
		audioSource = GetComponentInChildren<AudioSource>();
        
		if (audioSource != null) 
		{
	        BaseVolume = audioSource.volume;
        
        
	        // Looping clips are left out of the length since they have no end.
	        if (audioSource.clip != null && !audioSource.loop)
	        {
	            maxDuration = Mathf.Max(maxDuration, audioSource.clip.length);
	        }
	    }
		
        mainLight = GetComponentInChildren<Light>();
        if (mainLight != null) mainLightStartColor = mainLight.color;
        
        mainProjector = GetComponentInChildren<Projector>();
        if (mainProjector != null)
        {
            // The projector gets its own material copy, so fading its alpha leaves the original
            // material unchanged.
            Material newMaterial = new Material(mainProjector.material);
            mainProjector.material = newMaterial;
            mainProjectorStartAlpha = mainProjector.material.color.a;
        }

    }
	
    public virtual void OnEnable()
    {
        if (PlayOnEnable)
        {
            if (particleList != null && particleList.Count > 0)
                foreach (ParticleSystem ps in particleList) ps.Stop();
                
            // The systems are stopped first so they restart from the beginning; the play itself
            // waits one frame in PlayDelayed.
            StartCoroutine(PlayDelayed());
        }
    }
    
    IEnumerator PlayDelayed()
    {
        progress = 0;
		startTime = Time.time;
        yield return null;
        Play(transform.position);
    }
    
    IEnumerator PlaySound()
    {
        // Sound waits for the same start delay as the particles. A group takes precedence over the
        // plain source, which gets a random pitch of 0.9 to 1.1.
        yield return new WaitForSeconds(delay);
        
        if (audioGroup != null)
            audioGroup.Play();
        else if (audioSource != null)
        {
            audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
            audioSource.Play();
        }

    }
    
    public void Burst()
    {
        if (particleList != null && particleList.Count > 0)
            foreach (ParticleSystem ps in particleList) ps.Play();
    }
    
	public void Stop()
	{
		if (particleList != null && particleList.Count > 0)
			foreach (ParticleSystem ps in particleList) ps.Stop();
	}
	
    public void Play()
    {
        Play(transform.position);
    }
    
	public virtual void Play(Vector3 position)
	{
		if (!PlayOnEnable) //uset Play from pooling system or manually
			enabled = true; //re-enable because may droped from OnDisabled when used from pool
			
		progress = 0;
		startTime = Time.time;
		transform.position = position;
		
		Burst();
        
        // Turns back on the child scripts that Update switched off at DisableScriptsAt during the
        // previous run.
        if (scriptsDisabled)
        {
            scriptsDisabled = false;
            MonoBehaviour[] behaviors = GetComponentsInChildren<MonoBehaviour>();
            foreach (MonoBehaviour b in behaviors)
                if (b != this) b.enabled = true;
        }
        
        StartCoroutine(PlaySound());
	}
    
    protected float StandardFade {
        get {
            return standardFade;
        }
    }
    
    private float standardFade = 0;
    
    protected void UpdateStandardFade()
    {
        // Ramps in over the first tenth of progress and out over the last tenth: progress 0.05 and
        // 0.95 both give 0.5, and anything in between gives 1.
        if (progress < 0.1f) standardFade = Mathf.Clamp01(progress*10);
        else if (progress > 0.9f) standardFade = Mathf.Clamp01(1-(progress-0.9f)*10);
        else standardFade = 1;
    }
    
    protected virtual void updateLight()
    {
        mainLight.color = new Color(mainLightStartColor.r*StandardFade, mainLightStartColor.g*StandardFade, mainLightStartColor.b*StandardFade);
    }
    
    protected virtual void updateProjector()
    {
        mainProjector.material.color = new Color(mainProjector.material.color.r, mainProjector.material.color.g, mainProjector.material.color.b, mainProjectorStartAlpha*StandardFade);
    }
    
    protected virtual void updateAudio()
    {
        audioSource.volume = StandardFade*BaseVolume;
    }
    
    public override void Update()
    {
        // Progress counts from the end of the start delay. With delay 0.5 and length 4, 2.5 s
        // after the start gives 0.5; before the delay ends it clamps to 0.
        progress = Mathf.Clamp01((Time.time-startTime-delay)/maxDuration);
		
        // Happens once per run: every other script on this object and its children is disabled,
        // and Play turns them back on.
        if ( !scriptsDisabled && DisableScriptsAt < 1 && Progress >= DisableScriptsAt )
		{
			scriptsDisabled = true;
			MonoBehaviour[] behaviors = GetComponentsInChildren<MonoBehaviour>();
			foreach (MonoBehaviour b in behaviors)
				if (b != this) b.enabled = false;
		}
        
        UpdateStandardFade();
		
        // Volume fades only for a plain source; with a group present the source volume is left
        // unchanged.
        if (audioSource != null && audioGroup == null)
            updateAudio();
		
        if (mainLight != null)
            updateLight();
            
        if (mainProjector != null)
            updateProjector();
        
        // The end actions are checked independently, so more than one can apply. With PlayOnEnable
        // off, the component disables itself until Play re-enables it.
        if (progress >= 1)
        {
			if (AutoDestroy)
				Destroy();
			
            if (AutoDisable)
            	gameObject.SetActive(false);
            
            if (!PlayOnEnable)
                enabled = false;
        }
    }
    
}
