/*
 * Blurs a camera image in OnRenderImage. It copies the frame into a smaller temporary texture and
 * tints the blur material with dimmed fog color. Then, by render mode, it blurs either to the
 * screen or into the texture handed to the UI material.
 */
using UnityEngine;

namespace SuperBlur
{
	[AddComponentMenu("Effects/Super Blur Fake", -1)]
	[RequireComponent(typeof(Camera))]
	public class SuperBlurFake : SuperBlurBase
	{
		private void Awake()
		{
		}

		private void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			if (blurMaterial == null || UIMaterial == null)
			{
				return;
			}
			// Each shift step halves the size: 1920 >> 2 gives 480.
			int width = source.width >> downsample;
			int height = source.height >> downsample;
			var tempRt = RenderTexture.GetTemporary(width, height, 0, source.format);
			Graphics.Blit(source, tempRt);
			var backgroundColor = RenderSettings.fogColor * 0.7f;
			blurMaterial.color = backgroundColor;
			if (renderMode == RenderMode.Screen)
			{
				Blur(tempRt, destination);
			}
			else if (renderMode == RenderMode.UI)
			{
				Blur(tempRt, tempRt);
				UIMaterial.SetTexture(Uniforms._BackgroundTexture, tempRt);
				Graphics.Blit(source, destination);
			}
			else if (renderMode == RenderMode.OnlyUI)
			{
				Blur(tempRt, tempRt);
				UIMaterial.SetTexture(Uniforms._BackgroundTexture, tempRt);
			}
			RenderTexture.ReleaseTemporary(tempRt);
		}
	}


}
