// Stand-in for UnityEngine.Rendering: the render enums and a CommandBuffer that draws nothing.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

    public enum CameraEvent { AfterImageEffects = 18 }

    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }

    public enum BuiltinRenderTextureType { CameraTarget = 2 }

    public enum GraphicsDeviceType { Null = 4 }

    public class CommandBuffer
    {
        public string name { get; set; }

        public void Blit(Texture source, BuiltinRenderTextureType dest) { }
    }
}
