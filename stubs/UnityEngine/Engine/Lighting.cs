// Stand-in for UnityEngine.Light, LensFlare, Projector, ReflectionProbe, RenderSettings, LOD and LODGroup:
// they hold the lighting and level-of-detail settings the code sets and reads back; nothing is lit or drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public Texture cookie { get; set; }
    }

    public sealed class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1f;
    }

    public sealed class Projector : Behaviour
    {
        public Material material { get; set; }
    }

    public sealed class ReflectionProbe : Behaviour
    {
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float intensity { get; set; } = 1f;

        /// <summary>
        /// Always 0 and renders nothing; Unity starts a probe render and returns its render id.
        /// </summary>
        public int RenderProbe() => 0;
    }

    public sealed class RenderSettings : Object
    {
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        private LOD[] lods = new LOD[0];

        public static float crossFadeAnimationDuration { get; set; } = 0.5f;

        public LOD[] GetLODs() => (LOD[])lods.Clone();

        public void SetLODs(LOD[] lods) { this.lods = (LOD[])(lods ?? new LOD[0]).Clone(); }
    }
}
