/*
 * Renders the camera straight into a reduced-size temporary texture set in OnPreCull. OnPostRender
 * then restores the camera target and blurs that texture to the screen, or for the UI material.
 * The rt field carries the texture between the two callbacks.
 */
using UnityEngine;

namespace SuperBlur
{
	[AddComponentMenu("Effects/Super Blur Fast", -1)]
	[RequireComponent(typeof(Camera))]
	public class SuperBlurFast : SuperBlurBase
	{
		private Camera m_Camera;

		private void OnEnable()
		{
			m_Camera = GetComponent<Camera>();
		}

		RenderTexture rt;
		private void OnPreCull()
		{
			if (blurMaterial == null || UIMaterial == null)
			{
				return;
			}
			int w = Screen.width >> downsample;
			int h = Screen.height >> downsample;
			rt = RenderTexture.GetTemporary(w, h, 24, RenderTextureFormat.Default);
			m_Camera.targetTexture = rt;
		}

		private void OnPostRender()
		{
			if (blurMaterial == null || UIMaterial == null)
			{
				return;
			}
			m_Camera.targetTexture = null;
			if (renderMode == RenderMode.Screen)
			{
				Blur(rt, null);
			}
			else if (renderMode == RenderMode.UI)
			{
				Blur(rt, rt);
				UIMaterial.SetTexture(Uniforms._BackgroundTexture, rt);
				// UI mode still draws the blurred texture to the screen, through pass 0 of the
				// blur material.
				Graphics.Blit(rt, null, blurMaterial, 0);
			}
			else if(renderMode == RenderMode.OnlyUI)
			{
				Blur(rt, rt);
				UIMaterial.SetTexture(Uniforms._BackgroundTexture, rt);
			}
			RenderTexture.ReleaseTemporary(rt);
		}
	}
}
