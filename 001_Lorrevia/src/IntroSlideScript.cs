using UnityEngine;

/// <summary>
/// One slide of the intro: the scene object shown while it plays, for Duration seconds.
/// </summary>
public class IntroSlideScript : MonoBehaviour
{
	public GameObject Scene;
	public float Duration = 3f;
}
