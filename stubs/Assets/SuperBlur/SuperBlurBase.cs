// Stand-in for the SuperBlur asset's SuperBlurBase: holds the blur settings that SuperBlurFast/SuperBlurFake and the
// camera scripts set and read; rendering is not done, so Blur draws nothing.
using UnityEngine;

namespace SuperBlur
{
	public class SuperBlurBase : MonoBehaviour
	{
		protected static class Uniforms
		{
			public static readonly int _BackgroundTexture = Shader.PropertyToID("_BackgroundTexture");
		}

		public RenderMode renderMode = RenderMode.Screen;
		public BlurKernelSize kernelSize = BlurKernelSize.Medium;
		public float interpolation = 1f;
		public int downsample = 1;
		public Material blurMaterial;
		public Material UIMaterial;

		protected void Blur(RenderTexture source, RenderTexture destination)
		{
		}
	}
}
