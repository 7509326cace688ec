// Stand-in for the Dynamic Bone asset: holds the distance-disable settings that the body scripts set; no bone physics.
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
	public Transform m_ReferenceObject;
	public float m_DistanceToObject = 20f;
	public bool m_DistantDisable;
}
