// Stand-in for UnityEngine.ScreenCapture: no screen is rendered, so a capture writes nothing.
namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename, int superSize) { Debug.Log("Screenshot not taken (nothing is rendered): " + filename); }
    }
}
