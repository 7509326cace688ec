// Stand-in for UnityEngine.Application and the player settings holders (Screen, Cursor, QualitySettings, SystemInfo, PlayerPrefs ...).
// Folders: persistentDataPath comes from env var LORREVIA_DATA_DIR (default: <LocalApplicationData>/Lorrevia), so runs and tests never share a user's files.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("LORREVIA_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lorrevia");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get { return true; } }
        public static string productName { get { return "Lorrevia"; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        /// <summary>
        /// Always English here, whereas Unity reports the language of the operating system.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

        public static void Quit() { EngineLoop.RequestQuit(); }

        /// <summary>
        /// Only logs the address; Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public enum SystemLanguage
    {
        Arabic = 1,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Finnish = 13,
        French = 14,
        German = 15,
        Hungarian = 18,
        Italian = 21,
        Japanese = 22,
        Norwegian = 27,
        Polish = 28,
        Portuguese = 29,
        Romanian = 30,
        Russian = 31,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Vietnamese = 39,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        static readonly Resolution display = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Resolution currentResolution { get { return display; } }
        /// <summary>
        /// One fixed mode of 1920x1080 at 60 Hz, unlike Unity, which lists the modes the display
        /// supports.
        /// </summary>
        public static Resolution[] resolutions { get { return new[] { display }; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class QualitySettings
    {
        static int level = 4;
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High" };
        public static float lodBias { get; set; } = 1f;
        public static int vSyncCount { get; set; } = 1;
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Math.Max(0, Math.Min(index, names.Length - 1)); }
    }

    public static class SystemInfo
    {
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static string processorType { get { return Environment.ProcessorCount + " processors"; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
    }

    // Kept as "key=value" lines in a file under persistentDataPath.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        public static void SetInt(string key, int value) { Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

        public static void SetString(string key, string value) { Set(key, value); }

        public static string GetString(string key, string defaultValue)
        {
            Load();
            return values.TryGetValue(key, out string value) ? value : defaultValue;
        }

        /// <summary>
        /// Rewrites the whole file on every set, whereas Unity writes to disk only on Save or on
        /// quit.
        /// </summary>
        static void Set(string key, string value)
        {
            Load();
            values[key] = value ?? "";
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in values)
                lines.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value));
            File.WriteAllLines(FilePath, lines);
        }

        static void Load()
        {
            if (values != null) return;
            values = new Dictionary<string, string>();
            if (!File.Exists(FilePath)) return;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) values[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
            }
        }

        internal static void Reset() { values = null; }
    }
}
