// Stand-in for UnityEngine.Time: advanced by EngineLoop in fixed steps of 1/60 s per frame (not the wall clock), so runs are reproducible.
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameStep = 1f / 60f;
        internal static bool inFixedUpdate;
        static float scaledTime, unscaledTimeValue, fixedTimeValue, levelLoadTime;
        static float scale = 1f;

        public static float time { get { return inFixedUpdate ? fixedTimeValue : scaledTime; } }
        public static float deltaTime { get { return inFixedUpdate ? fixedDeltaTime : frameCount == 0 ? 0f : FrameStep * scale; } }
        public static float unscaledDeltaTime { get { return frameCount == 0 ? 0f : FrameStep; } }
        public static float unscaledTime { get { return unscaledTimeValue; } }
        /// <summary>
        /// Advances by 1/60 s per frame here, unlike Unity, where it reads the real clock.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTimeValue; } }
        public static float timeSinceLevelLoad { get { return scaledTime - levelLoadTime; } }
        public static float fixedDeltaTime { get; internal set; } = 0.02f;
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static void NextFrame()
        {
            frameCount++;
            scaledTime += FrameStep * scale;
            unscaledTimeValue += FrameStep;
        }

        // Runs one fixed step if fixed time lags behind frame time.
        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0f || fixedTimeValue + fixedDeltaTime > scaledTime) return false;
            fixedTimeValue += fixedDeltaTime;
            return true;
        }

        internal static void LevelLoaded() { levelLoadTime = scaledTime; }

        internal static void Reset()
        {
            frameCount = 0;
            scaledTime = unscaledTimeValue = fixedTimeValue = levelLoadTime = 0f;
            scale = 1f;
            fixedDeltaTime = 0.02f;
            inFixedUpdate = false;
        }
    }
}
