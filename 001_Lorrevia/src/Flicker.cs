/*
 * Every frame, varies a Light's color and a LensFlare's brightness by the product of two sine
 * waves of different rates, offset by a per-object random seed. It can also fade both in from
 * black over FadeInTime after each enable.
 */
using UnityEngine;

public class Flicker : MonoBehaviour {
    
	public float LightVariation = 0.25f;
	public float FlareVariation = 0.15f;
	public float Speed = 5;
	
	private Color originalColor;
	
	private Vector2 seed;
	private LensFlare flare;
	private float flareIntensity;
	
	public float FadeInTime = 0;
	private float startTime = 0;
	
	private Light _light;
	
	void Start () {
		LightVariation = Mathf.Abs(LightVariation);
		FlareVariation = Mathf.Abs(FlareVariation);
		
		flare = GetComponent<LensFlare>();
		if (flare != null)
			flareIntensity = flare.brightness;
		
		_light = GetComponent<Light>();
		if (_light != null)
		    originalColor = _light.color;
		
		seed = new Vector2( Random.Range(0,10), Random.Range(0,10) );
	}
	
	void OnEnable()
	{
		startTime = Time.timeSinceLevelLoad;
	}
	
	// Update is called once per frame
	void Update () {
		// A disabled light pauses the flare as well.
		if (_light != null && !_light.enabled)
			return;
			
		// Each factor lies in 0..1, so intensity does too; with LightVariation 0.25 the color
		// stays between 75% and 100% of the original.
		float intensity = (0.5f+0.5f*Mathf.Sin( Time.timeSinceLevelLoad*Speed + seed.x ))*
						  (0.5f+0.5f*Mathf.Cos( Time.timeSinceLevelLoad*Speed*1.51f + seed.y ));
		
		
		if (_light != null)
		{
			_light.color = originalColor*(1-intensity*LightVariation);
			if (FadeInTime > 0)
				_light.color = Color.Lerp( Color.black, _light.color, Mathf.Clamp01((Time.timeSinceLevelLoad-startTime)/FadeInTime) );
		}
		
		if (flare != null)
		{
			flare.brightness = flareIntensity*(1-intensity*FlareVariation);
			if (FadeInTime > 0)
				flare.brightness = Mathf.Lerp( 0, flare.brightness, Mathf.Clamp01((Time.timeSinceLevelLoad-startTime)/FadeInTime) );
		}
	}
}
