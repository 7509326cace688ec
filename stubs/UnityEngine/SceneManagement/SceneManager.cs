// Stand-in for UnityEngine.SceneManagement: scene bookkeeping only (no scene content exists); a single-mode load destroys every root object not marked DontDestroyOnLoad.
// The objects that sceneLoaded handlers create belong to the scene being loaded: a run or test does a scene's part there.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        readonly int handle;

        internal Scene(int handle) { this.handle = handle; }

        internal int Handle { get { return handle; } }

        public string name { get { return SceneManager.Find(handle)?.Name; } }
        public bool isLoaded { get { return SceneManager.Find(handle)?.Loaded ?? false; } }
        public bool IsValid() { return SceneManager.Find(handle) != null; }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in ObjectModel.AllGameObjects())
                if (go && go.transform.parent == null && go.sceneHandle == handle) roots.Add(go);
            return roots.ToArray();
        }
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int Handle;
            public string Name;
            public bool Loaded;
        }

        internal const int DontDestroyHandle = -1;
        const string BootSceneName = "Boot";
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly SceneData dontDestroyScene = new SceneData { Handle = DontDestroyHandle, Name = "DontDestroyOnLoad", Loaded = true };
        static readonly List<KeyValuePair<string, LoadSceneMode>> pendingLoads = new List<KeyValuePair<string, LoadSceneMode>>();
        static int nextHandle;
        static int activeHandle;
        static int loadingHandle;

        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() { Reset(); }

        // The scene that a new root object belongs to.
        internal static int ActiveHandle { get { return loadingHandle != 0 ? loadingHandle : activeHandle; } }

        internal static SceneData Find(int handle)
        {
            if (handle == DontDestroyHandle) return dontDestroyScene;
            return scenes.Find(s => s.Handle == handle);
        }

        internal static Scene SceneOf(int handle) { return new Scene(handle); }

        public static int sceneCount { get { return scenes.Count; } }

        public static Scene GetActiveScene() { return new Scene(activeHandle); }

        public static Scene GetSceneAt(int index) { return new Scene(scenes[index].Handle); }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = scenes.Find(s => s.Handle == scene.Handle);
            if (data == null || !data.Loaded) return false;
            activeHandle = data.Handle;
            return true;
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            pendingLoads.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return new AsyncOperation { framesLeft = 2, waitsForActivation = true, onComplete = () => Load(sceneName, mode) };
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Even the only loaded scene is unloaded here; Unity refuses to unload the last scene
            // and returns null.
            return new AsyncOperation { onComplete = () => Unload(scene.Handle) };
        }

        internal static void ProcessPendingLoads()
        {
            while (pendingLoads.Count > 0)
            {
                KeyValuePair<string, LoadSceneMode> load = pendingLoads[0];
                pendingLoads.RemoveAt(0);
                Load(load.Key, load.Value);
            }
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData old in scenes.ToArray()) Unload(old.Handle);
            // Any name makes a new, empty scene; Unity loads only scenes in the build settings and
            // logs an error for any other.
            SceneData data = new SceneData { Handle = ++nextHandle, Name = sceneName, Loaded = true };
            scenes.Add(data);
            if (mode == LoadSceneMode.Single)
            {
                activeHandle = data.Handle;
                Time.LevelLoaded();
            }
            loadingHandle = data.Handle;
            try { sceneLoaded?.Invoke(new Scene(data.Handle), mode); }
            finally { loadingHandle = 0; }
        }

        static void Unload(int handle)
        {
            foreach (GameObject root in new Scene(handle).GetRootGameObjects()) ObjectModel.DestroyNow(root);
            scenes.RemoveAll(s => s.Handle == handle);
            if (activeHandle == handle && scenes.Count > 0) activeHandle = scenes[0].Handle;
        }

        internal static void Reset()
        {
            scenes.Clear();
            pendingLoads.Clear();
            sceneLoaded = null;
            nextHandle = 1;
            activeHandle = 1;
            scenes.Add(new SceneData { Handle = 1, Name = BootSceneName, Loaded = true });
        }
    }
}
