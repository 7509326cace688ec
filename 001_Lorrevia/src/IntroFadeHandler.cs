/*
 * Base for components that apply a fade amount passed to SetFade.
 */
using UnityEngine;

public abstract class IntroFadeHandler : MonoBehaviour
{
	public abstract void SetFade(float value);
}
