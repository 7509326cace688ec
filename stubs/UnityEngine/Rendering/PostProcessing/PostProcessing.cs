// Stand-in for Unity's Post Processing Stack v2 (UnityEngine.Rendering.PostProcessing): components and effect settings that hold
// what the code sets; a profile holds a list of effect settings. Nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public enum KernelSize { Small, Medium, Large, VeryLarge }
    public enum AmbientOcclusionQuality { Lowest, Low, Medium, High, Ultra }

    public class ParameterOverride<T>
    {
        public T value;
    }

    public sealed class FloatParameter : ParameterOverride<float> { }
    public sealed class IntParameter : ParameterOverride<int> { }
    public sealed class BoolParameter : ParameterOverride<bool> { }
    public sealed class KernelSizeParameter : ParameterOverride<KernelSize> { }
    public sealed class AmbientOcclusionQualityParameter : ParameterOverride<AmbientOcclusionQuality> { }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }

    public sealed class Bloom : PostProcessEffectSettings
    {
        public FloatParameter diffusion = new FloatParameter { value = 7f };
        public FloatParameter dirtIntensity = new FloatParameter();
        public BoolParameter fastMode = new BoolParameter();
    }

    public sealed class ColorGrading : PostProcessEffectSettings { }

    public sealed class Vignette : PostProcessEffectSettings { }

    public sealed class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter { value = 10f };
        public FloatParameter focalLength = new FloatParameter { value = 50f };
        public KernelSizeParameter kernelSize = new KernelSizeParameter { value = KernelSize.Medium };
    }

    public sealed class MotionBlur : PostProcessEffectSettings
    {
        public IntParameter sampleCount = new IntParameter { value = 10 };
    }

    public sealed class AmbientOcclusion : PostProcessEffectSettings
    {
        public AmbientOcclusionQualityParameter quality = new AmbientOcclusionQualityParameter { value = AmbientOcclusionQuality.Medium };
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        /// <summary>Finds the settings of exactly type T in the list.</summary>
        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings s in settings)
            {
                // A null entry is skipped here; Unity's own TryGetSettings calls GetType on every
                // entry and so throws on a null one.
                if (s != null && s.GetType() == typeof(T))
                {
                    outSetting = (T)s;
                    return true;
                }
            }
            outSetting = null;
            return false;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile;
    }

    public sealed class TemporalAntialiasing
    {
        public float motionBlending = 0.85f;
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }

        public Antialiasing antialiasingMode;
        public TemporalAntialiasing temporalAntialiasing = new TemporalAntialiasing();
        public bool stopNaNPropagation = true;
    }
}
