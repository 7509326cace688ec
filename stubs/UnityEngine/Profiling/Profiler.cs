// Stand-in for UnityEngine.Profiling.Profiler: settings only, nothing is profiled.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static bool enableBinaryLog { get; set; }
        public static string logFile { get; set; }
    }
}
