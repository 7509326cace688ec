// Stand-in for UnityEngine.ParticleSystem and its modules: it keeps its play state and settings (no particles are simulated).
namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public sealed class ParticleSystem : Component
    {
        private bool playing;
        private float duration = 5f;
        private MinMaxCurve startDelay = 0f;
        private MinMaxCurve startLifetime = 5f;
        private MinMaxGradient startColor = Color.white;
        private bool emissionEnabled = true;

        public bool playOnAwake { get; set; } = true;
        public uint randomSeed { get; set; }
        public bool isPlaying => playing;
        public bool isStopped => !playing;
        /// <summary>
        /// This is always 0 because no particles are simulated; Unity reports the live count.
        /// </summary>
        public int particleCount => 0;

        public bool enableEmission { get => emissionEnabled; set => emissionEnabled = value; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public void Play() { Play(true); }
        public void Play(bool withChildren) { ForEach(withChildren, ps => ps.playing = true); }
        public void Stop() { ForEach(true, ps => ps.playing = false); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { ForEach(withChildren, ps => ps.playing = false); }
        public void Clear() { }

        /// <summary>
        /// This does nothing here, while Unity advances the simulation by t seconds.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart) { }

        private void ForEach(bool withChildren, System.Action<ParticleSystem> action)
        {
            action(this);
            if (!withChildren || gameObject == null) return;
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
                if (ps != this) action(ps);
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration { get => system.duration; set => system.duration = value; }
            public MinMaxCurve startDelay { get => system.startDelay; set => system.startDelay = value; }
            public MinMaxCurve startLifetime { get => system.startLifetime; set => system.startLifetime = value; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }

            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = 0f; constantMax = constant; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }

            public MinMaxGradient(Color color) { this.color = color; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
