/*
 * Turns an object about its local X, Y and Z axes, either continuously at per-axis speeds or as a
 * sine swing around its start rotation. Start optionally randomizes the initial orientation and
 * the speeds, then stores the base rotation that sine mode swings around.
 */
using UnityEngine;

public partial class RotatorBehaviour : MonoBehaviour 
{
	private Quaternion startRotation;
	public bool RandomStartX = true;
	public bool RandomStartY = true;
	public bool RandomStartZ = true;
	public bool SpeedVariation = false;
	public bool SineRotation = false;
	public bool IgnoreTimescale = false;
	[Range(0, 180)] public float StartVariationX = 180;
	[Range(0, 180)] public float StartVariationY = 180;
	[Range(0, 180)] public float StartVariationZ = 180;
	public float SpeedX = 4;
	public float SpeedY = 4;
	public float SpeedZ = 4;
	private float realSpeedX = 4f;
	private float realSpeedY = 4f;
	private float realSpeedZ = 4f;
	private void Start () 
	{
		if(RandomStartX || RandomStartY || RandomStartZ)
		{
			// In sine mode the random offset is skipped, so the swing stays centred on the
			// authored rotation captured below.
			if(!SineRotation)
			{
				if(RandomStartX)
				{
					transform.localRotation *= Quaternion.AngleAxis (Random.Range (-StartVariationX, StartVariationX), Vector3.right);
				}
				if(RandomStartY)
				{
					transform.localRotation *= Quaternion.AngleAxis (Random.Range (-StartVariationY, StartVariationY), Vector3.up);
				}
				if(RandomStartZ)
				{
					transform.localRotation *= Quaternion.AngleAxis (Random.Range (-StartVariationZ, StartVariationZ), Vector3.forward);
				}
			}
		}
		startRotation = transform.localRotation;
		// With variation on, the sign is a coin flip and the size falls between 40% and 100% of
		// the setting; SpeedX 4 gives 1.6 to 4 or −4 to −1.6.
		realSpeedX = SpeedVariation ? Random.value > .5f ? Random.Range (.4f * SpeedX, SpeedX) : Random.Range (.4f * -SpeedX, -SpeedX) : SpeedX;
		realSpeedY = SpeedVariation ? Random.value > .5f ? Random.Range (.4f * SpeedY, SpeedY) : Random.Range (.4f * -SpeedY, -SpeedY) : SpeedY;
		realSpeedZ = SpeedVariation ? Random.value > .5f ? Random.Range (.4f * SpeedZ, SpeedZ) : Random.Range (.4f * -SpeedZ, -SpeedZ) : SpeedZ;
	}

	private void Update () 
	{
		if(SineRotation)
		{
			float realTime = IgnoreTimescale ? Time.realtimeSinceStartup : Time.time; 
			Quaternion quat = startRotation;
			// StartVariation doubles as the amplitude in degrees and speed acts as the angular
			// frequency; speed 4 gives a period of about 1.57 s.
			quat *= Quaternion.AngleAxis(Mathf.Sin(realTime * realSpeedX) * StartVariationX, Vector3.right);
			quat *= Quaternion.AngleAxis(Mathf.Sin(realTime * realSpeedY) * StartVariationY, Vector3.up);
			quat *= Quaternion.AngleAxis(Mathf.Sin(realTime * realSpeedZ) * StartVariationZ, Vector3.forward);
			transform.localRotation = quat;
		}
		else
		{
			// Continuous mode always uses scaled deltaTime, so speeds are degrees per second and
			// `IgnoreTimescale` has no effect here.
			float timeRate = Time.deltaTime;
			transform.localRotation *= Quaternion.AngleAxis (realSpeedX * timeRate, Vector3.right);
			transform.localRotation *= Quaternion.AngleAxis (realSpeedY * timeRate, Vector3.up);
			transform.localRotation *= Quaternion.AngleAxis (realSpeedZ * timeRate, Vector3.forward);
		}
	}
}
