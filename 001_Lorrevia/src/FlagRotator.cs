/*
 * Turns the object once, at start, to a yaw between -80 and 80 degrees, taken from Perlin noise at
 * its ground position.
 */
using UnityEngine;
using Lorrevia.Utils;

public class FlagRotator : MonoBehaviour
{
	void Start ()
    {
        Vector2 xy = transform.position._XZ() * 0.173f;
        transform.rotation = Quaternion.AngleAxis( Mathf.Lerp( -80f, 80f, Mathf.PerlinNoise( xy.x, xy.y ) ), Vector3.up );
	}
}
