/*
 * A ParticleGroup whose light starts black. After the start delay it jumps to its start color and
 * darkens back to black by ExplosionProgress of the run. Volume stays at its base instead of
 * fading.
 */
using UnityEngine;

public class ParticleGroupExplosion : ParticleGroup
{
    [Range(0.01f, 1)]
    public float ExplosionProgress = 0.5f;
    
    private float multiplier;
    
    public override void Awake()
    {
        base.Awake();
        
        if (audioSource != null)
            audioSource.loop = false;
        
        if (mainLight != null)
            mainLight.color = Color.black;
    }
    
    public override void Start()
    {
        base.Start();
        // ExplosionProgress 0.5 gives a multiplier of 2, so the light is black by half progress.
        multiplier = 1/ExplosionProgress;
    }
    
    public void OnDisable()
    {
        //if we disable at any lighting is simulated we need reset black color
        if (mainLight != null)
            mainLight.color = Color.black;
    }
	
	protected override void updateAudio()
	{
        audioSource.volume = BaseVolume;
    }
    
    protected override void updateLight()
    {
        float progress = Mathf.Clamp01(Progress*multiplier);
        
        if (Progress <= 0) progress = 1;
        
        if (mainLight != null)
            mainLight.color = Color.Lerp( mainLightStartColor, Color.black, progress);
    }
    
}
